/*
 * Spawns a prize object for a chosen set, gives it that set's scale and a shared material, and
 * later removes it. LoadPrize indexes SetPrizes and PrizeScales with the same set number.
 */
using UnityEngine;

public class PrizeManager : MonoBehaviour {
	
	public GameObject[] SetPrizes; 
	public float[] PrizeScales = new float[]{1f, 1f, 1f, 1f, 1f, 1f, 1f};
	public Vector3 PrizePosition = Vector3.zero;
	public Vector3 PrizeOrientationEuler = new Vector3(90.0f, 0.0f, 0.0f);
	public Material PrizeMaterial;
	
	private GameObject currentPrize;
	
	public void Awake()
	{
		useGUILayout = false;
		
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
	}
	
	public void LoadPrize(int currentSet)
	{
		Quaternion rotation = Quaternion.identity;
		rotation.eulerAngles = PrizeOrientationEuler;
		currentPrize = Instantiate(SetPrizes[currentSet], PrizePosition, rotation) as GameObject;
		// Only x and y take the per-set scale, while z stays 1.
		currentPrize.transform.localScale = new Vector3(PrizeScales[currentSet], PrizeScales[currentSet], 1);
		currentPrize.renderer.sharedMaterial = PrizeMaterial;
	}
	
	public void UnloadPrize()
	{
		if (currentPrize) {
			// Destruction waits one second after the call.
			Destroy (currentPrize, 1f);
		}
	}
	
}
