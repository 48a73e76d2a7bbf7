/*
 * Holds tunable game settings and the player's saved progress in one component that survives scene
 * loads and is reached through the static Instance. Progress values are read and written by key
 * through P31Prefs, and each typed getter stores its default on first read so the key exists
 * afterwards. Per-level star and completion flags live in two strings of '0'/'1' characters, one
 * character per level, built lazily at MaxLevels length. Achievement progress uses Unity
 * PlayerPrefs instead, so SavePlayerData flushes both stores. Some setters save at once, while
 * others leave saving to a later SavePlayerData call.
 */
using UnityEngine;
using System.Collections.Generic;

public class GlobalsManager : MonoBehaviour
{
	/// <summary>
	/// Public fields are serialized by Unity, so values set in the Inspector replace these
	/// initializers.
	/// </summary>
	public int MinCombo = 3;
	public int UnitsPerAxis = 60;
	public int FirstLayerRadius = 1;
	public int MaxLayers = 10;
	public float YDrawLimit =  2.8f;
	public int NumberOfTiers = 7;
	public int LevelsPerTier = 7;
	public int NumberOfLevels = 49;
	public bool IsFullVersion = true;
	public int MaxLevels = 50;
	
	/// <summary>
	/// Awake sets this to false on the first instance, replacing any Inspector value.
	/// </summary>
	public bool UpdateUIInRealtime;
	public bool OverrideUseTouchInput;
	[HideInInspector]
	public bool UseTouchInput;
	[HideInInspector]
	public AsyncOperation LoadingAsyncResource;
	[HideInInspector]
	public bool JumpToLoading;
	[HideInInspector]
	public bool JumpToCredits;
	[HideInInspector]
	public bool LoadingFromFE;
	public int OverrideLoadLevel;
	public bool OverrideMuteVolume;
	public bool ResetSaveData;
	
	#region Save Data
	
	   /// <summary>
	   /// Stored without saving; the value reaches disk only on a later SavePlayerData call.
	   /// </summary>
	   public int LoadLevel
	   {
		   get { return GetInt("Last Level", 1); }
		   set {P31Prefs.setInt("Last Level", value); }
	   }
	   
	   /// <summary>
	   /// Unlike LoadLevel, this setter flushes both stores at once.
	   /// </summary>
	   public int CurrentTier
	   {
		   get { return GetInt("Current Tier", 1); }
		   set {P31Prefs.setInt("Current Tier", value); SavePlayerData(); }
	   }
	   /// <summary>
	   /// Holds "-" until the first star access, then one '0' or '1' per level, with level N at
	   /// index N-1.
	   /// </summary>
	   public string LevelStars
	   {	get { return GetString("Level Stars", "-"); }    
	   set {P31Prefs.setString("Level Stars", value); }
	   }
	   public bool GetLevelHasStar(int level)
		   {
		   // Lazy setup: replaces the "-" placeholder with MaxLevels zeros, 50 by default, and
		   // stores that string.
		   if(LevelStars == "-")
		{
			string starLevels = string.Empty;
			for(int i=0; i< MaxLevels; i++)
			{
				starLevels += "0";
			}
			LevelStars = starLevels;
		}
		
			// Levels past the string length, such as 51 with the default size, count as unstarred
			// instead of throwing.
			if(level > LevelStars.Length)
			{
				return false;
			}
			// Levels are 1-based, so level N reads character N-1. Level 0 or below throws.
			return LevelStars[level-1] == '1';
	   }
	   
	   /// <summary>
	   /// level must lie from 1 to the string length, or Remove throws. The flag is swapped by
	   /// removing one character and inserting its replacement at the same index, then both stores
	   /// are saved.
	   /// </summary>
	   public void SetLevelHasStar(int level, bool star)
	   {
		   if(LevelStars == "-")
		{
			string starLevels = string.Empty;
			for(int i=0; i< MaxLevels; i++)
			{
				starLevels += "0";
			}
			LevelStars = starLevels;
		}
		string s = LevelStars;
		s = s.Remove(level -1, 1);//remove a level
			s = s.Insert(level-1, (star?"1":"0"));//insert a level
			LevelStars = s;	
		 SavePlayerData();
	   }
	   
	   /// <summary>
	   /// Counts starred levels in the tier that holds level. With LevelsPerTier 7 and level 9:
	   /// tier 1, tierMinLevel 8, tierMaxLevel 15 exclusive, so levels 8 to 14 are checked.
	   /// </summary>
	   public int GetTierStars(int level)
	   {
		   int tier = (level-1)/LevelsPerTier;
		   int tierMinLevel = tier*LevelsPerTier+1;
		   int tierMaxLevel = tierMinLevel + LevelsPerTier;
		   
		   int v = 0;
		for(int i = tierMinLevel; i<tierMaxLevel; i++)
		{
			if(GetLevelHasStar(i))
			{
				v++;
			}
		}
		return v;
	   }
	   
