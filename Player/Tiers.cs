/*
 * Builds the objects of a chapter scene. Tier creates the UI toolkits and one ScreenManager, then
 * the intro, pause and level-complete screens, the cameras, the explosion and piece prefabs, the
 * tutorials, prizes, music and sky, and last the object that carries the input, gameplay, score
 * and map managers. Drawn, WithToolkit, Tutorial and Lines are small builders for Tier and
 * Tutorials. The ScreenManager is made early because the pause and level-complete screens and the
 * gameplay and score managers are all handed that same instance. The order of ShapeNames decides
 * which shadow and preview prefab each gameplay field receives.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// The chapter scenes Level_Tier1 .. Level_Tier7: the planet with its managers, the HUD, intro,
/// pause and level-complete screens, tutorials, pieces and scenery.
/// </summary>
public static partial class Scenes
{
  /// <summary>
  /// Only the shadow and preview prefabs follow this order, and the assignments to the gameplay
  /// fields pick them by index, so inserting or moving a name shifts every later pair. It holds
  /// eleven names in an order of its own, so an index into this array means nothing in any other
  /// list of shape names.
  /// </summary>
  static readonly string[] ShapeNames = { "I", "I2", "L", "L2", "O", "T", "T2", "T3", "T4", "Z", "Z2" };

  /// <summary>
  /// A prefab that draws: a renderer with the material, plus the components given.
  /// </summary>
  static GameObject Drawn(string name, Material material, params Type[] components)
  {
    GameObject prefab = Host.Prefab(name);
    // sharedMaterial puts the very Material object on the renderer, so every prefab built from one
    // material, such as all the pieces from "Standard", shares it.
    prefab.AddComponent<Renderer>().sharedMaterial = material;
    // Each type passed adds one component, in order; with no types the prefab carries only the
    // renderer.
    foreach (Type t in components)
    {
      prefab.AddComponent(t);
    }
    return prefab;
  }

  /// <summary>
  /// A screen behaviour on an object of its own with its toolkit.
  /// </summary>
  static T WithToolkit<T>(string name) where T : MonoBehaviour
  {
    // The toolkit goes on the object first and the behaviour joins it, so
    // GetComponent<UIToolkit>() on the returned behaviour, as the pause and level-complete setup
    // does, finds that toolkit.
    return Add<UIToolkit>(name).gameObject.AddComponent<T>();
  }

  static TutorialManager.TutorialTextRecord[] Lines(params string[] lines)
  {
    // Texts are placed in pixels down from the top, under the tutorial box.
    return lines.Select((text, i) => new TutorialManager.TutorialTextRecord { Text = text, Position = new Vector3(512, 330 + 40 * i, -1) }).ToArray();
  }

  static GameObject Tutorial<T>(int number, Action<T> set) where T : MonoBehaviour
  {
    // The prefab is named from the number, so Tutorial<Tutorial3>(3, …) gives "Tutorial3" carrying
    // a Tutorial3 component.
    GameObject prefab = Host.Prefab("Tutorial" + number);
    set(prefab.AddComponent<T>());
    return prefab;
  }

  static TutorialManager Tutorials()
  {
    // Vector3 is a struct, so each box field below gets its own copy of this one point.
    Vector3 box = At(512, -384);
    TutorialManager tutorials = Add<TutorialManager>("Tutorials");
    tutorials.Tutorial1Resource = Tutorial<Tutorial1>(1, t =>
    {
      t.boxRightPosition = box;
      t.arrowPosition = At(512, -250);
      t.Step1Text = Lines("Your piece waits in the queue.", "Double tap to go on.");
      t.Step2Text = Lines("Drag to turn the planet", "and move the cursor.");
      t.Step3Text = Lines("Double tap to drop the piece", "on the stack of its shape.");
      t.Step4Text = Lines("The hole is through to the core.", "Double tap to finish.");
    });
    tutorials.Tutorial2Resource = Tutorial<Tutorial2>(2, t =>
    {
      t.boxRightPosition = box;
      t.boxCenterPosition = box;
      t.boxLeftPosition = box;
      t.arrowPosition = At(512, -250);
      t.Step1Text = Lines("Three pieces of a shape that touch", "clear away. Double tap to go on.");
      t.Step2Text = Lines("The shadows beside them clear too.", "Double tap to go on.");
      t.Step3Text = Lines("The gear shows the next pieces.");
      t.Step4Text = Lines("Tap a piece of the next shape to lift it,", "then drag it beside another one.");
      t.Step5Text = Lines("Tap to put it down.");
      t.Step6Text = Lines("Double tap to drop a piece.");
    });
    tutorials.Tutorial3Resource = Tutorial<Tutorial3>(3, t =>
    {
      t.boxCenterPosition = box;
      t.arrowPosition = At(512, -250);
      t.Step1Text = Lines("Clear a hole of the goal size", "down to the core. Double tap to play.");
    });
    tutorials.Tutorial4Resource = Tutorial<Tutorial4>(4, t =>
    {
      t.boxCenterPosition = box;
      t.arrowPosition = At(60, -300);
      t.Step1Text = Lines("The planet is round: turning it", "brings new cells around. Double tap.");
      t.Step2Text = Lines("The timer drains while you wait.", "Double tap to go on.");
      t.Step3Text = Lines("When it runs out, the piece", "drops by itself. Wait for it.");
    });
    // Tutorials 5, 6 and 7 set no arrowPosition, and 6 and 7 set only the centre box; fields not
    // set here keep their default values.
    tutorials.Tutorial5Resource = Tutorial<Tutorial5>(5, t =>
    {
      t.boxCenterPosition = box;
      t.boxRightPosition = box;
      t.Step1Text = Lines("A drop that clears nothing", "costs a stage of the timer. Double tap.");
      t.Step2Text = Lines("Watch what happens.", "Double tap to go on.");
      t.Step3Text = Lines("Each miss costs a stage.", "Double tap to go on.");
      t.Step4Text = Lines("No stages left: the level is lost.", "Double tap to try again.");
    });
    tutorials.Tutorial6Resource = Tutorial<Tutorial6>(6, t =>
    {
      t.boxCenterPosition = box;
      t.Step1Text = Lines("Lower layers show as the ones", "above them clear. Double tap to play.");
    });
    tutorials.Tutorial7Resource = Tutorial<Tutorial7>(7, t =>
    {
      t.boxCenterPosition = box;
      t.Step1Text = Lines("Bigger goals need several drops.", "Double tap to play.");
    });
    return tutorials;
  }

  static void Tier(int tier)
  {
    // These two run before anything else, and the UI returned by Interface is handed to the screen
    // manager.
    Persistent();
    UI ui = Interface();
    UIToolkit gameFont = Add<UIToolkit>("GameFont");
    UIToolkit font = Add<UIToolkit>("FEFont");
    UIToolkit hud = Add<UIToolkit>("HUD");
    UIToolkit prizes = Add<UIToolkit>("Prizes");
    // Built before the screen manager, which receives the array as PrizeTiers.
    GameObject[] prizeTiers = PrizeTiers();

    ScreenManager screens = Add<ScreenManager>("Screens");
    screens.UIManager = ui;
    // The manager gets no screen prefabs and ScreenIDs.None as its first screen; the intro, pause
    // and level-complete screens are created directly below.
    screens.FirstScreenID = ScreenIDs.None;
    screens.ScreenPrefabs = new ScreenManager.ScreenRecord[0];
    screens.HUD = hud;
    screens.prizes = prizes;
    screens.GameFontToolkit = gameFont;
    screens.FEFontToolkit = font;
    screens.PrizeTiers = prizeTiers;

    LevelIntro intro = WithToolkit<LevelIntro>("Intro");
    intro.OverlayPosition = At(512, -384);
    intro.LevelTitleTextPosition = At(512, -150);
    intro.LevelTierTextPosition = At(512, -210);
    intro.ClearSpaceTitlePosition = At(380, -290);
    intro.ClearSpaceValuePosition = At(620, -290);
    intro.WinSizePosition = At(512, -420);
    intro.PlayButtonPosition = At(512, -580);
    intro.LoadingPosition = At(462, -530);

    Pause pause = WithToolkit<Pause>("Pause");
    // Reads the toolkit that WithToolkit put on the pause object, so the manager holds that same
    // toolkit.
    screens.pause = pause.GetComponent<UIToolkit>();
    pause.screenManager = screens;
    pause.BackgroundPosition = At(512, -384);
    pause.ResumeButtonPosition = At(512, -330);
    pause.MusicButtonPosition = At(362, -460);
    pause.SFXButtonPosition = At(662, -460);
    pause.RedoButtonPosition = At(412, -600);
    pause.GridButtonPosition = At(612, -600);
    pause.LoadingPosition = At(462, -334);
    pause.LevelTitleTextPosition = At(512, -80);
    pause.LevelTierTextPosition = At(512, -140);
    pause.ClearSpaceTitlePosition = At(380, -200);
    pause.ClearSpaceValuePosition = At(620, -200);
    pause.WinSizePosition = At(850, -330);

    LevelComplete complete = WithToolkit<LevelComplete>("LevelComplete");
    screens.levelComplete = complete.GetComponent<UIToolkit>();
    // The level-complete screen, the gameplay manager and the score manager all receive this one
    // ScreenManager.
    complete.atlasManager = screens;
    complete.BackgroundPosition = At(512, -384);
    complete.LevelTitleWinPosition = At(512, -60);
    complete.LevelTierWinPosition = At(512, -120);
    complete.LevelTitleLosePosition = At(512, -150);
    complete.LevelTierLosePosition = At(512, -210);
    complete.PrizeBadgePosition = At(220, -250);
    complete.PrizeTitlePosition = At(220, -380);
    complete.PrizeDescriptionPosition = At(220, -450);
    complete.MaxComboTextPosition = At(560, -230);
    complete.MaxComboValuePosition = At(620, -230);
    complete.PerfectGameTextPosition = At(560, -290);
    complete.PerfectGameValuePosition = At(620, -290);
    complete.TimeBonusTextPosition = At(560, -350);
    complete.TimeBonusValuePosition = At(620, -350);
    complete.TotalTextWinPosition = At(560, -430);
    complete.TotalValueWinPosition = At(620, -430);
    complete.StarOutlinePosition = At(860, -250);
    complete.StarPosition = At(860, -250);
    complete.StarTextPosition = At(760, -520);
    complete.StarValuePosition = At(860, -520);
    complete.ExplodePosition1 = At(830, -230);
    complete.ExplodePosition2 = At(890, -230);
    complete.ExplodePosition3 = At(860, -280);
    complete.ContinueButtonPosition = At(512, -650);
    complete.TotalTextLosePosition = At(512, -330);
    complete.TotalValueLosePosition = At(512, -390);
    complete.RetryButtonPosition = At(412, -600);
    complete.MainMenuButtonPosition = At(612, -600);
    complete.LoadingPosition = At(462, -334);

    GameObject sphere = new GameObject("Sphere");
    Camera main = Add<Camera>("Main Camera");
    main.tag = "MainCamera";
    // The camera sits 12 units up the y axis and is turned 90 degrees about x, so it looks
    // straight down, with a 30 degree field of view.
    main.fieldOfView = 30f;
    main.transform.position = new Vector3(0f, 12f, 0f);
    main.transform.rotation = Quaternion.Euler(new Vector3(90f, 0f, 0f));
    // The empty "Sphere" object is what the CameraManager receives as its sphere base.
    main.gameObject.AddComponent<CameraManager>()._sphereBase = sphere;
    Camera effects = Add<Camera>("Effect Camera");
    effects.tag = "EffectCamera";
    effects.orthographic = true;

    // The texture is 512 by 512: the animation below has 16 frames in rows of 4, each 128 pixels
    // square, so 4 × 128 = 512 across and 16 / 4 = 4 rows × 128 = 512 down. At 15 frames a second
    // the 16 frames last about 1.07 seconds.
    Material explosionMaterial = new Material("Explosion") { mainTexture = new Texture(512, 512) };
    GameObject quad = Drawn("Explosion", explosionMaterial, typeof(UVAnimationManager));
    quad.GetComponent<UVAnimationManager>().Animations = new[]
    {
      new UVAnimationManager.AnimationRecord { Name = "Explode", FrameRate = 15f, Frames = 16, FramesWide = 4, WidthPixels = 128, HeightPixels = 128 }
    };
    Add<ExplosionManager>("Explosions").QuadPrefab = quad;
    Add<DeformerManager>("Deformers");

    Material standard = new Material("Standard");
    // Each piece prefab shares the "Standard" material and carries a MaterialBehaviour; ten shapes
    // are set on the factory.
    Func<string, GameObject> piece = name => Drawn(name, standard, typeof(MaterialBehaviour));
    PieceFactory pieces = Add<PieceFactory>("Pieces");
    pieces.IShape = piece("IShape");
    pieces.I2Shape = piece("I2Shape");
    pieces.LShape = piece("LShape");
    pieces.L2Shape = piece("L2Shape");
    pieces.T2Shape = piece("T2Shape");
    pieces.T3Shape = piece("T3Shape");
    pieces.OShape = piece("OShape");
    pieces.ZShape = piece("ZShape");
    pieces.Z2Shape = piece("Z2Shape");
    pieces.SShape = piece("SShape");

    // Called for the objects it creates; the returned manager is not kept here.
    Tutorials();

    PrizeManager prize = Add<PrizeManager>("Prize");
    prize.PrizeMaterial = new Material("Prize");
    // Range(1, 7) yields 1 to 7, giving Prize1 to Prize7, each drawn with the manager's one prize
    // material.
    prize.SetPrizes = Enumerable.Range(1, 7).Select(i => Drawn("Prize" + i, prize.PrizeMaterial)).ToArray();

    // Tiers 1 and 2 get Difficulty0, 3 and 4 Difficulty1, 5 and 6 Difficulty2, 7 and above
    // Difficulty3; a tier of 0 or less also gets Difficulty0.
    Add<AudioKicker>("LevelMusic").Group = tier <= 2 ? AudioManager.AudioGroup.Difficulty0
      : tier <= 4 ? AudioManager.AudioGroup.Difficulty1
      : tier <= 6 ? AudioManager.AudioGroup.Difficulty2
      : AudioManager.AudioGroup.Difficulty3;

    // The renderer is added first and the FadeController joins its object, so GetComponent on the
    // controller reaches that renderer to give it the sky material.
    FadeController sky = Add<Renderer>("Sky").gameObject.AddComponent<FadeController>();
    sky.GetComponent<Renderer>().sharedMaterial = new Material("Sky");
    // The sky answers Trigger1 and the clouds Trigger2.
    sky.TriggerOnEvent = ScoreEvent.Trigger1;
    Add<RotateController>("Clouds").TriggerOnEvent = ScoreEvent.Trigger2;

    // The input, gameplay, score and map managers share one object, which receives the game's
    // messages; the map loads the level in its Start, after every other Start.
    InputBehaviour input = Input(InputModes.Gameplay);
    GameObject game = input.gameObject;
    // Components are added to the input object in this order: gameplay, then score, then map last.
    GameplayManager gameplay = game.AddComponent<GameplayManager>();
    gameplay.atlasManager = screens;
    Material shadow = new Material("Shadow");
    Material magnet = new Material("Magnet");
    // One prefab per ShapeNames entry, eleven of each: the shadows named like "IShadow" share the
    // "Shadow" material, the previews named like "IShadowEM" share "Magnet".
    GameObject[] shadows = ShapeNames.Select(n => Drawn(n + "Shadow", shadow, typeof(MaterialBehaviour))).ToArray();
    GameObject[] previews = ShapeNames.Select(n => Drawn(n + "ShadowEM", magnet, typeof(MaterialBehaviour))).ToArray();
    // Index i here is ShapeNames[i]: 0 is I, 4 is O, 10 is Z2, and each shadow is paired with the
    // preview of the same index.
    gameplay.IShadow = shadows[0]; gameplay.IShadowEM = previews[0];
    gameplay.I2Shadow = shadows[1]; gameplay.I2ShadowEM = previews[1];
    gameplay.LShadow = shadows[2]; gameplay.LShadowEM = previews[2];
    gameplay.L2Shadow = shadows[3]; gameplay.L2ShadowEM = previews[3];
    gameplay.OShadow = shadows[4]; gameplay.OShadowEM = previews[4];
    gameplay.TShadow = shadows[5]; gameplay.TShadowEM = previews[5];
    gameplay.T2Shadow = shadows[6]; gameplay.T2ShadowEM = previews[6];
    gameplay.T3Shadow = shadows[7]; gameplay.T3ShadowEM = previews[7];
    gameplay.T4Shadow = shadows[8]; gameplay.T4ShadowEM = previews[8];
    gameplay.ZShadow = shadows[9]; gameplay.ZShadowEM = previews[9];
    gameplay.Z2Shadow = shadows[10]; gameplay.Z2ShadowEM = previews[10];
    gameplay.PauseButtonPosition = At(60, -60);
    gameplay.ScoreFacePosition = At(512, -45);
    gameplay.ParClockPosition = At(220, -45);
    // The three queue positions take the same arguments, (920, -150), as do the belt and border
    // below, (920, -300).
    gameplay.QueueBasePosition = At(920, -150);
    gameplay.QueueBasePosition2 = At(920, -150);
    gameplay.QueuePieceBoxPosition = At(920, -150);
    gameplay.GearRadius = 70f;
    gameplay.HUDSmallGearPosition = At(840, -60);
    gameplay.HUDBeltPosition = At(920, -300);
    gameplay.HUDBorderPosition = At(920, -300);
    gameplay.PrizeBadgePosition = At(960, -700);
    gameplay.timerShinePosition = At(40, -380);
    // Three timer stages hold 36, 24 and 12 pieces.
    gameplay.timerPiecesByStage = new[] { 36, 24, 12 };
    // Stage s takes y = -150 - 160 s: -150, -310, -470.
    gameplay.timerStagePositions = Enumerable.Range(0, 3).Select(s => At(20, -150 - 160 * s)).ToArray();
    // 36 positions, one for each piece of the largest stage: y runs from -140 down by 13 a piece,
    // so the last is -140 - 13 × 35 = -595.
    gameplay.timerPiecePositions = Enumerable.Range(0, 36).Select(i => At(40, -140 - 13 * i)).ToArray();

    ScoreManager score = game.AddComponent<ScoreManager>();
    score.atlasManager = screens;
    // Only CoeffB is set on each Quadratic; its other members keep their defaults.
    score.PointsQuadratic = new Quadratic { CoeffB = 50f };
    score.MultiplierQuadratic = new Quadratic { CoeffB = 1f };
    score.PerfectGameQuadratic = new Quadratic { CoeffB = 500f };
    score.ParTimeQuadratic = new Quadratic { CoeffB = 10f };
    score.ComboReward = 20;
    score.ScorePosition = At(560, -45);
    score.TimePosition = At(250, -45);
    score.ScoreStartPosition = At(512, -300);
    score.ScoreEndPosition = At(560, -80);
    score.MultiplierOffset = At(0, -40);

    game.AddComponent<MapManager>();
  }
}
