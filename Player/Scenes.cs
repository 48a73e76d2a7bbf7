/*
 * Hands the host one builder per scene name, "FE" for the front end and one for each of the seven
 * tiers, and the front-end builder assembles its scene in one pass. It first creates the objects
 * that outlive scenes, then the UI camera, toolkits, background, planetoid and menu-mode input.
 * Last comes a ScreenManager wired to those objects and given one prefab per front-end screen,
 * each filled in by a callback that sets its layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds in code the objects that the game's scenes hold, joined and set as the game's code
/// expects them, in place of the engine's scene files. Positions are in UI coordinates.
/// </summary>
public static partial class Scenes
{
  public static void Register()
  {
    Host.RegisterScene("FE", FrontEnd);
    for (int tier = 1; tier <= 7; tier++)
    {
      // A for loop has one variable shared by all its passes, so each lambda captures this
      // per-pass copy; capturing tier itself would make all seven builders see 8.
      int chapter = tier;
      Host.RegisterScene("Level_Tier" + tier, () => Tier(chapter));
    }
  }

  static T Add<T>(string name) where T : Component
  {
    return new GameObject(name).AddComponent<T>();
  }

  static Vector3 At(float x, float y)
  {
    return new Vector3(x, y, 0f);
  }

  /// <summary>
  /// A screen prefab: its own toolkit and the screen's behaviour.
  /// </summary>
  static ScreenManager.ScreenRecord Screen<T>(ScreenIDs id, Action<T> set) where T : MonoBehaviour
  {
    // The prefab is named after the screen's ID, such as "MainMenu" for ScreenIDs.MainMenu, and
    // gets its toolkit before the screen behaviour that set then configures.
    GameObject prefab = Host.Prefab(id.ToString());
    prefab.AddComponent<UIToolkit>();
    set(prefab.AddComponent<T>());
    return new ScreenManager.ScreenRecord { ScreenID = id, Prefab = prefab };
  }

  static SfxGroup GroupOf(Sfx sfx)
  {
    // Block drops are matched as a range, so this relies on BlockDrop1 to BlockDrop6 being
    // declared together in that order; Sfx.BlockDrop3, for example, falls inside it. Any sound not
    // listed here gets SfxGroup.None.
    if (sfx >= Sfx.BlockDrop1 && sfx <= Sfx.BlockDrop6) return SfxGroup.BlockDrop;
    if (sfx == Sfx.BlockExplode1 || sfx == Sfx.BlockExplode2) return SfxGroup.BlockExplode;
    if (sfx == Sfx.BlockEMDragBlocked) return SfxGroup.DragBlocked;
    if (sfx == Sfx.BlockSingle) return SfxGroup.BlockSingle;
    return SfxGroup.None;
  }

  /// <summary>
  /// The objects that live through every scene. A copy built again with the front end destroys
  /// itself in Awake, as the game's singletons do.
  /// </summary>
  static void Persistent()
  {
    Add<GlobalsManager>("Globals");

    AudioManager audio = Add<AudioManager>("Audio");
    audio.AutoStart = true;
    audio.Group = AudioManager.AudioGroup.Menu;
    // Each audio group gets two tracks named from the group and a number, so the Menu group gets
    // MenuTheme1 and MenuTheme2.
    audio.Tracks = ((AudioManager.AudioGroup[])Enum.GetValues(typeof(AudioManager.AudioGroup)))
      .SelectMany(g => new[] { 1, 2 }.Select(n => new AudioManager.AudioTrack { Tier = g, Track = new AudioClip(g + "Theme" + n, 90f) }))
      .ToArray();
    audio.Segments = new AudioManager.AudioSegment[0];
    audio.Effects = ((Sfx[])Enum.GetValues(typeof(Sfx)))
      .Select(s => new AudioManager.AudioSfx { SfxID = s, Group = GroupOf(s), SfxClip = new AudioClip(s.ToString(), 0.5f) })
      .ToArray();
    // There is one entry for each group GroupOf can return, None included, with a limit of zero.
    audio.RateGroups = new[]
    {
      new AudioManager.AudioRateGroup { Group = SfxGroup.None, RateLimit = 0f },
      new AudioManager.AudioRateGroup { Group = SfxGroup.BlockDrop, RateLimit = 0.1f },
      new AudioManager.AudioRateGroup { Group = SfxGroup.BlockExplode, RateLimit = 0.1f },
      new AudioManager.AudioRateGroup { Group = SfxGroup.DragBlocked, RateLimit = 0.5f },
      new AudioManager.AudioRateGroup { Group = SfxGroup.BlockSingle, RateLimit = 0.05f }
    };

    Add<AchievementManager>("Achievements");
    Add<GameCenterHandler>("GameCenter");
    Add<LeaderboardManager>("Leaderboards");
    // These are the two materials MaterialBehaviour switches between; its combo look reuses the
    // highlight record.
    Add<MaterialManager>("Materials").MaterialRecords = new[]
    {
      new MaterialManager.MaterialRecord { ID = MaterialManager.MaterialID.StandardPieceMaterial, material = new Material("Standard") },
      new MaterialManager.MaterialRecord { ID = MaterialManager.MaterialID.HighlightPieceMaterial, material = new Material("Highlight") }
    };
  }

  /// <summary>
  /// The toolkit manager with its orthographic camera, whose view is the screen in UI coordinates.
  /// </summary>
  static UI Interface()
  {
    UI ui = Add<UI>("UI");
    Camera camera = ui.gameObject.AddComponent<Camera>();
    camera.orthographic = true;
    // An orthographic size of half the screen height makes the view one screen tall. Centring the
    // camera at half the width and minus half the height puts UI point (0, 0) at the top-left
    // corner, with y going negative downward. On a 1024 by 768 screen the camera sits at (512,
    // -384), the spot the screens use for their backgrounds.
    camera.orthographicSize = UnityEngine.Screen.height / 2f;
    // A z of -10 puts the camera in front of the z = 0 plane where At places everything, since a
    // Unity camera looks along positive z by default.
    ui.transform.position = new Vector3(UnityEngine.Screen.width / 2f, -UnityEngine.Screen.height / 2f, -10f);
    return ui;
  }

  static InputBehaviour Input(InputModes mode)
  {
    InputBehaviour input = Add<InputBehaviour>("Input");
    input.InitialMode = mode;
    // The swipe and smooth-scroll filters start disabled, because their _Enabled field starts
    // false.
    input.Swipe = new SwipeFilter();
    input.Tap = new TapFilter();
    input.UIToolkitTap = new UIToolkitFilter();
    input.SmoothScroller = new SmoothScrollFilter();
    return input;
  }

  static GameObject[] PrizeTiers()
  {
    // Seven toolkits, PrizeTier1 to PrizeTier7, one for each of the seven tier scenes registered
    // above.
    return Enumerable.Range(1, 7).Select(i => Add<UIToolkit>("PrizeTier" + i).gameObject).ToArray();
  }

  static void FrontEnd()
  {
    Persistent();
    UI ui = Interface();
    UIToolkit font = Add<UIToolkit>("FEFont");
    GameObject[] prizeTiers = PrizeTiers();
    Add<UIToolkit>("Background").gameObject.AddComponent<Background>();
    Add<PlanetoidController>("Planetoid");
    Input(InputModes.Menu);

    // The ScreenManager is handed the UI, font toolkit and prize tiers made above, so it has to be
    // set up after them; it opens on the main menu.
    ScreenManager screens = Add<ScreenManager>("Screens");
    screens.UIManager = ui;
    screens.FEFontToolkit = font;
    screens.PrizeTiers = prizeTiers;
    screens.FirstScreenID = ScreenIDs.MainMenu;
    screens.ScreenPrefabs = new[]
    {
      Screen<MainMenu>(ScreenIDs.MainMenu, s =>
      {
        s.PlayButtonPosition = At(512, -300);
        s.SettingsButtonPosition = At(512, -430);
        // The achievements and credits buttons sit 150 units either side of the centre line x =
        // 512, below Play and Settings.
        s.AchievementsButtonPosition = At(362, -560);
        s.CreditsButtonPosition = At(662, -560);
      }),
      Screen<Options>(ScreenIDs.Options, s =>
      {
        s.BackgroundPosition = At(512, -384);
        s.ReturnButtonPosition = At(80, -700);
        s.MusicButtonPosition = At(362, -180);
        s.SfxButtonPosition = At(662, -180);
        s.Button1Position = At(512, -320);
        s.Button2Position = At(512, -450);
        s.Button3Position = At(512, -580);
        s.TutorialButtonPosition = At(512, -450);
      }),
      Screen<Credits>(ScreenIDs.Credits, s =>
      {
        s.PieceNames = new[] { "i-large", "o-large", "l-large", "z-large", "t2-large" };
        s.CreditData = new[]
        {
          new Credits.CreditTextRecord { Name = "Design", Description = "The design team" },
          new Credits.CreditTextRecord { Name = "Programming", Description = "The programming team" },
          new Credits.CreditTextRecord { Name = "Art", Description = "The art team" },
          new Credits.CreditTextRecord { Name = "Music and Sound", Description = "The audio team" },
          new Credits.CreditTextRecord { Name = "Thanks", Description = "Everyone who played" }
        };
        s.BackgroundPosition = At(512, -384);
        s.PlanetoidPosition = At(512, -180);
        s.GearPosition = At(512, -560);
        // Texts are placed in pixels down from the top.
        s.NameTextPosition = new Vector3(512, 60, 0);
        s.DescriptionTextPosition = new Vector3(512, 110, 0);
      }),
      Screen<Badges>(ScreenIDs.Badge, s =>
      {
        s.BackgroundPosition = At(512, -384);
        s.ReturnButtonPosition = At(80, -700);
        s.BadgeCenterPosition = At(512, -384);
        s.BadgeOffset = At(200, 0);
        s.BadgeTitlePosition = At(512, -150);
        s.BadgeDescriptionPosition = At(512, -600);
      }),
      Screen<LevelGrid>(ScreenIDs.LevelGrid, s =>
      {
        s.ReturnButtonPosition = At(80, -700);
        s.LevelButtonPosition = At(120, -400);
        s.LevelButtonOffset = At(130, 0);
        s.StarOffset = At(0, -70);
        s.LevelTextOffset = At(0, 40);
        s.PaginationStartPosition = At(362, -620);
        s.PaginationOffset = At(50, 0);
        s.PaginatorBackgroundPosition = At(512, -620);
        s.TierBGPosition = At(512, -180);
      }),
      Screen<Loading>(ScreenIDs.Loading, s => s.LoadingPosition = At(462, -334))
    };

    Add<AudioKicker>("MenuMusic").Group = AudioManager.AudioGroup.Menu;
  }
}
