/*
 * Shared enums, delegates and an input-filter interface used across the game: screen IDs, drop and
 * camera event kinds, input modes, audio, score and game states, pickups, shadow types and sound
 * effects. Several enums give explicit numbers to some members so that related members fall into
 * numbered blocks. Members without a value count up from the member before them.
 */
using UnityEngine;

/// <summary>
/// Members without a value follow the one before: Credits is 101, Options 102, LevelGrid 1001 and
/// Badge 1002.
/// </summary>
[System.Serializable]
public enum ScreenIDs
{
  None = 0,

  Splash = 10,
  Title = 11,

  MainMenu = 100,
  Credits,
  Options,


  Loading = 1000,
  LevelGrid,
  Badge,

  LevelIntro = 2000
}

/// <summary>
/// None is the first member and so is 0, the default value of an unset DropType field.
/// </summary>
public enum DropType
{
  None,
  User,
  Magnet,
  Gravity,
  GravityChain,
  Explosion
}

public enum CameraEvent
{
  GameStart,
  GameUpdate
}

public enum InputModes
{
  NoInput,
  Menu,
  Gameplay,
  GameplayMenu
}

#region Game Specific Input
public enum InputType
{
  IPhone,
  IPad,
  Standalone
}

public enum AudioState
{
  Stopped,
  FadingIn,
  Playing,
  FadingOut
}

public enum ScoreEvent
{
  None,
  Trigger1,
  Trigger2
}

public enum GameState
{
  Initializing,
  Intro,
  Playing,
  Pausing,
  Ending
}

public delegate void TapEventHandler(Vector2 position);

public delegate void OnRotateEventHandler(Vector2 position);

public delegate void OnRotationFinishedEventHandler();

public delegate void OnRotateMomentumEventHandler();

public delegate void OnToolkitTapHandled();

public delegate void OnSwipeStartEventHandler();

public delegate void OnSwipeEndedEventHandler();

public delegate void OnSwipeUpdateEventHandler(Vector2 swipeDelta);

public delegate void GrabMoveEventHandler(Vector2 position);

public delegate void GrabPlaceEventHandler(Vector2 position);

public delegate void GrabPickupEventHandler(object sender, Vector2 position);

/// <summary>
/// An implementer reports whether it is Enabled, can be Reset, and receives each GenericTouch with
/// the elapsed deltaTime through Update, which returns a bool.
/// </summary>
public interface IInputFilter
{
  bool Enabled {get;}

  void Reset();

  bool Update(GenericTouch touch, float deltaTime);
}

public enum MagnetState
{
  Inactive,
  Moving
}

public enum HUDState
{
  Inactive,
  Gameplay,
  GameOver
}

public enum Pickups
{
  None,
  Magnet,
  Slow,
  Explosion,
  Fast
}

public enum ShadowType
{
  Normal,
  Magnet
}


public enum SfxGroup
{
  None,
  BlockDrop,
  BlockExplode,
  DragBlocked,
  BlockSingle
}

/// <summary>
/// ButtonDown starts at 1, so no member is 0. PieceQueueDrop = 2002 carries on straight after
/// ClockWarning (2001), and each other block starts at a round number such as 3100 or 4500.
/// </summary>
public enum Sfx
{
  //UI
  ButtonDown = 1,
  ButtonUp,
  ButtonLocked,

  LevelGridForward = 1000,
  LevelSelect,

  GearWarning = 2000,
  ClockWarning,

  PieceQueueDrop = 2002,
  PieceQueueDropAlt,
  ParTimeWarning,
  QueueWarning,

  //Block Effects
  BlockEMActivate = 2100,
  BlockEMDeactivate,
  BlockEMDrag,
  BlockEMDragBlocked,
  BlockEMDragFall,

  //Block Falling
  BlockDrop1 = 3100,
  BlockDrop2,
  BlockDrop3,
  BlockDrop4,
  BlockDrop5,
  BlockDrop6,

  BadBlockDrop1 = 3200,
  BadBlockDrop2,
  BadBlockDrop3,
  BadBlockDrop4,
  BadBlockDrop5,
  BadBlockDrop6,

  //block destruction
  BlockExplode1 = 4100,
  BlockExplode2,

  BlockComboSmall = 4500,
  BlockComboMedium,
  BlockComboLarge,
  BlockSingle,

  //Sphere Turns
  SphereTurn1 = 5100,
  SphereTurn2,
  SphereTurn3,
  SphereTurn4,
  SphereTurn5,

  WinGame = 10000,
  LooseGame = 11000,
}
#endregion
