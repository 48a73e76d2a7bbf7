using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Levels;
using UnityEngine;

/// <summary>
/// Writes the level files Levels/Level1Data .. Levels/Level49Data that MapManager reads: serialized
/// LevelBase objects. Every level is built so that it can be won: stacks of the level's one queue
/// shape run through all layers from the cursor's start cell, and a drop on each clears the stack
/// with the shadows around it, which together leave a hole of the goal size down to the core. The
/// top layer also holds a bridge of another shape over the first stack's shadows, which falls when
/// they clear, a blocker that stops the magnet two cells west, and a spare piece of the queue shape
/// that the magnet can be slid beside.
/// Run: dotnet run --project LevelWriter -- 001_part/Resources/Levels
/// </summary>
public static class Program
{
  const int Units = 60;
  const int Start = Units / 2;

  static readonly EPieces[] Shapes = { EPieces.O, EPieces.I, EPieces.I2, EPieces.L, EPieces.L2, EPieces.T2, EPieces.T3, EPieces.Z, EPieces.Z2 };

  static MapManager map;

  public static int Main(string[] args)
  {
    string folder = args.Length > 0 ? args[0] : "Levels";
    Directory.CreateDirectory(folder);
    Host.Reset(Path.Combine(Path.GetTempPath(), "level-writer"), folder, 1);
    new GameObject("Globals").AddComponent<GlobalsManager>().UnitsPerAxis = Units;
    map = new GameObject("Map").AddComponent<MapManager>();

    for (int number = 1; number <= 49; number++)
    {
      LevelBase level = Design(number);
      using (FileStream file = File.Create(Path.Combine(folder, "Level" + number + "Data.bytes")))
      {
        new BinaryFormatter().Serialize(file, level);
      }
      Console.WriteLine("Level {0}: {1} {2}x{2}, {3} layers, {4} stacks", number, level.LevelName, level.MinWidthToWin, level.Layers.Length, level.Layers[0].Pieces.Length);
    }
    return 0;
  }

  static HashSet<(int, int)> Cells(EPieces shape, int x, int y)
  {
    return new HashSet<(int, int)>(map.GetMapPointsForPieceAtLocation(shape, x, y).Select(p => (p.rawX, p.rawY)));
  }

  static HashSet<(int, int)> Around(HashSet<(int, int)> cells)
  {
    HashSet<(int, int)> around = new HashSet<(int, int)>();
    foreach ((int x, int y) in cells)
    {
      for (int dx = -1; dx <= 1; dx++)
      {
        for (int dy = -1; dy <= 1; dy++)
        {
          around.Add((x + dx, y + dy));
        }
      }
    }
    return around;
  }

  class Layout
  {
    public List<(int, int)> Stacks = new List<(int, int)>();
    public List<(EPieces, int, int)> Top = new List<(EPieces, int, int)>();
  }

  /// <summary>
  /// The first grid of stacks, fewest first, that with its extra pieces leaves a goal-sized hole.
  /// </summary>
  static Layout Plan(EPieces shape, int goal)
  {
    HashSet<(int, int)> home = Cells(shape, Start, Start);
    int width = home.Max(c => c.Item1) - home.Min(c => c.Item1) + 1;
    int height = home.Max(c => c.Item2) - home.Min(c => c.Item2) + 1;
    EPieces other = shape == EPieces.I2 ? EPieces.I : EPieces.I2;
    for (int count = 1; count <= 6; count++)
    {
      for (int sx = width + 2; sx >= width; sx--)
      {
        for (int sy = height + 2; sy >= height; sy--)
        {
          Layout layout = new Layout();
          for (int i = 0; i < count; i++)
          {
            for (int j = 0; j < count; j++)
            {
              layout.Stacks.Add((Start + i * sx, Start + j * sy));
            }
          }
          if (Complete(layout, shape, other, home, goal, true) || Complete(layout, shape, other, home, goal, false))
          {
            return layout;
          }
        }
      }
    }
    throw new InvalidOperationException("No layout for " + shape + " " + goal);
  }

