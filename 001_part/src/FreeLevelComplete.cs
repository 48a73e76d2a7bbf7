/*
 * Shows a background with two buttons. The back button plays a click, sets JumpToCredits and loads
 * the "FE" scene, where Credits.Start clears the flag again. The purchase button plays a click and
 * opens an external store page with Application.OpenURL. Message subscription is started in Awake
 * and ended in OnDestroy, which also empties the layout.
 */
using UnityEngine;

public class FreeLevelComplete : MonoBehaviour
{
	public ScreenManager atlasManager;
	
	// Main TileLayout
	private UIAbsoluteLayout	mainLayout;
    private UIToolkit toolkit;
	
	private UISprite  Background;
	
	private UIButton  BackButton;
    private UIButton  PurchaseButton;
	
	public Vector3	BackgroundPosition	= Vector3.zero;
	public Vector3	BackButtonPosition	= Vector3.zero;
	public Vector3	PurchaseButtonPosition	= Vector3.zero;

	void Awake()
	{
		GameUtility.SubscribeToMessages(gameObject);
	}

	// Use this for initialization
	void Start()
	{
		toolkit = (UIToolkit)GetComponent(typeof(UIToolkit));
		
		mainLayout = new UIAbsoluteLayout();

        this.Background = UISprite.create( toolkit, "BackgroundImageFreeLevel.png", 0, 0, 0 );
        this.Background.centerize();
        mainLayout.addChild( this.Background );
		// Position is set after centerize and addChild, like every sprite here.
		this.Background.localPosition = BackgroundPosition;
		
        this.BackButton = UIButton.create( toolkit, "BackButton.png", "BackButtonHighlight.png", 0, 0, -1 );
        this.BackButton.centerize();
        mainLayout.addChild( this.BackButton );
		this.BackButton.localPosition = BackButtonPosition;
		
		this.BackButton.onTouchUpInside += (UIButton s) =>
		{
			AudioManager.Instance.PlaySfx(Sfx.ButtonUp);
			
			// Show credits
			GlobalsManager.Instance.JumpToCredits = true;
			// The flag is set before the scene load so the front end can jump straight to credits.
			Application.LoadLevel("FE");
		};
		
        this.PurchaseButton = UIButton.create( toolkit, "PurchaseButton.png", "PurchaseButtonHighlight.png", 0, 0, -1 );
        this.PurchaseButton.centerize();
        mainLayout.addChild( this.PurchaseButton );
		this.PurchaseButton.localPosition = PurchaseButtonPosition;
		
		this.PurchaseButton.onTouchUpInside += delegate(UIButton s)
		{
			AudioManager.Instance.PlaySfx(Sfx.ButtonUp);
			
			Application.OpenURL("http://itunes.com/apps/globulous");
		};
 	}
	
	protected void OnDestroy()
	{
		GameUtility.UnsubscribeFromMessages(gameObject);
		
		mainLayout.removeChildren(true);
		mainLayout = null;
	}
}
