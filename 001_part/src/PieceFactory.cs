/*
 * Keeps a pool of inactive piece objects so that gameplay reuses them instead of creating and
 * destroying them each time. One list per shape is filled with deactivated prefab copies. The St
 * list is filled once at startup, and the other shapes are filled per level in InitializeLevel.
 * CreatePiece takes an object from a list and activates it under the level's transform, and
 * DestroyPiece resets it and puts it back. UnloadLevel destroys the per-level objects and reports
 * if fewer objects are pooled than at initialization.
 */
using UnityEngine;
using System.Collections.Generic;
using Levels;

public class PieceFactory : MonoBehaviour {

	public GameObject IShape;
	public GameObject I2Shape;
	public GameObject LShape;
	public GameObject L2Shape;
	public GameObject T2Shape;
	public GameObject T3Shape;
	public GameObject OShape;
	public GameObject ZShape;
	public GameObject Z2Shape;
	public GameObject SShape;

	/// <summary>
	/// Indexed by GetShapeIndex; each list holds only inactive pieces parented under
	/// cachedTransform.
	/// </summary>
	private List<GameObject>[] CachedPieces;
	private Transform cachedTransform;
	private Transform baseTransform;

	/// <summary>
	/// Total pooled count recorded right after InitializeLevel fills the caches, used by
	/// UnloadLevel to detect pieces never returned.
	/// </summary>
	private int Capacity;
	
	public static PieceFactory Instance { get; private set; }

	private int CacheBufferSize = 10;
	private int SinglePieceCacheSize = 1000;

	/////////////////////////////////////////////////////////////////////
	// Private methods

	private int NumberOfPieceTypes = 12;	// If something goes wrong upon adding new piece types, check this value first

	private void Awake() {
		useGUILayout = false;
		
		// A second instance destroys itself, so only the first factory and its pool survive.
		if (Instance != null && Instance != this) {
			Debug.LogWarning("Attempting to create GameplayManager when an instance already exists!");
			Destroy(gameObject);
			return;
		}
		
		if (Instance == null) {
			Instance = this;
			DontDestroyOnLoad(gameObject);
			
			cachedTransform = gameObject.transform;

			CachedPieces = new List<GameObject> [NumberOfPieceTypes];

			// Initialize the lists before using them
			for (int i = 0; i < NumberOfPieceTypes; i++) {
				CachedPieces[i] = new List<GameObject>(2000);
			}

			// The St pool is built once here, 1000 + 10 buffer = 1010 objects, and it persists
			// across levels because UnloadLevel skips index 0.
			CreateCache(EPieces.St, SinglePieceCacheSize);
		}
	}

	private void OnDestroy() {
		if (Instance == this) {
			Instance = null;
		}
	}

	public void InitializeLevel(LevelBase data, Transform xform) {
		baseTransform = xform;

		CreateCache(EPieces.I, data.IShapeCount);
		CreateCache(EPieces.I2, data.I2ShapeCount);
		CreateCache(EPieces.L, data.LShapeCount);
		CreateCache(EPieces.L2, data.L2ShapeCount);
		CreateCache(EPieces.T2, data.T2ShapeCount);
		CreateCache(EPieces.T3, data.T3ShapeCount);
		CreateCache(EPieces.O, data.OShapeCount);
		CreateCache(EPieces.Z, data.ZShapeCount);
		CreateCache(EPieces.Z2, data.Z2ShapeCount);

		Capacity = GetCapacity();
	}

	public void UnloadLevel() {
		// If a piece taken by CreatePiece was not handed back through DestroyPiece, the current
		// total falls below Capacity.
		if (GetCapacity() < Capacity) {
			Debug.LogError ("Capacity of the piece queue no longer matches. Pieces were lost?");
		}

		int length = CachedPieces.Length;
		// Starts at 1 so the St pool at index 0 is kept.
		for (int i = 1; i < length; i++) {
			foreach (GameObject go in CachedPieces[i]) {
				UnityEngine.Object.Destroy(go);
			}
			CachedPieces[i].Clear();
		}

		baseTransform = null;
	}

