// The AidB distribution minigame (`aid_b_minigame`): talking visitors come one at a time along the queue spline to the
// queue spot, are registered at the desk of the registrator, pick one of the three vendors' offers at its consumer spot
// and leave by the exit; four koofas (the three vendors and the registrator) walk in on their splines, the bars collect
// the rewards, the speech bubbles and the "?"/"done" icons follow the people. The camera intro ends in CameraIntroFinished.
// Ground layout (y = 0): the queue comes in from the back left, the registration desk in the middle left, the three
// stalls with their vendors in a row at the back right, the exit at the front right.
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;

public static partial class Scenes
{
    static void AidB()
    {
        Engine.RegisterScene("aid_b_minigame", AidBScene);
        // The icon over a person ("?" on the queue spot, "done" at an offer), and what a stall shows while it hands out.
        Resources.RegisterPrefab("Minigames/Aidgame/Prefabs/AidBHeroIcon", AidBHeroIconPrefab);
        foreach (var p in AidProducts)
            Resources.RegisterPrefab("Minigames/AidBgame/Prefabs/FILLUP_" + p, () => Particles("FILLUP_" + p));
    }

    static void AidBScene()
    {
        MasterAudio.DeclareGroups("AidGame/Jungle", "AidGame/Desert", "AidGame/Urban", "AidGame/DropSlot", "AidGame/Dropped",
            "AidGame/RegistrationCompleted", "AidGame/QrvaraTeleVagyok", "AidGame/ExitSatisfied");

        var game = MinigameRoot<AidBDistributionGame>();
        MinigameCamera(game, new Vector3(-1, 14, -12), new Vector3(45, 0, 0), "CameraIntroFinished");

        // The canvas: its first child holds the icons over the people; the bars and the stock counters.
        var canvas = MinigameCanvas(game);
        game.InGameGUI = canvas.gameObject;
        game.canvasAnimator = canvas.gameObject.AddComponent<Animator>();
        game.bar_GUI = Bars(Make.Panel("Bars", canvas.transform));
        var stock = Make.Panel("Stock", canvas.transform);
        game.productAmountDisplay = AidProducts.Select(p => Make.Text("Count", Make.Panel(p + " Stock", stock), "0")).ToArray();

        var flyingIcon = FlyingIconPrefab();
        game.heroPrefab = Make.Prefab("Person", () =>
        {
            var h = Make.Go("Person");
            h.AddComponent<AidBDistributionHero>().flyingIconPrefab = flyingIcon;
            return h;
        }).GetComponent<AidBDistributionHero>();
        game.batyu_prefab = Make.Prefab("Bundle", () => MeshObject("Bundle"));
        game.settingPrefabs = new[] { "Jungle", "Desert", "Urban" }.Select(AidBSettingPrefab).ToList();
        game.lightingPrefabs = new[] { "Del", "Delelott", "Delutan", "Este", "Reggel" }
            .Select(n => Make.Prefab(n, () => Make.Child<Light>(n, null).gameObject)).ToList();

        // The queue: people walk its spline, then take the queue spot when nobody else is being served.
        var queue = Make.Go("Queue", game.transform);
        queue.AddComponent<Spline>().m_Points = new List<Vector3> { new Vector3(-14, 0, 7), new Vector3(-12.5f, 0, 6), new Vector3(-11, 0, 5), new Vector3(-9.5f, 0, 4) };
        game.queue = queue.AddComponent<AidBQueue>();
        game.queue.queuespot = AidBSpotAt<AidBQueueSpot>("Queue Spot", game.transform, new Vector3(-7, 0, 1.5f), 90, false);
        game.queue.exitSpot = Make.Go("Queue Exit", game.transform, new Vector3(-15, 0, 1)).transform;

        // The koofas: the vendors of offers 1..3 behind their stalls and the registrator behind the desk, each walking in
        // from the back on its own spline.
        var koofas = Make.Go("Koofas", game.transform).transform;
        var names = new[] { "Food Vendor", "Water Vendor", "Medicine Vendor", "Registrator" };
        var stands = new[] { new Vector3(1, 0, 5.5f), new Vector3(4.5f, 0, 5.5f), new Vector3(8, 0, 5.5f), new Vector3(-3, 0, 4.5f) };
        for (int i = 0; i < 4; i++)
        {
            var path = Make.Go(names[i] + " Path", koofas);
            path.AddComponent<Spline>().m_Points = new List<Vector3> { stands[i] + new Vector3(0, 0, 6), stands[i] + new Vector3(0, 0, 3), stands[i] };
            var k = Make.Go(names[i], koofas, stands[i] + new Vector3(0, 0, 6));
            k.transform.eulerAngles = new Vector3(0, 180, 0);
            var koofa = k.AddComponent<AidBKoofa>();
            koofa.KoofaIndex = i;
            koofa.spline = path.GetComponent<Spline>();
            koofa.speech_bubble_offset = new Vector3(0, 0.5f, 0);
        }

        // The spots: registration at the desk, one consumer spot before each stall, the exit (people walk out along its forward).
        var spots = Make.Go("Spots", game.transform).transform;
        AidBSpotAt<AidBDistributorSpot>("Registration", spots, new Vector3(-3, 0, 1.5f), 0);
        for (int i = 0; i < AidProducts.Length; i++)
            AidBSpotAt<AidBConsumerSpot>(AidProducts[i], spots, new Vector3(stands[i].x, 0, 2), 0).productIndex = i + 1;
        AidBSpotAt<AidBExitSpot>("Exit", spots, new Vector3(6, 0, -3), 90);

        game.tutorial_prefab = TutorialPrefab("AidB Tutorial", "Drag each visitor to the registration desk, then to the offer that fits, then to the exit.");
    }

    // A spot: its slot quad (the renderer the game tints) and its script, turned as people should face on it.
    static T AidBSpotAt<T>(string name, Transform parent, Vector3 position, float yaw, bool quad = true) where T : AidBSpot
    {
        var go = Make.Go(name, parent, position);
        go.transform.eulerAngles = new Vector3(0, yaw, 0);
        if (quad) Make.Go("Slot", go.transform).AddComponent<MeshRenderer>();
        var spot = go.AddComponent<T>();
        spot.index = 1;
        return spot;
    }

    // A setting: the registration desk and the three stalls (Excluder RectColliders), which people walk around and cannot
    // be dragged through; the game builds its path graph from them.
    static GameObject AidBSettingPrefab(string name)
    {
        return Make.Prefab(name, () =>
        {
            var s = Make.Go(name);
            foreach (var (obstacle, x) in new[] { ("Desk", -3f), ("Food Stall", 1f), ("Water Stall", 4.5f), ("Medicine Stall", 8f) })
                Make.Child<RectCollider>(obstacle, s.transform, c => { c.colliderType = RectCollider.ColliderType.Excluder; c.width = 2.4f; c.height = 0.8f; })
                    .transform.localPosition = new Vector3(x, 0, obstacle == "Desk" ? 3.4f : 4);
            return s;
        });
    }

    static GameObject AidBHeroIconPrefab()
    {
        var g = Make.Panel("AidBHeroIcon", null).gameObject;
        g.AddComponent<CanvasGroup>();
        g.AddComponent<AidBHeroIcon>().imageObject = Make.Image("Image", g.transform);
        return g;
    }
}
