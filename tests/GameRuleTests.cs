using System.Collections.Generic;
using System.Linq;
using Levels;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules under the game: MapManager's combo search, win hole and overfill, GameplayManager's
/// queue and timer, ScoreManager's points, multiplier and bonuses; on level 8 as loaded.
/// </summary>
public class GameRuleTests
{
  static GameObject Place(int x, int y, int layer, EPieces shape)
  {
    return MapManager.Instance.CreatePiece(x, y, layer, shape, EPickups.None, x, y, false, true);
  }

  [Fact]
  public void CombosJoinSameShapesStackedOrFlushAndUserDropsTakeTheShadows()
  {
    using (Play.Loaded(8))
    {
      MapManager map = MapManager.Instance;
      Dictionary<int, PointRect> bounds = new Dictionary<int, PointRect>();
      GameObject below = Place(45, 45, 2, EPieces.O);
      GameObject above = Place(45, 45, 3, EPieces.O);
      Assert.Null(map.GetComboPieces(above, ref bounds, DropType.User));
      Assert.False(below.GetComponent<PieceBehaviour>().IsInCombo);

      GameObject flush = Place(47, 45, 3, EPieces.O);
      bounds.Clear();
      List<GameObject> combo = map.GetComboPieces(flush, ref bounds, DropType.User);
      Assert.Equal(3, combo.Count);
      Assert.Contains(below, combo);

      // A piece off by a cell is not flush.
      bounds.Clear();
      Assert.Null(map.GetComboPieces(Place(51, 46, 3, EPieces.O), ref bounds, DropType.User));

      // On a loaded stack, a user drop also takes the shadows beside it; gravity does not.
      bounds.Clear();
      combo = map.GetComboPieces(Place(30, 30, 2, EPieces.Z), ref bounds, DropType.Gravity);
      Assert.Equal(3, combo.Count);
      bounds.Clear();
      combo = map.GetComboPieces(Place(30, 30, 3, EPieces.Z), ref bounds, DropType.User);
      Assert.Equal(4, combo.Count(p => p.GetComponent<PieceBehaviour>().Shape == EPieces.Z));
      Assert.Equal(24, combo.Count(p => p.GetComponent<PieceBehaviour>().Shape == EPieces.Shadow));

      // The reward's blast takes the pieces of a five-cell box centred on it.
      GameUtility.BroadcastMessage(OnRequestPowerupEventHandler.EventName, new OnRequestPowerupEventHandler(null, EPickups.Explosion, new MapPoint(10, 10, 1)));
      Assert.True(map.GetPieceAtLocation(8, 8, 1).IsDying);
      Assert.True(map.GetPieceAtLocation(12, 12, 1).IsDying);
      Assert.False(map.GetPieceAtLocation(13, 10, 1).IsDying);
    }
  }

  [Fact]
  public void APieceLeftUnsupportedFallsThoughAnEarlierOneIsStillHeld()
  {
    using (Play play = Play.Loaded(8))
    {
      MapManager map = MapManager.Instance;
      GameObject cleared = Place(10, 10, 2, EPieces.O);
      Place(8, 10, 2, EPieces.O);
      // The first piece on the cleared one rests on the piece beside it too; the second does not.
      Place(9, 10, 3, EPieces.O);
      PieceBehaviour second = Place(11, 11, 3, EPieces.O).GetComponent<PieceBehaviour>();
      cleared.GetComponent<PieceBehaviour>().Kill(0f, DropType.User);
      play.Wait(1f);
      Assert.NotNull(map.GetPieceAtLocation(9, 10, 3));
      Assert.Equal(second, map.GetPieceAtLocation(11, 11, 2));
    }
  }

  [Fact]
  public void TheLevelIsWonByAHoleOfTheGoalSizeClearToTheCore()
  {
    using (Play.Loaded(8))
    {
      MapManager map = MapManager.Instance;
      for (int x = 40; x < 44; x++)
      {
        for (int y = 40; y < 43; y++)
        {
          map.GetPieceAtLocation(x, y, 0).Kill(100f, DropType.None);
          map.GetPieceAtLocation(x, y, 1).Kill(100f, DropType.None);
        }
      }
      Assert.False(map.CheckHasWonGame(new PointRect(40, 42, 40, 43)));

      // A dying piece counts as gone; a stable one anywhere in the column blocks.
      map.GetPieceAtLocation(40, 43, 1).Kill(100f, DropType.None);
      Assert.False(map.CheckHasWonGame(new PointRect(40, 43, 40, 43)));
      for (int x = 40; x < 44; x++)
      {
        map.GetPieceAtLocation(x, 43, 0).Kill(100f, DropType.None);
        map.GetPieceAtLocation(x, 43, 1).Kill(100f, DropType.None);
      }
      Assert.True(map.CheckHasWonGame(new PointRect(40, 43, 40, 43)));
      Assert.True(map.IsGameEnding);
    }
  }