	private int GetShapeIndex(EPieces shape) {
		switch (shape) {
		case EPieces.St: return 0;
		case EPieces.L: return 1;
		case EPieces.L2: return 2;
		case EPieces.I:	return 3;
		case EPieces.I2: return 4;
		case EPieces.O: return 5;
		case EPieces.T2: return 6;
		case EPieces.T3: return 7;
		case EPieces.Z: return 8;
		case EPieces.Z2: return 9;
		default: return -1;
		}
	}
		
	private GameObject GetPiecePrefab( EPieces piece ) {
		switch (piece) {
		case EPieces.St: return SShape;
		case EPieces.L: return LShape;
		case EPieces.L2: return L2Shape;
		case EPieces.I: return IShape;
		case EPieces.I2: return I2Shape;
		case EPieces.O: return OShape;
		case EPieces.T2: return T2Shape;
		case EPieces.T3: return T3Shape;
		case EPieces.Z: return ZShape;
		case EPieces.Z2: return Z2Shape;
		default: return null;
		}
	}
	
	/// <summary>
	/// The PieceBehaviour added here records the shape, which DestroyPiece reads later to find the
	/// right list.
	/// </summary>
	private void AddPieceToCache( EPieces piece, List<GameObject> list, GameObject prefab ) {
		GameObject go = Instantiate( prefab, Vector3.zero, Quaternion.identity ) as GameObject;
		
		go.transform.parent = cachedTransform;
		go.AddComponent(typeof(ShadedSphereDeformer));

		PieceBehaviour behav = go.AddComponent(typeof(PieceBehaviour)) as PieceBehaviour;
		behav.Shape = piece;
		
		go.active = false;
		
		list.Add(go);
	}
	
	private void CreateCache( EPieces piece, int howMany ) {
		List<GameObject> list = CachedPieces[GetShapeIndex( piece )];
		GameObject prefab = GetPiecePrefab(piece);
		
		for (int i = 0, n = howMany + CacheBufferSize; i < n; i++) {
			AddPieceToCache( piece, list, prefab );
		}
	}
	
	/// <summary>
	/// Takes the last element so that removal does not shift the list.
	/// </summary>
	public GameObject CreatePiece( EPieces shape, bool visible ) {
		List<GameObject> pieceListCache = CachedPieces[GetShapeIndex( shape )];
		
		int lastIndex = pieceListCache.Count - 1;
		
		// An empty pool grows by one object on demand instead of failing, which can raise the
		// pooled total above Capacity once the piece is returned.
		if (lastIndex < 0) {
			AddPieceToCache( shape, pieceListCache, GetPiecePrefab( shape ) );
			lastIndex = 0;
		}
		
		GameObject cached = pieceListCache[lastIndex];
		pieceListCache.RemoveAt(lastIndex);
		
		cached.active = true;
		cached.GetComponent<ShadedSphereDeformer>().IsCulled = !visible;
		// baseTransform is set by InitializeLevel and cleared by UnloadLevel, so pieces should be
		// created only while a level is loaded.
		cached.transform.parent = baseTransform;
		cached.transform.localScale = Vector3.one;
		cached.transform.localPosition = Vector3.zero;

		return cached;
	}
	
	/// <summary>
	/// Stops coroutines and resets the material so the next CreatePiece caller gets a piece without
	/// leftover effects.
	/// </summary>
	public void DestroyPiece( GameObject piece ) {
		EPieces shape = piece.GetComponent<PieceBehaviour>().Shape;
		List<GameObject> pieceListCache = CachedPieces[GetShapeIndex( shape )];
		
		piece.GetComponent<MaterialBehaviour>().ResetMaterial();
		piece.GetComponent<ShadedSphereDeformer>().StopAllCoroutines();
		piece.GetComponent<PieceBehaviour>().StopAllCoroutines();
		piece.transform.parent = cachedTransform;
		piece.active = false;
		pieceListCache.Add(piece);
	}
	
	/// <summary>
	/// Sums every list, including St, matching how Capacity was recorded.
	/// </summary>
	public int GetCapacity() {
		int capacity = 0;
		
		int length = CachedPieces.Length;
		for (int i = 0; i < length; i++) {
			capacity += CachedPieces[i].Count;
		}
		return capacity;
	}

}
