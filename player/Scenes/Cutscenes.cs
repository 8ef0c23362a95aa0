// The map's story (J21, J22): the chapters' unlock cutscenes with their steps (the story dialog of the walker and the
// tile's StoryActor from Config/Chapter01Dialogs, the comic from Config/Cutscenes, the
// tutorials, the minigame walker step), the comic holder that reads the comic data, and the Resources prefabs of the
// story dialog box and the legacy speech bubble.
using DarkTonic.MasterAudio;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void Cutscenes()
    {
        Resources.RegisterPrefab("Prefabs/GUI/StoryDialogCustom", StoryDialogPrefab);
        Resources.RegisterPrefab("Prefabs/GUI/Speech Bubble", LegacySpeechBubble);
    }

    // The chapters' unlock cutscenes. Chapter 1's plays when the chapter opens (a new game's first level): the walker and
    // the story actor standing at its first tile talk, the comic, the map tutorial. Chapter 2's plays
    // at the first tap on one of its tiles: the pillar tutorial, then the minigame walker step until a tap.
    static void UnlockCutscenes(Transform parent, Chapter ch1, Chapter ch2, Story story, GameObject tutorial1, GameObject tutorial2)
    {
        MasterAudio.DeclareGroups("GUI/ComicImage", "Comic/Flood", "Story Dialog/Close", "Story Dialog/Show left", "Story Dialog/Show right");
        Make.Go("ComicCutsceneHolder").AddComponent<ComicCutsceneHolder>();
        Make.Text("Text", story.wide_screen.transform.Find("Tap to skip"), "Tap to skip");
        Make.Go("Story Actor", ch1.minigame_list[0].transform, new Vector3(1.2f, 0, 0.4f)).AddComponent<StoryActor>().actor_name = "farmer";

        var go = TappableCutscene(parent, "Chapter 1 Unlock");
        Step<DialogCutsceneComponent>(go, "Dialog", d => { d.chapter_index = 1; d.dialog_index = 1; });
        Step<ComicCutsceneComponent>(go, "Comic", c => c.comicPrefab = ComicPrefab());
        Step<TutorialCutsceneComponent>(go, "Tutorial", t => t.tutorialPrefab = tutorial1);
        ch1.unlock_cutscene = go;

        go = TappableCutscene(parent, "Chapter 2 Unlock");
        Step<TutorialCutsceneComponent>(go, "Tutorial", t => t.tutorialPrefab = tutorial2);
        Step<MinigameWalkerCutsceneComponent>(go, "Minigame Walker");
        ch2.unlock_cutscene = go;
    }

    // A cutscene whose steps a tap skips (TapGesture; Cutscene.start adds the collider that catches the tap).
    static GameObject TappableCutscene(Transform parent, string name)
    {
        var go = Make.Go(name, parent);
        go.AddComponent<TapGesture>();
        go.AddComponent<Cutscene>();
        go.SetActive(false);
        return go;
    }

    // A step of a cutscene: an inactive child that Cutscene.next activates in turn.
    static void Step<T>(GameObject cutscene, string name, System.Action<T> set = null) where T : CutsceneComponent
    {
        Make.Child(name, cutscene.transform, set).gameObject.SetActive(false);
    }

    // The comic (its name is its key in Config/Cutscenes): a background holding two panels that come in one after the
    // other; the first is a view of the world through the comic's camera rig. Its animation ends (anim_finished) at 9 s.
    static ComicCutscene ComicPrefab()
    {
        var box = Make.Prefab("Comic Text Box", () =>
        {
            var b = Make.Panel("Comic Text Box", null);
            b.gameObject.AddComponent<CanvasGroup>();
            var t = b.gameObject.AddComponent<ComicCutsceneTextBox>();
            Make.Set(t, "m_Body", Make.Image("Body", b));
            Make.Set(t, "m_Text", Make.Text("Text", b));
            Make.Set(t, "m_BubbleSprite", Resources.Load<Sprite>("GUI/Comic/bubble"));
            return b.gameObject;
        });
        var rig = Make.Prefab("World View Camera", () =>
        {
            var r = Make.Go("World View Camera", null, new Vector3(-3, 3, -2));
            r.transform.eulerAngles = new Vector3(50, 0, 0);
            Make.Go("Camera", r.transform).AddComponent<Camera>().fieldOfView = 30;
            return r;
        });
        return Make.Prefab("Comic01", () =>
        {
            var root = Make.Panel("Comic01", null);
            var comic = root.gameObject.AddComponent<ComicCutscene>();
            comic.CutsceneTextBoxPrefab = box;
            comic.background = Make.Image("Background", root).gameObject;
            comic.background.AddComponent<CanvasGroup>();
            comic.images = new[] { Panel(comic.background.transform, "Panel 1", "comic01_world", 0f), Panel(comic.background.transform, "Panel 2", "comic01_flood", 4f) };
            Make.Set(comic.images[0].AddComponent<WorldViewCutsceneImage>(), "m_CutsceneCameraPrefab", rig);
            Make.Add<Animator>(root.gameObject, a => { a.defaultState = "Comic"; a.AddEvent("Comic", 9f, "OnAnimationEvent"); });
            root.gameObject.AddComponent<AnimationEventHandler>();
            return root.gameObject;
        }).GetComponent<ComicCutscene>();
    }

    // A comic panel that fades in at `inTime` and stays.
    static GameObject Panel(Transform parent, string name, string art, float inTime)
    {
        var image = Make.Image(name, parent);
        image.sprite = Resources.Load<Sprite>("MAP/Story_animation/" + art);
        image.gameObject.AddComponent<CanvasGroup>();
        Make.Add<ComicCutsceneImage>(image.gameObject, i =>
        {
            i.inTime = inTime;
            i.shouldGoOut = false;
            i.appearAnims = new[] { true, false, false, false };
        });
        return image.gameObject;
    }

    // ---------------- Resources prefabs ----------------

    // The story dialog box (StoryDialogCustom): a bubble on each side with its typing text; a tap on it shows the next line.
    static GameObject StoryDialogPrefab()
    {
        var c = Make.Canvas("StoryDialogCustom");
        var d = c.gameObject.AddComponent<StoryDialogCustom>();
        Make.Button("Close", c.transform, d, "onCloseButtonClicked");
        d.leftBubble = Make.Image("Left Bubble", c.transform).gameObject;
        d.leftText = Make.Text("Text", d.leftBubble.transform).gameObject.AddComponent<SlowTyper>();
        d.rightBubble = Make.Image("Right Bubble", c.transform).gameObject;
        d.rightText = Make.Text("Text", d.rightBubble.transform).gameObject.AddComponent<SlowTyper>();
        return c.gameObject;
    }

    // The legacy speech bubble: a bubble image (a button once its text is hidden behind a "!") with its text.
    static GameObject LegacySpeechBubble()
    {
        var g = Make.Panel("Speech Bubble", null).gameObject;
        g.AddComponent<CanvasGroup>();
        var b = g.AddComponent<SpeechBubble>();
        b.image = Make.Image("Image", g.transform);
        var button = b.image.gameObject.AddComponent<Button>();
        button.onClick.AddPersistentListener(b, "on_click_dyn");
        button.enabled = false;
        b.text = Make.Text("Text", b.image.transform);
        return g;
    }
}
