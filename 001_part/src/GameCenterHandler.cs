/*
 * Drives Game Center sign-in through a single persistent instance. AuthenticatePlayer starts a
 * request only when Game Center is available, nobody is signed in and no request is outstanding.
 * The IsAuthenticationPending flag stays set until the success or failure callback clears it. On
 * success it asks the binding for achievement metadata, completion banners and the achievement
 * list, then broadcasts an OnPlayerAuthenticated message to other listeners. The remaining
 * callbacks only log.
 */
using System.Collections.Generic;

using UnityEngine;

public class GameCenterHandler : MonoBehaviour
{
  public bool IsAuthenticationPending { get; private set; }
  /// <summary>
  /// Asks the binding on every read; nothing here caches the value.
  /// </summary>
  public bool IsPlayerAuthenticated { get { return GameCenterBinding.isPlayerAuthenticated(); } }
  public static GameCenterHandler _Instance = null;
  public static GameCenterHandler Instance
  {
    get
    {
      return GameCenterHandler._Instance;
    }
  }

  void Awake()
  {
      if( _Instance != null && _Instance != this)
      {
          GameObject.Destroy(gameObject);
      }
      else if(_Instance == null)
      {
          _Instance = this;
          DontDestroyOnLoad(gameObject);
          // Only the kept instance resets the flag; a destroyed duplicate never reaches this
          // branch.
          IsAuthenticationPending = false;
      }
  }
  
  private void OnEnable()
  {
    // Subscribed in OnEnable and removed in OnDisable, so a disabled handler misses callbacks,
    // including the one that would clear IsAuthenticationPending.
    GameCenterManager.loadPlayerDataFailed += LoadPlayerDataFailed;
    GameCenterManager.playerDataLoaded += PlayerDataLoaded;
    GameCenterManager.playerAuthenticated += PlayerAuthenticated;
    GameCenterManager.playerFailedToAuthenticate += PlayerFailedToAuthenticate;
    GameCenterManager.playerLoggedOut += PlayerLoggedOut;
  }
  
  private void OnDisable()
  {
    GameCenterManager.loadPlayerDataFailed -= LoadPlayerDataFailed;
    GameCenterManager.playerDataLoaded -= PlayerDataLoaded;
    GameCenterManager.playerAuthenticated -= PlayerAuthenticated;
    GameCenterManager.playerFailedToAuthenticate -= PlayerFailedToAuthenticate;
    GameCenterManager.playerLoggedOut -= PlayerLoggedOut;
  }
  
  public void AuthenticatePlayer()
  {
    Debug.Log("GameCenter Status => Authenticating player, IsGameCenterAvailable: " + GameCenterBinding.isGameCenterAvailable());
    if(GameCenterBinding.isGameCenterAvailable()
      && !this.IsPlayerAuthenticated && !this.IsAuthenticationPending)
    {
      // Set before the call, so a second AuthenticatePlayer made before any callback arrives
      // returns without sending a duplicate request.
      this.IsAuthenticationPending = true;
      GameCenterBinding.authenticateLocalPlayer();
    }
  }

  private void PlayerAuthenticated()
  {
    this.IsAuthenticationPending = false;
    
    Debug.Log("GameCenter Status => Player is authenticated");

    GameCenterBinding.retrieveAchievementMetadata();
    GameCenterBinding.showCompletionBannerForAchievements();
    GameCenterBinding.getAchievements();
    GameUtility.BroadcastMessage(OnPlayerAuthenticatedEventHandler.EventName, new OnPlayerAuthenticatedEventHandler(this.gameObject));
  }
  
  private void PlayerFailedToAuthenticate(string error)
  {
    this.IsAuthenticationPending = false;
    Debug.Log("GameCenter Status => Player could not authenticate: " + error);
  }
  
  private void PlayerLoggedOut()
  {
    Debug.Log("GameCenter Status => Player logged out");
  }

  private void PlayerDataLoaded(List<GameCenterPlayer> players)
  {
    Debug.Log("GameCenter Status => Player data is loaded");
  }
  
  private void LoadPlayerDataFailed(string error)
  {
    Debug.Log("GameCenter Status => Could not load player data: " + error);
  }
}
