// The Rescue minigame (`rescuegame`): a flooded town seen from straight above (an orthographic camera, so that a
// finger's point on the screen is the same ground point at any height: a person is held where the finger is). People
// walk in to the start slots (roofs); a drag lifts one to a free slot and on to the exit slot (the boat), whose reward
// flies to its bar; a drop beside a slot makes the person fall, costs a life, and the savior flies them back to the
// queue. The level data of each situation (the RescueData prefab, which the map's mission catalogue reads too) chooses
// the setting, event, layout and lighting prefabs, the birds and rotating enemies, the lives, the time limit and the
// lightning; a situation list ("s1,s2") plays one round each. The camera intro ends in StartGame, each round again
// (the root is switched off and on between rounds, which replays its intro).
// Ground layout (y = 0): the queue comes in from the left to two start slots, two slots in the middle, the exit at the right.
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    const string RescuePrefabs = "Minigames/Rescuegame/Prefabs/";

    static void Rescue()
    {
        Engine.RegisterScene("rescuegame", RescueScene);
        Resources.RegisterPrefab(RescuePrefabs + "RescueData", RescueData);
        Resources.RegisterPrefab(RescuePrefabs + "GAME_LAYOUT_1", RescueLayoutPrefab);
        Resources.RegisterPrefab(RescuePrefabs + "URBAN_SETTING_1", RescueSettingPrefab);
        Resources.RegisterPrefab(RescuePrefabs + "EVENT_Flood", RescueFloodPrefab);
        Resources.RegisterPrefab(RescuePrefabs + "Rescue_Bird", () =>
        {
            var bird = MeshObject("Rescue_Bird");
            bird.AddComponent<SplineMover>();
            return bird;
        });
    }

    static void RescueScene()
    {
        var voices = new[] { "Female_Child", "Female_Adult", "Male_Child", "Male_Adult" };
        MasterAudio.DeclareGroups(new[] { "RescueGame/Flood", "RescueGame/SuperHero", "RescueGame/LightningAlert", "RescueGame/Lightning" }
            .Concat(new[] { "Idle", "Falling", "DontDropMe", "Grab", "Exit", "Dropped" }.SelectMany(s => voices.Select(v => "RescueGame/" + s + "_" + v)))
            .ToArray());

        var game = MinigameRoot<RescueGame>();
        var cam = MinigameCamera(game, new Vector3(0, 100, 0), new Vector3(90, 0, 0), "StartGame");
        cam.orthographic = true;
        cam.orthographicSize = 10;

        // The canvas: the round ("1/2"), the timer, the saved souls, a lost-soul icon for each life, the bars, and the
        // text that shows when the savior catches someone. The HUD fades while a person is held near its top.
        var canvas = MinigameCanvas(game);
        game.IngameGUI = canvas;
        game.canvasAnimator = canvas.gameObject.AddComponent<Animator>();
        var hud = Make.Panel("HUD", canvas.transform);
        game.canvasGroup = hud.gameObject.AddComponent<CanvasGroup>();
        game.ennyiedikpaja = Make.Text("Round", hud);
        game.timerPanel = Make.Panel("Timer", hud).gameObject;
        game.timeText = Make.Text("Time", game.timerPanel.transform);
        game.TimeRunningOutAnimator = game.timeText.gameObject.AddComponent<Animator>();
        game.timerPanel.SetActive(false);
        game.soulText = Make.Text("Souls", hud);
        game.newSavedSoulFallIn = game.soulText.gameObject.AddComponent<Animator>();
        game.LostSouls = Make.Panel("Lost Souls", hud);
        for (int i = 1; i <= 3; i++)
        {
            var soul = Make.Image("Lost Soul " + i, game.LostSouls);
            soul.sprite = Resources.Load<Sprite>("GUI/Icons/lost_soul");
            soul.gameObject.SetActive(false);
        }
        game.newLostSoulFallIn = game.LostSouls.gameObject.AddComponent<Animator>();
        game.bar_GUI = Bars(Make.Panel("Bars", hud));
        game.rescuedText = Make.Text("Rescued", canvas.transform, "Rescued!").gameObject;
        game.rescuedText.SetActive(false);

        game.heroPrefab = RescuePersonPrefab();
        game.savior_prefab = Make.Prefab("Savior", () => MeshObject("Savior").AddComponent<RescueSavior>().gameObject).GetComponent<RescueSavior>();
        game.global_data = Make.Child<RescueGameGlobalData>("Global Data", game.transform, d =>
            d.lighting_prefabs = System.Enum.GetNames(typeof(RescueLighting)).Skip(1)
                .Select(n => Make.Prefab(n, () => Make.Child<Light>(n, null).gameObject)).ToList());
        var data = Object.Instantiate(Resources.Load<GameObject>(RescuePrefabs + "RescueData"), game.transform);
        game.level_data_objects = data.GetComponentsInChildren<RescueGameLevelData>(true).ToList();

        StartCutscene(game, new Vector3(-12, 0, 0), 90);
    }

    // The situations: the map's mission catalogue reads their titles and texts, the game the rest. People come from
    // Config/Rescue_Characters. s1 is calm; s2 has fewer lives, a time limit, lightning and a rotating crane.
    static GameObject RescueData()
    {
        var crane = Make.Prefab("Crane", () =>
        {
            var c = MeshObject("Crane");
            var arm = MeshObject("Arm");
            arm.transform.SetParent(c.transform, false);
            arm.AddComponent<Rotator>();
            return c;
        });
        var root = Make.Go("RescueData");
        foreach (var s in new[] { "s1", "s2" })
            Make.Child<RescueGameLevelData>(s, root.transform, d =>
            {
                d.situation_id = s;
                d.difficulty = s == "s1" ? 1 : 2;
                d.description_term = "Rescue/" + s + "/Briefing";
                d.start_title = "Rescue/" + s + "/Title";
                d.did_you_know_terms = new List<string> { s == "s1" ? "Chapter1_01" : "Chapter1_02" };
                d.character_data = new List<CharacterData>();
                d.start_cutscene_dialog_index = 201;
                d.exit_text = "To the boat!";
                d.lighting = s == "s1" ? RescueLighting.Del : RescueLighting.Este;
                d.available_events = new List<string> { "Flood" };
                d.setting = "Urban";
                d.rank_score = new[] { 1000, 2000, 3000 };
                d.max_score = 4000;
                d.time_bonus_reference = 20;
                d.bird_data = new List<RescueBirdData> { new RescueBirdData { spline_index = 1, speed = 3 } };
                if (s == "s1")
                {
                    d.lightning_delay_time = -1;
                    return;
                }
                d.life = 2;
                d.time_limit = 60;
                d.lightning_delay_time = 6;
                d.rotating_enemy_data = new List<RescueRotatingEnemyData>
                {
                    new RescueRotatingEnemyData { position_index = 0, prefab = crane, rotation_speed = new Vector3(0, 45, 0) }
                };
            });
        return root;
    }

    // A person: the generator's model goes under its first child; the shadow shows under it while it is held.
    static RescueHero RescuePersonPrefab()
    {
        var flyingIcon = FlyingIconPrefab();
        return Make.Prefab("Person", () =>
        {
            var p = Make.Go("Person");
            Make.Go("Body", p.transform);
            var person = p.AddComponent<RescueHero>();
            person.flyingIconPrefab = flyingIcon;
            person.shadow = MeshObject("Shadow");
            person.shadow.transform.SetParent(p.transform, false);
            person.shadow.SetActive(false);
            return p;
        }).GetComponent<RescueHero>();
    }

    // The layout: the spawners where people come in, each with its start slot, the slots between, the exit slot with
    // its sign, where the crane stands, and the birds' spline.
    static GameObject RescueLayoutPrefab()
    {
        var layout = Make.Go("GAME_LAYOUT_1");
        var data = layout.AddComponent<RescueGameLayoutData>();
        for (int i = 1; i <= 2; i++)
        {
            float z = i == 1 ? 4 : -4;
            var start = RescueSlotAt<RescueSlot>("Start Slot " + i, layout.transform, new Vector3(-10, 0, z), 90);
            Make.Child<RescueHeroSpawner>("Spawner " + i, layout.transform, s => s.start_slot = start).transform.localPosition = new Vector3(-15, 0, z);
            RescueSlotAt<RescueSlot>("Slot " + i, layout.transform, new Vector3(-2, 0, z), 90);
        }
        RescueSlotAt<RescueExitSlot>("Exit Slot", layout.transform, new Vector3(7, 0, 0), 0);
        var sign = Make.Canvas("Exit Sign", layout.transform);
        sign.renderMode = RenderMode.WorldSpace;
        sign.transform.localPosition = new Vector3(7, 2, 2);
        data.exitTextObject = Make.Text("Text", sign.transform);
        data.rotating_enemy_positions = new List<GameObject> { Make.Go("Crane Position", layout.transform, new Vector3(2, 0, 8)) };
        Make.Child<Spline>("Spline 1", layout.transform, s => s.m_Points = new List<Vector3> { new Vector3(-18, 4, 9), new Vector3(0, 4, 7), new Vector3(18, 4, 9) });
        return layout;
    }

    // A slot: its rectangle (a trigger, which the person must be over to land) and its quad, which lights up when held over.
    static T RescueSlotAt<T>(string name, Transform parent, Vector3 position, float yaw) where T : RescueSlot
    {
        var go = Make.Go(name, parent, position);
        go.transform.eulerAngles = new Vector3(0, yaw, 0);
        Make.Add<RectCollider>(go, c => { c.colliderType = RectCollider.ColliderType.Trigger; c.width = 2; c.height = 2; });
        MeshObject("Quad").transform.SetParent(go.transform, false);
        return go.AddComponent<T>();
    }

    // The setting: the flooded town, with a water tower that a held person cannot pass through.
    static GameObject RescueSettingPrefab()
    {
        var s = MeshObject("URBAN_SETTING_1");
        Make.Child<RectCollider>("Water Tower", s.transform, c => { c.colliderType = RectCollider.ColliderType.Excluder; c.width = 2; c.height = 2; })
            .transform.localPosition = new Vector3(-6, 0, -8);
        return s;
    }

    // The flood: its fog, and the lightning with its timer and alert (hidden where the situation has no lightning).
    static GameObject RescueFloodPrefab()
    {
        var e = Make.Go("EVENT_Flood");
        e.AddComponent<RescueGameEventData>().FogStart = 10;
        var lightning = e.AddComponent<RescueLightning>();
        lightning.lightning_prefab = Make.Prefab("Lightning", () => Particles("Lightning"));
        var gui = Make.Canvas("Lightning GUI", e.transform);
        lightning.lightning_gui = gui.gameObject;
        lightning.timer_gui = Make.Image("Timer", gui.transform);
        lightning.timer_gui.type = Image.Type.Filled;
        lightning.alertImage = Make.Image("Alert", gui.transform).gameObject;
        lightning.alertImage.SetActive(false);
        return e;
    }
}
