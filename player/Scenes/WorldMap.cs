// The world map (`world_map_test`): the game hub, its managers, two chapters (and the Act 3 one) of mission tiles with
// their walkers, the HUD, and the dialog prefabs that the map's scripts instantiate. Scripts wake in the order their
// components are added here: the hub first, then the managers that others read in Awake, then LoadSave, the map, lives.
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Registers WorldMap as the builder of the world_map_test scene, and SpeechBubble as the
    /// factory behind the Prefabs/GUI/SpeechBubble_v2 Resources path, so a load of that path yields
    /// the bubble that SpeechBubble builds below.
    /// </summary>
    static void Map()
    {
        Engine.RegisterScene("world_map_test", WorldMap);
        Resources.RegisterPrefab("Prefabs/GUI/SpeechBubble_v2", SpeechBubble);
    }

    static void WorldMap()
    {
        // Every MasterAudio group that the map's GUI uses is declared before any object of the
        // scene is made. A group name that is played later must match one of these strings
        // exactly, slashes and spaces included.
        MasterAudio.DeclareGroups("GUI/DialogButtonClicked", "GUI/LifeFilled", "GUI/Window Open", "GUI/Window Close", "GUI/Button Click",
            "GUI/ResourceIconArrived", "GUI/PillarFall", "GUI/TextFall", "GUI/LittleStars", "GUI/Evaluation success", "GUI/Fireworks",
            "GUI/Evaluation success 1", "GUI/Evaluation success 2", "GUI/LevelFailed",
            "Resource/Ongoing/Common", "Resource/Common", "Minigame/MissionStart", "Polaroid");
        Make.Go("Playlist Controller").AddComponent<PlaylistController>();

        // The main camera stands 4 up and 3 back, tilted 45 degrees down. Its field of view is 40,
        // and the aspect locker gets the same 40 as its m_fov, so the two values must be changed
        // together.
        var cam = Make.MainCamera(new Vector3(0, 4, -3), new Vector3(45, 0, 0));
        cam.fieldOfView = 40;
        cam.gameObject.AddComponent<CameraAspectLocker>().m_fov = 40;
        Make.EventSystem();

        // The hub and the services next to it.
        var game = Make.Go("GameEngine");
        // The hub object carries GameEngine and its services. The engine is kept in a local
        // because most of the HUD, dialog and map steps below write into its fields.
        var engine = game.AddComponent<GameEngine>();
        game.AddComponent<TrackingController>();
        game.AddComponent<FacebookManager>();
        game.AddComponent<InputManager>();
        game.AddComponent<IAPController>();
        // Each ShareData is a title and text pair. The evaluation one keeps {score} and {chapter}
        // as literal placeholders in its text.
        engine.inviteData = new FacebookManager.ShareData("Join me in World Rescue", "Help me save the world!");
        engine.shareFromEvalData = new FacebookManager.ShareData("World Rescue", "I scored {score} in {chapter}!");
        engine.offerFacebookLoginDialogData = new FacebookManager.ShareData("Log in", "Log in with Facebook to play with your friends.");
        engine.offerFacebookInviteDialogData = new FacebookManager.ShareData("Invite", "Invite your friends to World Rescue.");

        var managers = Make.Go("Managers");
        managers.AddComponent<DidYouKnowManager>();
        managers.AddComponent<TriviaDataHolder>();
        managers.AddComponent<CalendarBHolder>();
        managers.AddComponent<ShoppingCartHolder>();
        // The three SDG arrays are parallel: index 0 holds the first goal's icon, colour and
        // title, and index 1 the second's. A new goal needs an entry at the same index in all
        // three arrays.
        var sdg = managers.AddComponent<SDGManager>();
        sdg.sdgIcons = new[] { Resources.Load<Sprite>("Textures/SDG/sdg01"), Resources.Load<Sprite>("Textures/SDG/sdg02") };
        sdg.sdgColors = new[] { Color.red, Color.yellow };
        sdg.sdgTitles = new[] { "No poverty", "Zero hunger" };
        // ResourceManager, LevelupSystem and PickupIconManager are kept in locals. The HUD, dialog
        // and pickup steps further down fill their fields: bars, darkening plane, level-up data
        // and pickup prefabs.
        var resources = managers.AddComponent<ResourceManager>();
        var levels = managers.AddComponent<LevelupSystem>();
        var pickups = managers.AddComponent<PickupIconManager>();

        // HUD: resource bars, level globe, lives, info button, pause screen.
        var hud = Make.Canvas("HUD");
        // The HUD canvas gets the main camera as its world camera. Its background image is made
        // here and hidden at once.
        hud.worldCamera = cam;
        engine.resourcesCanvasGO = hud.gameObject;
        engine.guiBackground = Make.Image("Background", hud.transform).gameObject;
        engine.guiBackground.SetActive(false);
        // Each resource bar is a panel with an icon and a WRResource. The WRResource's slider runs
        // from 0 to 10 and its value text starts at "0". The bar is switched off before it is
        // returned, so all four bars start hidden.
        Func<string, GameObject> bar = name =>
        {
            var b = Make.Panel(name, hud.transform).gameObject;
            Make.Image("Icon", b.transform);
            Make.Add<WRResource>(b, r => { r.slider = Make.Slider("Slider", b.transform, 0, 10); r.valueText = Make.Text("Value", b.transform, "0"); });
            b.SetActive(false);
            return b;
        };
        // Each chained assignment stores one GameObject in both ResourceManager and GameEngine.
        // The two fields reference the same bar, so a change made through either one shows in
        // both.
        resources.PlanetBar = engine.planetBar = bar("Planet Bar");
        resources.ManpowerBar = engine.manpowerBar = bar("Manpower Bar");
        resources.AssetsBar = engine.assetsBar = bar("Assets Bar");
        // Only the three pillar bars get a Button whose click calls onPillarTapped on the engine.
        // The superpower bar, made on the next line, gets no tap listener.
        foreach (var pillar in new[] { engine.planetBar, engine.manpowerBar, engine.assetsBar })
            pillar.AddComponent<Button>().onClick.AddPersistentListener(engine, "onPillarTapped");
        resources.SuperPowerGUI = engine.superPowerBar = bar("Superpower");
        // The level globe is a hidden panel. Its "0" text is handed to ResourceManager as
        // LevelBar, not to the engine.
        engine.levelGlobe = Make.Panel("Level", hud.transform).gameObject;
        resources.LevelBar = Make.Text("Text", engine.levelGlobe.transform, "0").gameObject;
        engine.levelGlobe.SetActive(false);
        var lives = Make.Panel("Lives", hud.transform);
        // The five hearts, the life timer and the shop button are built here. They are kept in
        // locals until LifeSystem is added at the very end of the method.
        var hearts = Enumerable.Range(1, 5).Select(i => Make.Image("Heart " + i, lives)).ToList();
        var lifeTimer = Make.Text("Timer", lives);
        var lifeShop = Make.Button("Shop", lives, label: "+").gameObject;
        // The info button calls tutorial_button_pressed on the engine. Its counter text and
        // particle object are children of the button, so they move and hide with it.
        engine.infoButton = Make.Button("Info", hud.transform, engine, "tutorial_button_pressed", "i");
        engine.infoCounter = Make.Text("Counter", engine.infoButton.transform, "0").gameObject;
        engine.newInfoParticleSystem = Make.Go("Particles", engine.infoButton.transform);
        Make.Image("Icon", Make.Panel("DYK", hud.transform));
        // Fast forward is wired through EventTrigger entries instead of onClick, so the engine
        // gets press and release as separate calls. PointerDown goes to on_ff_down and PointerUp
        // goes to on_dd_up.
        var ff = Make.Button("Fast Forward", hud.transform, label: ">>");
        Make.Add<EventTrigger>(ff.gameObject, t =>
        {
            t.triggers.Add(Trigger(EventTriggerType.PointerDown, engine, "on_ff_down"));
            t.triggers.Add(Trigger(EventTriggerType.PointerUp, engine, "on_dd_up"));
        });
        engine.FastForwardCheat = ff.gameObject;
        // The darkening plane starts as black with alpha 0, fully transparent, so it covers the
        // HUD without hiding anything until its alpha is raised.
        levels.DarkeningPlane = Make.Image("Darkening", hud.transform);
        levels.DarkeningPlane.color = new Color(0, 0, 0, 0);
        // The pause screen is a full button that calls pauseScreenTapped on the engine. It carries
        // a title and a hint text with PauseHint, and it starts switched off.
        engine.pauseScreen = Make.Button("PauseScreen", hud.transform, engine, "pauseScreenTapped").gameObject;
        Make.Text("Title", engine.pauseScreen.transform, "Paused");
        Make.Text("Hint", engine.pauseScreen.transform).gameObject.AddComponent<PauseHint>();
        engine.pauseScreen.SetActive(false);

        // Story canvas: speech bubbles and the wide screen of cutscenes.
        var storyCanvas = Make.Canvas("Story");
        // Story lives on its own canvas. The wide screen and its children (tap-to-skip, camera
        // image, polaroid text) all start hidden.
        var story = storyCanvas.gameObject.AddComponent<Story>();
        story.wide_screen = Make.Panel("WideScreen", storyCanvas.transform).gameObject;
        Make.Panel("Tap to skip", story.wide_screen.transform).gameObject.AddComponent<CanvasGroup>().gameObject.SetActive(false);
        Make.Panel("Camera Image", story.wide_screen.transform).gameObject.AddComponent<CanvasGroup>().gameObject.SetActive(false);
        Make.Text("Text", Make.Panel("Polaroid", story.wide_screen.transform));
        story.wide_screen.SetActive(false);

        // Characters: the walkers' actors.
        var characters = Make.Go("CharacterGenerator");
        // The generator's children are the character types. The professor is added first, with its
        // display name and head texture. Then MinigameCharacters adds more types under the same
        // parent, and FillCharacterGenerator fills the generator's body-part lists.
        var generator = characters.AddComponent<CharacterGenerator>();
        Make.Child<Character_Type>("professor", characters.transform, t =>
        {
            t.displayname = "Professor";
            t.face_texture = Resources.Load<Texture2D>("Characters/Minigame/heads/mini_head_male_caucasian_adult");
        });
        MinigameCharacters(characters.transform);
        FillCharacterGenerator(generator);

        // Prefabs the hub instantiates.
        var tutorialMap = TutorialPrefab("Tutorial Map", "Drag the map to look around, tap a tile to start a mission.");
        // tutorialPillars is used twice: in the engine's tutorial list and as
        // pillarTutorialPrefab. tutorialMap and tutorialPillars are also handed to
        // UnlockCutscenes, and tutorialLevel goes to the level-2 reveal cutscene.
        var tutorialPillars = TutorialPrefab("Tutorial Pillars", "Fill the three pillars to reach the next level.");
        var tutorialLevel = TutorialPrefab("Tutorial Level", "A new chapter is open: follow the path to its first tile.");
        engine.tutorial_prefab_list = new List<GameObject> { tutorialMap, tutorialPillars, tutorialLevel };
        engine.pillarTutorialPrefab = tutorialPillars;
        engine.newInfoPrefab = Make.Prefab("New Info", () => Make.Image("New Info", null).gameObject);
        // One icon prefab is made per MinigameTest.Type name. Enum.GetNames returns the names
        // sorted by their underlying values, so list entries follow that order.
        engine.minigameObjectList = Enum.GetNames(typeof(MinigameTest.Type)).Select(TileIcon).ToList();
        // The flying icon and the loading window are each made once and shared. The flying icon
        // goes to the pickup manager and the eval dialog. The loading window goes to the shop and
        // the engine.
        var flyingIcon = FlyingIconPrefab();
        var loadingWindow = LoadingWindowPrefab();
        var shop = ShopPrefab(loadingWindow);
        var areYouSure = AreYouSurePrefab();
        // The same are-you-sure prefab is referenced by the start dialog and by MapDialogButtons.
        // Both use the one instance of that prefab.
        engine.startDialogPrefab = StartDialogPrefab(areYouSure).GetComponent<MinigameStartDialog>();
        engine.BuyLifeDialogPrefab = BuyLifePrefab().GetComponent<BuyLifeDialog>();
        engine.minigamePauseDialogPrefab = PauseDialogPrefab().GetComponent<MinigamePauseDialog>();
        engine.quitMenuPrefab = QuitMenuPrefab().GetComponent<QuitMenu>();
        engine.evalDialogPrefab = EvalDialogPrefab(flyingIcon).GetComponent<EvalDialog>();
        engine.missionFailedScreenPrefab = MissionFailedPrefab().GetComponent<MissionFailedScreen>();
        engine.triviaDialogPrefab = TriviaDialogPrefab().GetComponent<TriviaDialog>();
        engine.orderDialogPrefab = OrderDialogPrefab().GetComponent<OrderDialog>();
        engine.didYouKnowRibbonDialogPrefab = DidYouKnowPrefab();
        engine.recruiterWindowPrefab = RecruiterPrefab();
        engine.facebookOfferingDialogPrefab = FacebookOfferPrefab();
        // The one shop prefab serves both as the purchase dialog and as the superpower buy dialog.
        engine.purchaseDialogPrefab = engine.superpowerBuyPrefab = shop;
        engine.rateUsDialogPrefab = RateUsPrefab();
        engine.loadingWindowPrefab = loadingWindow;
        engine.permissionsDialogPrefab = PermissionsPrefab();
        levels.levelUpDialog = LevelupDialogPrefab().GetComponent<LevelupDialog>();
        // The life shop button opens the buy-life dialog through a DialogInstantiater. This needs
        // BuyLifeDialogPrefab to be assigned first, which happens a few lines above. The button's
        // onClick then calls instantiateDialog on that component.
        lifeShop.AddComponent<DialogInstantiater>().m_DialogPrefab = engine.BuyLifeDialogPrefab.gameObject;
        lifeShop.GetComponent<Button>().onClick.AddPersistentListener(lifeShop.GetComponent<DialogInstantiater>(), "instantiateDialog");
        MapDialogButtons(hud.transform, areYouSure, shop);

        // The three pickup prefabs are listed in the same planet, manpower, assets order as the
        // HUD bars. The DYK pickup is a fourth prefab kept in its own field.
        pickups.flyingIconPrefab = flyingIcon;
        pickups.resourcePickupIconsPrefab = new[] { PickupPrefab("Planet Pickup"), PickupPrefab("Manpower Pickup"), PickupPrefab("Assets Pickup") };
        pickups.DYKPickupIconPrefab = PickupPrefab("DYK Pickup");

        // Save and load, then the map that it restores.
        var loadSave = Make.Go("LoadSave").AddComponent<LoadSave>();
        // A debug-style button on the HUD calls _unlock_all_level on LoadSave. It is created
        // before the map exists.
        Make.Button("Unlock All", hud.transform, loadSave, "_unlock_all_level", "Unlock all");
        // The map's collider is 140 wide, 40 deep and 0.1 thick, centred at y = -0.05. Its top
        // face therefore lies exactly at y = 0, under the tiles, where the gestures on the map can
        // hit it.
        var map = Make.Go("Map");
        Make.Add<BoxCollider>(map, c => { c.center = new Vector3(0, -0.05f, 0); c.size = new Vector3(140, 0.1f, 40); });
        map.AddComponent<TransformGesture>();
        map.AddComponent<PressGesture>();
        map.AddComponent<ReleaseGesture>();
        var ground = Make.Go("Ground", map.transform);
        ground.AddComponent<MeshRenderer>();
        // MapPanner starts disabled and pans the main camera. WorldMapCamera is added next to it
        // on the same map object.
        Make.Add<MapPanner>(map, p => { p.targetCamera = cam; p.enabled = false; });
        map.AddComponent<WorldMapCamera>();
        // The map object is stored as both the LoadSave location holder and the engine's
        // mapHolder. The map and the main camera together form the list the engine hides during a
        // minigame.
        loadSave.locationholder = engine.mapHolder = map;
        engine._gameObjectsToHideDuringMinigame = new[] { map, cam.gameObject };

        var cutscenes = Make.Go("Cutscenes");
        // Chapters sit 12 apart along x, at 0, 12 and 24. Only Chapter 1 starts active. Tile x
        // positions run -3, -1, 1, 3 with z alternating 0 and 1, so the linking splines zigzag.
        // Only each chapter's Tile 1 sets locked to false here.
        var ch1 = MakeChapter(map, "Chapter 1", new Vector3(0, 0, 0), "Chapter1", true, new[]
        {
            TileSpec("Tile 1", MinigameTest.Type.Aid, "s1", -3, 0, t => { t.locked = false; t.start_pillar_display = t.start_level_display = true; }),
            TileSpec("Tile 2", MinigameTest.Type.Rescue, "s1,s2", -1, 1, t => { t.start_superpower_display = true; t.rate_us_screen = true; }),
            TileSpec("Tile 3", MinigameTest.Type.Trivia, "s1", 1, 0, t => { t.start_resource_collect = true; t.facebook_offer_screen = true; }),
            TileSpec("Tile 4", MinigameTest.Type.Shopping, "s1", 3, 1, t => { t.start_sdg = true; t.shop_screen = true; }),
        });
        var ch2 = MakeChapter(map, "Chapter 2", new Vector3(12, 0, 0), "Chapter2", false, new[]
        {
            TileSpec("Tile 1", MinigameTest.Type.Aidb, "s1", -3, 0, t => { t.locked = false; t.recruit_window = true; }),
            TileSpec("Tile 2", MinigameTest.Type.Recycle, "s1", -1, 1, null),
            TileSpec("Tile 3", MinigameTest.Type.Recycleb, "s1", 1, 0, null),
            TileSpec("Tile 4", MinigameTest.Type.Calendar, "s1", 3, 1, null),
        });
        // Act 3 reuses the Chapter2 did-you-know pack and has a single tile, so Link adds no
        // spline in it.
        var act3 = MakeChapter(map, "Act 3", new Vector3(24, 0, 0), "Chapter2", false, new[]
        {
            TileSpec("Tile 1", MinigameTest.Type.Aid, "s2", 0, 0, null),
        });
        // act3 is set after MakeChapter returns. By then fill_minigame_list and SetActive(false)
        // have already run on that chapter.
        act3.act3 = true;
        // The grind tile sits at local (0, 0, -2) inside Chapter 1 and unlocks at 3 stars. Its
        // first mission, Aid s2, also sets the tile's type and situation.
        Grind(ch1, new Vector3(0, 0, -2), 3, new[] { (MinigameTest.Type.Aid, "s2"), (MinigameTest.Type.Rescue, "s2") });
        // Index 0 is the first entry of the list that fill_minigame_list built. That list has been
        // filled twice by now: once in MakeChapter and again in Grind.
        ch1.minigame_list[0].CutsceneOnLeave = WalkCutscene(cutscenes.transform, "Chapter 1 Tile 1 Leave");
        UnlockCutscenes(cutscenes.transform, ch1, ch2, story, tutorialMap, tutorialPillars);
        // The lock object for Chapter 2 is placed at the chapter's own position, (12, 0, 0). It
        // stays on the map while the chapter stays inactive.
        LockOver(map, ch2, new Vector3(12, 0, 0));

        // The SDG trivia tile is built by hand instead of through MakeTile, so it gets no
        // collider, tap gesture, stone or stars. It has only an empty spline list and an unturned
        // Character_Rotator. It sits at x = -8, left of Chapter 1.
        var sdgTile = Make.Go("SDG Trivia", map.transform, new Vector3(-8, 0, 0)).AddComponent<MinigameTest>();
        sdgTile.type = MinigameTest.Type.Trivia;
        sdgTile.situationID = "Sdg01";
        sdgTile.locked = false;
        sdgTile.spline_to_next = new List<Spline>();
        Make.Go("Character_Rotator", sdgTile.transform);
        engine.SDG_TriviaGame = sdgTile;

        var area = Make.Go("Pickup Area", map.transform, new Vector3(0, 0.2f, 3));
        // The polygon is a rectangle 10 wide and 2 deep, centred on the area object at (0, 0.2,
        // 3). Its corners are listed counter-clockwise from the back left.
        area.AddComponent<Polygon>().m_Points = new List<Vector2> { new Vector2(-5, -1), new Vector2(5, -1), new Vector2(5, 1), new Vector2(-5, 1) };
        area.AddComponent<PickupIconArea>();

        // Ambience: a bird circling over the first chapter, and a scheduled lighthouse flash.
        var bird = Make.Go("Bird", map.transform, new Vector3(-4, 2, 2));
        // The waypoints are children of the map, not of the bird, so they keep their places while
        // the bird moves. The bird starts at the first waypoint's position.
        var waypoints = new[] { new Vector3(-4, 2, 2), new Vector3(4, 2, 2), new Vector3(0, 2, 5) }
            .Select((p, i) => Make.Go("Waypoint " + (i + 1), map.transform, p).transform).ToArray();
        bird.AddComponent<WayPoints>().wayPointList = waypoints;
        var lighthouse = Make.Go("Lighthouse", map.transform, new Vector3(-6, 0, 4));
        var flash = Make.Go("Flash", lighthouse.transform);
        flash.SetActive(false);
        // The flash object starts inactive. The schedule activates it at time 2 and deactivates it
        // at time 3, so it shows for a span of 1 between those two entries.
        lighthouse.AddComponent<EventScheduler>().eventlist = new List<EventScheduler.EventStruct>
        {
            new EventScheduler.EventStruct { game_object = flash, event_type = EventScheduler.EventStruct.EventType.Activate, time = 2 },
            new EventScheduler.EventStruct { game_object = flash, event_type = EventScheduler.EventStruct.EventType.Deactivate, time = 3 },
        };

        // Level thresholds are 0, 10, 20 and 40. The first two reveal a chapter and aim the camera
        // at its first listed tile. The level-10 entry also auto-starts the Level 2 Reveal
        // cutscene. Superpower rewards are 5, 5 and 10.
        levels.levelupData = new List<LevelupData>
        {
            new LevelupData { value = 0, gameObjectToActivate = ch1.gameObject, cameraTarget = ch1.minigame_list[0].gameObject },
            new LevelupData { value = 10, gameObjectToActivate = ch2.gameObject, cameraTarget = ch2.minigame_list[0].gameObject, superpowerReward = 5,
                cutscene = TutorialCutscene(cutscenes.transform, "Level 2 Reveal", tutorialLevel, true) },
            new LevelupData { value = 20, superpowerReward = 5 },
            new LevelupData { value = 40, superpowerReward = 10 },
        };
        // act3Data is kept apart from the levelupData list. Its threshold is 0 and it points at
        // the Act 3 chapter and its only tile.
        levels.act3Data = new LevelupData { value = 0, gameObjectToActivate = act3.gameObject, cameraTarget = act3.minigame_list[0].gameObject };

        // Lives last: its Start then sees the life system that Chapter.Start switched on.
        Make.Add<LifeSystem>(lives.gameObject, l => { l.hearts = hearts; l.life_timer_text = lifeTimer; l.lifeShopButton = lifeShop; });
    }

    /// <summary>
    /// Builds one EventTrigger entry for the given event type, with a persistent listener that
    /// calls the named method on the target.
    /// </summary>
    static EventTrigger.Entry Trigger(EventTriggerType type, UnityEngine.Object target, string method)
    {
        var e = new EventTrigger.Entry { eventID = type };
        e.callback.AddPersistentListener(target, method);
        return e;
    }

    // ---------------- chapters and tiles ----------------

    class Tile { public string Name, Situation; public MinigameTest.Type Type; public Vector3 Position; public Action<MinigameTest> Set; }

    /// <summary>
    /// Tile positions are always on the ground (y = 0). They are given relative to the chapter,
    /// because MakeTile parents each tile to it.
    /// </summary>
    static Tile TileSpec(string name, MinigameTest.Type type, string situation, float x, float z, Action<MinigameTest> set)
    {
        return new Tile { Name = name, Type = type, Situation = situation, Position = new Vector3(x, 0, z), Set = set };
    }

    // A chapter: its tiles in order, each leading to the next along a spline, and the walker standing on the active one.
    static Chapter MakeChapter(GameObject map, string name, Vector3 position, string dykPack, bool active, Tile[] tiles)
    {
        // The tiles are linked in array order, so four tiles give three links: 1 to 2, 2 to 3, 3
        // to 4. The last tile has no next. Every chapter built here sets activate_life_system and
        // gets an empty polaroidMusicNames array.
        var go = Make.Go(name, map.transform, position);
        var chapter = go.AddComponent<Chapter>();
        chapter.ChapterName = name;
        chapter.did_you_know_pack_name = dykPack;
        chapter.activate_life_system = true;
        Make.Set(chapter, "polaroidMusicNames", new string[0]);
        go.AddComponent<Location>();
        var made = tiles.Select(t => MakeTile(go.transform, t)).ToList();
        for (int i = 0; i + 1 < made.Count; i++) Link(made[i], made[i + 1]);
        chapter.walker = Make.Go("Walker", go.transform).AddComponent<ChapterWalker>();
        // The chapter's active state is set before fill_minigame_list runs, so inactive chapters
        // are already switched off when their list is built.
        go.SetActive(active);
        chapter.fill_minigame_list();
        return chapter;
    }

    static MinigameTest MakeTile(Transform chapter, Tile spec, MinigameTest tile = null)
    {
        // When a tile is passed in (Grind passes its RandomMinigameLauncher), that component is
        // reused, and spec.Name and spec.Position are ignored. Passing the launcher here requires
        // it to be a MinigameTest.
        tile = tile ?? Make.Go(spec.Name, chapter, spec.Position).AddComponent<MinigameTest>();
        tile.type = spec.Type;
        tile.situationID = spec.Situation;
        tile.idle_text = "Tap me to start the mission!";
        tile.spline_to_next = new List<Spline>();
        // The box is 1 by 0.5 by 1, centred 0.25 up, so its bottom rests on the ground and the tap
        // gesture can hit it.
        Make.Add<BoxCollider>(tile.gameObject, c => { c.center = new Vector3(0, 0.25f, 0); c.size = new Vector3(1, 0.5f, 1); });
        tile.gameObject.AddComponent<TapGesture>();
        Make.Go("Character_Rotator", tile.transform).transform.localEulerAngles = new Vector3(0, 180, 0);
        tile.tokenStone = Make.Go("Stone", tile.transform);
        tile.tokenStone.AddComponent<MeshRenderer>();
        tile.tokenStone.AddComponent<StoneAnimator>();
        // The star display is a slider from 0 to 3, hidden at creation.
        tile.star = Make.Slider("Stars", tile.transform, 0, 3);
        tile.star.gameObject.SetActive(false);
        // The spec's setter runs last, so it can override any default set above, such as the
        // locked state or the idle text.
        spec.Set?.Invoke(tile);
        return tile;
    }

    // The walker's spline from one tile to the next, and the visible path that shows once the tile is done (active in
    // the scene, so that its spline is computed; MinigameTest.Start hides it until then).
    static void Link(MinigameTest from, MinigameTest to)
    {
        // The spline goes from zero to d, the offset to the next tile, through a midpoint pushed
        // 0.3 along z. Example: from (-3,0,0) to (-1,0,1) gives d = (2,0,1), midpoint (1,0,0.8),
        // end (2,0,1).
        var d = to.transform.position - from.transform.position;
        var points = new List<Vector3> { Vector3.zero, d * 0.5f + new Vector3(0, 0, 0.3f), d };
        from.spline_to_next.Add(Make.Child<Spline>("Spline", from.transform, s => s.m_Points = points));
        var path = Make.Go("Path", from.transform);
        // The visible path gets its own copy of the point list. Editing one spline's points
        // therefore does not change the other's.
        path.AddComponent<Spline>().m_Points = new List<Vector3>(points);
        path.AddComponent<TrackRenderer>();
        from.visual_path_to_next.Add(path);
        from.next_minigames.Add(to);
    }

    // The grind tile: unlocks at a number of stars in its chapter and picks a random mission each play.
    static void Grind(Chapter chapter, Vector3 position, int stars, (MinigameTest.Type, string)[] missions)
    {
        // The Grind object is created at the given position, and MakeTile fills it in place. The
        // 0, 0 position in its spec is never used.
        var go = Make.Go("Grind", chapter.transform, position);
        var launcher = go.AddComponent<RandomMinigameLauncher>();
        MakeTile(chapter.transform, TileSpec("Grind", missions[0].Item1, missions[0].Item2, 0, 0, null), launcher);
        launcher.starCountToUnlock = stars;
        launcher.minigameList = missions.Select(m => new MinigameLaunchData { type = m.Item1, situationID = m.Item2 }).ToList();
        // The lock text starts as "0/" followed by the star count, for example "0/3".
        launcher.text = Make.Text("Text", Make.Panel("Lock", go.transform), "0/" + stars);
        chapter.fill_minigame_list();
    }

    // The lock over a chapter that is not open yet.
    static void LockOver(GameObject map, Chapter chapter, Vector3 position)
    {
        // The lock is named after the chapter and holds the chapter's GameObject, not its Chapter
        // component.
        var go = Make.Go(chapter.name + " Lock", map.transform, position);
        go.AddComponent<ChapterLock>().chapter = chapter.gameObject;
        Make.Go("Lock", go.transform).AddComponent<MeshRenderer>();
    }

    // A chapter's unlock cutscene (or a level's reveal one, which starts by itself): it queues a tutorial on the info button.
    static GameObject TutorialCutscene(Transform parent, string name, GameObject tutorial, bool autostart = false)
    {
        // Both the cutscene root and its tutorial step start inactive. The autostart flag is
        // stored on the Cutscene and defaults to false.
        var go = Make.Go(name, parent);
        go.AddComponent<Cutscene>().autostart = autostart;
        var step = Make.Go("Tutorial", go.transform);
        step.AddComponent<TutorialCutsceneComponent>().tutorialPrefab = tutorial;
        step.SetActive(false);
        go.SetActive(false);
        return go;
    }

    // A tile's leave cutscene: the walker walks its spline to the next tile.
    static GameObject WalkCutscene(Transform parent, string name)
    {
        // The walk step and the cutscene root both start inactive. The step holds only a
        // SplineWalkerCutsceneComponent, with no spline assigned here.
        var go = Make.Go(name, parent);
        go.AddComponent<Cutscene>();
        Make.Go("Walk", go.transform).AddComponent<SplineWalkerCutsceneComponent>().gameObject.SetActive(false);
        go.SetActive(false);
        return go;
    }

    static GameObject TileIcon(string type)
    {
        return Make.Prefab(type + " Icon", () =>
        {
            // Each icon is named after its type name plus " Icon" and carries a renderer, an
            // animator with default state "idle", and a GametypeObjectAnimator.
            var g = Make.Go(type + " Icon");
            g.AddComponent<MeshRenderer>();
            g.AddComponent<Animator>().defaultState = "idle";
            g.AddComponent<GametypeObjectAnimator>();
            return g;
        });
    }

    static PickupIcon PickupPrefab(string name)
    {
        return Make.Prefab(name, () =>
        {
            // A pickup is a world-space canvas with a 0.4-radius sphere collider and a tap
            // gesture, so it can be tapped in the world. Its shadow and icon images are separate
            // objects, kept in the PickupIcon's fields.
            var c = Make.Canvas(name);
            c.renderMode = RenderMode.WorldSpace;
            c.gameObject.AddComponent<SphereCollider>().radius = 0.4f;
            c.gameObject.AddComponent<TapGesture>();
            c.gameObject.AddComponent<Animator>();
            var icon = c.gameObject.AddComponent<PickupIcon>();
            icon.shadow = Make.Image("Shadow", c.transform).gameObject;
            icon.icon = Make.Image("Icon", c.transform).gameObject;
            return c.gameObject;
        }).GetComponent<PickupIcon>();
    }

    static GameObject FlyingIconPrefab()
    {
        return Make.Prefab("Flying Icon", () =>
        {
            // The flying icon is a panel with FlyingIcon, an icon image and a text. Both children
            // are found by their place in the hierarchy, not through fields.
            var g = Make.Panel("Flying Icon", null).gameObject;
            g.AddComponent<FlyingIcon>();
            Make.Image("Icon", g.transform);
            Make.Text("Text", g.transform);
            return g;
        });
    }

    // ---------------- characters ----------------

    static void FillCharacterGenerator(CharacterGenerator g)
    {
        // Every character_anim name except "num" loads a clip from Characters/Animations. The hand
        // lists get one entry per animation, all pointing at the same Hand prefab.
        var anims = Enum.GetNames(typeof(character_anim)).Where(n => n != "num").ToArray();
        g.anim_clip_list = anims.Select(n => Resources.Load<AnimationClip>("Characters/Animations/" + n)).ToList();
        var hand = Make.Prefab("Hand", () => { var h = Make.Go("Hand"); h.AddComponent<MeshRenderer>(); return h; });
        var hands = Enumerable.Repeat(hand, anims.Length).ToList();
        // The male left list is the hands list itself, while the other three are new copies of it.
        // The four fields therefore do not share one list object.
        g.male_left_hand_list = hands; g.male_right_hand_list = new List<GameObject>(hands);
        g.female_left_hand_list = new List<GameObject>(hands); g.female_right_hand_list = new List<GameObject>(hands);
        g.hair_list = new List<GameObject> { Make.Prefab("Hair", () => { var h = Make.Go("Hair"); h.AddComponent<MeshRenderer>(); return h; }) };
        g.head_list = new List<GameObject> { Make.Prefab("Head", () => { var h = Make.Go("Head"); h.AddComponent<MeshRenderer>(); return h; }) };
        g.hair_color_list = new List<Color> { new Color(0.3f, 0.2f, 0.1f) };
        g.costume_list = new List<Texture2D> { Resources.Load<Texture2D>("Characters/Minigame/costumes/costume01") };
        g.male_character = CharacterPrefab("Male Character");
        g.female_character = CharacterPrefab("Female Character");
    }

    static MinigameCharacter CharacterPrefab(string name)
    {
        return Make.Prefab(name, () =>
        {
            var g = Make.Go(name);
            // The rig is: Model, then Hip 0.5 up, then Head another 0.5 up, with hands 0.2 to each
            // side and grab and pack nodes in front of and behind the hip. Head doubles as hair
            // bone, and each hand node doubles as its wrist.
            var mc = g.AddComponent<MinigameCharacter>();
            mc.model = Make.Go("Model", g.transform);
            mc.anim = mc.model.AddComponent<Animation>();
            mc.body_material_node = Make.Go("Body", mc.model.transform);
            mc.body_material_node.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material((Shader)null), new Material((Shader)null) };
            mc.hip = Make.Go("Hip", mc.model.transform, new Vector3(0, 0.5f, 0));
            mc.head = mc.hair_bone = Make.Go("Head", mc.hip.transform, new Vector3(0, 0.5f, 0));
            mc.head_collider = Make.Child<SphereCollider>("Head Collider", mc.head.transform, c => c.radius = 0.2f);
            mc.left_hand_node = mc.wrist_left = Make.Go("Left Hand", mc.hip.transform, new Vector3(-0.2f, 0.2f, 0));
            mc.right_hand_node = mc.wrist_right = Make.Go("Right Hand", mc.hip.transform, new Vector3(0.2f, 0.2f, 0));
            mc.grab_node = Make.Go("Grab", mc.hip.transform, new Vector3(0, 0.3f, 0.2f));
            mc.batyu_node = Make.Go("Pack", mc.hip.transform, new Vector3(0, 0.3f, -0.2f));
            return g;
        }).GetComponent<MinigameCharacter>();
    }

    // ---------------- Resources prefabs ----------------

    static GameObject SpeechBubble()
    {
        // The bubble's body is a 200 by 80 panel with an image. The text sits inside the body, so
        // it resizes and moves with it.
        var g = Make.Panel("SpeechBubble_v2", null).gameObject;
        g.AddComponent<CanvasGroup>();
        var b = g.AddComponent<SpeechBubble_v2>();
        b.body = Make.Panel("Body", g.transform).gameObject;
        b.body.AddComponent<Image>();
        ((RectTransform)b.body.transform).sizeDelta = new Vector2(200, 80);
        b.text = Make.Text("Text", b.body.transform);
        b.speechBubbleShader = Shader.Find("UI/Default");
        return g;
    }

    // ---------------- dialogs ----------------

    // A dialog prefab: a canvas that carries the script, and the "Window" that AbstractDialog animates.
    static GameObject DialogPrefab<T>(string name, Action<T, Transform> fill) where T : Component
    {
        // The fill callback gets the new component and the Window panel. Each dialog's own content
        // therefore goes under Window, while the script stays on the canvas root.
        return Make.Prefab(name, () =>
        {
            var c = Make.Canvas(name);
            var d = c.gameObject.AddComponent<T>();
            fill(d, Make.Panel("Window", c.transform));
            return c.gameObject;
        });
    }

    static GameObject QuitMenuPrefab()
    {
        return DialogPrefab<QuitMenu>("QuitMenu", (q, w) =>
        {
            // Yes calls on_ok_click and No calls on_resume_click on the QuitMenu.
            Make.Text("Text", w, "Do you really want to quit?");
            Make.Button("Yes", w, q, "on_ok_click", "Yes");
            Make.Button("No", w, q, "on_resume_click", "No");
        });
    }

    static GameObject AreYouSurePrefab()
    {
        // The Yes and No buttons are only stored in the dialog's fields. No listener is added to
        // them here.
        return DialogPrefab<AreYouSureDialog>("AreYouSureDialog", (d, w) =>
        {
            d.m_Description = Make.Text("Description", w);
            d.m_YesButton = Make.Button("Yes", w, label: "Yes");
            d.m_NoButton = Make.Button("No", w, label: "No");
        });
    }

    static GameObject StartDialogPrefab(GameObject areYouSure)
    {
        return DialogPrefab<MinigameStartDialog>("StartDialog", (d, w) =>
        {
            // The CanvasGroup goes on the canvas root, which holds the dialog script, not on
            // Window. Its alpha therefore covers the whole dialog.
            d.cg = d.gameObject.AddComponent<CanvasGroup>();
            d.m_AreYouSureDialog = areYouSure;
            d.title = Make.Text("Title", w);
            d.description = Make.Text("Description", w);
            // The difficulty slider ranges from 0 to 5. The no-reward text starts hidden.
            d.difficulty_slider = Make.Slider("Difficulty", w, 0, 5);
            d.lifeprice_text = Make.Text("Text", Make.Panel("Life Price", w));
            d.mennyibolmennyi_text = Make.Text("DYK Counter", w);
            d.noReward = Make.Text("No Reward", w, "No reward").gameObject;
            d.noReward.SetActive(false);
            d.start_button = Make.Button("Start", w, d, "on_start_button_clicked", "Start");
            d.superpower_button = Make.Button("Superpower", w, d, "on_superpower_button_clicked");
            d.superpower_text = Make.Text("Text", d.superpower_button.transform);
            d.cutscene_button = Make.Button("Cutscene", w, d, "on_cutscene_button_clicked", "Story");
            d.back_button = Make.Button("Back", w, d, "on_cancel_button_clicked", "Back");
        });
    }

    static GameObject BuyLifePrefab()
    {
        // The buy-one and refill price texts are children of their buttons. All three buttons are
        // only stored in fields, with no listener added here.
        return DialogPrefab<BuyLifeDialog>("BuyLifeDialog", (d, w) =>
        {
            d.m_LifeText = Make.Text("Lives", w);
            d.m_BuyOneButton = Make.Button("Buy One", w, label: "+1");
            d.m_BuyOnePriceText = Make.Text("Price", d.m_BuyOneButton.transform);
            d.m_RefillButton = Make.Button("Refill", w, label: "Refill");
            d.m_RefillPriceText = Make.Text("Price", d.m_RefillButton.transform);
            d.m_CloseButton = Make.Button("Close", w, label: "Close");
        });
    }

    static GameObject PauseDialogPrefab()
    {
        return DialogPrefab<MinigamePauseDialog>("PauseDialog", (d, w) =>
        {
            // Only Resume is kept in a field. Help and Abort are reached solely through their
            // persistent listeners.
            d.cg = d.gameObject.AddComponent<CanvasGroup>();
            Make.Text("Title", w, "Paused");
            d.resume_button = Make.Button("Resume", w, d, "on_resume_click", "Resume");
            Make.Button("Help", w, d, "on_help_click", "Help");
            Make.Button("Abort", w, d, "on_abort_click", "Abort");
        });
    }

    static GameObject EvalDialogPrefab(GameObject flyingIcon)
    {
        return DialogPrefab<EvalDialog>("EvalDialog", (d, w) =>
        {
            // The eval dialog renders in screen-space-camera mode through a camera made as its own
            // child.
            var canvas = d.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = Make.Go("Camera", d.transform).AddComponent<Camera>();
            d.titleText = Make.Text("Title", w);
            d.flyingIconPrefab = flyingIcon;
            d.scoreTextPrefab = Make.Prefab("Score Text", () => Make.Text("Score Text", null).gameObject);
            d.flyingMultiplierPrefab = Make.Prefab("Multiplier", () => Make.Text("Multiplier", null).gameObject);
            d.particleSystemPrefab = Make.Prefab("Stars Effect", () => Make.Go("Stars Effect"));
            var rewards = Make.Panel("Rewards", w);
            d.rewardElements = new[] { "Planet", "Manpower", "Assets", "Superpower" }.Select(n =>
            {
                var e = Make.Panel(n, rewards).gameObject;
                Make.Image("Icon", e.transform);
                Make.Text("Text", e.transform, "0").gameObject.AddComponent<CounterText>();
                return e;
            }).ToArray();
            // rewardElements follows the order of the names array, so index 0 to 3 map to Planet,
            // Manpower, Assets and Superpower. Reordering the array changes which element each
            // field gets.
            d.planetRewardElementText = d.rewardElements[0];
            d.manpowerRewardElementText = d.rewardElements[1];
            d.assetsRewardElementText = d.rewardElements[2];
            d.superPowerRewardElementText = d.rewardElements[3];
            d.successSign = Make.Image("Success", w).gameObject;
            Make.Text("Text", d.successSign.transform, "Success!");
            d.successSign.SetActive(false);
            d.failureSign = Make.Image("Failure", w).gameObject;
            Make.Text("Text", d.failureSign.transform, "Try again!");
            d.failureSign.SetActive(false);
            d.backgroundPanel = Make.Image("Background", w).gameObject;
            d.successBar = Make.Panel("Success Bar", w).gameObject;
            Make.Slider("Slider", d.successBar.transform);
            d.successBar.AddComponent<EvalSuccessBar>();
            var stars = Make.Panel("Stars", d.successBar.transform);
            d.littleStars = new GameObject[3];
            d.littleGoldStars = new GameObject[3];
            d.littleGreyStars = new GameObject[3];
            // Each of the three stars holds a gold image, hidden, with an "x" text, and a grey
            // image, shown. The three arrays share one index per star.
            for (int i = 0; i < 3; i++)
            {
                d.littleStars[i] = Make.Panel("Star " + (i + 1), stars).gameObject;
                d.littleGoldStars[i] = Make.Image("Gold", d.littleStars[i].transform).gameObject;
                Make.Text("Text", d.littleGoldStars[i].transform, "x");
                d.littleGoldStars[i].SetActive(false);
                d.littleGreyStars[i] = Make.Image("Grey", d.littleStars[i].transform).gameObject;
            }
            // Done is a Text with a Button added afterwards, not a Make.Button. Its click calls
            // DoneButtonOnClick.
            d.doneButton = Make.Text("Done", w, "Ok").gameObject;
            d.doneButton.AddComponent<Button>().onClick.AddPersistentListener(d, "DoneButtonOnClick");
            d.shareButton = Make.Button("Share", w, d, "ShareButtonClick", "Share").gameObject;
            d.tryAgainButton = Make.Button("Try Again", w, d, "TryAgainButtonClick", "Try again").gameObject;
            d.tryAgainLabel = Make.Text("Try Again Label", w).gameObject;
            d.debugScoreText = Make.Text("Debug Score", w);
            d.debugScoreText.gameObject.SetActive(false);
            d.didYouKnowRibbon = Make.Text("Did You Know", w).gameObject;
            d.didYouKnowRibbon.AddComponent<SlowTyper>();
        });
    }

    static GameObject MissionFailedPrefab()
    {
        return Make.Prefab("MissionFailedScreen", () =>
        {
            // This screen skips DialogPrefab, so it has no Window panel. Its texts and button sit
            // directly on the canvas.
            var c = Make.Canvas("MissionFailedScreen");
            var s = c.gameObject.AddComponent<MissionFailedScreen>();
            s.m_DarkeningPlane = Make.Image("Darkening", c.transform);
            s.m_Text = Make.Text("Text", c.transform, "Mission failed").gameObject;
            Make.Button("Done", c.transform, s, "done", "Ok");
            return c.gameObject;
        });
    }

    static GameObject DidYouKnowPrefab()
    {
        return Make.Prefab("DidYouKnow", () =>
        {
            var c = Make.Canvas("DidYouKnow");
            c.renderMode = RenderMode.WorldSpace;
            var button = c.gameObject.AddComponent<Button>();
            // The animator calls OnAppearAnimationDone at 0.5 into the "out" state. A click
            // anywhere on the canvas button calls OnClose.
            c.gameObject.AddComponent<Animator>().AddEvent("out", 0.5f, "OnAppearAnimationDone");
            var d = c.gameObject.AddComponent<DidYouKnow>();
            d.mainObject = c.gameObject;
            d.icon = Make.Image("Icon", c.transform);
            d.text = Make.Text("Text", c.transform);
            button.onClick.AddPersistentListener(d, "OnClose");
            return c.gameObject;
        });
    }

    static GameObject RecruiterPrefab()
    {
        return DialogPrefab<RecruiterWindow>("RecruiterWindow", (d, w) =>
        {
            Make.Text("Text", w, "Invite your friends to help you save the world!");
            Make.Set(d, "m_InviteButton", Make.Button("Invite", w, label: "Invite"));
            Make.Set(d, "m_LaterButton", Make.Button("Later", w, label: "Later"));
        });
    }

    static GameObject FacebookOfferPrefab()
    {
        return DialogPrefab<FacebookOfferingDialog>("FacebookOfferingDialog", (d, w) =>
        {
            Make.Set(d, "m_Title", Make.Text("Title", w));
            Make.Set(d, "m_Description", Make.Text("Description", w));
            Make.Set(d, "m_ActionButton", Make.Button("Action", w, label: ""));
            Make.Set(d, "m_LaterButton", Make.Button("Later", w, label: "Later"));
        });
    }

    static GameObject RateUsPrefab()
    {
        return DialogPrefab<RateUsDialog>("RateUsDialog", (d, w) =>
        {
            Make.Set(d, "m_Title", Make.Text("Title", w, "Do you like World Rescue?"));
            Make.Set(d, "m_Description", Make.Text("Description", w));
            // The three buttons are assigned by name, m_Button1 to m_Button3, built from the loop
            // index.
            for (int i = 1; i <= 3; i++) Make.Set(d, "m_Button" + i, Make.Button("Button " + i, w, label: ""));
        });
    }

    static GameObject LoadingWindowPrefab()
    {
        return DialogPrefab<LoadingWindow>("LoadingWindow", (d, w) =>
        {
            Make.Set(d, "m_Text", Make.Text("Text", w, "Loading..."));
            // m_TimeGap is set to 1.
            Make.Set(d, "m_TimeGap", 1);
        });
    }

    static GameObject PermissionsPrefab()
    {
        return DialogPrefab<PermissionsDialog>("PermissionsDialog", (d, w) =>
        {
            Make.Set(d, "m_Text", Make.Text("Text", w));
            Make.Set(d, "m_OkButton", Make.Button("OK", w, label: "OK"));
        });
    }

    static GameObject ShopPrefab(GameObject loadingWindow)
    {
        // The gained window and the element prefab are made first, so the purchase dialog can hold
        // them along with the shared loading window.
        var gained = DialogPrefab<PurchaseGainedWindow>("PurchaseGainedWindow", (d, w) =>
        {
            Make.Set(d, "m_Description", Make.Text("Description", w));
            Make.Button("Ok", w, d, "die", "Ok");
        });
        var element = Make.Prefab("PurchaseElement", () =>
        {
            var e = Make.Image("PurchaseElement", null);
            var p = e.gameObject.AddComponent<PurchaseElement>();
            p.m_PurchaseImage = Make.Image("Image", e.transform);
            p.m_Title = Make.Text("Title", e.transform);
            p.m_Description = Make.Text("Description", e.transform);
            p.m_PriceText = Make.Text("Price", e.transform);
            p.m_SuperpowerCountText = Make.Text("Superpowers", e.transform);
            p.m_BuyButton = Make.Button("Buy", e.transform, label: "Buy");
            return e.gameObject;
        });
        return DialogPrefab<PurchaseDialog>("PurchaseDialog", (d, w) =>
        {
            d.m_PurchaseElementPrefab = element;
            d.m_PurchaseGainedWindowPrefab = gained;
            d.m_LoadingWindowPrefab = loadingWindow;
            d.m_Content = Make.Panel("Content", w).gameObject;
            // Three charity colours are given: white, green and cyan.
            d.m_ColorsByCharity = new[] { Color.white, Color.green, Color.cyan };
            Make.Button("Close", w, d, "onCloseClick", "Close");
        });
    }

    static GameObject LevelupDialogPrefab()
    {
        return DialogPrefab<LevelupDialog>("LevelupDialog", (d, w) =>
        {
            d.oldlevel = Make.Text("Old Level", w);
            d.newlevel = Make.Text("New Level", w);
            // Each bar returns its panel, slider and text as one tuple, which is deconstructed
            // straight into the dialog's three matching fields.
            Func<string, (GameObject, Slider, Text)> bar = n =>
            {
                var b = Make.Panel(n, w).gameObject;
                return (b, Make.Slider("Slider", b.transform), Make.Text("Text", b.transform));
            };
            (d.planetBar, d.planetBarSlider, d.planetBarText) = bar("Planet Bar");
            (d.manpowerBar, d.manpowerBarSlider, d.manpowerBarText) = bar("Manpower Bar");
            (d.assetsBar, d.assetsBarSlider, d.assetsBarText) = bar("Assets Bar");
            d.unlocks = Make.Panel("Unlocks", w);
            d.unlockPrefab = Make.Prefab("Unlock", () =>
            {
                var u = Make.Panel("Unlock", null).gameObject;
                u.AddComponent<Animator>();
                Make.Image("Icon", u.transform);
                Make.Text("Text", u.transform).gameObject.AddComponent<CounterText>();
                return u;
            });
            d.fireworksPrefab = Make.Prefab("Fireworks", () =>
            {
                // The fireworks prefab is a panel with a child that carries a ParticleSystem and a
                // MeshRenderer.
                var f = Make.Panel("Fireworks", null).gameObject;
                var p = Make.Go("Particles", f.transform);
                p.AddComponent<ParticleSystem>();
                p.AddComponent<MeshRenderer>();
                return f;
            });
            Make.Button("OK", w, d, "OnOK", "OK");
        });
    }

    // A world-map tutorial: a canvas with its own camera; its content shows until the player taps.
    static GameObject TutorialPrefab(string name, string text)
    {
        // The content prefab is made once, outside the factory, so every tutorial of this name
        // shares the same content prefab.
        var content = Make.Prefab(name + " Content", () => Make.Text(name + " Content", null, text).gameObject);
        return Make.Prefab(name, () =>
        {
            var c = Make.Canvas(name);
            c.renderMode = RenderMode.ScreenSpaceCamera;
            c.worldCamera = Make.Go("Camera", c.transform).AddComponent<Camera>();
            var t = c.gameObject.AddComponent<Tutorial>();
            t.main_object = c.gameObject;
            t.tutorial_prefab = content;
            // A Tap button on the canvas calls on_tapped on the Tutorial.
            Make.Button("Tap", c.transform, t, "on_tapped");
            return c.gameObject;
        });
    }
}
