/*
 * Defines the argument objects passed with messages through GameUtility. Each class derives from
 * MessageHandler, records the sending GameObject and any payload in readonly fields set only by
 * its constructor, and exposes a static EventName. That string is the method name that Unity's
 * SendMessage looks for on each receiver's components. For example, OnGameResetEvent and
 * OnLoadTutorialEvent match the handler methods in the tutorial classes and TutorialManager, which
 * each take the matching handler type as their one parameter.
 */
using UnityEngine;

/// <summary>
/// Base type of every message argument, and the type that GameUtility's send and broadcast methods
/// accept. Subclasses add only readonly payload fields and a name string.
/// </summary>
public class MessageHandler
{
  /// <summary>
  /// The object that raised the message. It is set once in the constructor and is not checked for
  /// null.
  /// </summary>
  public readonly GameObject Sender;

  public MessageHandler(GameObject sender)
  {
    this.Sender = sender;
  }

}

#region Piece Messages

/// <summary>
/// Carries the shape, the MapPoint position and the DropType of the piece that is reported as
/// killed.
/// </summary>
public class OnPieceKilledHandler : MessageHandler
{

  /// <summary>
  /// The string is static readonly rather than const, so each class holds its own copy. Renaming it
  /// without renaming the receivers' methods means SendMessage finds no method, and with
  /// DontRequireReceiver nothing is reported.
  /// </summary>
  public static readonly string EventName = @"OnPieceKilledEvent";

  /// <summary>
  /// The field is readonly, but the MapPoint it points to still has public X, Y and Z setters, so a
  /// receiver can change the shared object.
  /// </summary>
  public readonly MapPoint Position;
  public readonly Levels.EPieces Shape;
  public readonly DropType DropType;

  public OnPieceKilledHandler(GameObject sender, Levels.EPieces shape, MapPoint position, DropType dropType)
    : base(sender)
  {
    this.Position = position;
    this.Shape = shape;
    this.DropType = dropType;
  }
}

/// <summary>
/// Carries only the DropType, which tells user, magnet, gravity, chain and explosion drops apart.
/// </summary>
public class OnPieceDropEventHandler : MessageHandler
{

  public static readonly string EventName = @"OnPieceDropEvent";

  public readonly DropType DropType;

  public OnPieceDropEventHandler(GameObject sender, DropType dropType)
    : base(sender)
  {
    this.DropType = dropType;
  }

}

#endregion

#region Game Messages

/// <summary>
/// Like several handlers here, it carries no payload beyond Sender, so the message name alone is
/// the signal.
/// </summary>
public class OnGameStartHandler : MessageHandler
{

  public static readonly string EventName = @"OnGameStartEvent";

  public OnGameStartHandler(GameObject sender)
    : base(sender)
  {
  }
}

/// <summary>
/// Receivers include Tutorial6 and Tutorial7, whose OnGameResetEvent stops the running tutorial
/// coroutine and clears its box and text.
/// </summary>
public class OnGameResetEventHandler : MessageHandler
{
  public static readonly string EventName = @"OnGameResetEvent";

  public OnGameResetEventHandler(GameObject sender)
    : base(sender)
  {
  }
}

public class OnGameEndingEventHandler : MessageHandler
{
  public static readonly string EventName = @"OnGameEndingEvent";

  public OnGameEndingEventHandler(GameObject sender)
    : base(sender)
  {
  }
}

/// <summary>
/// Carries the GameWon flag and the Levels.LevelBase data for the level that ended.
/// </summary>
public class OnGameOverHandler : MessageHandler
{
  public static readonly string EventName = @"OnGameOverEvent";

  public readonly bool GameWon;
  public readonly Levels.LevelBase Data;

  public OnGameOverHandler(GameObject sender, bool gameWon, Levels.LevelBase data)
    : base(sender)
  {
    this.GameWon = gameWon;
    this.Data = data;
  }
}

/// <summary>
/// Carries only the GameWon flag, with no level data.
/// </summary>
public class OnGameOverStartEventHandler : MessageHandler
{
  public static readonly string EventName = @"OnGameOverStartEvent";

  public readonly bool GameWon;

  public OnGameOverStartEventHandler(GameObject sender, bool gameWon)
    : base(sender)
  {
    this.GameWon = gameWon;
  }
}

#endregion

#region Camera Messages
/// <summary>
/// EventType is a CameraEvent value, either GameStart or GameUpdate.
/// </summary>
public class OnCameraEventHandler : MessageHandler
{
  public static readonly string EventName = @"OnCameraEvent";
  public readonly CameraEvent EventType;

