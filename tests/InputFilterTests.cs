using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The input filters' rules: tap counting and timing, swipe start, update and end, and the smooth
/// scroller's drag, momentum and stop.
/// </summary>
public class InputFilterTests
{
  static GenericTouch Touch(TouchPhase phase, float x, float deltaX)
  {
    return new GenericTouch { phase = phase, position = new Vector2(x, 0f), deltaPosition = new Vector2(deltaX, 0f) };
  }

  static void Feed(IInputFilter filter, int idleFrames, params GenericTouch[] touches)
  {
    foreach (GenericTouch touch in touches)
    {
      filter.Update(touch, Host.FrameTime);
    }
    for (int i = 0; i < idleFrames; i++)
    {
      filter.Update(null, Host.FrameTime);
    }
  }

  [Fact]
  public void TapsAreCountedWithinTheirTimeAndDistance()
  {
    TapFilter tap = new TapFilter();
    List<string> heard = new List<string>();
    tap.SingleTap += p => heard.Add("single");
    tap.DoubleTap += p => heard.Add("double");
    tap.TripleTap += p => heard.Add("triple");
    tap.Enabled = true;

    // Right after it is enabled a press does not start a tap.
    Feed(tap, 10, Touch(TouchPhase.Began, 0, 0), Touch(TouchPhase.Ended, 0, 0));
    Assert.Empty(heard);

    // After a sequence is dispatched the next press waits for the reset timeout again.
    GenericTouch down = Touch(TouchPhase.Began, 0, 0), up = Touch(TouchPhase.Ended, 0, 0);
    Feed(tap, 15, down, up);
    Feed(tap, 15, down, up, down, up);
    Feed(tap, 15, down, up, down, up, down, up);
    Assert.Equal(new[] { "single", "double", "triple" }, heard);

    // A press held too long, or moved too far, is not a tap.
    heard.Clear();
    GenericTouch hold = Touch(TouchPhase.Stationary, 0, 0);
    Feed(tap, 10, down, hold, hold, hold, hold, hold, hold, up);
    Feed(tap, 10, down, Touch(TouchPhase.Moved, 30, 30), up);
    Assert.Empty(heard);
  }

  [Fact]
  public void ASwipeStartsPastItsDistanceAndReportsTheWholeMove()
  {
    SwipeFilter swipe = new SwipeFilter();
    List<string> heard = new List<string>();
    swipe.SwipeStarted += () => heard.Add("start");
    swipe.SwipeUpdate += d => heard.Add("update " + d.x);
    swipe.SwipeEnded += () => heard.Add("end");
    swipe.Enabled = true;

    Feed(swipe, 0, Touch(TouchPhase.Began, 100, 0), Touch(TouchPhase.Moved, 105, 5), Touch(TouchPhase.Ended, 105, 0));
    Assert.Empty(heard);

    Feed(swipe, 0, Touch(TouchPhase.Began, 100, 0), Touch(TouchPhase.Moved, 70, -30), Touch(TouchPhase.Moved, 50, -20), Touch(TouchPhase.Ended, 50, 0));
    Assert.Equal(new[] { "start", "update -30", "update -50", "end" }, heard);
  }

  [Fact]
  public void TheScrollerTurnsByCellsCarriesOnAfterReleaseAndStopsOnAHit()
  {
    SmoothScrollFilter scroller = new SmoothScrollFilter();
    float turned = 0f;
    int momentum = 0, finished = 0;
    scroller.Rotate += d => turned += d.x;
    scroller.RotateMomentum += () => momentum++;
    scroller.RotationFinished += () => finished++;
    scroller.Enabled = true;

    Feed(scroller, 0, Touch(TouchPhase.Began, 0, 0), Touch(TouchPhase.Moved, 20, 20), Touch(TouchPhase.Moved, 40, 20));
    Assert.Equal(1f, turned, 3);
    Feed(scroller, 60, Touch(TouchPhase.Ended, 40, 0));
    Assert.True(turned > 1.5f);
    Assert.True(momentum > 0);
    Assert.Equal(1, finished);

    // A release after holding still, or a hit while coasting, ends it at once.
    momentum = 0;
    Feed(scroller, 5, Touch(TouchPhase.Began, 0, 0), Touch(TouchPhase.Moved, 20, 20), Touch(TouchPhase.Stationary, 20, 0), Touch(TouchPhase.Ended, 20, 0));
    Assert.Equal(0, momentum);
    Assert.Equal(2, finished);
    Feed(scroller, 0, Touch(TouchPhase.Began, 0, 0), Touch(TouchPhase.Moved, 20, 20), Touch(TouchPhase.Ended, 20, 0));
    scroller.Hit = true;
    Feed(scroller, 5);
    Assert.Equal(3, finished);
    Assert.Equal(0, momentum);
  }
}
