/*
 * Checks the saved-progress strings and the numbering helpers against small worked cases, each
 * test but the theory inside Play.Bare so the engine and data folder start clean.
 */
using Levels;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the saved progress rests on: GlobalsManager's level strings, MapPoint's wrapping and
/// LevelBase's numbering.
/// </summary>
public class SavedProgressTests
{
  /// <summary>
  /// Builds a new GlobalsManager on its own GameObject, so it must be called inside Play.Bare.
  /// </summary>
  static GlobalsManager Globals()
  {
    return new GameObject("Globals").AddComponent<GlobalsManager>();
  }

  [Fact]
  public void StarsAndCompletedLevelsAreOneCharacterPerLevel()
  {
    using (Play.Bare())
    {
      GlobalsManager globals = Globals();
      Assert.False(globals.GetLevelHasStar(3));
      Assert.Equal(new string('0', 50), globals.LevelStars);

      globals.SetLevelHasStar(3, true);
      globals.SetLevelComplete(1, true);

      // Level n is character n-1: the star for level 3 sets the third character, and completing
      // level 1 leaves the star string unchanged.
      Assert.Equal("001" + new string('0', 47), globals.LevelStars);
      Assert.True(globals.GetLevelHasStar(3));
      Assert.True(globals.GetLevelComplete(1));
      Assert.False(globals.GetLevelComplete(2));
      // A level at or past the string's length reads false.
      Assert.False(globals.GetLevelHasStar(50));
    }
  }

  [Fact]
  public void TierStarsCountTheSevenLevelsOfTheLevelsTier()
  {
    using (Play.Bare())
    {
      GlobalsManager globals = Globals();
      globals.SetLevelHasStar(7, true);
      globals.SetLevelHasStar(8, true);
      globals.SetLevelHasStar(14, true);
      globals.SetLevelHasStar(15, true);

      // Level 10 falls in the tier of levels 8 to 14, whose stars are 8 and 14; level 1 falls in
      // levels 1 to 7, which holds only 7, so 15 counts for neither.
      Assert.Equal(2, globals.GetTierStars(10));
      Assert.Equal(1, globals.GetTierStars(1));
    }
  }

  [Fact]
  public void NextLevelIsTheFirstOpenLevelFromTwentyOneOn()
  {
    using (Play.Bare())
    {
      GlobalsManager globals = Globals();
      Assert.Equal(21, globals.NextLevel);
      for (int level = 1; level <= 23; level++)
      {
        globals.SetLevelComplete(level, true);
      }
      Assert.Equal(24, globals.NextLevel);
    }
  }

  [Fact]
  public void MapPointsWrapAroundTheSphere()
  {
    using (Play.Bare())
    {
      Globals().UnitsPerAxis = 60;
      // With 60 units per axis, x = -1 wraps to 59 and y = 61 to 1.
      MapPoint p = new MapPoint(-1, 61, 2);

      Assert.Equal(59, p.X);
      Assert.Equal(1, p.Y);
      Assert.True(p.Equals(new MapPoint(59, 1)));
    }
  }

  [Theory]
  [InlineData(7, 0, 6)]
  [InlineData(8, 1, 0)]
  public void LevelsAreNumberedInTiersOfSeven(int number, int tier, int level)
  {
    LevelBase data = new LevelBase { LevelNumber = number };
    Assert.Equal(tier, data.GetTier());
    Assert.Equal(level, data.GetLevel());
  }
}