  [Fact]
  public void StackingToTheTopLayerEndsTheLevel()
  {
    using (Play.Loaded(8))
    {
      MapManager map = MapManager.Instance;
      for (int layer = 2; layer < GlobalsManager.Instance.MaxLayers - 1; layer++)
      {
        Assert.NotNull(map.CommitPiece(45, 45, layer % 2 == 0 ? EPieces.O : EPieces.Z, DropType.Gravity, false, false));
      }
      Assert.False(map.IsGameEnding);
      Assert.Null(map.CommitPiece(45, 45, EPieces.O, DropType.Gravity, false, false));
      Assert.True(map.IsGameEnding);
    }
  }

  [Fact]
  public void TheQueueDrawsByWeightAndNeverThreeAlike()
  {
    using (Play.Loaded(8))
    {
      GameplayManager gameplay = GameplayManager.Instance;
      gameplay.ZShapeProbability = 0;
      gameplay.IShapeProbability = 3;
      gameplay.OShapeProbability = 1;
      List<EPieces> drawn = Enumerable.Range(0, 400).Select(i => gameplay.GetRandomPiece()).ToList();

      Assert.All(drawn, p => Assert.True(p == EPieces.I || p == EPieces.O));
      Assert.True(drawn.Count(p => p == EPieces.I) > drawn.Count(p => p == EPieces.O));
      Assert.True(drawn.Count(p => p == EPieces.O) > 0);
      for (int i = 2; i < drawn.Count; i++)
      {
        Assert.False(drawn[i] == drawn[i - 1] && drawn[i] == drawn[i - 2]);
      }

      // Equal weights draw alike, the first and last shapes of the table too.
      gameplay.IShapeProbability = 1;
      gameplay.ZShapeProbability = 1;
      List<EPieces> even = Enumerable.Range(0, 3000).Select(i => gameplay.GetRandomPiece()).ToList();
      Assert.All(new[] { EPieces.I, EPieces.O, EPieces.Z }, shape => Assert.InRange(even.Count(p => p == shape), 900, 1100));

      // One shape alone, whatever its weight, comes again and again.
      gameplay.IShapeProbability = 2;
      gameplay.OShapeProbability = 0;
      gameplay.ZShapeProbability = 0;
      Assert.True(System.Threading.Tasks.Task.Run(() => Enumerable.Range(0, 3).Select(i => gameplay.GetRandomPiece()).ToList()).Wait(2000));
    }
  }

  [Fact]
  public void ACombosTimeAwardIsCappedByTheStage()
  {
    using (Play play = Play.Loaded(8))
    {
      play.Begin();
      // A miss moves to the second stage, which holds at most 24 pieces.
      play.Do("drag 512 -384 512 -544");
      play.Do("doubletap 512 -384");
      play.Do("drag 512 -384 512 -224");
      play.Wait(6f);
      Assert.Equal(15, play.TimerPieces());
      // The combo's award, more than the nine pieces left, fills it to the cap and no further.
      play.Do("doubletap 512 -384");
      Assert.Equal(24, play.TimerPieces());
    }
  }

  [Fact]
  public void PointsGrowWithTheChainAndTheBonusesAddToTheScore()
  {
    using (Play play = Play.Loaded(8))
    {
      play.Begin();
      ScoreManager score = ScoreManager.Instance;
      OnAwardScoreEventHandler ten = new OnAwardScoreEventHandler(null, 10, DropType.Gravity, Vector3.zero);
      score.OnAwardScoreEvent(ten);
      score.OnAwardScoreEvent(ten);
      score.OnAwardScoreEvent(ten);
      Assert.Equal(500f + 500f + 1000f, score.TotalScore);
      Assert.Equal(3f, score.Multiplier);
      for (int i = 0; i < 10; i++)
      {
        score.OnAwardScoreEvent(ten);
      }
      Assert.Equal(score.MaxMultiplier, score.Multiplier);
      Assert.True(play.ShowsText(string.Format("{0:000000}", score.TotalScore)));

      // Chapter 2 is worth 500 x 2 for a perfect game, and each second under par 10.
      play.Wait(9.5f);
      Assert.Equal(1000, score.PerfectGameScore);
      Assert.Equal(10 * (180 - (int)score.TotalTime), score.ParTimeScore);
      Assert.Equal(score.TotalScore + 1000 + score.ParTimeScore, score.GameScore);

      score.OnImperfectGameEvent(new OnImperfectGameEventHandler(null));
      Assert.Equal(1f, score.Multiplier);
      Assert.Equal(0, score.PerfectGameScore);

      // The points curve is quadratic in the combo's size: with CoeffA 1, ten pieces add 100 more.
      float total = score.TotalScore;
      score.PointsQuadratic.CoeffA = 1f;
      score.OnAwardScoreEvent(ten);
      Assert.Equal(total + 600f, score.TotalScore);
    }
  }
}
