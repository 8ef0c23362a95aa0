// The Calendar minigame (`calendargame_b`): a week planner. The camera looks down on the calendar paper (the mesh whose
// texture the game draws the grid into); the canvas holds the planner (its head and the paper panel that the game fills
// with slots), the filofax (the tray: four pages of six card places, a tab for each page with its selector), the three
// pillars with their bars, the reset and finish buttons, the two character panels and the layer that dragged cards go to.
// The speech points of the start dialog and of the game's remarks stand beside the paper; the situation data come from
// the map's CalendarBHolder.
using System.Linq;
using DarkTonic.MasterAudio;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void Calendar()
    {
        Engine.RegisterScene("calendargame_b", CalendarGame);
    }

    static void CalendarGame()
    {
        MasterAudio.DeclareGroups("Calendar/Drop to slot", "Calendar/Drop to invalid", "Calendar/Drop to tray", "GUI/Location unlocked", "GUI/Warning");
        var game = MinigameRoot<CalendarBGame>();
        game.mainCamera = MinigameCamera(game, new Vector3(0, 10, 0), new Vector3(90, 0, 0));
        game._lockedSaturation = 0.3f;
        game._slotPrefab = CalendarSlotPrefab();
        game._elementPrefab = CalendarCardPrefab();
        game._trayArrowPrefab = Make.Prefab("Tray Arrow", () => Make.Image("Tray Arrow", null).gameObject);

        var paper = Make.Go("Calendar Paper", game.transform);
        paper.AddComponent<MeshRenderer>().material.mainTexture = new Texture2D(512, 256) { name = "Calendar Paper" };
        game.leftCharacterSpeechPoint = Make.Go("Left Speech Point", game.transform, new Vector3(-4, 1, 2)).transform;
        game.rightCharacterSpeechPoint = Make.Go("Right Speech Point", game.transform, new Vector3(4, 1, 2)).transform;
        var playerCamera = Make.Child<Camera>("Player Character Camera", game.transform);
        var profCamera = Make.Child<Camera>("Prof Character Camera", game.transform);

        var canvas = MinigameCanvas(game);
        game.overlayGUICanvas = canvas;
        game._descriptionText = Make.Text("Description", canvas.transform);
        var planner = Make.Panel("Planner", canvas.transform);
        Make.Panel("Head Panel", planner);
        var grid = Make.Panel("Paper Panel", planner);
        grid.sizeDelta = new Vector2(700, 360);
        grid.gameObject.AddComponent<GridLayoutGroup>().constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        game._cardHolderPages = CalendarFilofax(canvas.transform);

        var pillars = Make.Panel("Pillars", canvas.transform);
        (game.planetRewardElement, game.planetBar) = CalendarPillar("Planet", pillars);
        (game.manpowerRewardElement, game.manpowerBar) = CalendarPillar("Manpower", pillars);
        (game.assetsRewardElement, game.assetsBar) = CalendarPillar("Assets", pillars);
        Make.Button("Reset", canvas.transform, game, "onResetButtonClicked", "Reset");
        Make.Button("Finish", canvas.transform, game, "onFinishButtonClicked", "Finish");
        game.leftCharacterPanel = CharacterPanel("Left Character", canvas.transform, profCamera);
        game.rightCharacterPanel = CharacterPanel("Right Character", canvas.transform, playerCamera);
        game._dragParent = Make.Panel("Drag Layer", canvas.transform);

        // The start cutscene: its one step is the start dialog, whose speakers stand at the speech points.
        var cutscene = Make.Go("Start Cutscene", game.transform);
        cutscene.AddComponent<TapGesture>();
        cutscene.AddComponent<Cutscene>().minigame_cutscene = true;
        var step = Make.Go("Start Dialog", cutscene.transform);
        step.AddComponent<MinigameDialogCutsceneComponent>().minigame_start_dialog = true;
        step.SetActive(false);
    }

    // The filofax: the tray the cards lie in and are dropped back to. A page's tab (shown while the page holds cards)
    // selects it and shows that page alone; the game fills the pages from the last one on.
    static Transform[] CalendarFilofax(Transform parent)
    {
        var go = Make.Image("Filofax", parent).gameObject;
        var filofax = go.AddComponent<Filofax>();
        go.AddComponent<CalendarBTray>();
        filofax.selectedColor = Color.yellow;
        filofax.unusedColor = Color.grey;
        var pages = Enumerable.Range(1, 4).Select(i =>
        {
            var page = Make.Panel("Page " + i, go.transform);
            for (int a = 1; a <= 6; a++) Make.Panel("Anchor " + a, page).localPosition = new Vector3(0, 150 - 60 * a, 0);
            page.gameObject.SetActive(i == 4);
            return page;
        }).ToArray();
        filofax.buttons = new GameObject[4];
        filofax.selectors = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            var tab = Make.Button("Tab " + (i + 1), go.transform, label: (i + 1).ToString());
            tab.onClick.AddPersistentListener(filofax, "select", i);
            for (int p = 0; p < 4; p++) tab.onClick.AddPersistentListener(pages[p].gameObject, "SetActive", p == i);
            filofax.buttons[i] = tab.gameObject;
            filofax.selectors[i] = Make.Go("Selector " + (i + 1), go.transform);
            filofax.selectors[i].AddComponent<MeshRenderer>();
        }
        return pages;
    }

    // A pillar: its icon, which the game tints while the bar is short of the need, and the animated bar with its value,
    // the addendum of the task in hand and the arrow at the need.
    static (GameObject, AnimatedSlider) CalendarPillar(string name, Transform parent)
    {
        var pillar = Make.Panel(name, parent).gameObject;
        var icon = Make.Image("Icon", pillar.transform);
        icon.sprite = Resources.Load<Sprite>("GUI/Icons/" + name.ToLower());
        Make.Add<TintUIElements>(pillar, t => t.elements = new Graphic[] { icon });
        var slider = Make.Slider("Bar", pillar.transform);
        var bar = slider.gameObject.AddComponent<AnimatedSlider>();
        Make.Set(bar, "m_ValueText", Make.Text("Value", slider.transform, "0"));
        Make.Set(bar, "m_AddendumText", Make.Text("Addendum", slider.transform));
        Make.Set(bar, "m_Arrow", Make.Panel("Need", slider.transform));
        return (pillar, bar);
    }

    // A cell of the planner: the first of a row shows the row's title.
    static GameObject CalendarSlotPrefab()
    {
        return Make.Prefab("CalendarSlot", () =>
        {
            var image = Make.Image("CalendarSlot", null);
            var slot = image.gameObject.AddComponent<CalendarBSlot>();
            slot._backgroundImage = image;
            slot._timeRangeText = Make.Text("Time", image.transform);
            return image.gameObject;
        });
    }

    // A task card: its name, the count left (in the tray) and the lock of a preset task.
    static GameObject CalendarCardPrefab()
    {
        return Make.Prefab("CalendarElement", () =>
        {
            var image = Make.Image("CalendarElement", null);
            image.rectTransform.sizeDelta = new Vector2(140, 60);
            image.color = new Color(1f, 0.85f, 0.5f);
            var card = image.gameObject.AddComponent<CalendarBElement>();
            card._canvasGroup = image.gameObject.AddComponent<CanvasGroup>();
            card._description = Make.Text("Name", image.transform);
            card._remainingText = Make.Text("Left", image.transform);
            card._remainingText.gameObject.SetActive(false);
            card._lockedIndicator = Make.Image("Lock", image.transform).gameObject;
            card._lockedIndicator.SetActive(false);
            return image.gameObject;
        });
    }
}