  public OnCameraEventHandler(GameObject sender, CameraEvent eventType)
    : base(sender)
  {
    EventType = eventType;
  }
}
#endregion

#region Input events

/// <summary>
/// Carries integer screen coordinates plus a Vector2 ScrollDelta. The lower-case field names are
/// kept as they are.
/// </summary>
public class OnInputRotateEventHandler : MessageHandler
{
  public static readonly string EventName = @"OnInputRotateEvent";

  public readonly int positionX;
  public readonly int positionY;
  public readonly Vector2 ScrollDelta;

  public OnInputRotateEventHandler(GameObject sender, int x, int y, Vector2 delta)
    : base(sender)
  {
    positionX = x;
    positionY = y;
    ScrollDelta = delta;
  }
}
#endregion

/// <summary>
/// Carries only integer coordinates, with no delta.
/// </summary>
public class OnInputCommitEventHandler : MessageHandler
{
  public static readonly string EventName = @"OnInputCommitEvent";

  public readonly int positionX;
  public readonly int positionY;

  public OnInputCommitEventHandler(GameObject sender, int x, int y)
    : base(sender)
  {
    positionX = x;
    positionY = y;
  }
}

public class OnInputInventoryEventHandler : MessageHandler
{
  public static readonly string EventName = @"OnInputInventoryEvent";

  public OnInputInventoryEventHandler(GameObject sender)
    : base(sender)
  {
  }
}

public class OnInputMagnetEventHandler : MessageHandler
{
  public static readonly string EventName = @"OnInputMagnetEvent";

  public OnInputMagnetEventHandler(GameObject sender)
    : base(sender)
  {
  }
}

#region Levels
public class OnLoadGameEventHandler : MessageHandler
{
  public static readonly string EventName = @"OnLoadGameEvent";

  public OnLoadGameEventHandler(GameObject sender)
    : base(sender)
  {
  }

}

/// <summary>
/// Level is an int number rather than a level object.
/// </summary>
public class OnLoadLevelEventHandler : MessageHandler
{

  public static readonly string EventName = @"OnLoadLevelEvent";

  public readonly int Level;

  public OnLoadLevelEventHandler(GameObject sender, int level)
    : base(sender)
  {
    this.Level = level;
  }
}

/// <summary>
/// TutorialManager's OnLoadTutorialEvent takes this handler. It destroys any current tutorial
/// object and then creates the one for Tutorial, unless Tutorial is None or already marked
/// complete.
/// </summary>
public class OnLoadTutorialEventHandler : MessageHandler
{

  public static readonly string EventName = @"OnLoadTutorialEvent";

  public readonly Levels.ETutorials Tutorial;

  public OnLoadTutorialEventHandler(GameObject sender, Levels.ETutorials tutorial)
    : base(sender)
  {
    this.Tutorial = tutorial;
  }

}

public class OnTutorialProceedEventHandler : MessageHandler
{

  public static readonly string EventName = @"OnTutorialProceedEvent";

  public OnTutorialProceedEventHandler(GameObject sender)
    : base(sender)
  {
  }

}
#endregion

public class OnPieceStartDyingEventHandler : MessageHandler
{

  public static readonly string EventName = @"OnPieceStartDyingEvent";

  public OnPieceStartDyingEventHandler(GameObject sender)
    : base(sender)
  {
  }
}

/// <summary>
/// Pairs a Levels.EPickups value with the MapPoint where it was requested.
/// </summary>
public class OnRequestPowerupEventHandler : MessageHandler
{
  public static readonly string EventName = @"OnRequestPowerupEvent";

  public readonly Levels.EPickups Pickup;
  public readonly MapPoint Position;

  public OnRequestPowerupEventHandler(GameObject sender, Levels.EPickups pickup, MapPoint position)
    : base(sender)
  {
    this.Pickup = pickup;
    this.Position = position;
  }
}

#region Events

public class OnShadowMatchedEventHandler : MessageHandler
{

  public static readonly string EventName = @"OnShadowMatchedEvent";

  public OnShadowMatchedEventHandler(GameObject sender)
    : base(sender)
  {
  }

}

public class OnNeighbourMatchedEventHandler : MessageHandler
{
  public static readonly string EventName = @"OnNeighbourMatchedEvent";

  public OnNeighbourMatchedEventHandler(GameObject sender)
    : base(sender)
  {
  }

}


