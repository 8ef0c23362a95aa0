// The boot scenes: the Lucky Globe (default first scene) and the loader with the storage permission.
using DarkTonic.MasterAudio;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Each builder is stored under the name the scripts load. LuckyGlobe is also
    /// Host.DefaultScene.
    /// </summary>
    static void Boot()
    {
        Engine.RegisterScene("LuckyGlobe", LuckyGlobe);
        Engine.RegisterScene("Loader", Loader);
    }

    static void LuckyGlobe()
    {
        // These are the sound groups this scene declares for its scripts to play.
        MasterAudio.DeclareGroups("Lucky Globe/Spin start", "Lucky Globe/Spin looped", "Lucky Globe/Gift spawn", "Lucky Globe/Spin cooldown",
            "Lucky Globe/Tap to continue", "Lucky Globe/Exit confirmed", "Lucky Globe/Zoom in", "Lucky Globe/Gift collect");

        // The application object lives on into the map; the loading screen under it fades the map in.
        var app = Make.Go("App");
        // These are components of the application object. The loading canvas below is also
        // parented to it.
        app.AddComponent<TargetFpsAndQuit>();
        app.AddComponent<PlaylistController>();

        var cam = Make.MainCamera(new Vector3(0, 0, -6), Vector3.zero);
        cam.gameObject.AddComponent<CameraAnimProxy>();
        // The Zoom In clip fires cameraAnimCallback 0.8 seconds in, on the camera object that also
        // carries CameraAnimProxy.
        cam.gameObject.AddComponent<Animator>().AddEvent("Zoom In", 0.8f, "cameraAnimCallback");
        Make.EventSystem();

        var effect = Make.Prefab("Collect effect", () => Make.Go("Collect effect"));
        // Each gift gets a sphere collider of radius 0.4 as the area its TapGesture covers. Its
        // rigidbody is kinematic, so physics never moves it.
        var gift = Make.Prefab("Gift", () =>
        {
            var g = Make.Go("Gift");
            g.AddComponent<SphereCollider>().radius = 0.4f;
            g.AddComponent<Rigidbody>().isKinematic = true;
            g.AddComponent<TapGesture>();
            g.AddComponent<GiftController>().collectObject = effect;
            return g;
        });

        var globe = Make.Go("Globe");
        globe.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        globe.AddComponent<Zoom>();
        globe.AddComponent<BoxCollider>().size = new Vector3(3, 3, 3);
        var spinner = globe.AddComponent<GlobeSpinner>();
        spinner.earthBase = Make.Go("EarthBase", globe.transform);
        var earth = Make.Go("Earth", spinner.earthBase.transform);
        // The mesh has no triangles. Its two opposite corners give RecalculateBounds a box 3 units
        // a side, the same size as the globe's box collider.
        var mesh = new Mesh { vertices = new[] { new Vector3(-1.5f, -1.5f, -1.5f), new Vector3(1.5f, 1.5f, 1.5f) } };
        mesh.RecalculateBounds();
        earth.AddComponent<MeshFilter>().sharedMesh = mesh;
        earth.AddComponent<MeshRenderer>();
        spinner.whooshObject = Make.Go("Whoosh", globe.transform);
        spinner.whooshObject.AddComponent<MeshRenderer>();
        spinner.giftHolder = Make.Go("Gifts", globe.transform).transform;
        // With a single entry of weight 1, every gift the spinner picks from this list is this
        // prefab.
        spinner.gifts = new[] { new GlobeSpinner.RotationGift { prefab = gift, weight = 1 } };
        spinner.touchXSensitivity = new Vector3(0, 0.5f, 0);
        spinner.lerpTouch = 10;
        spinner.lerpFreeRun = 0.5f;

        var hud = Make.Canvas("HUD");
        spinner.fingerSpinHud = Make.Text("Spin", hud.transform, "Spin the globe!").gameObject;
        spinner.collectCoinsHud = Make.Text("Collect", hud.transform, "Collect the gifts!").gameObject;
        // Only the Spin prompt shows at first. The Collect prompt and the exit screen start
        // hidden, and the spinner holds all three.
        spinner.collectCoinsHud.SetActive(false);
        spinner.exitScreen = Make.Panel("ExitScreen", hud.transform).gameObject;
        Make.Text("Text", spinner.exitScreen.transform, "Tap to continue");
        // The Continue button calls exitConfirmed on the spinner.
        Make.Button("Continue", spinner.exitScreen.transform, spinner, "exitConfirmed");
        spinner.exitScreen.SetActive(false);

        var loading = Make.Canvas("LoadingScreen", app.transform);
        loading.gameObject.AddComponent<LoadingScreen>();
        var fade = loading.gameObject.AddComponent<Animator>();
        // Both fade clips fire their finished callback at 1 second: fadeinFinished for Fade In and
        // fadeoutFinished for Fade Out.
        fade.AddEvent("Fade In", 1f, "fadeinFinished");
        fade.AddEvent("Fade Out", 1f, "fadeoutFinished");
        spinner.loadingScreen = loading.gameObject;
        loading.gameObject.AddComponent<LoadingHintRandomizer>().loadingHintText = Make.Text("Hint", loading.transform);
    }

    static void Loader()
    {
        Make.EventSystem();
        var canvas = Make.Canvas("Canvas");
        // The loader holds the progress screen and the permission dialog prefab, both built under
        // its canvas.
        var loader = canvas.gameObject.AddComponent<TEMPbuttonloader>();
        loader.loadingScreen = Make.Panel("LoadingScreen", canvas.transform).gameObject;
        loader.slider = Make.Slider("Progress", loader.loadingScreen.transform);
        loader.loadingtext = Make.Text("LoadingText", loader.loadingScreen.transform);
        // The progress screen stays hidden until the loader activates it.
        loader.loadingScreen.SetActive(false);
        loader.permissionsDialogPrefab = Make.Prefab("PermissionsDialog", () =>
        {
            var d = Make.Canvas("PermissionsDialog");
            var dialog = d.gameObject.AddComponent<PermissionsDialog>();
            var window = Make.Panel("Window", d.transform);
            // The dialog's m_Text and m_OkButton fields are filled by name through Make.Set, not
            // by assignment.
            Make.Set(dialog, "m_Text", Make.Text("Text", window));
            Make.Set(dialog, "m_OkButton", Make.Button("OK", window, label: "OK"));
            return d.gameObject;
        });
    }
}
