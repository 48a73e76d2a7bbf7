// Stand-in for the game-service plug-in (sign-in, achievements, leaderboards): the service is always
// available and sign-in succeeds; it keeps the achievements and best scores it is sent in a file of
// the host's data folder, hands the achievements back, and answers through GameCenterManager's
// events at once.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class GameCenterPlayer
{
}

public class GameCenterAchievement
{
  public string identifier;
  public float percentComplete;
}

public static class GameCenterManager
{
  public static event Action<string> loadPlayerDataFailed;
  public static event Action<List<GameCenterPlayer>> playerDataLoaded;
  public static event Action playerAuthenticated;
  public static event Action<string> playerFailedToAuthenticate;
  public static event Action playerLoggedOut;
  public static event Action<string> reportAchievementFailed;
  public static event Action<string> reportAchievementFinished;
  public static event Action<string> loadAchievementsFailed;
  public static event Action<string> resetAchievementsFailed;
  public static event Action resetAchievementsFinished;
  public static event Action<string> retrieveAchievementMetadataFailed;
  public static event Action<List<GameCenterAchievement>> achievementsLoaded;

  static GameCenterManager()
  {
    Host.Resetting += () =>
    {
      loadPlayerDataFailed = null;
      playerDataLoaded = null;
      playerAuthenticated = null;
      playerFailedToAuthenticate = null;
      playerLoggedOut = null;
      reportAchievementFailed = null;
      reportAchievementFinished = null;
      loadAchievementsFailed = null;
      resetAchievementsFailed = null;
      resetAchievementsFinished = null;
      retrieveAchievementMetadataFailed = null;
      achievementsLoaded = null;
    };
  }

  internal static void OnPlayerAuthenticated() { if (playerAuthenticated != null) playerAuthenticated(); }
  internal static void OnReportAchievementFailed(string error) { if (reportAchievementFailed != null) reportAchievementFailed(error); }
  internal static void OnReportAchievementFinished(string id) { if (reportAchievementFinished != null) reportAchievementFinished(id); }
  internal static void OnResetAchievementsFinished() { if (resetAchievementsFinished != null) resetAchievementsFinished(); }
  internal static void OnAchievementsLoaded(List<GameCenterAchievement> list) { if (achievementsLoaded != null) achievementsLoaded(list); }
}

public static class GameCenterBinding
{
  const string AchievementKey = "achievement ";
  const string ScoreKey = "score ";
  static readonly PreferenceFile service = new PreferenceFile("GameService.txt");
  static int authenticatedSession = -1;

  /// <summary>
  /// Fixed at true in this stub; the real binding reports whether the device supports the service.
  /// </summary>
  public static bool isGameCenterAvailable() { return true; }

  public static bool isPlayerAuthenticated() { return authenticatedSession == Host.Session; }

  public static void authenticateLocalPlayer()
  {
    authenticatedSession = Host.Session;
    Debug.Log("Game service: player signed in");
    GameCenterManager.OnPlayerAuthenticated();
  }

  /// <summary>
  /// Empty in this stub: nothing is fetched and no event is raised, whereas the real binding loads
  /// the achievement descriptions and answers through an event.
  /// </summary>
  public static void retrieveAchievementMetadata()
  {
  }

  /// <summary>
  /// Empty in this stub; with the real binding the system shows a banner when an achievement
  /// completes.
  /// </summary>
  public static void showCompletionBannerForAchievements()
  {
  }

  public static void getAchievements()
  {
    List<GameCenterAchievement> list = new List<GameCenterAchievement>();
    foreach (string id in service.Keys(AchievementKey))
    {
      list.Add(new GameCenterAchievement { identifier = id, percentComplete = Read(AchievementKey + id) });
    }
    GameCenterManager.OnAchievementsLoaded(list);
  }

  /// <summary>
  /// The service keeps the highest progress it was sent; a player who is not signed in is refused.
  /// </summary>
  public static void reportAchievement(string identifier, float percentComplete)
  {
    if (!isPlayerAuthenticated())
    {
      GameCenterManager.OnReportAchievementFailed("The player is not signed in");
      return;
    }
    if (percentComplete > Read(AchievementKey + identifier))
    {
      service.Set(AchievementKey + identifier, percentComplete.ToString("R", CultureInfo.InvariantCulture));
    }
    GameCenterManager.OnReportAchievementFinished(identifier);
  }

  public static void resetAchievements()
  {
    foreach (string id in service.Keys(AchievementKey))
    {
      service.Set(AchievementKey + id, "0");
    }
    GameCenterManager.OnResetAchievementsFinished();
  }

  public static void reportScore(long score, string leaderboardId)
  {
    Debug.Log("Game service: score " + score + " on " + leaderboardId);
    if (isPlayerAuthenticated() && score > Read(ScoreKey + leaderboardId))
    {
      service.Set(ScoreKey + leaderboardId, score.ToString(CultureInfo.InvariantCulture));
    }
  }

  static float Read(string key)
  {
    return float.Parse(service.Get(key, "0"), CultureInfo.InvariantCulture);
  }
}
