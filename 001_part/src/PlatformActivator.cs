/*
 * A component that exposes an Inspector-editable array of iPhoneGeneration values.
 */
using UnityEngine;

public class PlatformActivator : MonoBehaviour 
{
	public enum iPhoneGeneration
	{
		None = 0,		
	}

#region public fields	
	public iPhoneGeneration[] DeactivateDevices;	
#endregion

	private void Awake()
	{

	}
}
