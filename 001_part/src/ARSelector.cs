/*
 * Reads the screen's width-to-height ratio and reports it in three ways: as the raw ratio, as a
 * platform category, or scaled against 4:3.
 */
using UnityEngine;

public class ARSelector
{
	//Private Fields
    private const float SMALL_SCREEN_AR   = 1.3333334f;
	
	#region Public Enums
	//Aspect Ratios
    public enum AspectRatio
    {
        None,
        //normal
        Default,
        iPhone,
    }
	#endregion	

	#region Public Static AR Checks
	public static AspectRatio GetCurrentPlatform()
	{
		float n  = (float) Screen.width/ (float) Screen.height;
		
		if( n > 1.4f)
            return AspectRatio.Default;
        else
            return AspectRatio.Default;
	}
	
	public static float GetCurrentAspectRatio()
	{
		return (float) Screen.width/ (float) Screen.height;		
	}

    // IMPORTANT - The delta will ALWAYS be with respect to 4:3.
    public static float GetCurrentAspectRatioDelta()
    {
        // 4:3 as a float (4 / 3).
        float target_ratio = (float)SMALL_SCREEN_AR;
        float current_ratio = (float)Screen.width / (float)Screen.height;
        // Dividing by 4:3 gives 1.0 on a 1024x768 screen, while 1920x1080 gives 1.7778 / 1.3333 ≈
        // 1.333. Wider screens give values above 1 and narrower ones values below 1.
        float delta = (1.0f / target_ratio) * current_ratio;
        return delta;
    }
	#endregion
}
