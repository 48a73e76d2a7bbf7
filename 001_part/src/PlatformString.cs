/*
 * A serializable pair of strings whose Value property returns the Default one.
 */
using UnityEngine;

[System.Serializable]
public class PlatformString 
{
	public string Default;		
	public string IPHONE;		
	
	public string Value
	{
		get
		{
			return this.Default;
		}
	}
}
