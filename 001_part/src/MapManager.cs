/*
 * Keeps a level's layered grid of pieces in a MonoBehaviour singleton: it deserializes level data
 * into pieces, records which piece fills each cell of each layer, and answers placement, combo,
 * match-preview and win queries over that grid. Placements go through CreatePiece and
 * AddPieceToMap, and removals through RemovePieceFromMap, which keep mapPieces, the per-layer
 * lists and counts, and HighestLayer in step. A committed piece lands one layer above the highest
 * live piece under its footprint. A flood search over same-shaped neighbours then decides whether
 * it forms a combo, and that search's bounds are scanned for a hole clear through every layer,
 * which ends the game as a win. When a piece is killed or finishes dropping, the pieces resting on
 * it move down one layer, and the level is torn down on the game over or reset events.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using Levels;
using UnityEngine;


public class MapManager : MonoBehaviour
{
    //
    // PUBLIC INSTANCE VARIABLES
    //

    public static MapManager        Instance            { get; private set; }
    
    //
    // PUBLIC VARIABLES
    //

    [HideInInspector]
    public bool EnableCombos = true;
    public float ExplosionTimePerLayer      = 0.5f;
    /// <summary>
    /// Initial capacity of the pieces list created in Start; the list can still grow past it.
    /// </summary>
    public int PieceListCapacity            = 1000;
    /// <summary>
    /// Seconds DoEndGame waits after starting the win sweep before it broadcasts the game over
    /// event.
    /// </summary>
    public float EndGameDelay               = 1.0f;
    /// <summary>
    /// Per-layer step of the win-sweep explosion delay; KillPiece multiplies it by the sweep index
    /// l, where l = 0 is the highest layer.
    /// </summary>
    public float EndGameLayerDelay          = 0.25f;
    /// <summary>
    /// Per-ring step of the same delay, multiplied by the x offset from the sweep's start column.
    /// </summary>
    public float EndGameShellDelay          = 0.05f;
    /// <summary>
    /// When true, SlideToLocation refuses cells where a non-shadow piece sits on or above the slide
    /// layer; when false every slide is accepted.
    /// </summary>
    public bool ApplyEMGravity              = true;
    /// <summary>
    /// Bounds the repeat passes of FindComboSinglePieces: its do-while runs at most
    /// MaxSingleCleanup + 1 passes, so 2 allows three.
    /// </summary>
    public int MaxSingleCleanup             = 2;
    /// <summary>
    /// Turns on the shadow pass of the match preview in CheckForMatchAtPosition.
    /// </summary>
    public bool DoSinglePieceMatching;
    /// <summary>
    /// Set by StartEndGame and cleared by LoadLevel; while true, StartEndGame and powerup
    /// explosions do nothing and removals on layer 0 stop reporting the achievement.
    /// </summary>
    public bool IsGameEnding
    {
        get { return gameEnding; }
    }
    /// <summary>
    /// Deserialized level; LoadLevel sets its Layers array to null once every manager has been
    /// initialized, so code that runs after loading must not read Data.Layers.
    /// </summary>
    public LevelBase Data = null;

    //
    // PRIVATE VARIABLES
    //

    // Matching
    private List<GameObject> LastMatchedPieces = new List<GameObject>();

    /// <summary>
    /// Every GameObject placed on the map; UnloadLevel returns each entry still listed here to
    /// PieceFactory, and RemovePieceFromMap takes entries out.
    /// </summary>
    private List<UnityEngine.Object> pieces;
    /// <summary>
    /// Per-layer list of the pieces registered on that layer, one entry per piece however many
    /// cells it covers.
    /// </summary>
    private List<PieceBehaviour>[] layerPieces;
    /// <summary>
    /// Occupancy grid indexed [layer, x, y]; a multi-cell piece is stored in each cell of its
    /// footprint, so one PieceBehaviour can appear up to four times, and its Position marks the
    /// origin cell.
    /// </summary>
    private PieceBehaviour[,,] mapPieces;
    /// <summary>
    /// Number of pieces per layer; FindHighestLayer reads it to find the top occupied layer.
    /// </summary>
    private int[] layerCounts;
    /// <summary>
    /// Number of cells filled per layer, summed from GetNumberOfBlocksForPiece, so an L_Shape adds
    /// 4 and a Shadow adds 1.
    /// </summary>
    private int[] layerComposition;
    /// <summary>
    /// Pieces on the map across all layers, kept in step by AddPieceToMap and RemovePieceFromMap.
    /// </summary>
    private int totalCount = 0;
    /// <summary>
    /// Top layer holding any piece; it bounds the upward scans in IsPositionClearToTop,
    /// GetHighestLayerAtLocation and FindSupportingPiecesRecursively.
    /// </summary>
    private int HighestLayer;
    private bool gameEnding = false;
    /// <summary>
    /// Counted up by CommitPiece and reset to zero by LoadLevel.
    /// </summary>
    private int numberOfMoves = 0;
    /// <summary>
    /// Union, in raw coordinates, of the cells an EM slide has passed over, restarted by
    /// ResetEMTracking; CommitPiece checks it for a win after a magnet drop.
    /// </summary>
    private PointRect EMBounds;

    /// <summary>
    /// Width and height in cells of the explosion square, which spans from X - floor(E/2) up to but
    /// not including X + ceil(E/2), so 5 covers X - 2 through X + 2.
    /// </summary>
    public int SmallExplosionExtent = 5;
    /// <summary>
    /// Layers below the trigger layer that the explosion reaches, clamped at 0; 2 means the trigger
    /// layer and the two under it.
    /// </summary>
    public int SmallExplosionLayers = 2;
    
    
    //
    // MONOBEHAVIOUR METHODS
    //

    void Awake()
    {
        // disable GUILayouts on this component.
        useGUILayout = false;

        // If we already have an instance and 
        // It isn't this one, destroy it.
        if (Instance != null && Instance != this)
        {
            // Singleton set-up: a second MapManager logs a warning and destroys its own
            // GameObject, leaving the first one as Instance.
            Debug.LogWarning("Attempting to create MapManager when an instance already exists!");
            Destroy(gameObject);
        }
        else
        {
            // If we don't have an instance, then make this
            // one the instance.
            if( Instance == null )
                Instance = this;
        }
    }

    /// <summary>
    /// The pieces list must exist before LoadLevel runs, because every placement in LoadLevel adds
    /// to it through AddPieceToMap.
    /// </summary>
    void Start()
    {
        // create our piece list with an appropriate capacity
        pieces = new List<UnityEngine.Object>(PieceListCapacity);

        LoadLevel(GlobalsManager.Instance.LoadLevel);
    }

    /// <summary>
    /// Clears Instance only when this object owns it, so a duplicate destroyed in Awake does not
    /// unset the live manager.
    /// </summary>
    void OnDestroy()
    {
        if (Instance == this)
        {
            // Remove the instance.
            Instance = null;
        }
    }



    //
    // PUBLIC MAP INVOCATION METHODS
    //

    // this should handle all maps and their data...

    private void LoadLevel(int level)
    {
        // Builds a level from scratch: it reads the serialized LevelBase, resets every per-layer
        // array to MaxLayers size, places the authored pieces, fills the remaining cells of each
        // authored layer with Shadow pieces, then hands Data to the gameplay, intro, input, score
        // and prize managers. For level 3 the resource path is Levels/Level3Data.
        string path = "Levels/Level" + level.ToString() + "Data";

        // load the data file
        TextAsset textFile = Resources.Load(path) as TextAsset;
        Debug.Log("Attempting to load level data: " + path);
        // The TextAsset bytes are wrapped in a stream and read with BinaryFormatter; the Simple
        // assembly style resolves types by assembly name without matching the full version.
        using (Stream stream = new MemoryStream( textFile.bytes ))
        {
            BinaryFormatter biForm = new BinaryFormatter();
            biForm.AssemblyFormat = FormatterAssemblyStyle.Simple;
            Data = (LevelBase)biForm.Deserialize(stream);
            stream.Close();
        }

        // strip it
        textFile = null;

        // set level variables
        int units = GlobalsManager.Instance.UnitsPerAxis;
        int maxLayers = GlobalsManager.Instance.MaxLayers;

        // create our level arrays     
        LastMatchedPieces.Clear();
        // Arrays are sized by MaxLayers rather than by the level's layer count, so pieces can
        // stack above the authored layers.
        mapPieces = new PieceBehaviour[maxLayers, units, units];
        layerCounts = new int[maxLayers];
        layerComposition = new int[maxLayers];
        layerPieces = new List<PieceBehaviour>[maxLayers];
        totalCount = 0;
        HighestLayer = 0;

        for (int i = 0; i < maxLayers; i++)
        {
            layerCounts[i] = 0;
            layerComposition[i] = 0;
            layerPieces[i] = new List<PieceBehaviour>();
        }

        // create pieces
        int layers = Data.Layers.Length;
        int cameraOffset = Mathf.FloorToInt(GlobalsManager.Instance.UnitsPerAxis / 2f);

        // instantiate level prefabs
        PieceFactory.Instance.InitializeLevel(Data, gameObject.transform);

        // create layers
        for (int i = 0; i < layers; i++)
        {
            LevelLayer layer = Data.Layers[i];

            // set local offsets
            int layerOffsetX = 0;
            int layerOffsetY = 0;

            // Unity's integer Random.Range excludes its upper bound, so the offset is drawn from
            // MinX up to MaxX - 1, and every piece in the layer shifts by the same amount.
            if (layer.ApplyOffset)
            {
                layerOffsetX = UnityEngine.Random.Range(layer.MinX, layer.MaxX);
                layerOffsetY = UnityEngine.Random.Range(layer.MinY, layer.MaxY);
            }

            // place pieces
            foreach (LevelPiece piece in layer.Pieces)
            {
                // Design coordinates are flipped against the grid before WrapPoint: with
                // UnitsPerAxis 16, a piece at X 3 with offset 2 gives 15 - 5 = 10.
                int X = MapPoint.WrapPoint((units - 1) - (piece.X + layerOffsetX));
                int Y = MapPoint.WrapPoint((units - 1) - (piece.Y + layerOffsetY));
                // Only the last authored layer is created visible; lower layers start hidden.
                bool visible = i < (layers - 1) ? false : true;

                CreatePiece(X, Y, i, piece.Piece, piece.Pickup, cameraOffset, cameraOffset, false, visible);
            }
        }

        // fill in layers with shadows
        for (int L = 0; L < layers; L++)
        {
            // Runs after all authored pieces are placed, because it fills only cells that are
            // still null; each empty cell on each authored layer becomes a one-cell Shadow, so
            // those layers have no empty cells.
            for (int X = 0; X < units; X++)
            {
                for (int Y = 0; Y < units; Y++)
                {
                    if (mapPieces[L, X, Y] == null)
                    {
                        // fill in shadow
                        bool visible = L < (layers - 1) ? false : true;
                        CreatePiece(X, Y, L, EPieces.Shadow, EPickups.None, cameraOffset, cameraOffset, false, visible);
                    }
                }
            }
        }

        // allow gravity swipes again
        gameEnding = false;

        // reset number of moves
        numberOfMoves = 0;

        // update gameplayManager probabilities
        GameplayManager.Instance.IShapeProbability = Data.IShapeProbability;
        GameplayManager.Instance.I2ShapeProbability = Data.I2ShapeProbability;
        GameplayManager.Instance.LShapeProbability = Data.LShapeProbability;
        GameplayManager.Instance.L2ShapeProbability = Data.L2ShapeProbability;
        GameplayManager.Instance.T2ShapeProbability = Data.T2ShapeProbability;
        GameplayManager.Instance.T3ShapeProbability = Data.T3ShapeProbability;
        GameplayManager.Instance.OShapeProbability = Data.OShapeProbability;
        GameplayManager.Instance.ZShapeProbability = Data.ZShapeProbability;
        GameplayManager.Instance.Z2ShapeProbability = Data.Z2ShapeProbability;
        // Recomputed once, after every shape probability has been copied from Data.
        GameplayManager.Instance.RecomputeProbabilities();
        
        // inform gameplay manager
        GameplayManager.Instance.InitializeLevel(Data, level);

        

        // adjust intro sequence
        LevelIntro intro = FindObjectOfType(typeof(LevelIntro)) as LevelIntro;
        intro.InitializeLevel(Data);

        // setup input behaviour
        InputBehaviour.Instance.InitilizeLevel();

        // setup score manager
        ScoreManager.Instance.InitializeLevel(Data);
        
        // get the current prize if there is one
        PrizeManager MyPrizeManager = FindObjectOfType(typeof(PrizeManager)) as PrizeManager;
        // A level can run without a PrizeManager; when one exists, it loads the prize for
        // Data.GetLevel().
        if (MyPrizeManager != null)
            MyPrizeManager.LoadPrize(Data.GetLevel());
        
        // remove the layers array
        Data.Layers = null;

        // explicitly garbage collect
        EnableCombos = true;
        // Runs after Layers is dropped and after every InitializeLevel call above has read Data.
        GC.Collect();
        // Records a checkpoint saying whether Unity reports the build as genuine; loading goes on
        // the same way in either case.
        if(Application.genuine)
        {
            TestFlightPlugin.RecordCheckpoint("[PIRACY CHECK] Application is genuine");
        }
        else
        {
            TestFlightPlugin.RecordCheckpoint("[PIRACY CHECK] Application is not genuine");
        }
    }

    /// <summary>
    /// Returns every piece still listed in pieces to PieceFactory, empties the list, unloads the
    /// level prefabs and any prize, then asks Unity to release memory and unused assets; it runs on
    /// both game over and reset.
    /// </summary>
    private void UnloadLevel()
    {
        // remove pieces (that are left) from map
        foreach (UnityEngine.Object child in pieces)
        {
            PieceFactory.Instance.DestroyPiece(child as GameObject);
        }
        pieces.Clear();

        // unload level prefabs
        PieceFactory.Instance.UnloadLevel();

        // get the current prize if there is one
        PrizeManager MyPrizeManager = FindObjectOfType(typeof(PrizeManager)) as PrizeManager;
        if (MyPrizeManager != null)
            MyPrizeManager.UnloadPrize();

        // free memory
        GC.Collect();
        Resources.UnloadUnusedAssets();
    }
    

    //
    // PRIVATE METHODS
    //

    //
    // COORDINATE SYSTEM METHODS
    //

    /*
     * INPUT COORDINATES
     */
    int DesignToRuntimeCoordindate(int coord)
    {
        // get global unit
        int units = GlobalsManager.Instance.UnitsPerAxis;

        // get half (0 based index, so need to add 1) (and round up)
        int hU = (int)Math.Floor(units / 2f + 0.5f);

        // Shifts a design coordinate by half the axis rounded half up: floor(units / 2 + 0.5)
        // gives 8 for both 15 and 16 units, so with 16 units coordinate -8 maps to 0.
        return (coord + hU);
    }

    public float SphericalToMapCoordinate(float coord)
    {
        // get half axis
        float hU = (float)GlobalsManager.Instance.UnitsPerAxis / 2f;

        // Maps an angle in radians to a map offset centred on zero: with 16 units hU is 8, so π
        // gives 0, 2π gives 8 and 0 gives -8.
        return (((coord - Mathf.PI) * hU) / Mathf.PI);

    }

    /*
    * MAP INVOCATION METHODS
    */

    // ADD A PIECE
    private void AddPieceToMap(EPieces shape, int layer, GameObject gObj, int x, int y, bool redraw)
    {
        // Registers a placed piece: it lists the GameObject, writes its PieceBehaviour into each
        // footprint cell on the layer, overwriting any earlier occupant, and updates the piece
        // count, cell count, layer list, total and HighestLayer. The redraw flag calls
        // DeformerManager.Redraw first; CreatePiece passes userCreated and HandleUnsupportedPiece
        // passes true.
        pieces.Add(gObj);

        // if modifying the middle layer, recompute combo bounds
        if (redraw)
        {
            // redraw and reset parameters
            DeformerManager.Instance.Redraw();
        }
        // for bookkeeping, add index to layerPieces
        PieceBehaviour pB = gObj.GetComponent<PieceBehaviour>();
        MapPoint[] points = GetMapPointsForPieceAtLocation(shape, x, y);

        foreach (MapPoint p in points)
        {
            // The footprint is computed from the origin passed in, so every cell points back to
            // the same behaviour.
            mapPieces[layer, p.X, p.Y] = pB;
        }

        // increment count
        layerCounts[layer]++;
        layerComposition[layer] += GetNumberOfBlocksForPiece(shape);

        // update pieces array
        layerPieces[layer].Add(pB);
        totalCount++;

        // update highest layer
        if (layer > HighestLayer)
            HighestLayer = layer;
    }

    /// <summary>
    /// Reverses AddPieceToMap for one piece. Only footprint cells still holding this same
    /// GameObject are cleared, so a cell another piece has taken keeps its occupant. When this was
    /// the last piece on the current top layer, HighestLayer is rescanned with FindHighestLayer.
    /// </summary>
    private void RemovePieceFromMap(EPieces shape, int layer, GameObject gObj, int x, int y)
    {
        pieces.Remove(gObj);

        MapPoint[] points = GetMapPointsForPieceAtLocation(shape, x, y);

        foreach (MapPoint p in points)
        {
            GameObject g = mapPieces[layer, p.X, p.Y].gameObject;
            if (g == gObj)
            {
                mapPieces[layer, p.X, p.Y] = null;
            }
        }

        PieceBehaviour pB = gObj.GetComponent<PieceBehaviour>();
        layerPieces[layer].Remove(pB);
        layerComposition[layer] -= GetNumberOfBlocksForPiece(shape);
        

        // decrement count
        layerCounts[layer]--;
        // After the total drops, each removal from layer 0 before the game starts ending reports
        // progress on the grp.Achievement_GameOn achievement.
        totalCount--;

        // increment the game on achievement 
        if (layer == 0 && !IsGameEnding)
            AchievementManager.Instance.ReportAchievement("grp.Achievement_GameOn", 100.0f);

        // if there are no more pieces on this level ===> get new highest layer
        if (HighestLayer == layer && layerCounts[layer] <= 0)
            HighestLayer = FindHighestLayer();
    }

    /*
     * CREATION AND COMMIT METHODS
     */

    // CREATE A PIECE STATICALLY - this method is designed to only be used at the start of a level 
    // because it immediately drops the piece into its final position without animation
    public GameObject CreatePiece( int localX, int localY, int layer, EPieces shape, EPickups pickup, int currentX, int currentY, bool userCreated, bool visible)
    {
        // get object
        GameObject gO = PieceFactory.Instance.CreatePiece(shape, visible);

        // set polar coordinates
        ShadedSphereDeformer SSD = gO.GetComponent<ShadedSphereDeformer>();
        // Takes a pooled object for the shape, positions its deformer at (localX, localY, layer),
        // registers the deformer and then the map cells. With userCreated set the piece plays the
        // User drop and the deformers are redrawn; LoadLevel passes false so its pieces appear in
        // place.
        SSD.SetObjectPosition(localX, localY, layer);
        if( userCreated)
            SSD.StartDrop( DropType.User );            
        DeformerManager.Instance.AddDeformer(SSD);

        // hold reference to gameobject
        AddPieceToMap(shape, layer, gO, localX, localY, userCreated);
        
        // return the game object
        return gO;
    }



    // COMMIT A PIECE IS CALLED BY INPUT
    public GameObject CommitPiece(int positionX, int positionY, EPieces piece, DropType dropType, bool notify, bool updateCamera)
    {
        // update counters
        numberOfMoves++;

        // determine highest layer
        int hL;

        // The landing layer is the EM controller's rounded z extent for magnet drops; otherwise it
        // is one above the highest live piece under the footprint, so an empty column gives -1 + 1
        // = 0. The move has already been counted even if this drop ends the game.
        if (dropType == DropType.Magnet)
        {
            hL = Mathf.RoundToInt(GameplayManager.Instance.EMController.Extents.z);           
        }
        else
        {
            hL = GetHighestLayerForNewPiece(piece, positionX, positionY) + 1;
        }

        // GRID OVERFILL (WIN CON)
        if (hL >= (GlobalsManager.Instance.MaxLayers - 1))
        {
            // A landing layer of MaxLayers - 1 or more ends the game as a loss and places nothing;
            // with MaxLayers 10, landing on layer 9 ends it.
            StartEndGame(false);
            return null;
        }

        // clear piece list
        ResetMatchedPieceList();

        // create piece
        bool shouldBlend = !(GameplayManager.Instance.CurrentMagnetState == MagnetState.Moving ? true : false);
        // Preview highlights are cleared before placing. The blend flag is false only while the
        // magnet is moving, and it is passed as userCreated, so a piece placed while the magnet
        // moves gets no drop animation or redraw.
        GameObject newGameObject = CreatePiece(positionX, positionY, hL, piece, EPickups.None, positionX, positionY, shouldBlend, true);

        // handle combos
        if (dropType == DropType.Magnet)
        {
            // Magnet drops skip the combo search and only test the cells the EM slide tracked for
            // a winning hole.
            AudioManager.Instance.PlaySfx(Sfx.BlockEMDeactivate);
            CheckHasWonGame(EMBounds);
        }
        else
        {
            HandleCombo(newGameObject, dropType);
        }

        // init event handler
        if (notify)
        {
            // send out input commit event
            OnInputCommitEventHandler OnInputCommitEvent = new OnInputCommitEventHandler(gameObject, positionX, positionY);
            // Tells listeners where the piece was committed, but only when the caller asks.
            GameUtility.BroadcastMessage(OnInputCommitEventHandler.EventName, OnInputCommitEvent);
        }


        if (updateCamera)
        {
            // and move the camera to new position
            OnCameraEventHandler OnCameraEvent = new OnCameraEventHandler(gameObject, CameraEvent.GameUpdate);
            GameUtility.BroadcastMessage(OnCameraEventHandler.EventName, OnCameraEvent);
        }

        // Returns the new piece, or null when the drop ended the game.
        return newGameObject;
    }

    /// <summary>
    /// Runs the combo search from a piece and passes the result to GameplayManager, which gets null
    /// when too few pieces matched. It then merges the per-layer boxes the search filled into one
    /// box and tests that box for a win. The boxes are filled even when there is no combo, so every
    /// non-magnet drop gets a win check around it.
    /// </summary>
    private void HandleCombo(GameObject gO, DropType dropType)
    {
        // test for boudaries in each layer
        Dictionary<int, PointRect> bounds = new Dictionary<int, PointRect>();
        List<GameObject> combo = GetComboPieces(gO, ref bounds, dropType);

        GameplayManager.Instance.HandleCombo(gO, combo, dropType);

        // expand the bounding box by one for shadow based combos
        int lowestLayer = HighestLayer;
        PointRect overallBounds = null;

        foreach (KeyValuePair<int, PointRect> kvp in bounds)
        {
            if (overallBounds == null)
            {
                overallBounds = new PointRect(kvp.Value);
            }
            else
            {
                if (kvp.Key < lowestLayer)
                    lowestLayer = kvp.Key;

                ExpandBoundingBox(overallBounds, kvp.Value);
            }
        }

        // see if the user won
        CheckHasWonGame(overallBounds);
    }

    /// <summary>
    /// Runs once per level: gameEnding stays true until the next LoadLevel, so later calls are
    /// ignored. It reports achievements, then either advances the tutorial or blocks input, plays
    /// the result sound, broadcasts the ending and game-over-start events, and starts DoEndGame.
    /// </summary>
    public void StartEndGame(bool won)
    {
        if (!gameEnding)
        {
            // disable input
            // game is over, is this a win or a loss?
            gameEnding = true;

            // CHEV
            if (won && GameplayManager.Instance.NumberOfMoves <= 3 && Data.LevelNumber > 7)
                AchievementManager.Instance.ReportAchievement("grp.Achievement_1Move", 100.0f);

            // TUTORIAL
            // if tutorial is win
            if (TutorialManager.Instance != null &&
                (won && TutorialManager.Instance.ActiveTutorial == ETutorials.MemoryMatch ||
                TutorialManager.Instance.ActiveTutorial == ETutorials.Ending))
            {
                // Reached when a tutorial manager exists and either a MemoryMatch tutorial is won
                // or the Ending tutorial is active; && binds tighter than ||, so the Ending
                // tutorial proceeds on a loss as well, and input is left to the tutorial rather
                // than disabled.
                GameUtility.BroadcastMessage(OnTutorialProceedEventHandler.EventName, new OnTutorialProceedEventHandler(gameObject));
            }
            else
            {
                // Input is disabled through the InputBehaviour on this same GameObject.
                InputBehaviour input = GetComponent<InputBehaviour>();
                input.SetInputState(InputModes.NoInput);
            }

            // Play win or loose effect
            if (won)
            {
                AudioManager.Instance.PlaySfx(Sfx.WinGame);
            }
            else
            {
                AudioManager.Instance.PlaySfx(Sfx.LooseGame);
            }

            // send the event
            GameUtility.BroadcastMessage(OnGameEndingEventHandler.EventName, new OnGameEndingEventHandler(gameObject));

            // Unlike the ending event above, this one carries the win flag.
            GameUtility.BroadcastMessage(OnGameOverStartEventHandler.EventName, new OnGameOverStartEventHandler( gameObject, won ));

            // The coroutine spreads the win sweep and the final game-over broadcast over time
            // instead of finishing them in this frame.
            StartCoroutine(DoEndGame(won));
        }
    }

    /// <summary>
    /// Explodes the piece at (posx, posy) on one layer after a delay set by its place in the win
    /// sweep: l * EndGameLayerDelay + x * EndGameShellDelay + 0.01. With the defaults, sweep step 2
    /// and ring 3 give 0.5 + 0.15 + 0.01 = 0.66 seconds. The piece is unculled first so the
    /// explosion shows, and pieces already dying are skipped.
    /// </summary>
    private void KillPiece( int x, int l, int posx, int posy, int layer)
    {
        // The sweep passes raw offsets from the cursor, such as startx - x, which can fall below
        // zero, so both go through WrapPoint before indexing.
        posx = MapPoint.WrapPoint(posx);
        posy = MapPoint.WrapPoint(posy);

        // get top piece
        PieceBehaviour P = mapPieces[layer, posx, posy];

        if (P != null)
        {
            if (!P.IsDying)
            {
                ShadedSphereDeformer SSD = P.GetComponent<ShadedSphereDeformer>();

                if (SSD.IsCulled)
                    SSD.IsCulled = false;

                float delay = l * EndGameLayerDelay + x * EndGameShellDelay + 0.01f;
                P.Explode(delay, DropType.None);
            }
        }
    }

    /// <summary>
    /// On a win, it sweeps every layer from the top down and, for each layer, grows a square of
    /// offsets around the cursor out to 10 cells in all four diagonal quadrants, handing each cell
    /// to KillPiece. Cells are revisited as the square grows, but the delay depends only on x and
    /// l. After EndGameDelay it broadcasts game over with Data, except in the tutorial cases where
    /// StartEndGame advanced the tutorial.
    /// </summary>
    private IEnumerator DoEndGame( bool won)
    {   
        
        if (won)
        {
            int startx = InputBehaviour.Instance.GetCurrentX();
            int starty = InputBehaviour.Instance.GetCurrentY();
            int highest = HighestLayer;

            for (int l = 0; l <= highest; l++)
            {
                // l counts sweep steps from the top, so l = 0 is the copied HighestLayer; copying
                // it first fixes the loop range while pieces start exploding.
                int layer = highest - l;

                // i is the half-size of the square; with i = 2, x and y each run 0..2, giving up
                // to 9 cells per quadrant.
                for (int i = 0; i <= 10; i++)
                {
                    for (int x = 0; x <= i; x++)
                    {
                        for (int y = 0; y <= i; y++)
                        {
                            // top row
                            KillPiece(x, l, startx + x, starty + y, layer);

                            // bottom row
                            KillPiece(x, l, startx + x, starty - y, layer);

                            // left row
                            KillPiece(x, l, startx - x, starty + y, layer);

                            // right row
                            KillPiece(x, l, startx - x, starty - y, layer);
                        }
                    }
                }
            }
        }

        yield return new WaitForSeconds(EndGameDelay);

        // if its not a tutorial
        if (TutorialManager.Instance == null || ((!won || TutorialManager.Instance.ActiveTutorial != ETutorials.MemoryMatch) && TutorialManager.Instance.ActiveTutorial != ETutorials.Ending))
        {
            // The condition above is the exact negation of StartEndGame's tutorial test, so a game
            // either advances the tutorial or fires this event, not both.
            GameUtility.BroadcastMessage(OnGameOverHandler.EventName, new OnGameOverHandler(gameObject, won, Data));
        }
    }

    /*
     * WIN CONDITION METHOD
     */
    public bool CheckHasWonGame(PointRect bounds)
    {
        // Copies the box so the caller's rect stays unchanged, then grows it by max(MinWidthToWin,
        // MinHeightToWin) - 1 so that windows starting left of or above the box can still cover
        // cells inside it. Every cell from Left to Right and from Top to Bottom, with both upper
        // ends exclusive, is tried as the corner of a win window, and the first hole found starts
        // the end game as a win.
        PointRect expanded = new PointRect(bounds);
        ExpandBoundingBox(expanded, Mathf.Max(Data.MinWidthToWin, Data.MinHeightToWin) - 1);

        // For a box with Left 4 and Right 6 and a 3 by 2 win size, the box grows by 2, so x runs 2
        // through 7.
        for (int x = expanded.Left; x < expanded.Right; x++)
        {
            for (int y = expanded.Top; y < expanded.Bottom; y++)
            {
                if (IsHoleLargeEnoughToWin(x, y))
                {
                    StartEndGame(true);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// True when every wrapped cell of the MinWidthToWin by MinHeightToWin window starting at (x,
    /// y) has no piece reporting IsStable on any layer from 0 to HighestLayer; Shadow pieces are
    /// pieces too, so they block a hole.
    /// </summary>
    private bool IsHoleLargeEnoughToWin( int x, int y)
    {
        // loop over whole square
        for (int i = 0; i < Data.MinWidthToWin; i++)
        {
            for (int j = 0; j < Data.MinHeightToWin; j++)
            {
                int xMapped = MapPoint.WrapPoint(i + x);
                int yMapped = MapPoint.WrapPoint(j + y);

                if (!IsPositionClearToTop(xMapped, yMapped, 0))
                    return false;
            }
        }

        return true;
    }
    
    /*
     * MAP ACCESSOR METHODS
     */

    private bool IsPositionClearToTop(int x, int y, int lowestLayer)
    {
        // Scans from lowestLayer up to HighestLayer inclusive; pieces whose IsStable is false do
        // not block the cell.
        for (int L = lowestLayer; L <= HighestLayer; L++)
        {
            if (mapPieces[L,x, y] != null)
                if (mapPieces[L, x, y].IsStable)
                    return false;
        }
        return true;
    }

  
    /// <summary>
    /// Applies the same test to each footprint cell of the shape at (x, y), from the given layer
    /// upward.
    /// </summary>
    public bool IsPieceClearToTop(EPieces piece, int x, int y, int layer)
    {
        // get points
        MapPoint[] points = GetMapPointsForPieceAtLocation(piece, x, y);

        foreach (MapPoint p in points)
        {
            if (!IsPositionClearToTop(p.X, p.Y, layer))
                return false;
        }

        return true;
    }
    
    /*
     * GRID MANIPULATION METHODS
     */
    
    public int GetHighestLayerForNewPiece(EPieces piece, int x, int y)
    {
        // Takes the maximum of the highest live layer over every footprint cell, or -1 when all
        // are empty, and callers add 1 to get the landing layer. An O_Shape whose four cells read
        // 2, 5, -1 and 3 returns 5 and lands on 6.
        int hL = -1;

        // get map points
        MapPoint[] points = GetMapPointsForPieceAtLocation(piece, x, y);

        // get highest layer for set of points
        foreach (MapPoint p in points)
        {
            int layer = GetHighestLayerAtLocation(p.X, p.Y);
            hL = layer > hL ? layer : hL;
        }

        return hL;
    }

    /// <summary>
    /// Same maximum for a piece held by the EM at layer z: each cell uses the overload that ignores
    /// Shadow pieces and reports z + 1 when a stable piece sits above z.
    /// </summary>
    public int GetHighestLayerForEMPiece(EPieces piece, int x, int y, int z)
    {
        int hL = -1;

        // get map points
        MapPoint[] points = GetMapPointsForPieceAtLocation(piece, x, y);

        // get highest layer for set of points
        foreach (MapPoint p in points)
        {
            int layer = GetHighestLayerAtLocation(p.X, p.Y, z, EPieces.Shadow);
            hL = layer > hL ? layer : hL;
        }

        return hL;
    }

    /// <summary>
    /// Direct grid reads with no wrapping, so x and y must already be valid grid indices.
    /// </summary>
    public PieceBehaviour GetPieceAtLocation(MapPoint mapPoint)
    {
        return mapPieces[mapPoint.Z, mapPoint.X, mapPoint.Y];
    }

    public PieceBehaviour GetPieceAtLocation(int x, int y, int z)
    {
        return mapPieces[z, x, y];
    }

    /// <summary>
    /// Returns whichever piece covers the cell on its top live layer, which can be any cell of a
    /// multi-cell piece.
    /// </summary>
    public PieceBehaviour GetPieceAtLocation(int x, int y)
    {
        int hLayer = GetHighestLayerAtLocation(x, y);
        if (hLayer < 0)
            return null;
        else
            return mapPieces[hLayer, x, y];
    }

    /// <summary>
    /// Like GetPieceAtLocation(x, y), but returns the piece only when (x, y) is its origin cell; a
    /// non-origin cell of an L_Shape gives null.
    /// </summary>
    public PieceBehaviour GetRootPieceAtLocation(int x, int y)
    {
        int hLayer = GetHighestLayerAtLocation(x, y);
        if (hLayer < 0)
        {
            return null;
        }
        else
        {
            PieceBehaviour pB = mapPieces[hLayer, x, y];
            if (pB != null && pB.Position.Equals(x,y))
            {
                return pB;
            }
            else
            {
                return null;
            }
        }

    }

    /// <summary>
    /// Overload that takes the shape and origin from the piece itself.
    /// </summary>
    public void ReactivateUnderPieceAtLocation(PieceBehaviour piece)
    {
        MapPoint p = piece.Position;
        ReactivateUnderPieceAtLocation(piece.Shape, p.X, p.Y, p.Z);
    }

    /// <summary>
    /// Explodes every live piece in the shape's footprint on the given layer, playing a sound for
    /// each one, and unculls the piece directly beneath each footprint cell so the layer below can
    /// be seen.
    /// </summary>
    public void ReactivateUnderPieceAtLocation(EPieces shape, int x, int y, int layer)
    {
        // get map points
        MapPoint[] points = GetMapPointsForPieceAtLocation(shape, x, y);

        foreach (MapPoint p in points)
        {
            // blow up that location
            PieceBehaviour pieceBeh = mapPieces[layer, p.X, p.Y];
            if (pieceBeh != null && !pieceBeh.IsDying)
                {
                    // play sound
                    AudioManager.Instance.PlaySfx(Sfx.BlockSingle);

                    // explode
                    pieceBeh.Explode(0.01f, DropType.None);
                }
            
            // make the appropriate layer visible
            if (layer > 0)
            {
                PieceBehaviour nextPieceBeh = mapPieces[layer - 1, p.X, p.Y];
                if (nextPieceBeh != null)
                {
                    ShadedSphereDeformer SSD = nextPieceBeh.GetComponent<ShadedSphereDeformer>();
                    if (!nextPieceBeh.IsDying && SSD.IsCulled)
                    {
                        SSD.IsCulled = false;
                    }
                }
            }           
        }
    }

    // this method expands the EM bounds to create an em match bounding box(for matching snake line which returns to zero.)
    public void ResetEMTracking()
    {
        // Starts a fresh EM box; TrackEMLocation only widens it, so this has to run before a new
        // slide is tracked.
        EMBounds = new PointRect();
    }

    /// <summary>
    /// Widens EMBounds by each footprint cell, in raw coordinates.
    /// </summary>
    public void TrackEMLocation(EPieces shape, int x, int y)
    {
        MapPoint[] points = GetMapPointsForPieceAtLocation(shape, x, y);

        foreach (MapPoint p in points)
        {
            ExpandBoundingBox(EMBounds, p);
        }
    }

    /// <summary>
    /// Decides whether the EM-held shape may occupy (x, y) at the given layer. highest is one above
    /// the top live non-shadow piece at or below that layer, or at least layer + 2 when a stable
    /// piece sits above it. With gravity on, the slide needs highest &lt;= layer: at layer 3 a
    /// non-shadow piece on layer 2 allows it (3 &lt;= 3), and one on layer 3 blocks it (4 &gt; 3).
    /// An accepted slide widens EMBounds and explodes what sits on that layer.
    /// </summary>
    public bool SlideToLocation(EPieces shape, int x, int y, int layer)
    {
        int highest = GetHighestLayerForEMPiece(shape, x, y, layer) + 1;

        if ((ApplyEMGravity && highest <= layer) || (!ApplyEMGravity))
        {
            TrackEMLocation(shape, x, y);
            ReactivateUnderPieceAtLocation(shape, x, y, layer);
            return true;
        }


        return false;
    }

    /// <summary>
    /// Walks down from HighestLayer to 0 and returns the first layer whose piece at (x, y) is not
    /// dying, or -1. The start is clamped to MaxLayers so that L - 1 stays a valid index; with
    /// HighestLayer 4 the layers checked are 4, 3, 2, 1 and 0.
    /// </summary>
    public int GetHighestLayerAtLocation(int x, int y)
    {
        // start layer should be the highest layer that has a shadow pixel
        int startLayer = Mathf.Clamp(HighestLayer + 1, 0, GlobalsManager.Instance.MaxLayers);

        for (int L = startLayer; L > 0; L--)
        {
            if (mapPieces[L - 1, x, y] != null)
            {
                if (!mapPieces[L - 1, x, y].IsDying)
                {
                    return L - 1;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// When a stable piece sits anywhere from z + 1 upward it returns z + 1 at once; otherwise it
    /// walks down from z and returns the first layer whose live piece has a shape other than
    /// excludeShape, or -1.
    /// </summary>
    public int GetHighestLayerAtLocation(int x, int y, int z, EPieces excludeShape)
    {
        // exclude search additional pieces below me
        if (!IsPositionClearToTop(x, y, z + 1))
        {
            return z + 1;
        }

        // start layer should be the highest layer that has a shadow pixel
        for (int L = z + 1; L > 0; L--)
        {
            if (mapPieces[L - 1, x, y] != null)
            {
                if (!mapPieces[L - 1, x, y].IsDying && mapPieces[L - 1, x, y].Shape != excludeShape)
                {
                    return L - 1;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Footprint of each shape as cells relative to its origin (x, y), with the origin first; the
    /// element count matches GetNumberOfBlocksForPiece. Offsets can leave the grid range, and
    /// callers index mapPieces with each point's X and Y and grow bounding boxes with rawX and
    /// rawY. Unknown shapes return null.
    /// </summary>
    public MapPoint[] GetMapPointsForPieceAtLocation(EPieces piece, int x, int y)
    {
        switch (piece)
        {
            // SHADOW

            case EPieces.Shadow:
                {
                    return new MapPoint[] { new MapPoint(x, y) };
                }

            // I SHAPES

            case EPieces.I_Shape:
                {
                    // Bar along y: the origin plus the cells at y - 1 and y + 1.
                    return new MapPoint[] { new MapPoint(x, y), new MapPoint(x, y - 1), new MapPoint(x, y + 1) };

                }
            // Bar along x: the origin plus the cells at x - 1 and x + 1.
            case EPieces.I2_Shape:
                {
                    return new MapPoint[] { new MapPoint(x, y), new MapPoint(x - 1, y), new MapPoint(x + 1, y) };

                }

            // T SHAPES

            case EPieces.T2_Shape:
                {
                    return new MapPoint[] { new MapPoint(x, y), new MapPoint(x + 1, y), new MapPoint(x, y + 1) };
                }
            case EPieces.T3_Shape:
                {
                    return new MapPoint[] { new MapPoint(x, y), new MapPoint(x - 1, y), new MapPoint(x, y + 1) };
                }

            // O SHAPES

            case EPieces.O_Shape:
                {
                    // 2 by 2 block with the origin at its lowest x and y.
                    return new MapPoint[] { new MapPoint(x, y), new MapPoint(x + 1, y), new MapPoint(x + 1, y + 1), new MapPoint(x, y + 1) };
                }

            // L SHAPES

            case EPieces.L_Shape:
                {
                    // L_Shape is a three-cell column with an extra cell at x - 1 beside the
                    // origin; L2_Shape below puts that cell at x + 1.
                    return new MapPoint[] { new MapPoint(x, y), new MapPoint(x, y - 1), new MapPoint(x - 1, y), new MapPoint(x, y + 1) };
                }
            case EPieces.L2_Shape:
                {
                    return new MapPoint[] { new MapPoint(x, y), new MapPoint(x, y - 1), new MapPoint(x + 1, y), new MapPoint(x, y + 1) };
                }

            // T SHAPES

            case EPieces.T_Shape:
                {
                    // Row of three with an extra cell at y - 1; Q_Shape below moves it to y + 1.
                    return new MapPoint[] { new MapPoint(x, y), new MapPoint(x - 1, y), new MapPoint(x + 1, y), new MapPoint(x, y - 1) };
                }
            case EPieces.Q_Shape:
                {
                    return new MapPoint[] { new MapPoint(x, y), new MapPoint(x - 1, y), new MapPoint(x + 1, y), new MapPoint(x, y + 1) };
                }

            // Z SHAPES

            case EPieces.Z_Shape:
                {
                    // Z_Shape is the origin, the cell at y + 1, that cell's neighbour at x + 1,
                    // and the cell at x - 1 on the origin row; Z2_Shape mirrors the x offsets.
                    return new MapPoint[] { new MapPoint(x, y), new MapPoint(x, y + 1), new MapPoint(x + 1, y + 1), new MapPoint(x - 1, y) };
                }
            case EPieces.Z2_Shape:
                {
                    return new MapPoint[] { new MapPoint(x, y), new MapPoint(x, y + 1), new MapPoint(x - 1, y + 1), new MapPoint(x + 1, y) };
                }
            default:
                {
                    return null;
                }
        }
    }

    /// <summary>
    /// Cell count per shape, equal to the length of its footprint above; 0 for shapes without one.
    /// </summary>
    public int GetNumberOfBlocksForPiece(EPieces piece)
    {
        switch (piece)
        {
            // SHADOW

            case EPieces.Shadow:
                {
                    return 1;
                }

            // I SHAPES

            case EPieces.I_Shape:
            case EPieces.I2_Shape:
            case EPieces.T2_Shape:
            case EPieces.T3_Shape:
                {
                    return 3;

                }
            case EPieces.L_Shape:
            case EPieces.L2_Shape:
            case EPieces.T_Shape:
            case EPieces.Q_Shape:
            case EPieces.O_Shape:
            case EPieces.Z_Shape:
            case EPieces.Z2_Shape:
                {
                    return 4;
                }
            default:
                {
                    return 0;
                }
        }
    }

    /// <summary>
    /// Candidate origins of same-shaped pieces that touch this one. The combo and match searches
    /// accept a neighbour only when its Position equals one of these points, so this table and the
    /// footprint table have to agree. Shadow is special: its list is the full 3 by 3 block
    /// including itself, and the shadow scans use it as a plain neighbourhood.
    /// </summary>
    public MapPoint[] GetBoundaryPointsForPieceAtLocation(EPieces piece, int x, int y)
    {
        switch (piece)
        {
            // I SHAPES

            case EPieces.I_Shape:
            {
                // Two I_Shape columns side by side have origins at x ± 1; placed end to end, the
                // next origin is 3 cells away, since y + 3 covers y + 2..y + 4 and touches y + 1.
                return new MapPoint[] { new MapPoint(x+1, y), new MapPoint(x-1, y),
                                        new MapPoint(x, y + 3), new MapPoint(x, y - 3) };
            }
            case EPieces.I2_Shape:
            {
                return new MapPoint[] { new MapPoint(x + 3, y), new MapPoint(x - 3, y),
                                        new MapPoint(x, y + 1), new MapPoint(x, y - 1) };
            }

            // T SHAPES

            case EPieces.T2_Shape:
            {
                return new MapPoint[] { new MapPoint(x - 1, y - 1), new MapPoint(x + 1, y + 1), // two inside corners
                                        new MapPoint(x - 2, y), new MapPoint(x + 2, y), new MapPoint(x, y - 2), new MapPoint(x, y + 2), //four outside corners
                                        new MapPoint(x + 1, y-2), new MapPoint(x - 1, y + 2), new MapPoint(x + 2, y - 1), new MapPoint(x - 2, y + 1)}; //four edge pieces
            }
            case EPieces.T3_Shape:
            {
                return new MapPoint[] { new MapPoint(x + 1, y - 1), new MapPoint(x - 1, y + 1), // two inside corners
                                        new MapPoint(x - 2, y), new MapPoint(x + 2, y), new MapPoint(x, y - 2), new MapPoint(x, y + 2), //four outside corners
                                        new MapPoint(x - 1, y-2), new MapPoint(x + 1, y + 2), new MapPoint(x - 2, y - 1), new MapPoint(x + 2, y + 1)}; //four edge pieces
            }
            
            // O SHAPE

            case EPieces.O_Shape:
            {
                // Two O_Shape blocks touch side by side when their origins differ by 2 on one
                // axis.
                return new MapPoint[] { new MapPoint(x + 2, y), new MapPoint(x - 2, y), new MapPoint(x, y + 2), new MapPoint(x, y - 2) };
            }

            // L SHAPES

            case EPieces.L_Shape:
            {
                return new MapPoint[] { new MapPoint(x - 1, y + 2), new MapPoint(x - 1, y - 2), new MapPoint(x + 1, y + 2), new MapPoint(x + 1, y - 2), // four inside corners
                                        new MapPoint(x - 2, y), new MapPoint(x + 2, y), new MapPoint(x - 2, y + 1), new MapPoint(x + 2, y + 1), //four outside corners
                                        new MapPoint(x - 2, y - 1), new MapPoint(x + 2, y - 1), new MapPoint(x, y + 3), new MapPoint(x, y - 3) }; //four edge pieces

            }
            case EPieces.L2_Shape:
            {
                return new MapPoint[] { new MapPoint(x + 1, y + 2), new MapPoint(x + 1, y - 2), new MapPoint(x - 1, y + 2), new MapPoint(x - 1, y - 2), // four inside corners
                                        new MapPoint(x - 2, y), new MapPoint(x + 2, y), new MapPoint(x - 2, y + 1), new MapPoint(x + 2, y + 1), //four outside corners
                                        new MapPoint(x - 2, y - 1), new MapPoint(x + 2, y - 1), new MapPoint(x, y + 3), new MapPoint(x, y - 3) }; //four edge pieces

            }

            // T SHAPES

            case EPieces.T_Shape:
            {
                return new MapPoint[] { new MapPoint(x + 2, y - 1), new MapPoint(x - 2, y - 1), new MapPoint(x + 2, y + 1), new MapPoint(x - 2, y + 1), // four inside corners
                                        new MapPoint(x - 3, y), new MapPoint(x + 3, y), new MapPoint(x, y + 2), new MapPoint(x, y - 2), //four outside corners
                                        new MapPoint(x + 1, y + 2), new MapPoint(x - 1, y - 2), new MapPoint(x - 1, y + 2), new MapPoint(x + 1, y - 2) }; //four edge pieces
                                        
            }
            case EPieces.Q_Shape:
            {
                return new MapPoint[] { new MapPoint(x + 2, y + 1), new MapPoint(x - 2, y + 1), new MapPoint(x + 2, y - 1), new MapPoint(x - 2, y - 1), // four inside corners
                                        new MapPoint(x - 3, y), new MapPoint(x + 3, y), new MapPoint(x, y + 2), new MapPoint(x, y - 2), //four outside corners
                                        new MapPoint(x + 1, y + 2), new MapPoint(x - 1, y - 2), new MapPoint(x - 1, y + 2), new MapPoint(x + 1, y - 2) }; //four edge pieces            
            }



            // Z SHAPES

            case EPieces.Z_Shape:
            {
                return new MapPoint[] { new MapPoint(x + 2, y), new MapPoint(x - 2, y), new MapPoint(x, y + 2), new MapPoint(x, y - 2), // 4 outside corners
                                        new MapPoint(x + 1, y - 1), new MapPoint(x - 1, y + 1), // two inside corners
                                        new MapPoint(x - 1 - 2, y - 1), new MapPoint(x + 1 + 2, y + 1), // two open end corners
                                        new MapPoint(x - 2, y - 2), new MapPoint(x + 2, y + 2),
                                        new MapPoint(x - 1, y -2), new MapPoint(x + 1, y + 2)}; // two edge pieces

            }
            case EPieces.Z2_Shape:
            {
                return new MapPoint[] { new MapPoint(x + 2, y), new MapPoint(x - 2, y), new MapPoint(x, y + 2), new MapPoint(x, y - 2), // 4 outside corners
                                        new MapPoint(x + 1, y + 1), new MapPoint(x - 1, y - 1), // two inside corners
                                        new MapPoint(x - 1 - 2, y + 1), new MapPoint(x + 1 + 2, y - 1), // two open end corners
                                        new MapPoint(x - 2, y + 2), new MapPoint(x + 2, y - 2),
                                        new MapPoint(x - 1, y + 2), new MapPoint(x + 1, y - 2)}; // two edge pieces
            }

            // SHADOW SHAPE

            case EPieces.Shadow:
            {
                 // The whole 3 by 3 neighbourhood, origin included.
                 return new MapPoint[] { new MapPoint(x - 1, y - 1), new MapPoint(x, y - 1), new MapPoint(x + 1, y - 1),
                                         new MapPoint(x - 1, y), new MapPoint(x, y), new MapPoint(x + 1, y), 
                                         new MapPoint(x - 1, y + 1), new MapPoint(x, y + 1), new MapPoint(x + 1, y + 1)};           
            }
         
            default:
            {
                // FindComboPiecesRecursively and FindMatchedPiecesRecursively skip the neighbour
                // step when this returns null.
                return null;
            }
        }
    }


    
    /// <summary>
    /// Collects every stable piece resting on this one, then the pieces resting on those, upward as
    /// far as HighestLayer. A piece counts when it fills any footprint cell on the next layer, even
    /// a non-origin cell. The list doubles as the visited set, so a piece reached through two cells
    /// is added once, and the order is depth-first from the lowest layer.
    /// </summary>
    private void FindSupportingPiecesRecursively(PieceBehaviour piece, List<PieceBehaviour> pieces)
    {
        // get map points
        MapPoint pos = piece.Position;
        MapPoint[] points = GetMapPointsForPieceAtLocation(piece.Shape, pos.X, pos.Y);

        // next layer up
        int nextLayer = pos.Z + 1;

        // Stops once nextLayer passes the top occupied layer, where nothing can rest.
        if (nextLayer <= HighestLayer)
        {
            foreach (MapPoint p in points)
            {
                PieceBehaviour aboveP = mapPieces[nextLayer, p.X, p.Y];
                if (aboveP != null && aboveP.IsStable)
                {
                    if (!pieces.Contains(aboveP))
                    {
                        pieces.Add(aboveP);
                        FindSupportingPiecesRecursively(aboveP, pieces);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Lets the pieces above a removed or moved piece settle by one layer. A collected piece stays
    /// put when any footprint cell directly below it still holds a live piece. Otherwise its box,
    /// grown by one, is unculled on its current layer, and the piece is re-registered one layer
    /// lower and starts a drop animation. The piece passed in is not moved itself.
    /// </summary>
    public void HandleUnsupportedPiece(PieceBehaviour piece, DropType dropType)
    {
        List<PieceBehaviour> pBsToCheck = new List<PieceBehaviour>();

        FindSupportingPiecesRecursively(piece, pBsToCheck);

        foreach (PieceBehaviour sP in pBsToCheck)
        {
            MapPoint pos = sP.Position;
            MapPoint[] points = GetMapPointsForPieceAtLocation(sP.Shape, pos.X, pos.Y);

            // find the reachable layer
            int layerToCheck = pos.Z - 1;
            // Pieces on layer 0 have nowhere lower to go.
            if (layerToCheck >= 0)
            {
                // The box starts at the origin and is widened by each footprint cell in the loop
                // below.
                PointRect bounds = new PointRect(pos.Y, pos.Y, pos.X, pos.X);

                bool held = false;
                foreach (MapPoint p in points)
                {
                    // Any cell below that is still occupied by a live piece holds this piece. The
                    // pass goes on with the pieces later in the list.
                    if (mapPieces[layerToCheck, p.X, p.Y] != null && !mapPieces[layerToCheck, p.X, p.Y].IsDying)
                        held = true;

                    ExpandBoundingBox(bounds, p);
                }
                // Tested after the loop, so the box is complete even for held pieces.
                if (held)
                    continue;

                // have to include adjacent layers incase a piece is diagonally adjacent
                ExpandBoundingBox(bounds, 1);

                // activate culled pieces in bounding box
                ActivateCulledPieces(bounds, pos.Z);

                // move to new location
                RemovePieceFromMap(sP.Shape, pos.Z, sP.gameObject, pos.X, pos.Y);
                ShadedSphereDeformer SSD = sP.GetComponent<ShadedSphereDeformer>();
                SSD.SetObjectPosition(pos.X, pos.Y, layerToCheck);

                // A piece knocked loose by a gravity drop falls as GravityChain; OnPieceDropEvent
                // skips the combo search for those, so in a chain only the first fall tests for
                // combos. Any other cause starts a plain Gravity drop.
                if( dropType == DropType.Gravity )
                    SSD.StartDrop(DropType.GravityChain);
                else
                    SSD.StartDrop(DropType.Gravity);

                // Re-added with redraw true; RemovePieceFromMap ran first, so the old layer's
                // cells and counts are released before the new ones are written.
                AddPieceToMap(sP.Shape, layerToCheck, sP.gameObject, pos.X, pos.Y, true);
            }
        }
            
    }

    
    /// <summary>
    /// Unculls every live, culled piece in the box on one layer; the range is inclusive on all four
    /// sides, and each raw coordinate goes through WrapPoint before indexing.
    /// </summary>
    private void ActivateCulledPieces(PointRect bound, int layer)
    {
        int left = bound.Left;
        int right = bound.Right;
        int top = bound.Top;
        int bottom = bound.Bottom;

        for (int x = left; x <= right; x++)
        {
            int rootx = MapPoint.WrapPoint(x);

            // for each layer while raw x is less then left, top and bottom
            for (int y = top; y <= bottom; y++)
            {
                int rooty = MapPoint.WrapPoint(y);

                // check the top piece
                PieceBehaviour piece = mapPieces[layer, rootx, rooty];
                if (piece != null)
                {
                    ShadedSphereDeformer SSD = piece.GetComponent<ShadedSphereDeformer>();
                    if (!piece.IsDying && SSD.IsCulled)
                    {
                        SSD.IsCulled = false;
                    }
                }
            }
        }
    }

     /// <summary>
     /// Applies each layer's box to that layer and, when there is one, to the layer beneath it.
     /// </summary>
     private void ActivateCulledPieces(Dictionary<int, PointRect> bounds)
    {
        foreach (KeyValuePair<int, PointRect> bound in bounds)
        {
            ActivateCulledPieces(bound.Value, bound.Key);

            if (bound.Key > 0)
            {
                ActivateCulledPieces(bound.Value, bound.Key - 1);
            }
        }
    }

    /// <summary>
    /// Flood-fills from the piece over same-shaped pieces that touch it on its layer or sit
    /// directly under its origin, marking each IsInCombo so it is not revisited, then grows each
    /// layer's box by 2. With MinCombo met and combos enabled, user drops also pull in adjacent
    /// shadows, the boxes are unculled and the list is returned. Otherwise the flags are cleared
    /// and null is returned, though layerBounds stays filled for the win check.
    /// </summary>
    public List<GameObject> GetComboPieces(GameObject piece, ref Dictionary<int, PointRect> layerBounds, DropType dropType)
    {
        List<GameObject> combo = new List<GameObject>();

        combo.Add(piece);

        PieceBehaviour behaviour = piece.GetComponent(typeof(PieceBehaviour)) as PieceBehaviour;

        // The root is flagged before the search so that its neighbours cannot add it again.
        behaviour.IsInCombo = true;

        MapPoint pos = behaviour.Position;
        int currentX = pos.X;
        int currentY = pos.Y;

        // find the combo items bu the *rawx and *rawy position so we can get the shape
        FindComboPiecesRecursively(combo, layerBounds, piece, behaviour, currentX, currentY);

        foreach (KeyValuePair<int, PointRect> bounds in layerBounds)
        {
            ExpandBoundingBox(bounds.Value, 2);
        }

        // The root counts toward MinCombo: with MinCombo 3, the dropped piece plus two matches
        // qualify.
        if (combo.Count >= GlobalsManager.Instance.MinCombo && EnableCombos)
        {
            // here we can spawn effects for each piece before we move them to the sand layer

            if (dropType == DropType.User)
                FindComboSinglePieces(combo, layerBounds);

            ActivateCulledPieces(layerBounds);

            return combo;
        }
        else
        {
            // set combo flag to false
            foreach (GameObject obj in combo)
            {
                PieceBehaviour beh = obj.GetComponent(typeof(PieceBehaviour)) as PieceBehaviour;
                beh.IsInCombo = false;
            }
        }

        return null;
    }

    /// <summary>
    /// rawX and rawY are the unwrapped origin of the current piece, carried through the recursion
    /// so the per-layer box can grow past the grid edge instead of jumping back. Each layer's box
    /// is created the first time the search reaches that layer.
    /// </summary>
    private void FindComboPiecesRecursively(List<GameObject> combo, Dictionary<int, PointRect> bounds, GameObject root, PieceBehaviour behaviour, int rawX, int rawY)
    {
        MapPoint pos = behaviour.Position;
        int layer = behaviour.Position.Z;

        if (!bounds.ContainsKey(layer))
        {
            bounds.Add(layer, new PointRect( pos.rawY, pos.rawY, pos.rawX, pos.rawX));
        }

        MapPoint[] points = GetMapPointsForPieceAtLocation(behaviour.Shape, rawX, rawY);

        foreach (MapPoint p in points)
        {
            ExpandBoundingBox(bounds[layer], p);
        }

        // try vertical
        if (layer > 0)
        {
            // Vertical step: only a piece of the same shape whose origin is this same cell
            // qualifies, and the raw coordinates are passed on unchanged because the origin keeps
            // its x and y.
            PieceBehaviour vP = mapPieces[layer - 1, pos.X, pos.Y];

            if (vP != null)
            {
                GameObject check = vP.gameObject;
                MapPoint vPos = vP.Position;

                // This step tests combo.Contains, while the same-layer step below tests IsInCombo;
                // both stop a piece from being added twice.
                if (vP.Shape == behaviour.Shape && vPos.X == pos.X && vPos.Y == pos.Y && !combo.Contains(check))
                {
                    combo.Add(check);
                    vP.IsInCombo = true;
                    FindComboPiecesRecursively(combo, bounds, check, vP, rawX, rawY);
                }
            }
        }

        // find piece on this layer using the boundaries of the shape because they are adjacent (using raw axis)
        points = GetBoundaryPointsForPieceAtLocation(behaviour.Shape, rawX, rawY);

        if (points != null)
        {
            foreach (MapPoint boundPoint in points)
            {
                PieceBehaviour pB = mapPieces[layer, boundPoint.X, boundPoint.Y];

                // A neighbour is accepted only when the boundary point is its origin and it is not
                // yet flagged; its raw coordinates become the next origin.
                if (pB != null && (!pB.IsInCombo) && pB.Position.Equals(boundPoint) && (pB.Shape == behaviour.Shape))
                {
                    GameObject pG = pB.gameObject;
                    combo.Add(pG);
                    pB.IsInCombo = true;
                    FindComboPiecesRecursively(combo, bounds, pG, pB, boundPoint.rawX, boundPoint.rawY);
                }


            }
        }
    }

    /// <summary>
    /// Pulls shadows into a combo: within each layer's grown box, a Shadow that is neither flagged
    /// nor dying joins when any cell of its 3 by 3 block holds a flagged, non-exploding, non-shadow
    /// piece. Passes repeat while the last one added something, up to MaxSingleCleanup + 1 passes.
    /// </summary>
    private void FindComboSinglePieces(List<GameObject> combo, Dictionary<int, PointRect> layerBounds)
    {
        foreach (KeyValuePair<int, PointRect> kvp in layerBounds)
        {
            bool killed = false;
            int count = 0;

            int left = kvp.Value.Left;
            int right = kvp.Value.Right;
            int top = kvp.Value.Top;
            int bottom = kvp.Value.Bottom;

            do
            {
                killed = false;
                for (int x = left; x <= right; x++)
                {
                    int rootx = MapPoint.WrapPoint(x);

                    // for each layer while raw x is less then left, top and bottom
                    for (int y = top; y <= bottom; y++)
                    {
                        int rooty = MapPoint.WrapPoint(y);

                        if (mapPieces[kvp.Key, rootx, rooty] != null)
                        {
                            GameObject piece = mapPieces[kvp.Key, rootx, rooty].gameObject;
                            PieceBehaviour pieceBehaviour = mapPieces[kvp.Key, rootx, rooty];

                            if (pieceBehaviour.Shape == EPieces.Shadow && (!pieceBehaviour.IsInCombo) && !pieceBehaviour.IsDying)
                            {
                                MapPoint[] nPoints = GetBoundaryPointsForPieceAtLocation(EPieces.Shadow, rootx, rooty);

                                foreach (MapPoint nPoint in nPoints)
                                {
                                    if (mapPieces[kvp.Key, nPoint.X, nPoint.Y] != null)
                                    {
                                        PieceBehaviour neighbouringPieceBehaviour = mapPieces[kvp.Key, nPoint.X, nPoint.Y];

                                        // if a nonshadow neighbour is in combo, add the shadow
                                        if (neighbouringPieceBehaviour.IsInCombo &&
                                            !neighbouringPieceBehaviour.IsExploding &&
                                            neighbouringPieceBehaviour.Shape != EPieces.Shadow)
                                        {
                                                pieceBehaviour.IsInCombo = true;
                                                // killed records that this pass added at least one
                                                // shadow.
                                                killed = true;

                                            combo.Add(piece);
                                            // One qualifying neighbour is enough; break keeps the
                                            // shadow from being added again for another neighbour.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                count++;
            }
            while (count <= MaxSingleCleanup && killed);
        }
    }

    //
    // MATCHING
    //

    public void ResetMatchedPieceList()
    {
        // clear our matched pieces
        foreach (GameObject gameBehp in LastMatchedPieces)
        {
            // Undoes the match preview: it restores the material of each listed piece that still
            // exists and is not dying (a destroyed Unity object compares equal to null), empties
            // the list, blends the EM back to its default alpha and resets the shadow's material.
            if (gameBehp != null)
            {
                PieceBehaviour pB = gameBehp.GetComponent<PieceBehaviour>();
                if (!pB.IsDying)
                    gameBehp.GetComponent<MaterialBehaviour>().ResetMaterial();
            }
        }
        LastMatchedPieces.Clear();

        ShadedSphereDeformer EM = GameplayManager.Instance.EMController;
        if (EM != null)
        {
            EM.BlendToAlpha(GameplayManager.Instance.EMMatchTime, GameplayManager.Instance.EMDefaultAlpha, false, false);
        }

        ShadedSphereDeformer shadow = GameplayManager.Instance.ShadowController;
        if (shadow != null)
        {
            shadow.GetComponent<MaterialBehaviour>().ResetMaterial();
        }

       
    }

    /// <summary>
    /// Preview for a piece hovering at (X, Y): it finds the layer the piece would land on and
    /// highlights matching pieces reachable from there. The highlights stay only when at least
    /// MinCombo - 1 pieces were found, because the hovering piece would complete the count; with
    /// MinCombo 3, two matches keep the highlights and also light the EM and the shadow.
    /// </summary>
    public void CheckForMatchAtPosition(EPieces shape, int X, int Y)
    {
        // clear our matched pieces
        ResetMatchedPieceList();

        // get rect dictionary

        Dictionary<int, PointRect> bounds = new Dictionary<int, PointRect>(100);
        

        // get the Z position
        int z = GetHighestLayerForNewPiece(shape, X, Y) + 1;
      
        // create start point
        MapPoint startPoint = new MapPoint(X, Y, z);

        // try to match pieces
        FindMatchedPiecesRecursively( bounds, shape, startPoint, X, Y);

        foreach (KeyValuePair<int, PointRect> bound in bounds)
        {
            ExpandBoundingBox(bound.Value, 2);
        }
        
        // only highlighted matched pieces if there is enough to create a match  (one less then combo as base counts)
        if (LastMatchedPieces.Count >= GlobalsManager.Instance.MinCombo - 1)
        {
            if (DoSinglePieceMatching)
                FindMatchedSinglePieces(bounds);

            // While the combo reward is active, every stable piece in the explosion square around
            // the landing point is highlighted as well.
            if (ScoreManager.Instance.IsComboRewardActive)
                DoSmallExplosionMatch(shape, startPoint);

            // alpha highlight the em
            ShadedSphereDeformer EM = GameplayManager.Instance.EMController;

            if (EM != null)
            {
                EM.BlendToAlpha( GameplayManager.Instance.EMMatchTime, GameplayManager.Instance.EMMatchedAlpha, false, false);
            }

            // highlight the shadow
            ShadedSphereDeformer shadow = GameplayManager.Instance.ShadowController;
            if (shadow != null)
            {
                shadow.GetComponent<MaterialBehaviour>().SetHighlightMaterial();
            }
        }
        else
        {
            // clear our matched pieces
            ResetMatchedPieceList();
        }
    }


    /// <summary>
    /// Preview counterpart of FindComboPiecesRecursively: it follows the same vertical and
    /// boundary-point rules, but it records pieces in LastMatchedPieces and highlights them instead
    /// of setting IsInCombo, and it skips pieces already in a live combo. currentPoint supplies the
    /// layer and cell, and rawX and rawY supply the unwrapped origin.
    /// </summary>
    private void FindMatchedPiecesRecursively(Dictionary<int, PointRect> bounds, EPieces shape, MapPoint currentPoint, int rawX, int rawY)
    {
        int layer = currentPoint.Z;

        // check boundaries
        if (!bounds.ContainsKey(layer))
        {
            bounds.Add(layer, new PointRect(currentPoint.rawY, currentPoint.rawY, currentPoint.rawX, currentPoint.rawX));
        }

        // quick out
        MapPoint[] points = GetMapPointsForPieceAtLocation(shape, rawX, rawY);

        foreach (MapPoint p in points)
            ExpandBoundingBox(bounds[layer], p);

        // try vertical
        if (layer > 0)
        {
            // On the first call the current point is the landing cell, so this looks for the piece
            // directly beneath it whose origin is that same cell.
            PieceBehaviour vP = mapPieces[layer - 1, currentPoint.X, currentPoint.Y];

            if (vP != null)
            {
                GameObject check = vP.gameObject;
                MapPoint vPos = vP.Position;

                if (vP.Shape == shape && vPos.X == currentPoint.X && vPos.Y == currentPoint.Y && !vP.IsInCombo && !LastMatchedPieces.Contains(check))
                {
                    LastMatchedPieces.Add(check);

                    check.GetComponent<MaterialBehaviour>().SetHighlightMaterial();

                    FindMatchedPiecesRecursively(bounds, shape, vP.Position, rawX, rawY);
                }
            }
        }

        // find piece on this layer using the boundaries of the shape because they are adjacent (using raw axis)
        points = GetBoundaryPointsForPieceAtLocation(shape, rawX, rawY);

        if (points != null)
        {
            foreach (MapPoint boundPoint in points)
            {
                PieceBehaviour pB = mapPieces[layer, boundPoint.X, boundPoint.Y];

                if (pB != null && (!pB.IsInCombo) && !LastMatchedPieces.Contains(pB.gameObject) && pB.Position.Equals(boundPoint) && (pB.Shape == shape))
                {
                    LastMatchedPieces.Add(pB.gameObject);
                    pB.gameObject.GetComponent<MaterialBehaviour>().SetHighlightMaterial();

                    FindMatchedPiecesRecursively(bounds, shape, pB.Position, boundPoint.rawX, boundPoint.rawY);
                }
            }
        }
    }


    /// <summary>
    /// Preview counterpart of FindComboSinglePieces: within each layer's box, a stable Shadow not
    /// yet listed is added and highlighted when any cell of its 3 by 3 block holds a listed,
    /// stable, non-shadow piece.
    /// </summary>
    private void FindMatchedSinglePieces(Dictionary<int, PointRect> layerBounds)
    {

        foreach (KeyValuePair<int, PointRect> kvp in layerBounds)
        {
            bool killed = false;
            int count = 0;

            int left = kvp.Value.Left;
            int right = kvp.Value.Right;
            int top = kvp.Value.Top;
            int bottom = kvp.Value.Bottom;

            do
            {
                killed = false;
                for (int x = left; x <= right; x++)
                {
                    int rootx = MapPoint.WrapPoint(x);

                    // for each layer while raw x is less then left, top and bottom
                    for (int y = top; y <= bottom; y++)
                    {
                        int rooty = MapPoint.WrapPoint(y);

                        PieceBehaviour pieceBehaviour = mapPieces[kvp.Key, rootx, rooty];
                        if (pieceBehaviour != null)
                        {
                            GameObject piece = pieceBehaviour.gameObject;

                            if (pieceBehaviour.Shape == EPieces.Shadow && !LastMatchedPieces.Contains(piece) && pieceBehaviour.IsStable)
                            {
                                MapPoint[] nPoints = GetBoundaryPointsForPieceAtLocation(EPieces.Shadow, rootx, rooty);

                                foreach (MapPoint nPoint in nPoints)
                                {
                                    PieceBehaviour neighbouringPieceBehaviour = mapPieces[kvp.Key, nPoint.X, nPoint.Y];
                                    if (neighbouringPieceBehaviour != null)
                                    {
                                        // if a nonshadow neighbour is in combo, add the shadow
                                        if (LastMatchedPieces.Contains(neighbouringPieceBehaviour.gameObject) &&
                                            neighbouringPieceBehaviour.Shape != EPieces.Shadow && 
                                            neighbouringPieceBehaviour.IsStable)
                                        {

                                            LastMatchedPieces.Add(pieceBehaviour.gameObject);

                                            pieceBehaviour.gameObject.GetComponent<MaterialBehaviour>().SetHighlightMaterial();
                                            break;

                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                count++;
            }
            while (count <= MaxSingleCleanup && killed);
        }
    }


    //
    // BOUNDING BOX METHODS
    //
    private void ExpandBoundingBox(PointRect bounds, MapPoint point)
    {
        // Grows the box to include the point's raw, unwrapped coordinates, so a box built near an
        // edge can extend beyond the grid range; the methods that scan such boxes pass each
        // coordinate through WrapPoint.
        bounds.Top = point.rawY < bounds.Top ? point.rawY : bounds.Top;
        bounds.Bottom = point.rawY > bounds.Bottom ? point.rawY : bounds.Bottom;
        bounds.Left = point.rawX < bounds.Left ? point.rawX : bounds.Left;
        bounds.Right = point.rawX > bounds.Right ? point.rawX : bounds.Right;
    }


    /// <summary>
    /// Union of the two boxes, written into lhv.
    /// </summary>
    private void ExpandBoundingBox(PointRect lhv, PointRect rhv)
    {
        lhv.Top = rhv.Top < lhv.Top ? rhv.Top : lhv.Top;
        lhv.Left = rhv.Left < lhv.Left ? rhv.Left : lhv.Left;
        lhv.Bottom = rhv.Bottom > lhv.Bottom ? rhv.Bottom : lhv.Bottom;
        lhv.Right = rhv.Right > lhv.Right ? rhv.Right : lhv.Right;
    }

    /// <summary>
    /// Grows every side by size: a box with Left 5 and Right 7 grown by 2 becomes 3 to 9, and a
    /// negative size shrinks it.
    /// </summary>
    private void ExpandBoundingBox(PointRect lhv, int size)
    {
        lhv.Top -= size;
        lhv.Left -= size;
        lhv.Bottom += size;
        lhv.Right += size;        
    }


    /*
     * MAP EXPORT INTERFACE
     */
    private int ArrayPointToMapPoint(int v)
    {
        // Flip the coordinate space
        return (GlobalsManager.Instance.UnitsPerAxis - 1) - (v);
    }

    /// <summary>
    /// Flips grid indices the same way LoadLevel flips design coordinates: with 16 units, 0 becomes
    /// 15 and 15 becomes 0, and the MapPoint overload flips both axes.
    /// </summary>
    private MapPoint ArrayPointToMapPoint(MapPoint v)
    {
        // Flip the coordinate space
        int M = GlobalsManager.Instance.UnitsPerAxis - 1;
        return new MapPoint(M - v.X, M - v.Y);
    }


    /*
     * COUNT QUERIES
     */

    public int GetNumberOfShapesOnLayer(int layer)
    {
        // Per-layer and total counts kept by AddPieceToMap and RemovePieceFromMap; the layer index
        // must be below MaxLayers.
        return layerCounts[layer];
    }

    public int GetNumberOfBlocksOnLayer(int layer)
    {
        return layerComposition[layer];
    }

    public int GetNumberOfShapes()
    {
        return totalCount;
    }

    /*
     * VERIFICATION METHODS
     */

    public bool CheckShadowMatched(int x, int y)
    {
        // Wraps the cell, takes the top live layer across it and the cells at y - 1 and y + 1 (the
        // I_Shape footprint), and reports a match, broadcasting an event, only when the piece on
        // that layer at the cell has its origin there.
        int mX = MapPoint.WrapPoint(x);
        int mY = MapPoint.WrapPoint(y);

        int z = GetHighestLayerForNewPiece(EPieces.I_Shape, mX, mY);

        if (z >= 0 )
        {
            PieceBehaviour P = mapPieces[z, mX, mY];
            if (P != null)
            {
                MapPoint pos = P.Position;
                if (pos.X == mX && pos.Y == mY)

                {
                    GameUtility.BroadcastMessage(OnShadowMatchedEventHandler.EventName, new OnShadowMatchedEventHandler(gameObject));
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Broadcasts and returns true when any boundary point of the shape at (x, y) on layer z holds
    /// a piece of the same shape; unlike the combo search, the neighbour's origin is not checked,
    /// so any of its cells counts.
    /// </summary>
    public bool CheckNeighbourMatched(EPieces shape, int x, int y, int z)
    {
        int mX = MapPoint.WrapPoint(x);
        int mY = MapPoint.WrapPoint(y);
        int mZ = z;

        MapPoint[] mPs = GetBoundaryPointsForPieceAtLocation(shape, mX, mY);

        foreach (MapPoint mP in mPs)
        {
            PieceBehaviour P = mapPieces[mZ, mP.X, mP.Y];

            if (P != null)
            {
                if (P.Shape == shape)
                {
                    GameUtility.BroadcastMessage(OnNeighbourMatchedEventHandler.EventName, new OnNeighbourMatchedEventHandler(gameObject));
                    return true;
                }
            }
        }

        return false;
    }







    /*
     * POWERUP METHODS
     */

    private void DoSmallExplosion(GameObject piece, MapPoint position)
    {
        // explode starting from the height
        int startHeight = position.Z;
        // Collects each stable piece whose origin lies in the explosion square, on the trigger
        // layer and up to SmallExplosionLayers below it. It then unculls a square 2 cells wider on
        // each side that reaches one layer lower, and hands the list to GameplayManager. With the
        // defaults at layer 4, pieces on layers 4 to 2 are collected and layers 4 to 1 are
        // unculled.
        int endHeight = Mathf.Max(position.Z - SmallExplosionLayers, 0);

        // collect a list of game objects to explode
        int pMinX = position.X - Mathf.FloorToInt(SmallExplosionExtent/2f);
        int pMinY = position.Y - Mathf.FloorToInt(SmallExplosionExtent/2f);
        int pMaxX = position.X + Mathf.CeilToInt(SmallExplosionExtent / 2f);
        int pMaxY = position.Y + Mathf.CeilToInt(SmallExplosionExtent / 2f);

        List<GameObject> gOsToKill = new List<GameObject>();

        for (int i = startHeight; i >= endHeight; i--)
        {
            for (int x = pMinX; x < pMaxX; x++)
            {
                int mxB = MapPoint.WrapPoint(x);

                for (int y = pMinY; y < pMaxY; y++)
                {
                    int myB = MapPoint.WrapPoint(y);

                    PieceBehaviour pieceBeh = mapPieces[i, mxB, myB];

                    if (pieceBeh != null)
                    {
                        MapPoint posB = pieceBeh.Position;

                        // Matching on the origin adds each multi-cell piece once; a piece whose
                        // origin lies outside the square is left alone even when it overlaps the
                        // square.
                        if (mxB == posB.X && myB == posB.Y && pieceBeh.IsStable)
                        {
                            gOsToKill.Add(pieceBeh.gameObject);
                        }
                    }
                }
            }
        }

        // activate any pieces that can be activated
        // expand the bounding box by 2 (so we get all layers)
        pMinX = position.X - Mathf.FloorToInt(SmallExplosionExtent / 2f) - 2;
        pMinY = position.Y - Mathf.FloorToInt(SmallExplosionExtent / 2f) - 2;
        pMaxX = position.X + Mathf.CeilToInt(SmallExplosionExtent / 2f) + 2;
        pMaxY = position.Y + Mathf.CeilToInt(SmallExplosionExtent / 2f) + 2;
        // endHeight - 1 is clamped so that the unculling never goes below layer 0.
        endHeight = Mathf.Max(endHeight - 1, 0);

        for (int i = startHeight; i >= endHeight; i--)
        {
            for (int x = pMinX; x < pMaxX; x++)
            {
                int mxB = MapPoint.WrapPoint(x);

                for (int y = pMinY; y < pMaxY; y++)
                {
                    int myB = MapPoint.WrapPoint(y);

                    PieceBehaviour pieceBeh = mapPieces[i, mxB, myB];
                    if (pieceBeh != null)
                    {
                        ShadedSphereDeformer SSD = pieceBeh.GetComponent<ShadedSphereDeformer>();
                        if (!pieceBeh.IsDying && SSD.IsCulled)
                        {
                            SSD.IsCulled = false;
                        }
                    }
                }
            }
        }


        GameplayManager.Instance.HandleExplosion(position, gOsToKill);
        
    }


    /// <summary>
    /// Preview of the explosion: it uses the same square and layers as DoSmallExplosion, but adds
    /// stable origin pieces to LastMatchedPieces and highlights them instead of exploding them, and
    /// unculls no extra area.
    /// </summary>
    private void DoSmallExplosionMatch(EPieces shape, MapPoint position)
    {
        // explode starting from the height
        int startHeight = position.Z;
        int endHeight = Mathf.Max(position.Z - SmallExplosionLayers, 0);

        // collect a list of game objects to explode
        int pMinX = position.X - Mathf.FloorToInt(SmallExplosionExtent / 2f);
        int pMinY = position.Y - Mathf.FloorToInt(SmallExplosionExtent / 2f) ;
        int pMaxX = position.X + Mathf.CeilToInt(SmallExplosionExtent / 2f) ;
        int pMaxY = position.Y + Mathf.CeilToInt(SmallExplosionExtent / 2f) ;


        for (int i = startHeight; i >= endHeight; i--)
        {
            for (int x = pMinX; x < pMaxX; x++)
            {
                int mxB = MapPoint.WrapPoint(x);

                for (int y = pMinY; y < pMaxY; y++)
                {
                    int myB = MapPoint.WrapPoint(y);

                    PieceBehaviour pieceBeh = mapPieces[i, mxB, myB];

                    if (pieceBeh != null)
                    {
                        MapPoint posB = pieceBeh.Position;

                        if (mxB == posB.X && myB == posB.Y && pieceBeh.IsStable && !LastMatchedPieces.Contains(pieceBeh.gameObject))
                        {
                            LastMatchedPieces.Add(pieceBeh.gameObject);

                            pieceBeh.gameObject.GetComponent<MaterialBehaviour>().SetHighlightMaterial();
                        }
                    }
                }
            }
        }     
    }


    /*
     * EVENT MANAGEMENT
     */

    private void OnPieceKilledEvent(OnPieceKilledHandler eventArgs)
    {

        // The order matters. The deformer is dropped and the cells are cleared first, so the dead
        // piece no longer counts as support when the pieces above it are resettled. The object
        // goes back to the pool last because HandleUnsupportedPiece still reads its PieceBehaviour
        // and Position.
        DeformerManager.Instance.RemoveDeformer(eventArgs.Sender.GetComponent(typeof(ShadedSphereDeformer)) as ShadedSphereDeformer);
        RemovePieceFromMap(eventArgs.Shape, eventArgs.Position.Z, eventArgs.Sender, eventArgs.Position.X, eventArgs.Position.Y);

        // handle gravity for the falling peice
        if (eventArgs.DropType == DropType.Gravity || eventArgs.DropType == DropType.GravityChain || eventArgs.DropType == DropType.Explosion || eventArgs.DropType == DropType.User)
            HandleUnsupportedPiece(eventArgs.Sender.GetComponent<PieceBehaviour>(), eventArgs.DropType);

        // release game object back to pool
        PieceFactory.Instance.DestroyPiece(eventArgs.Sender);
    }

    /// <summary>
    /// After a Gravity, GravityChain or Explosion drop lands, a non-shadow piece that is not
    /// exploding runs the combo search as a Gravity drop, except after chained drops, and then the
    /// pieces above it are resettled; User drops are not handled here.
    /// </summary>
    private void OnPieceDropEvent(OnPieceDropEventHandler eventArgs)
    {
        // handle gravity for the falling peice
        if (eventArgs.DropType == DropType.Gravity || eventArgs.DropType == DropType.GravityChain || eventArgs.DropType == DropType.Explosion)
        {

            // PRIZE PIECES
            PieceBehaviour pBehav = eventArgs.Sender.GetComponent<PieceBehaviour>();
            if (pBehav.Shape != EPieces.Shadow && eventArgs.DropType != DropType.GravityChain && pBehav != null && !pBehav.IsExploding)
            {
                HandleCombo(eventArgs.Sender, DropType.Gravity);
            }

            HandleUnsupportedPiece(eventArgs.Sender.GetComponent<PieceBehaviour>(), eventArgs.DropType);
        }
    }

    /// <summary>
    /// Top layer with a non-zero piece count; an empty map and a map using only layer 0 both give
    /// 0.
    /// </summary>
    public int FindHighestLayer()
    {
        // start layer should be the highest layer that has a shadow pixel
        for (int L = GlobalsManager.Instance.MaxLayers - 1; L >= 0; L--)
        {
            if (layerCounts[L] > 0)
            {
                return L;
            }
        }

        return 0;
    }

    /// <summary>
    /// Top layer holding at least one stable piece, scanning down from FindHighestLayer; 0 when no
    /// piece is stable.
    /// </summary>
    public int FindHighestStableLayer()
    {
        int highestLayer = FindHighestLayer();
        for (int L = highestLayer; L >= 0 ; L--)
        {
            foreach (PieceBehaviour p in layerPieces[L])
            {
                if (p.IsStable)
                    return L;      
            }
        }

        return 0;
    }



    // tell map manager to reload level data, and re-instantiate pieces
    private void OnLoadLevelEvent(OnLoadLevelEventHandler eventArgs)
    {
        // Rebuilds the map for the requested level through LoadLevel.
        LoadLevel(eventArgs.Level);
    }

    /// <summary>
    /// Only the Explosion pickup does anything, and only before the game starts ending. The whole
    /// map is then tested for a win, and StartEndGame ignores the call when the game is already
    /// ending.
    /// </summary>
    private void OnRequestPowerupEvent(OnRequestPowerupEventHandler eventArgs)
    {
        if (!gameEnding)
        {
            switch (eventArgs.Pickup)
            {
                case (EPickups.Explosion):
                {
                    // create explosion based on scale of powerup
                    DoSmallExplosion(eventArgs.Sender, eventArgs.Position);

                    break;
                }
            }
        }

        // to check windowing
        CheckHasWonGame(new PointRect(0, GlobalsManager.Instance.UnitsPerAxis, 0, GlobalsManager.Instance.UnitsPerAxis));
        
    }

    /// <summary>
    /// Empties the preview list without restoring materials, so later ResetMatchedPieceList calls
    /// leave the pieces alone during the win animation. The aced achievement needs a perfect game
    /// on a level numbered above 7.
    /// </summary>
    private void OnGameOverStartEvent(OnGameOverStartEventHandler eventArgs)
    {
        // clear our matched pieces (for win animation)
        LastMatchedPieces.Clear();

        // throw the ace achievement
        if (ScoreManager.Instance.PerfectGame && Data.LevelNumber > 7)
            AchievementManager.Instance.ReportAchievement("grp.Achievement_Aced", 100.0f);
    }

    // clean up level, increment level, get current progress, and destroy level memory
    private void OnGameOverEvent(OnGameOverHandler eventArgs)
    {
            // Game over and reset both tear the level down through UnloadLevel.
            UnloadLevel();
    }

    // reset memory to the start...
    private void OnGameResetEvent(OnGameResetEventHandler eventArgs)
    {
        UnloadLevel();
    }
}
