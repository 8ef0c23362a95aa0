// The parts every minigame scene shares, built once here and used by each minigame's scene builder: the MINIGAME root
// with its game script, input (the InputManager, an event system when the scene runs alone), the camera and its intro,
// the minigame canvas ("go" text, pause button, flying-text folder), the pillars and bars, the start cutscene with its
// talker, the characters, and the Resources prefabs the minigame scripts load (flying text, smog). The tutorial overlay
// (Minigame.tutorial_prefab, shown after the "go" text at most once in 24 hours) is the map's TutorialPrefab; the pause
// dialog, the flying icon and the speech bubble are the map's prefabs too.
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    static void Minigames()
    {
        Resources.RegisterPrefab("Prefabs/GUI/Flying Text", FlyingTextPrefab);
        Resources.RegisterPrefab("Prefabs/Smog/SmogGame", SmogGamePrefab);
    }

    // The root that GameEngine.startMission looks up, carrying the game script. It is made first, so that its Awake
    // (which sets Minigame.instance) runs before the parts that read it wake.
    static T MinigameRoot<T>() where T : Minigame
    {
        MasterAudio.DeclareGroups("Minigame/MissionStart", "GUI/Smog", "Smog/Started", "Smog/Clean element", "Smog/Finished");
        var root = Make.Go("MINIGAME");
        var game = root.AddComponent<T>();
        Make.Go("InputManager", root.transform).AddComponent<InputManager>();
        if (EventSystem.current == null) Make.EventSystem();
        if (CharacterGenerator.instance == null) MinigameCharacterGenerator();
        return game;
    }

    // The minigame's main camera. Where the game has a camera intro, the root's animator plays it and its end sends
    // `introEnd` (CameraIntroFinished) to the game script.
    static Camera MinigameCamera(Minigame game, Vector3 position, Vector3 euler, string introEnd = null, float introSeconds = 2f)
    {
        var cam = Make.MainCamera(position, euler, game.transform);
        cam.fieldOfView = 50;
        if (introEnd != null)
            Make.Add<Animator>(game.gameObject, a => { a.defaultState = "Camera Intro"; a.AddEvent("Camera Intro", introSeconds, introEnd); });
        return cam;
    }

    // The minigame canvas: its first child holds the HUDs that follow the characters; the "go" text that Minigame shows
    // once the start cutscene is over; the pause button; the folder of flying texts.
    static Canvas MinigameCanvas(Minigame game)
    {
        var canvas = Make.Canvas("Canvas", game.transform);
        Make.Panel("Character HUDs", canvas.transform);
        game.gotext = Make.Text("Go", canvas.transform, "Go!").gameObject;
        game.gotext.SetActive(false);
        Make.Button("Pause", canvas.transform, game, "pause", "II");
        game.flyingtextfolder = Make.Panel("Flying Texts", canvas.transform).gameObject;
        return canvas;
    }

    // A pillar: icon, value text and slider under a canvas group (the Aid reward pillars; the bars of MinigameBarHandler).
    static GameObject Pillar(string name, Transform parent, string icon)
    {
        var p = Make.Panel(name, parent).gameObject;
        p.AddComponent<CanvasGroup>();
        Make.Image("Icon", p.transform).sprite = Resources.Load<Sprite>("GUI/Icons/" + icon);
        Make.Text("Text", p.transform, "0");
        Make.Slider("Slider", p.transform);
        return p;
    }

    // The in-game bars of the pillars, in WRResource.Type order (Planet, Manpower, Assets).
    static MinigameBarHandler Bars(Transform parent)
    {
        var bars = new MinigameBarHandler();
        foreach (var name in new[] { "Planet", "Manpower", "Assets" })
        {
            var p = Pillar(name + " Bar", parent, name.ToLower());
            bars.barSliders.Add(p.GetComponentInChildren<Slider>());
            bars.barTexts.Add(p.transform.Find("Text").GetComponent<Text>());
            bars.barIcons.Add(p.transform.Find("Icon").GetComponent<Image>());
        }
        return bars;
    }

    // A character panel: its CameraViewPanel renders the portrait camera (kept inactive by the game) into its RawImage.
    static GameObject CharacterPanel(string name, Transform parent, Camera camera)
    {
        var panel = Make.Panel(name, parent).gameObject;
        panel.AddComponent<RawImage>();
        Make.Set(panel.AddComponent<CameraViewPanel>(), "renderCamera", camera);
        return panel;
    }

    // The start cutscene: a minigame cutscene whose one step is the start dialog, with its talker (a QueueActor that the
    // game names from the situation data; inactive until the dialog finds it acting). The game removes the cutscene when
    // the situation has no start dialog. Actor 1 of the dialog is the minigame's dialog hero, actor 2 the talker.
    static Cutscene StartCutscene(Minigame game, Vector3 talkerPosition, float talkerYaw)
    {
        MasterAudio.DeclareGroups("Polaroid");
        var go = Make.Go("Start Cutscene", game.transform);
        go.AddComponent<TapGesture>();
        var cutscene = go.AddComponent<Cutscene>();
        cutscene.minigame_cutscene = true;
        var step = Make.Go("Start Dialog", go.transform);
        var dialog = step.AddComponent<MinigameDialogCutsceneComponent>();
        dialog.minigame_start_dialog = true;
        var talker = Make.Go("Talker", step.transform, talkerPosition);
        talker.transform.eulerAngles = new Vector3(0, talkerYaw, 0);
        talker.AddComponent<QueueActor>();
        talker.SetActive(false);
        dialog.characters = new List<GameObject> { talker };
        step.SetActive(false);
        return cutscene;
    }

    // The characters the minigames ask the generator for, by name (the map's generator holds them; a minigame scene
    // that runs alone makes its own).
    static void MinigameCharacters(Transform generator)
    {
        Character(generator, "farmer", "Farmer", character_gender.male, character_race.african, character_age.adult);
        Character(generator, "nurse", "Nurse", character_gender.female, character_race.asian, character_age.adult);
        Character(generator, "boy", "Boy", character_gender.male, character_race.latino, character_age.child);
        Character(generator, "grandma", "Grandma", character_gender.female, character_race.caucasian, character_age.adult);
        Character(generator, "trader", "Trader", character_gender.male, character_race.asian, character_age.adult);
    }

    // A character the generator makes by name, with the face of its kind.
    static void Character(Transform generator, string id, string name, character_gender gender, character_race race, character_age age)
    {
        Make.Child<Character_Type>(id, generator, t =>
        {
            t.displayname = name;
            t.gender = gender;
            t.race = race;
            t.age = age;
            t.face_texture = Resources.Load<Texture2D>("Characters/Minigame/heads/mini_head_" + gender + "_" + race + "_" + age);
        });
    }

    static void MinigameCharacterGenerator()
    {
        var go = Make.Go("CharacterGenerator");
        var generator = go.AddComponent<CharacterGenerator>();
        Character(go.transform, "professor", "Professor", character_gender.male, character_race.caucasian, character_age.adult);
        MinigameCharacters(go.transform);
        FillCharacterGenerator(generator);
    }

    // ---------------- Resources prefabs ----------------

    // A flying text (FlyingText.start): the text is child 0; its animation ends in onAnimationEnded.
    static GameObject FlyingTextPrefab()
    {
        var g = Make.Panel("Flying Text", null).gameObject;
        Make.Text("Text", g.transform);
        g.AddComponent<FlyingText>();
        Make.Add<Animator>(g, a => { a.defaultState = "Fly"; a.AddEvent("Fly", 1.5f, "onAnimationEnded"); });
        return g;
    }

    // The smog interlude: a screen-wide canvas (placed where Unity puts an overlay canvas, so that its pieces lie under
    // the screen points they cover) that the game fills with smog pieces; a piece goes at a press, a drag or a finger
    // sliding onto it.
    static GameObject SmogGamePrefab()
    {
        var piece = Make.Prefab("Smog Piece", () =>
        {
            var p = Make.Image("Smog Piece", null);
            p.rectTransform.sizeDelta = new Vector2(480, 480);
            var e = p.gameObject.AddComponent<SmogElement>();
            Make.Add<EventTrigger>(p.gameObject, t =>
            {
                t.triggers.Add(Trigger(EventTriggerType.PointerDown, e, "onButtonDown"));
                t.triggers.Add(Trigger(EventTriggerType.Drag, e, "onDrag"));
                t.triggers.Add(Trigger(EventTriggerType.PointerEnter, e, "onPointerEnter"));
            });
            return p.gameObject;
        });
        var root = Make.Go("SmogGame");
        var smog = root.AddComponent<SmogGame>();
        var canvas = Make.Canvas("Canvas", root.transform);
        canvas.sortingOrder = 100;
        canvas.transform.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        smog.background = Make.Child<RawImage>("Background", canvas.transform, b => b.color = new Color(0.4f, 0.4f, 0.35f, 0));
        ((RectTransform)smog.background.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        smog.background.raycastTarget = false;
        smog.title_text = Make.Text("Title", canvas.transform, "Wipe away the smog!").gameObject;
        smog.title_text.AddComponent<CanvasGroup>();
        smog.title_text.GetComponent<Text>().raycastTarget = false;
        smog.title_text.SetActive(false);
        smog._elementHolder = canvas.transform;
        smog._elementPrefab = piece;
        return root;
    }
}
