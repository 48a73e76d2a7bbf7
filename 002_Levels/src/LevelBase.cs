/*
 * Serializable data types describing one level: shape weights and counts, pickup and cascade
 * chances, minimum win size, score and time targets, the tutorial to show, and layers of placed
 * pieces. LevelBase holds the settings plus an array of LevelLayer. Each LevelLayer holds
 * LevelPiece entries that give a grid position, a piece kind and a pickup. The enums give extra
 * names to existing values, so an alias compares equal to its base member.
 */
using System;

namespace Levels
{
	[System.Serializable]
	public class LevelBase
	{
		public int IShapeProbability = 0;
		public int I2ShapeProbability = 0;
		public int LShapeProbability = 0;
		public int L2ShapeProbability = 0;
		public int T2ShapeProbability = 0;
		public int T3ShapeProbability = 0;
		public int OShapeProbability = 0;
		public int ZShapeProbability = 0;
		public int Z2ShapeProbability = 0;
		
		public int IShapeCount = 0;
		public int I2ShapeCount = 0;
		public int LShapeCount = 0;
		public int L2ShapeCount = 0;
		public int T2ShapeCount = 0;
		public int T3ShapeCount = 0;
		public int OShapeCount = 0;
		public int ZShapeCount = 0;
		public int Z2ShapeCount = 0;
		
		public float MagnetProbability = 0.01f;
		public float SmallExposionProbability = 0.01f;
		public float LargeExplosionProbability = 0.01f;
		public float TsunamiProbability = 0.01f;
		
		public int MinWidthToWin = 3;
		public int MinHeightToWin = 3;
		
		public string LevelName = "Level Name";
		public int LevelNumber = 0;
		
		public bool LastLevel = false;
	
		public int Trigger1Score = 500;
		public int Trigger2Score = 500;
		
		public int ParScore = 10000;
		
		public float CascadeProbability = 0.00f;
		public float CascaseDropProbability = 0.00f;
		
		public float TimerTimeout = 1;
		
		public int TimerGainA = 0;
		public int TimerGainB = 0;
		public int TimerGainC = 6;
		
		/// <summary>
		/// Defaults to three minutes, while DropTime below defaults to ten seconds.
		/// </summary>
		public TimeSpan ParTime = new TimeSpan (0,3,0);
		
		public TimeSpan DropTime = new TimeSpan (0,0,10);
		
		public ETutorials LevelTutorial = ETutorials.None;
		
		/// <summary>
		/// The array starts with one null slot, so a layer must be assigned before its Pieces are
		/// read.
		/// </summary>
		public LevelLayer[] Layers = new LevelLayer[1];
		
		public int GetTier()
		{
			// Groups levels in sevens counting from 1, so LevelNumber 8 gives (8-1)/7 = 1. Integer
			// division truncates toward zero, so the default LevelNumber 0 also gives tier 0.
			return (LevelNumber-1)/7;
		}
		
		public int GetLevel()
		{
			// Gives the position within the tier, 0 to 6 for LevelNumber 1 and up; LevelNumber 8
			// gives 7 % 7 = 0, but the default 0 gives -1.
			return (LevelNumber-1) % 7;
		}
	}
	
	[System.Serializable]
	public class LevelLayer
	{
		public LevelPiece[] Pieces = new LevelPiece[1];
		public bool ApplyOffset = false;
		
		public int MinX = 0;
		public int MinY = 0;
		public int MaxX = 0;
		public int MaxY = 0;
	}
	
	[System.Serializable]
	public enum EPieces
	{
		N = 0,
		/// <summary>
		/// The values count up from N = 0, from S = 1 through Z2 = 12, then Rust = 13. NumElements
		/// = 14 is the number of kinds listed before the aliases.
		/// </summary>
		S, I, I2, T, T2, T3, T4, L, L2, O, Z, Z2,
		Rust,
		NumElements,
		None = N, Shadow = S, St = S,
		I_Shape = I, I2_Shape = I2, T_Shape = T, T2_Shape = T2, T3_Shape = T3, Q_Shape = T4,
		L_Shape = L, L2_Shape = L2, O_Shape = O, Z_Shape = Z, Z2_Shape = Z2
	} 
	
	[System.Serializable]
	public enum EPickups
	{
		None = 0,
		Fast = 1,
		Slow = 2,
		Explosion = 3,
		EM = 4,
		/// <summary>
		/// RustBomb shares the value 3 with Explosion, so the two are one pickup.
		/// </summary>
		RustBomb = Explosion
	}
	
	[System.Serializable] 
	public enum ETutorials
	{
		None = 0,
		Tutorial1,
		Tutorial2,
		Tutorial3,
		Tutorial4,
		Tutorial5,
		Tutorial6,
		Tutorial7,
		/// <summary>
		/// The tutorials that MapManager lets go on at the end of the level instead of ending it:
		/// the first waits for a win, the fifth for the loss it shows.
		/// </summary>
		MemoryMatch = Tutorial1,
		Ending = Tutorial5,
		TutorialResize = Tutorial1, TutorialMove = Tutorial2, TutorialCombo = Tutorial3, TutorialSpherical = Tutorial4,
		TutorialParTime = Tutorial5, TutorialFrozen = Tutorial6, TutorialMultiblock = Tutorial7
	}
	
	[System.Serializable]
	public class LevelPiece
	{
		public int X;
		public int Y;
		public EPieces Piece;
		public EPickups Pickup;
	}
}
