/*
 * Shows an animated loading sprite and broadcasts the load message. It then sets the global
 * loading flags and starts an asynchronous load of the current tier's scene, storing the operation
 * in the globals so a later screen can yield on it.
 */
using UnityEngine;

public class Loading : MonoBehaviour, IScreen
{
	#region Member variables
	
	private UIToolkit toolkit;
	
	/// <summary>
	/// Sprite to display while loading
	/// </summary>
	private UISprite loading;
	
	public Vector3 LoadingPosition = Vector3.zero;

	#endregion
	#region Member functions
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
		toolkit = GetComponent(typeof(UIToolkit)) as UIToolkit;
		
		// Add loading text
		loading = UISprite.create(toolkit, "loading_1.png", 0, 0, 1);
		loading.localPosition = LoadingPosition;
		
		// Add loading anim
		string[] frames = new string[8];
		// Builds the frame names loading_1.png through loading_8.png.
		for(int i = 0; i < 8; i++)
		{
			frames[i] = string.Format("loading_{0}.png", i + 1);
		}
		
		UISpriteAnimation ani = loading.addSpriteAnimation("Default", 1.0f, frames);
		loading.playSpriteAnimation(ani, 100);
		
		GameUtility.BroadcastMessage(OnLoadGameEventHandler.EventName, new OnLoadGameEventHandler(gameObject));
		
		GlobalsManager.Instance.LoadingFromFE = true;
		GlobalsManager.Instance.JumpToLoading = false;
		
		// Tier 2, for example, loads the scene "Level_Tier2".
		string level = string.Format("Level_Tier{0}", GlobalsManager.Instance.CurrentTier);
		GlobalsManager.Instance.LoadingAsyncResource = Application.LoadLevelAsync(level);
	}	
	#endregion
}
