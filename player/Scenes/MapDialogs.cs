// The map's service dialogs that the HUD opens (each button a DialogInstantiater, one instance at a time): settings
// (sliders, Facebook, credits roll, contact, reset progress, rate us, version, cheats), the SDG achievements, the shop
// (the map's PurchaseDialog prefab) and more games.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Builds the four HUD buttons in the order shown, one per dialog prefab. The settings,
    /// achievements, more-games and credits prefabs are made here, while the confirmation dialog
    /// and the shop come from the caller; the credits prefab goes into settings, whose credits
    /// button opens it.
    /// </summary>
    static void MapDialogButtons(Transform hud, GameObject areYouSure, GameObject shop)
    {
        HudDialogButton(hud, "Settings", SettingsPrefab(areYouSure, CreditsPrefab()));
        HudDialogButton(hud, "Achievements", AchievementPrefab());
        HudDialogButton(hud, "Shop", shop);
        HudDialogButton(hud, "More Games", MoreGamesPrefab());
    }

    /// <summary>
    /// The button's label is its name, and its click calls instantiateDialog on the
    /// DialogInstantiater on the same object, which holds the prefab to open.
    /// </summary>
    static void HudDialogButton(Transform hud, string name, GameObject prefab)
    {
        var b = Make.Button(name, hud, label: name);
        var opener = b.gameObject.AddComponent<DialogInstantiater>();
        opener.m_DialogPrefab = prefab;
        b.onClick.AddPersistentListener(opener, "instantiateDialog");
    }

    static GameObject SettingsPrefab(GameObject areYouSure, GameObject credits)
    {
        // DialogPrefab hands the lambda the dialog component and the transform its widgets go
        // under (w); every field set here is a reference the SettingsDialog script reads.
        return DialogPrefab<SettingsDialog>("SettingsDialog", (d, w) =>
        {
            d.m_MusicVolume = Make.Slider("Music", w);
            // The music slider sits 50 units above the sound slider (y 100 against 50); the
            // buttons and texts below keep the position Make gives them.
            d.m_MusicVolume.transform.localPosition = new Vector3(0, 100, 0);
            d.m_SoundVolume = Make.Slider("Sound", w);
            d.m_SoundVolume.transform.localPosition = new Vector3(0, 50, 0);
            // Only the sound slider gets an EventTrigger, so onSoundVolumeEndDrag runs when a drag
            // on it ends.
            Make.Add<EventTrigger>(d.m_SoundVolume.gameObject, t => t.triggers.Add(Trigger(EventTriggerType.EndDrag, d, "onSoundVolumeEndDrag")));
            d.m_FacebookLogin = Make.Button("Facebook Login", w, label: "Login");
            d.m_FacebookInvite = Make.Button("Invite", w, label: "Invite friends");
            d.m_Credits = Make.Button("Credits", w, label: "Credits");
            d.m_ContactUs = Make.Button("Contact", w, label: "Contact us");
            d.m_ResetProgress = Make.Button("Reset Progress", w, label: "Reset progress");
            d.m_RateUsButton = Make.Button("Rate Us", w, label: "Rate us");
            d.m_CloseButton = Make.Button("Close", w, label: "Close");
            d.m_VersionText = Make.Text("Version", w);
            // The cheats toggle is a bare Toggle with a text child for its label; its value
            // changes are sent to onCheatEnabled.
            d.m_CheatEnabled = Make.Child<Toggle>("Cheats", w);
            d.m_CheatEnabled.onValueChanged.AddPersistentListener(d, "onCheatEnabled");
            Make.Text("Label", d.m_CheatEnabled.transform, "Cheats");
            d.m_LifeCheat = Make.Button("Life Cheat", w, label: "Refill lives");
            d.m_ResourcesCheat = Make.Button("Resources Cheat", w, label: "Unlock all");
            d.m_SuperPowerCheat = Make.Button("Superpower Cheat", w, label: "+Superpower");
            // Both are prefabs, not instances; the dialog gets them as references.
            d.m_AreYouSureDialog = areYouSure;
            d.m_CreditsWindowPrefab = credits;
        });
    }

    // The credits: a text rolling in a scroll view (a drag on it holds the roll), and a close button.
    static GameObject CreditsPrefab()
    {
        return Make.Prefab("Credits", () =>
        {
            var c = Make.Canvas("Credits");
            var credits = c.gameObject.AddComponent<Credits>();
            Make.Set(credits, "m_DarkeningPlane", Make.Image("Darkening", c.transform));
            // The scroll view is 400 by 300 and its content 900 tall, three times the view, which
            // gives the text room to roll; the viewport image is fully transparent.
            var scroll = Make.Child<ScrollRect>("Scroll", c.transform, s => ((RectTransform)s.transform).sizeDelta = new Vector2(400, 300));
            Make.Image("Viewport", scroll.transform).color = new Color(0, 0, 0, 0);
            scroll.content = Make.Panel("Content", scroll.transform);
            scroll.content.sizeDelta = new Vector2(400, 900);
            // The top and bottom spacers frame the text inside the content and carry
            // LayoutElements; the Credits script gets them as GameObjects.
            Make.Set(credits, "m_SpaceTop", Make.Panel("Space Top", scroll.content).gameObject.AddComponent<LayoutElement>().gameObject);
            var text = Make.Text("Text", scroll.content);
            ((RectTransform)text.transform).sizeDelta = new Vector2(400, 300);
            Make.Set(credits, "m_ContentText", text.gameObject);
            Make.Set(credits, "m_SpaceBottom", Make.Panel("Space Bottom", scroll.content).gameObject.AddComponent<LayoutElement>().gameObject);
            // Drag begin and end on the scroll view go to onScrollBeginDrag and onScrollEndDrag,
            // and through them a drag holds the roll.
            Make.Add<EventTrigger>(scroll.gameObject, t =>
            {
                t.triggers.Add(Trigger(EventTriggerType.BeginDrag, credits, "onScrollBeginDrag"));
                t.triggers.Add(Trigger(EventTriggerType.EndDrag, credits, "onScrollEndDrag"));
            });
            Make.Set(credits, "m_Scroll", scroll);
            Make.Set(credits, "m_TopFade", Make.Image("Top Fade", c.transform).gameObject);
            Make.Set(credits, "m_BottomFade", Make.Image("Bottom Fade", c.transform).gameObject);
            Make.Set(credits, "m_CloseButton", Make.Button("Close", c.transform, label: "Close"));
            // The rolled text is set on the public field, not on the Text component.
            credits.m_Text = "World Rescue\n\nThank you for playing!";
            return c.gameObject;
        });
    }

    // The SDG goals: one element a goal, its look by the goal's state.
    static GameObject AchievementPrefab()
    {
        // The element prefab is made once and handed to the dialog, which makes one element per
        // goal under m_Content.
        var element = Make.Prefab("AchievementElement", () =>
        {
            var e = Make.Image("AchievementElement", null);
            var a = e.gameObject.AddComponent<AchievementElement>();
            a.m_Icon = Make.Image("Icon", e.transform);
            a.m_Description = Make.Text("Description", e.transform);
            a.m_Button = Make.Button("Button", e.transform, label: "");
            a.m_ProgressBar = Make.Slider("Progress", e.transform);
            // The progress bar's text child is not assigned to any field of the element.
            Make.Text("Text", a.m_ProgressBar.transform);
            a.m_Rewards = Make.Panel("Rewards", e.transform).gameObject;
            a.m_SuperPowerCount = Make.Text("Superpowers", a.m_Rewards.transform);
            a.m_Globe = Make.Image("Globe", e.transform).gameObject;
            a.m_Info = Make.Button("Info", e.transform, label: "i");
            return e.gameObject;
        });
        return DialogPrefab<AchievementDialog>("AchievementDialog", (d, w) =>
        {
            d.m_AchievementElementPrefab = element;
            d.m_Content = Make.Panel("Content", w).gameObject;
            // The back button calls OnBackButtonPressed on the dialog.
            Make.Button("Back", w, d, "OnBackButtonPressed", "Back");
        });
    }

    // More games: the rows set in the inspector (the online config, none here, would replace them).
    static GameObject MoreGamesPrefab()
    {
        // The row prefab gets its icon, title and play button through private fields, which is why
        // Make.Set is used instead of plain assignment.
        var row = Make.Prefab("MoreGamesRow", () =>
        {
            var r = Make.Panel("MoreGamesRow", null).gameObject;
            var m = r.AddComponent<MoreGamesRow>();
            Make.Set(m, "m_Image", Make.Image("Icon", r.transform));
            Make.Set(m, "m_Text", Make.Text("Title", r.transform));
            Make.Set(m, "m_Button", Make.Button("Button", r.transform, label: "Play"));
            return r;
        });
        return DialogPrefab<MoreGamesDialog>("MoreGamesDialog", (d, w) =>
        {
            Make.Set(d, "m_bg", Make.Image("Background", w));
            Make.Set(d, "m_RowPrefab", row);
            Make.Set(d, "m_ContentPanel", Make.Panel("Content", w));
            // Two rows with Android text and link only; the other fields of desc keep their
            // defaults.
            d.m_RowData = new System.Collections.Generic.List<MoreGamesDialog.desc>
            {
                new MoreGamesDialog.desc { androidText = "Game One", androidURL = "https://games.example/one" },
                new MoreGamesDialog.desc { androidText = "Game Two", androidURL = "https://games.example/two" },
            };
            // The close button calls die on the dialog.
            Make.Button("Close", w, d, "die", "Close");
        });
    }
}
