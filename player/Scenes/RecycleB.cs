// The RecycleB minigame (`recycle_b2_minigame`): people queue on a spline, take the queue spot, are registered by the
// registrator, drop each item they carry into the bin of its kind (a drop slot per resource type, with its container and
// its "delivered/max" pool text) and leave by the exit; the bars collect the rewards. The camera intro ends in StartGame.
// Ground layout (y = 0): the queue comes in from the back left, the registration is at the front middle with the
// registrator behind it, the bins in a row at the back (the first ones near the middle, so that a drop from the
// registration is short), the exit at the front right.
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;

public static partial class Scenes
{
    static void RecycleB()
    {
        Engine.RegisterScene("recycle_b2_minigame", RecycleBScene);
        // The hint above a person (what next: "?", done, back to registration) and what a bin shows while it takes an item.
        Resources.RegisterPrefab("Minigames/Aidgame/Prefabs/RecycleBHeroIcon", RecycleBHeroIconPrefab);
        Resources.RegisterPrefab("Minigames/AidBgame/Prefabs/FILLUP_Package1", () => Particles("FILLUP_Package1"));
    }

    static void RecycleBScene()
    {
        MasterAudio.DeclareGroups("AidGame/Jungle", "AidGame/Desert", "AidGame/Urban", "AidGame/Dropped");

        var game = MinigameRoot<RecycleBGame>();
        game.ExitDirection = Vector3.right;
        MinigameCamera(game, new Vector3(0, 14, -12), new Vector3(45, 0, 0), "StartGame");

        // The canvas: its first child holds the hint icons; the bars of the three pillars.
        var canvas = MinigameCanvas(game);
        game.InGameGUI = canvas.gameObject;
        game.bar_GUI = Bars(Make.Panel("Bars", canvas.transform));

        game.heroPrefab = Make.Prefab("Person", () => Make.Go("Person").AddComponent<RecycleBHero>().gameObject).GetComponent<RecycleBHero>();
        game.settings = new[] { "Jungle", "Desert", "Urban" }.Select(RecycleBSettingPrefab).ToList();
        game.lightings = new[] { "Del", "Delelott", "Delutan", "Este", "Reggel" }
            .Select(n => Make.Prefab(n, () => Make.Child<Light>(n, null).gameObject)).ToList();

        // The queue: people walk its spline, then take the queue spot; the queue's exit is where a person with no spot goes.
        var queue = Make.Go("Queue", game.transform);
        queue.AddComponent<Spline>().m_Points = new List<Vector3> { new Vector3(-14, 0, 6), new Vector3(-12, 0, 3.5f), new Vector3(-10, 0, 1) };
        game.queue = queue.AddComponent<MinigameQueue>();
        game.queue.queuespot = RecycleBSlot<RecycleBQueueSlot>("Queue Spot", game.transform, new Vector3(-7, 0, -1), 90, false);
        game.queue.exitSpot = Make.Go("Queue Exit", game.transform, new Vector3(-15, 0, -2)).transform;

        // The registrator (a QueueActor without a name: the game gives it the situation's registrator model) and the slots.
        var registrator = Make.Go("Registrator", game.transform, new Vector3(0, 0, 1.5f));
        registrator.transform.eulerAngles = new Vector3(0, 180, 0);
        registrator.AddComponent<QueueActor>().speech_bubble_offset = new Vector3(0, 0.5f, 0);
        var slots = Make.Go("Slots", game.transform).transform;
        RecycleBSlot<RecycleBRegistratorSlot>("Registration", slots, new Vector3(0, 0, -1), 0);
        RecycleBSlot<RecycleBExitSlot>("Exit", slots, new Vector3(8, 0, -3.5f), 90);

        // The bins: a container (with its pool text) and a drop slot in front of it, one per resource type of the situation.
        var flyingIcon = FlyingIconPrefab();
        var containers = Make.Go("Containers", game.transform).transform;
        for (int i = 1; i <= 5; i++)
        {
            var container = Make.Go("Container " + i, containers, new Vector3(4 * i - 8, 0, 7));
            Make.Text("Pool", container.transform);
            game.container_position.Add(container);
            var bin = RecycleBSlot<RecycleBDropSlot>("Bin " + i, slots, new Vector3(4 * i - 8, 0, 4.5f), 0);
            bin.garbage_index = i;
            bin.flyingIconPrefab = flyingIcon;
        }

        game.tutorial_prefab = TutorialPrefab("RecycleB Tutorial", "Register each person, put each thing they carry into its bin, then send them to the exit.");
    }

    // A slot: its quad (the renderer the game textures and tints) and its script, turned as people should face on it.
    static T RecycleBSlot<T>(string name, Transform parent, Vector3 position, float yaw, bool quad = true) where T : MinigameSlot
    {
        var go = Make.Go(name, parent, position);
        go.transform.eulerAngles = new Vector3(0, yaw, 0);
        if (quad) Make.Go("Slot", go.transform).AddComponent<MeshRenderer>();
        return go.AddComponent<T>();
    }

    // A setting: the recycling truck behind the bins (an Excluder RectCollider), which people walk around and cannot be
    // dragged through; the game builds its path graph from it.
    static GameObject RecycleBSettingPrefab(string name)
    {
        return Make.Prefab(name, () =>
        {
            var s = Make.Go(name);
            Make.Child<RectCollider>("Truck", s.transform, c => { c.colliderType = RectCollider.ColliderType.Excluder; c.width = 8; c.height = 2; })
                .transform.localPosition = new Vector3(4, 0, 10);
            return s;
        });
    }

    static GameObject RecycleBHeroIconPrefab()
    {
        var g = Make.Panel("RecycleBHeroIcon", null).gameObject;
        g.AddComponent<CanvasGroup>();
        g.AddComponent<RecycleBHeroIcon>().imageObject = Make.Image("Image", g.transform);
        return g;
    }
}