public class OnPlacedPieceEventHandler : MessageHandler
{
  
  public static readonly string EventName = @"OnPlacedPieceEvent";

  public OnPlacedPieceEventHandler(GameObject sender)
    : base(sender)
  {
  }

}

public class OnKaboomEventHandler : MessageHandler
{

  public static readonly string EventName = @"OnKaboomEvent";

  public OnKaboomEventHandler(GameObject sender)
    : base(sender)
  {
  }
}

public class OnTimerStageLostEventHandler : MessageHandler
{

  public static readonly string EventName = @"OnTimerStageLostEvent";

  public OnTimerStageLostEventHandler(GameObject sender) : base(sender)
  {
  }
}

public class OnStartWarningEventHandler : MessageHandler
{

  public static readonly string EventName = @"OnStartWarningEvent";

  public OnStartWarningEventHandler(GameObject sender) : base(sender)
  {
  }
}

public class OnEndWarningEventHandler : MessageHandler
{

  public static readonly string EventName = @"OnEndWarningEvent";

  public OnEndWarningEventHandler(GameObject sender)
    : base(sender)
  {
  }
}

/// <summary>
/// Carries the Pause flag and an int Level, so one message type covers both pausing and resuming.
/// </summary>
public class OnRequestPauseEventHandler : MessageHandler
{

  public static readonly string EventName = @"OnRequestPauseEvent";

  public readonly bool Pause;
  public readonly int Level;

  public OnRequestPauseEventHandler(GameObject sender, bool pause, int level)
    : base(sender)
  {
    this.Pause = pause;
    this.Level = level;
  }
}

/// <summary>
/// Position is a Vector3 rather than a MapPoint. Type records the DropType that earned the Points.
/// </summary>
public class OnAwardScoreEventHandler : MessageHandler
{

  public static readonly string EventName = @"OnAwardScoreEvent";

  public readonly int Points;
  public readonly DropType Type;
  public readonly Vector3 Position;

  public OnAwardScoreEventHandler(GameObject sender, int points, DropType dropType, Vector3 position)
    : base(sender)
  {
    this.Points = points;
    this.Type = dropType;
    this.Position = position;
  }

}

public class OnStartTimerEventHandler : MessageHandler
{

  public static readonly string EventName = @"OnStartTimerEvent";

  public OnStartTimerEventHandler(GameObject sender)
    : base(sender)
  {
  }
}

public class OnStopTimerEventHandler : MessageHandler
{
  public static readonly string EventName = @"OnStopTimerEvent";

  public OnStopTimerEventHandler(GameObject sender)
    : base(sender)
  {
  }

}

public class OnImperfectGameEventHandler : MessageHandler {
  public static readonly string EventName = @"OnImperfectGameEvent";

  public OnImperfectGameEventHandler(GameObject sender)
    : base(sender) {
  }
}

public class OnPickupAwardedEventHandler : MessageHandler
{

  public static readonly string EventName = @"OnPickupAwardedEvent";

  public OnPickupAwardedEventHandler(GameObject sender)
    : base(sender)
  {
  }
}


/// <summary>
/// ScoreEvent is None, Trigger1 or Trigger2, as defined in Shared.cs.
/// </summary>
public class OnScoreEventHandler : MessageHandler
{

  public static readonly string EventName = @"OnScoreEvent";

  public readonly ScoreEvent ScoreEvent;

  public OnScoreEventHandler(GameObject sender, ScoreEvent scoreEvent) : base(sender)
  {
    this.ScoreEvent = scoreEvent;
  }

}

public class OnStartHighComboEventHandler : MessageHandler
{

  public static readonly string EventName = @"OnStartHighComboEvent";

  public OnStartHighComboEventHandler(GameObject sender) : base(sender)
  {
  }

}

/// <summary>
/// Expired separates a combo that ran out from one that ended in some other way.
/// </summary>
public class OnEndHighComboEventHandler : MessageHandler
{

  public static readonly string EventName = @"OnEndHighComboEvent";

  public readonly bool Expired;

  public OnEndHighComboEventHandler(GameObject sender, bool expired) : base(sender)
  {
    this.Expired = expired;
  }

}

#endregion

public class OnPlayerAuthenticatedEventHandler : MessageHandler
{

  public static readonly string EventName = @"OnPlayerAuthenticatedEvent";

  public OnPlayerAuthenticatedEventHandler(GameObject sender)
    : base(sender)
  {
  }
}