	      /// <summary>
	      /// Same '0'/'1' layout and lazy setup as LevelStars, kept under its own key.
	      /// </summary>
	      public string LevelComplete
	   {	get { return GetString("Level Complete", "-"); }    
	   set {P31Prefs.setString("Level Complete", value); }
	   }
	   public bool GetLevelComplete(int level)
		   {
		   if(LevelComplete == "-")
		{
			string starLevels = string.Empty;
			for(int i=0; i< MaxLevels; i++)
			{
				starLevels += "0";
			}
			LevelComplete = starLevels;
		}
		
			if(level > LevelComplete.Length)
			{
				return false;
			}
			return LevelComplete[level-1] == '1';
	   }
	   
	   public void SetLevelComplete(int level, bool complete)
	   {
		   if(LevelComplete == "-")
		{
			string starLevels = string.Empty;
			for(int i=0; i< MaxLevels; i++)
			{
				starLevels += "0";
			}
			LevelComplete = starLevels;
		}
		string s = LevelComplete;
		s = s.Remove(level -1, 1);//remove a level
			s = s.Insert(level-1, (complete?"1":"0"));//insert a level
			LevelComplete = s;	
		 
		 
		 SavePlayerData();
	   }
	   
	   /// <summary>
	   /// Scans levels 21 to MaxLevels for the first one not complete; if every one is complete it
	   /// returns 21.
	   /// </summary>
	   public int NextLevel
	   {
		   get{
			for(int i = 21; i <= MaxLevels; i++)
			{
				if(!GetLevelComplete(i))
				{//does not have this level
					return i;//start here
				}
			}
			return 21;
		}
	   }
	   public int LifetimeScore
	   {
		   get { return GetInt("Lifetime Score", 0); }
		   set {P31Prefs.setInt("Lifetime Score", value); }
	   }
	   
	   public float MusicVolume
	   {
		   get { return GetFloat("Music Volume", 1f); }
		   set {P31Prefs.setFloat("Music Volume", value); SavePlayerData(); }
	   }
	   
	   public float EffectsVolume
	   {
		   get { return GetFloat("Effects Volume", 1f); }
		   set {P31Prefs.setFloat("Effects Volume", value); SavePlayerData(); }
	   }
	   
	   public bool Mute
	   {
		   // OverrideMuteVolume forces mute on whatever the stored 0/1 value is, and the setter
		   // does not change that.
		   get { if(OverrideMuteVolume)return true;  return ((GetInt("Mute", 0)==1)?true:false);  }
		   set {P31Prefs.setInt("Mute", value?1:0); }
	   }
	   
	   public bool MuteSFX
	   {
		   get { if(OverrideMuteVolume)return true;  return ((GetInt("MuteSFX", 0)==1)?true:false);  }
		   set {P31Prefs.setInt("MuteSFX", value?1:0); }
	   }
	   
	   public bool Tutorial1Complete
	   {
		   get { return GetBool("Tutorial1", false); }
		   set {P31Prefs.setBool("Tutorial1", value); }
	   }
	   
	   public bool Tutorial2Complete
	   {
		   get { return GetBool("Tutorial2", false); }
		   set {P31Prefs.setBool("Tutorial2", value); }
	   }
	   
	   public bool Tutorial3Complete
	   {
		   get { return GetBool("Tutorial3", false); }
		   set {P31Prefs.setBool("Tutorial3", value); }
	   }
	   
	   public bool Tutorial4Complete
	   {
		   get { return GetBool("Tutorial4", false); }
		   set {P31Prefs.setBool("Tutorial4", value); }
	   }
	   
	   public bool Tutorial5Complete
	   {
		   get { return GetBool("Tutorial5", false); }
		   set {P31Prefs.setBool("Tutorial5", value); }
	   }
	   
	   public bool Tutorial6Complete
	   {
		   get { return GetBool("Tutorial6", false); }
		   set {P31Prefs.setBool("Tutorial6", value); }
	   }
	   
	   public bool Tutorial7Complete
	   {
		   get { return GetBool("Tutorial7", false); }
		   set {P31Prefs.setBool("Tutorial7", value); }
	   }
	   
	   public int NickOfTimeCount
	   {
		   get { return GetInt("NickOfTime", 0); }
		   set {P31Prefs.setInt("NickOfTime", value); SavePlayerData();}
	   }
	   #endregion
	
	   /// <summary>
	   /// Read straight from PlayerPrefs under the achievement ID, not through P31Prefs; an unset
	   /// ID gives 0.
	   /// </summary>
	   public float GetAchievementProgress(string achievementID)
	   {
		return PlayerPrefs.GetFloat(achievementID, 0);
	   }
	   
