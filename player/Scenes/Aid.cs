// The Aid distribution minigame (`aiddistributionminigame`) and the Recycle one (`recycle_minigame`: the same game with
// RecycleGame set): the queue on its spline with its queue spot, the registration, consumer, waiting, security and exit
// spots, the security guy, the reward pillars, the stock counters and the satisfaction sliders, the person and its HUD,
// the setting prefabs (whose RectColliders make the path graph) and the lighting prefabs, and for Recycle the garbage
// places. Ground layout (y = 0): the queue comes in from the back left, registration and waiting in the middle left,
// security at the front left, the goods in a row at the back, the exit at the front right.
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    static readonly string[] AidProducts = { "Food", "Water", "Medicine" };
    static readonly string[] RecycleProducts = { "Paper", "Glass", "Plastic", "Metal" };

    static void Aid()
    {
        Engine.RegisterScene("aiddistributionminigame", () => AidGame(false));
        Engine.RegisterScene("recycle_minigame", () => AidGame(true));
        // The 3D stock icons beside the counters, and what a consumer spot shows while it hands out.
        foreach (var p in AidProducts)
        {
            Resources.RegisterPrefab("Minigames/Aidgame/Items/" + p + "s", () => MeshObject(p + "s"));
            Resources.RegisterPrefab("Minigames/Aidgame/Prefabs/FILLUP_" + p, () => Particles("FILLUP_" + p));
        }
        foreach (var p in RecycleProducts)
        {
            Resources.RegisterPrefab("Minigames/Recyclegame/Items/" + p + "s", () => MeshObject(p + "s"));
            Resources.RegisterPrefab("Minigames/Recyclegame/Prefabs/throw_" + p, () => Particles("throw_" + p));
        }
    }

    static void AidGame(bool recycle)
    {
        MasterAudio.DeclareGroups("AidGame/Jungle", "AidGame/Desert", "AidGame/Urban", "AidGame/DropSlot", "AidGame/Dropped",
            "AidGame/Impatient", "AidGame/GaveUp", "AidGame/RegistrationCompleted", "AidGame/RegistrationCompletedNastyPerson",
            "AidGame/TeleVanAPocakom", "AidGame/QrvaraTeleVagyok", "AidGame/ExitSatisfied", "AidGame/ExitUnhappy");
        var products = recycle ? RecycleProducts : AidProducts;

        var game = MinigameRoot<AidDistributionGame>();
        game.RecycleGame = recycle;
        game.consumeSpeed = 0.5f;
        game.halValtoSzam = 1;
        game.guiPosOffsetUp = new Vector3(0, 0.8f, 0);
        game.guiPosOffsetDown = new Vector3(0, -0.4f, 0);
        game.guiPosOffsetLeft = new Vector3(-0.8f, 0.4f, 0);
        game.guiPosOffsetRight = new Vector3(0.8f, 0.4f, 0);
        MinigameCamera(game, new Vector3(0, 14, -12), new Vector3(45, 0, 0), "CameraIntroFinished");

        // The canvas: reward pillars, stock counters, satisfaction (and, in Recycle, the fish count), fast forward.
        var canvas = MinigameCanvas(game);
        game.InGameGUI = canvas.gameObject;
        game.canvasAnimator = canvas.gameObject.AddComponent<Animator>();
        var pillars = Make.Panel("Pillars", canvas.transform);
        game.planetRewardElement = Pillar("Planet", pillars, "planet");
        game.manpowerRewardElement = Pillar("Manpower", pillars, "manpower");
        game.assetsRewardElement = Pillar("Assets", pillars, "assets");
        var stock = Make.Panel("Stock", canvas.transform);
        game.productAmountDisplay = new Text[4];
        for (int i = 0; i < products.Length; i++)
        {
            // Recycle takes what people bring: its counters have no number, only the icon the game lights up.
            game.productAmountDisplay[i] = Make.Text("Count", Make.Panel(products[i] + " Stock", stock), "0");
            game.productAmountDisplay[i].enabled = !recycle;
        }
        game.smileyGUI = Make.Panel("Satisfaction", canvas.transform).gameObject;
        game.happySlider = CartSlider("Happy", game.smileyGUI.transform);
        game.sadSlider = CartSlider("Unhappy", game.smileyGUI.transform);
        if (recycle) game.HalszamGUI = Make.Text("Fish", game.smileyGUI.transform, "0");
        var ff = Make.Button("Fast Forward", canvas.transform, label: ">>");
        Make.Add<EventTrigger>(ff.gameObject, t =>
        {
            t.triggers.Add(Trigger(EventTriggerType.PointerDown, game, "on_ff_down"));
            t.triggers.Add(Trigger(EventTriggerType.PointerUp, game, "on_dd_up"));
        });
        game.ff_villogo = Make.Image("Blink", ff.transform);

        game.heroPrefab = AidPersonPrefab();
        game.batyu_prefab = Make.Prefab("Bundle", () => MeshObject("Bundle"));
        game.settingPrefabs = new[] { "Jungle", "Desert", "Urban" }.Select(AidSettingPrefab).ToList();
        game.lightingPrefabs = new[] { "Del", "Delelott", "Delutan", "Este", "Reggel" }
            .Select(n => Make.Prefab(n, () => Make.Child<Light>(n, null).gameObject)).ToList();

        // The queue: people walk its spline, then take the queue spot; who gives up walks to the queue's exit.
        var queue = Make.Go("Queue", game.transform);
        queue.AddComponent<Spline>().m_Points = new List<Vector3> { new Vector3(-14, 0, 8), new Vector3(-12, 0, 6), new Vector3(-10, 0, 4.5f) };
        var aidQueue = queue.AddComponent<AidQueue>();
        aidQueue.queuespot = AidSpotAt<AidQueueSpot>("Queue Spot", game.transform, 0, new Vector3(-8, 0, 1.5f), 90, AidSpot.eDisplayPosition.up, false);
        aidQueue.queuespot.delayMin = 25;
        aidQueue.queuespot.delayMax = 30;
        aidQueue.exitSpot = Make.Go("Queue Exit", game.transform, new Vector3(-15, 0, 1)).transform;
        game.queue = new List<AidQueue> { aidQueue };

        // The spots: each takes part when the situation lists its index (the consumer spots: the index under their product).
        var spots = Make.Go("Spots", game.transform).transform;
        AidSpotAt<AidDistributorSpot>("Registration", spots, 1, new Vector3(-4, 0, 1.5f), 180, AidSpot.eDisplayPosition.up);
        AidSpotAt<AidWaitingSpot>("Waiting", spots, 1, new Vector3(-4, 0, -2.5f), 180, AidSpot.eDisplayPosition.up);
        AidSpotAt<AidSuspiciousPersonSpot>("Security", spots, 1, new Vector3(-8, 0, -3), -90, AidSpot.eDisplayPosition.up).waitingTime = 3;
        AidSpotAt<AidExitSpot>("Exit", spots, 1, new Vector3(5, 0, -2), 90, AidSpot.eDisplayPosition.up);
        for (int i = 0; i < products.Length; i++)
            AidSpotAt<AidConsumerSpot>(products[i], spots, i + 1, new Vector3(i * 3.5f, 0, 4), 0, AidSpot.eDisplayPosition.up).productIndex = i + 1;
        var guard = Make.Go("Security Guy", spots, new Vector3(-9.5f, 0, -4));
        guard.AddComponent<AidSecurityGuy>().animator = guard.AddComponent<Animator>();

        if (recycle)
        {
            // Who gives up in Recycle dumps the garbage at the next garbage place; a pile shows for each.
            game.Garbage = Make.Go("Garbage Places", game.transform);
            for (int i = 0; i < 3; i++) Make.Go("Place " + (i + 1), game.Garbage.transform, new Vector3(-11 - i, 0, -1.5f - i));
            game.GarbageFolder = Make.Go("Garbage Piles", game.transform);
            for (int i = 0; i < 3; i++) Make.Go("Pile " + (i + 1), game.GarbageFolder.transform, new Vector3(-11 - i, 0, -1.5f - i)).SetActive(false);
        }

        StartCutscene(game, new Vector3(-6, 0, 4.5f), 180);
        game.tutorial_prefab = TutorialPrefab(recycle ? "Recycle Tutorial" : "Aid Tutorial", recycle
            ? "Register each person, let them recycle what they carry, then send them to the exit."
            : "Drag each person to registration, then to what they need, then to the exit.");
    }

    // A spot: its slot quad (the renderer the game tints) and its script, turned as people should face on it.
    static T AidSpotAt<T>(string name, Transform parent, int index, Vector3 position, float yaw, AidSpot.eDisplayPosition display, bool quad = true) where T : AidSpot
    {
        var go = Make.Go(name, parent, position);
        go.transform.eulerAngles = new Vector3(0, yaw, 0);
        if (quad) Make.Go("Slot", go.transform).AddComponent<MeshRenderer>();
        var spot = go.AddComponent<T>();
        spot.index = index;
        spot.displayPosition = display;
        return spot;
    }

    // A person: the generator's model goes under it; its HUD (progress and up to three icons) follows it on the canvas.
    static AidDistributionHero AidPersonPrefab()
    {
        var hud = Make.Prefab("Person HUD", () =>
        {
            var d = Make.Panel("Person HUD", null).gameObject;
            var display = d.AddComponent<AidHeroDisplay>();
            var folder = Make.Panel("Icons", d.transform);
            display.slider = Make.Image("Progress", folder);
            display.slider.type = Image.Type.Filled;
            display.mainImage = Make.Image("Image", Make.Panel("Main", folder));
            display.smallImage1 = Make.Image("Image", Make.Panel("Small 1", folder));
            display.smallImage2 = Make.Image("Image", Make.Panel("Small 2", folder));
            return d;
        }).GetComponent<AidHeroDisplay>();
        var flyingIcon = FlyingIconPrefab();
        return Make.Prefab("Person", () =>
        {
            var h = Make.Go("Person");
            var person = h.AddComponent<AidDistributionHero>();
            person.displayPrefab = hud;
            person.flyingIconPrefab = flyingIcon;
            return h;
        }).GetComponent<AidDistributionHero>();
    }

    // A setting: its obstacles, the well and the truck (Excluder RectColliders), which people walk around and cannot be
    // dragged through; the game builds its path graph from them.
    static GameObject AidSettingPrefab(string name)
    {
        return Make.Prefab(name, () =>
        {
            var s = Make.Go(name);
            foreach (var (obstacle, position, width, height) in new[] { ("Well", new Vector3(-11, 0, 1), 1.5f, 1.5f), ("Truck", new Vector3(4, 0, 8.5f), 6f, 2f) })
                Make.Child<RectCollider>(obstacle, s.transform, c => { c.colliderType = RectCollider.ColliderType.Excluder; c.width = width; c.height = height; })
                    .transform.localPosition = position;
            return s;
        });
    }

    static ShoppingCartSlider CartSlider(string name, Transform parent)
    {
        var s = Make.Add<ShoppingCartSlider>(Make.Panel(name, parent).gameObject);
        s.m_fillRectWhite2 = Make.Image("Fill", s.transform).rectTransform;
        s.m_fillRectGreen = Make.Image("Gain", s.transform).rectTransform;
        s.m_fillRectRed = Make.Image("Loss", s.transform).rectTransform;
        s.m_valueText = Make.Text("Value", s.transform, "0");
        return s;
    }

    static GameObject MeshObject(string name)
    {
        var g = Make.Go(name);
        g.AddComponent<MeshRenderer>();
        return g;
    }

    static GameObject Particles(string name)
    {
        var g = Make.Go(name);
        g.AddComponent<ParticleSystem>();
        return g;
    }
}
