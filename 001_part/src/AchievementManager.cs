/*
 * Keeps one persistent Game Center achievement helper that mirrors achievement progress into
 * GlobalsManager. It only sends a report when the new percentage beats the stored one. Awake
 * enforces a single instance across scene loads, and Start builds the local cache and subscribes
 * to GameCenterManager events. Most handlers only log, but the achievementsLoaded handler copies
 * each loaded achievement into both the cache and GlobalsManager. OnDisable removes the named
 * handlers.
 */
using UnityEngine;
using System.Collections.Generic;

public class AchievementManager : MonoBehaviour
{
  [HideInInspector]
  public static AchievementManager _Instance = null;
  /// <summary>
  /// Cache keyed by achievement identifier; it is created in Start, so it is null until Start has
  /// run.
  /// </summary>
  private Dictionary<string, GameCenterAchievement> achievementData;
  public static AchievementManager Instance
  {
    get
    {
      return AchievementManager._Instance;
    }
  }
  
  void Awake()
  {
      // A second manager, such as one placed in a scene loaded later, destroys itself so the first
      // one stays the only live instance.
      if( _Instance != null && _Instance != this)
      {
          GameObject.Destroy(gameObject);
      }
      else if(_Instance == null)
      {
          _Instance = this;
          DontDestroyOnLoad(gameObject);
      }
  }
  
  private void Start()
  {
    this.achievementData = new Dictionary<string, GameCenterAchievement>();
    GameCenterManager.reportAchievementFailed += ReportAchievementFailed;
    GameCenterManager.reportAchievementFinished += ReportAchievementFinished;
    GameCenterManager.loadAchievementsFailed += LoadAchievementsFailed;
    GameCenterManager.resetAchievementsFailed += ResetAchievementsFailed;
    GameCenterManager.resetAchievementsFinished += ResetAchievementsFinished;
    GameCenterManager.retrieveAchievementMetadataFailed += RetrieveAchievementMetadataFailed;
    GameCenterManager.achievementsLoaded += delegate(List<GameCenterAchievement> data) {
      foreach(GameCenterAchievement a in data)
      {
        Debug.Log("GameCenter => " + a.identifier + " progress " + a.percentComplete);
        // A repeated identifier replaces the earlier entry instead of making Add throw on a
        // duplicate key.
        if(achievementData.ContainsKey(a.identifier))
        {
          achievementData[a.identifier] = a;
        }
        else
        {
          achievementData.Add(a.identifier, a);
        }
        GlobalsManager.Instance.SetAchievementProgress(a.identifier, a.percentComplete);
      }
    };
  }
  
  private void OnDisable()
  {
    GameCenterManager.reportAchievementFailed -= ReportAchievementFailed;
    GameCenterManager.reportAchievementFinished -= ReportAchievementFinished;
    GameCenterManager.loadAchievementsFailed -= LoadAchievementsFailed;
    GameCenterManager.resetAchievementsFailed -= ResetAchievementsFailed;
    GameCenterManager.resetAchievementsFinished -= ResetAchievementsFinished;
    GameCenterManager.retrieveAchievementMetadataFailed -= RetrieveAchievementMetadataFailed;
  }
  
  public void ReportAchievement(string achievementID, float percent)
  {
    // The stored progress is the gate: with 50 stored, a report of 40 or 50 does nothing, while a
    // report of 75 is sent and then stored.
    float currentPercent = GlobalsManager.Instance.GetAchievementProgress(achievementID);
    
    if(currentPercent < percent)
    {
      Debug.Log("Game Center => Reporting achievement " + achievementID + " at " + percent);
      TestFlightPlugin.RecordCheckpoint("Reporting achievement " + achievementID + " at " + percent + "%");
      GameCenterBinding.reportAchievement(achievementID, percent);
      
      // Stored right after the request is sent, not in ReportAchievementFinished, so the local
      // value rises whether Game Center later reports success or failure.
      GlobalsManager.Instance.SetAchievementProgress(achievementID, percent);
    }
  }
  
  private void RetrieveAchievementMetadataFailed(string error)
  {
    Debug.Log("Game Center => Could not load achievement meta data: " + error);
  }
  
  private void ResetAchievementsFinished()
  {
    Debug.Log("Game Center => Done resetting achievements");
  }
  
  private void ResetAchievementsFailed(string error)
  {
    Debug.Log("Game Center => Unable to reset achievements: " + error);
  }
  
  private void LoadAchievementsFailed(string error)
  {
    Debug.Log("Game Center => Failed to load achievements: " + error);
  }
  
  private void ReportAchievementFinished(string identifier)
  {
    Debug.Log("Game Center => Report achievement done: " + identifier);
  }
  
  private void ReportAchievementFailed(string error)
  {
    Debug.Log("Game Center => Report achievement failed: " + error);
  }
}
