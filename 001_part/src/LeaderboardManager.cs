using UnityEngine;

/// <summary>
/// Persistent singleton that sends scores to the game service's leaderboards.
/// </summary>
public class LeaderboardManager : MonoBehaviour
{
  public static LeaderboardManager Instance { get; private set; }

  void Awake()
  {
    // A copy arriving with a reloaded scene destroys itself, as AchievementManager's does.
    if (Instance != null && Instance != this)
    {
      Destroy(gameObject);
    }
    else if (Instance == null)
    {
      Instance = this;
      DontDestroyOnLoad(gameObject);
    }
  }

  public void ReportScore(string leaderboardID, long score)
  {
    Debug.Log("Game Center => Reporting score " + score + " to " + leaderboardID);
    GameCenterBinding.reportScore(score, leaderboardID);
  }
}