	   public void SetAchievementProgress(string achievementID, float progress)
	   {
		PlayerPrefs.SetFloat(achievementID, progress);
		   SavePlayerData();
	   }
	   
	#region Instance
	
	//static singleton property
    public static GlobalsManager Instance
    {
        get { return _Instance; }
    }
    static GlobalsManager _Instance = null;
	
	/// <summary>
	/// Keeps a single instance: a second copy destroys its own GameObject, while the first
	/// registers itself, survives scene loads, loads data and sets the input and UI defaults.
	/// </summary>
	void Awake()
	{
		useGUILayout = false;
		
		if(_Instance != null && _Instance != this)
		{
			// BAIL, I should not be here!!!
			Destroy(gameObject);
		}
		
		else if(_Instance == null)
		{//Initialization
			_Instance = this;		
			DontDestroyOnLoad(gameObject);
			
			LoadPlayerData();
			
			UseTouchInput = true;
			
		    UpdateUIInRealtime = false;
		}
	}

    void OnDestroy()
    {
        if (_Instance == this)
        {
            // Only the registered instance clears the log callback, so destroying a duplicate
            // leaves it in place.
            Application.RegisterLogCallback(null);
        }
    }
	#endregion
	
	
	#region Misc. Commands
	/// <summary>
	/// Writes every flag back to its default. Each SetLevelComplete, SetLevelHasStar,
	/// SetAchievementProgress and CurrentTier call saves on its own, so many saves happen before
	/// the final one.
	/// </summary>
	public void ResetSavedData()
	{
		LoadLevel = 1;
		LifetimeScore =0;
		Tutorial1Complete = false;
		Tutorial2Complete = false;
		Tutorial3Complete = false;
		Tutorial4Complete = false;
		Tutorial5Complete = false;
		Tutorial6Complete = false;
		Tutorial7Complete = false;
		NickOfTimeCount = 0;
		CurrentTier = 1;
		 // Covers levels 1 to 49; string positions past 49 keep their values.
		 for(int i = 1; i <= 49; i++)
		{
SetLevelComplete(i, false);
			SetLevelHasStar(i, false);
		}
		
		SetAchievementProgress("grp.Achievement_01", 0);
        SetAchievementProgress("grp.Achievement_GameOn", 0);
        SetAchievementProgress("grp.Achievement_ExplosiveCombo", 0);
        SetAchievementProgress("grp.Achievement_Aced", 0);
        SetAchievementProgress("grp.Achievement_1Move", 0);
		
        SetAchievementProgress("grp.Achievement_Stars01", 0);
        SetAchievementProgress("grp.Achievement_Stars02", 0);
        SetAchievementProgress("grp.Achievement_Stars03", 0);
        SetAchievementProgress("grp.Achievement_Stars04", 0);
        SetAchievementProgress("grp.Achievement_Stars05", 0);
        SetAchievementProgress("grp.Achievement_Stars06", 0);
        SetAchievementProgress("grp.Achievement_Stars07", 0);
		
		SetAchievementProgress("grp.Achievement_Done", 0);
		SetAchievementProgress("grp.Achievement_OneWay", 0);
		SetAchievementProgress("grp.Achievement_Credits", 0);
		
		SetAchievementProgress("grp.Achievement_GravityCombo", 0);
        SetAchievementProgress("grp.Achievement_CliffordsCombo", 0);
        SetAchievementProgress("grp.Achievement_Nick", 0);

        SetAchievementProgress("Achivement_Badges", 0);
		SavePlayerData();
	}
	
	/// <summary>
	/// Writes the default when the key is missing, so the first read also creates the entry; later
	/// reads return the stored value. The three getters below follow the same pattern for their
	/// types.
	/// </summary>
	int GetInt(string name, int d)
	{
		if(!P31Prefs.HasKey(name))
			{
				P31Prefs.setInt(name, d);
			}
		return P31Prefs.getInt(name);
	}
	
	float GetFloat(string name, float d)
	{
		if(!P31Prefs.HasKey(name))
			{
				P31Prefs.setFloat(name, d);
			}
		return P31Prefs.getFloat(name);
	}
	
	bool GetBool(string name, bool d)
	{
		if(!P31Prefs.HasKey(name))
			{
				P31Prefs.setBool(name, d);
			}
		return P31Prefs.getBool(name);
	}
	
	string GetString(string name, string d)
	{
		if(!P31Prefs.HasKey(name))
			{
				P31Prefs.setString(name, d);
			}
		return P31Prefs.getString(name);
	}

	//Save data
	public void LoadPlayerData()
	{
		
	}
	/// <summary>
	/// Flushes P31Prefs and then Unity PlayerPrefs; setters that skip this call depend on a later
	/// one.
	/// </summary>
	public void SavePlayerData()
	{
		P31Prefs.synchronize();
		PlayerPrefs.Save();
	}
	#endregion
}
