// The Trivia minigame (`triviagame`), loaded additively over the map, which stays in view: the root "MINIGAME" with
// TriviaMinigame and the two dialogs it puts its questions in (its pack comes from the map's TriviaDataHolder).
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    static void Trivia()
    {
        Engine.RegisterScene("triviagame", TriviaGame);
    }

    static void TriviaGame()
    {
        var game = Make.Go("MINIGAME").AddComponent<TriviaMinigame>();
        game.triviaDialogPrefab = TriviaDialogPrefab().GetComponent<TriviaDialog>();
        game.orderDialogPrefab = OrderDialogPrefab().GetComponent<OrderDialog>();
    }

    // A question: three answer buttons, each passing itself to buttonPressed.
    static GameObject TriviaDialogPrefab()
    {
        return Make.Prefab("TriviaDialog", () =>
        {
            var c = Make.Canvas("TriviaDialog");
            var d = c.gameObject.AddComponent<TriviaDialog>();
            var w = Make.Panel("Window", c.transform);
            d.titleText = Make.Text("Title", w);
            d.descriptionText = Make.Text("Description", w);
            d.timer_text = Make.Text("Timer", w);
            d.counter_text = Make.Text("Counter", w);
            d.rows = Enumerable.Range(1, 3).Select(i => Make.Button("Answer " + i, w, label: "")).ToArray();
            foreach (var r in d.rows) r.onClick.AddPersistentListener(d, "buttonPressed", r);
            return c.gameObject;
        });
    }

    // An ordering puzzle: four rows dragged up and down (a screen-space camera canvas, whose camera maps a screen point
    // to the rows' plane, one unit a pixel), and the Done button.
    static GameObject OrderDialogPrefab()
    {
        return Make.Prefab("OrderDialog", () =>
        {
            var c = Make.Canvas("OrderDialog");
            c.renderMode = RenderMode.ScreenSpaceCamera;
            c.worldCamera = Make.Go("Camera", c.transform, new Vector3(Screen.width / 2f, Screen.height / 2f, -c.planeDistance)).AddComponent<Camera>();
            c.worldCamera.orthographic = true;
            c.worldCamera.orthographicSize = Screen.height / 2f;
            var d = c.gameObject.AddComponent<OrderDialog>();
            var w = Make.Panel("Window", c.transform);
            w.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            d.titleText = Make.Text("Title", w);
            d.descriptionText = Make.Text("Description", w);
            d.timer_text = Make.Text("Timer", w);
            d.counter_text = Make.Text("Counter", w);
            d.rows = Enumerable.Range(1, 4).Select(i =>
            {
                var b = Make.Button("Row " + i, w, label: "");
                b.transform.localPosition = new Vector3(0, 150 - 100 * i, 0);
                b.gameObject.AddComponent<OrderDialogRow>();
                return b;
            }).ToArray();
            Make.Button("Done", w, d, "done", "Done").transform.localPosition = new Vector3(0, -300, 0);
            return c.gameObject;
        });
    }
}