  static bool Complete(Layout layout, EPieces shape, EPieces other, HashSet<(int, int)> home, int goal, bool withBridge)
  {
    HashSet<(int, int)> taken = new HashSet<(int, int)>();
    HashSet<(int, int)> cleared = new HashSet<(int, int)>();
    foreach ((int x, int y) in layout.Stacks)
    {
      HashSet<(int, int)> cells = Cells(shape, x, y);
      if (cells.Overlaps(taken))
      {
        return false;
      }
      taken.UnionWith(cells);
      cleared.UnionWith(Around(cells));
    }
    HashSet<(int, int)> homeRing = Around(home);
    homeRing.ExceptWith(home);
    int minX = home.Min(c => c.Item1), minY = home.Min(c => c.Item2);

    // The bridge lies on the first stack's shadows only, the row north of it.
    (int, int)? bridge = null;
    for (int x = minX - 1; x <= home.Max(c => c.Item1) + 1 && bridge == null && withBridge; x++)
    {
      HashSet<(int, int)> cells = Cells(other, x, minY - 1);
      if (cells.IsSubsetOf(homeRing) && !cells.Overlaps(taken))
      {
        bridge = (x, minY - 1);
      }
    }
    // The blocker stands west of the shadows, across a row of the first stack's west column.
    int row = home.Where(c => c.Item1 == minX).Min(c => c.Item2);
    (EPieces, int, int) blocker = shape == EPieces.I ? (EPieces.O, minX - 3, row) : (EPieces.I, minX - 2, row);
    HashSet<(int, int)> blockerCells = Cells(blocker.Item1, blocker.Item2, blocker.Item3);
    // The spare lies one cell east of the flush place beside the first stack, unless a stack is
    // there to slide beside.
    int flush = map.GetBoundaryPointsForPieceAtLocation(shape, Start, Start).Where(p => p.rawY == Start).Max(p => p.rawX);
    HashSet<(int, int)> spare = Cells(shape, flush + 1, Start);
    bool spareFits = !spare.Overlaps(taken);
    if (!spareFits)
    {
      spare.Clear();
    }
    if ((withBridge && bridge == null) || blockerCells.Overlaps(taken) || blockerCells.Overlaps(spare))
    {
      return false;
    }
    HashSet<(int, int)> bridgeCells = withBridge ? Cells(other, bridge.Value.Item1, bridge.Value.Item2) : new HashSet<(int, int)>();
    if (bridgeCells.Overlaps(spare))
    {
      return false;
    }
    // A hole of the goal size inside what the drops clear, away from every extra piece.
    foreach ((int x0, int y0) in cleared)
    {
      bool hole = true;
      for (int x = x0; x < x0 + goal && hole; x++)
      {
        for (int y = y0; y < y0 + goal && hole; y++)
        {
          hole = cleared.Contains((x, y)) && !bridgeCells.Contains((x, y)) && !spare.Contains((x, y)) && !blockerCells.Contains((x, y));
        }
      }
      if (hole)
      {
        if (withBridge)
        {
          layout.Top.Add((other, bridge.Value.Item1, bridge.Value.Item2));
        }
        layout.Top.Add(blocker);
        if (spareFits)
        {
          layout.Top.Add((shape, flush + 1, Start));
        }
        return true;
      }
    }
    return false;
  }

  static LevelPiece Piece(EPieces shape, int x, int y)
  {
    // MapManager flips level coordinates into map cells: cell = Units - 1 - coordinate.
    return new LevelPiece { Piece = shape, X = Units - 1 - x, Y = Units - 1 - y };
  }

  static LevelBase Design(int number)
  {
    int tier = (number - 1) / 7;
    EPieces shape = Shapes[(number - 1) % Shapes.Length];
    int goal = Math.Min(8, 3 + tier);
    int layers = 2 + tier / 3;
    Layout layout = Plan(shape, goal);
    // Tutorial 1 asks for a turn onto the stack, so level 1's pieces lie three cells east of the
    // cursor's start cell.
    int east = number == 1 ? 3 : 0;

    LevelBase level = new LevelBase
    {
      LevelName = "Level " + number,
      LevelNumber = number,
      LastLevel = number == 49,
      LevelTutorial = number <= 7 ? (ETutorials)number : ETutorials.None,
      MinWidthToWin = goal,
      MinHeightToWin = goal,
      ParScore = 2000 + 500 * tier,
      Trigger1Score = 1000,
      Trigger2Score = 3000,
      DropTime = new TimeSpan(0, 0, 15 - tier),
      Layers = new LevelLayer[layers]
    };
    for (int l = 0; l < layers; l++)
    {
      List<LevelPiece> pieces = layout.Stacks.Select(s => Piece(shape, s.Item1 + east, s.Item2)).ToList();
      if (l == layers - 1)
      {
        pieces.AddRange(layout.Top.Select(t => Piece(t.Item1, t.Item2 + east, t.Item3)));
      }
      level.Layers[l] = new LevelLayer { Pieces = pieces.ToArray() };
    }

    // The queue draws the level's shape only, and the pool is sized for every piece.
    Dictionary<EPieces, int> counts = level.Layers.SelectMany(l => l.Pieces).GroupBy(p => p.Piece).ToDictionary(g => g.Key, g => g.Count());
    int Count(EPieces s) { int c; return counts.TryGetValue(s, out c) ? c : 0; }
    level.IShapeCount = Count(EPieces.I);
    level.I2ShapeCount = Count(EPieces.I2);
    level.LShapeCount = Count(EPieces.L);
    level.L2ShapeCount = Count(EPieces.L2);
    level.T2ShapeCount = Count(EPieces.T2);
    level.T3ShapeCount = Count(EPieces.T3);
    level.OShapeCount = Count(EPieces.O);
    level.ZShapeCount = Count(EPieces.Z);
    level.Z2ShapeCount = Count(EPieces.Z2);
    switch (shape)
    {
      case EPieces.I: level.IShapeProbability = 1; break;
      case EPieces.I2: level.I2ShapeProbability = 1; break;
      case EPieces.L: level.LShapeProbability = 1; break;
      case EPieces.L2: level.L2ShapeProbability = 1; break;
      case EPieces.T2: level.T2ShapeProbability = 1; break;
      case EPieces.T3: level.T3ShapeProbability = 1; break;
      case EPieces.O: level.OShapeProbability = 1; break;
      case EPieces.Z: level.ZShapeProbability = 1; break;
      case EPieces.Z2: level.Z2ShapeProbability = 1; break;
    }
    return level;
  }
}
