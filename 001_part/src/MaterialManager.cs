/*
 * Keeps one component alive across scene loads that sets a renderer's shared material by looking
 * up an enum ID in an array of records set in the inspector. Awake keeps the first instance and
 * destroys any later copy, and callers reach the kept one through the static Instance.
 */
using UnityEngine;
using MaterialID = MaterialManager.MaterialID;

public class MaterialManager : MonoBehaviour {
	
	public MaterialRecord[] MaterialRecords;
	
	private static MaterialManager _Instance;
    public static MaterialManager Instance {
        get {
            return MaterialManager._Instance;
        }
    }	
	
		
	private void Awake() 
	{
		useGUILayout = false;
		
		// A second copy destroys its whole GameObject, so the first registered instance stays the
		// only one.
		if(_Instance != null && _Instance != this)
		{
			DestroyObject(gameObject);
		}
		else if(_Instance == null)
		{
			DontDestroyOnLoad(gameObject);
			_Instance = this;
		}
	}

    public void SetMaterial(GameObject gObj, MaterialID matID) {
        SetMaterial(gObj.renderer, matID);
    }
	
	public void SetMaterial(Renderer r, MaterialID matID)
	{
		// The search is linear, and the first record with a matching ID wins, so later duplicates
		// are ignored.
		foreach(MaterialRecord mat in MaterialRecords)
		{
			if (mat.ID == matID)
			{
				r.sharedMaterial = mat.material;
				return;
			}			
		}
		
		// The "G" format prints the enum member's name.
		Debug.LogWarning("Was unable to find material ID " + matID.ToString("G"));
	}

    // Material IDs known to the material manager
    [System.Serializable]
    public enum MaterialID {
        StandardPieceMaterial = 0,
        HighlightPieceMaterial,
    }

    [System.Serializable]
    public class MaterialRecord {
        public MaterialID ID;
        public Material material;
    }
}
