// The Shopping cart minigame (`shoppingcartgame`): the aisle (the ground that scrolls along z, its shelves and the
// product tray, whose elements are dragged with their TransformGesture), the cart beside it (the drop target that
// products land in), the drag parent, the money, the three pillar bars with their needs, the product info panel, the
// customers' portraits, the finish and reset buttons, the portrait cameras and speech points, the start cutscene and a
// situation hint. The products and situations come from the map's ShoppingCartHolder (Config/Shopping_cart). Ground
// layout (seen from straight above): the aisle runs along z on the left (x = -10), the cart stands on the right (x = 14).
using DarkTonic.MasterAudio;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void ShoppingCart()
    {
        Engine.RegisterScene("shoppingcartgame", ShoppingCartScene);
    }

    static void ShoppingCartScene()
    {
        MasterAudio.DeclareGroups("Hat_zaj", "Kosar_tolas", "GUI/Warning", "GUI/Location unlocked", "Shopping Cart/Reset",
            "Shopping Cart/Drag start", "Shopping Cart/Drag start fail", "Shopping Cart/Drop to cart", "Shopping Cart/Drop to invalid",
            "Shopping Cart/Drop to tray");
        var game = MinigameRoot<ShoppingCartGame>();
        MinigameCamera(game, new Vector3(4, 80, 5), new Vector3(90, 0, 0));

        // The aisle: dragged along z to scroll; the shelves' collider takes products put back, the tray holds one element
        // a product, 9 apart; the game adds one shelf a 4 elements.
        var ground = Make.Go("Ground", game.transform);
        ground.AddComponent<TransformGesture>();
        ground.AddComponent<ShoppingCartGroundScroller>().m_clampToZ = Vector2.zero;
        var shelves = Make.Go("Shelves", ground.transform, new Vector3(-10, 0, 0));
        Make.Add<BoxCollider>(shelves, c => { c.isTrigger = true; c.center = new Vector3(0, 0, 40); c.size = new Vector3(24, 1, 120); });
        shelves.AddComponent<ShoppingCartTray>();
        game._shelvesHolder = shelves.transform;
        game._productTray = Make.Go("Tray", ground.transform, new Vector3(-10, 4, -12)).transform;
        game._shelfPrefab = Make.Prefab("Shelf", () => MeshObject("Shelf"));
        game._elementPrefab = CartElementPrefab();

        // The cart: its floor is the collider that products dropped on it fall onto; its model rattles while the aisle moves.
        var cart = Make.Go("Cart", game.transform, new Vector3(14, 0, 0));
        Make.Add<BoxCollider>(cart, c => { c.center = new Vector3(0, 4, 0); c.size = new Vector3(16, 2, 16); });
        game._cart = cart.AddComponent<ShoppingCartSlot>();
        MeshObject("Model").transform.SetParent(cart.transform, false);
        game._dragParent = Make.Go("Drag Parent", game.transform).transform;

        var canvas = MinigameCanvas(game);
        game.speechBubbleCanvas = game.throwIconCanvas = canvas;
        game.flyingIconPrefab = FlyingIconPrefab();
        game._descriptionText = Make.Text("Description", canvas.transform);
        game._moneyText = Make.Text("Money", canvas.transform, "0");
        game._finishButton = Make.Button("Finish", canvas.transform, game, "onFinishButtonClicked", "Finish");
        game._finishButton.gameObject.AddComponent<Animator>();
        game._resetButton = Make.Button("Reset", canvas.transform, game, "onResetButtonClicked", "Reset");

        // The pillar bars (0..50; health -50..0) with the mark of each need; a bar pulses red while below it.
        var bars = Make.Panel("Bars", canvas.transform);
        (game._healthReward, game._healthBar) = CartBar("Health", bars, "planet");
        (game._energyReward, game._energyBar) = CartBar("Energy", bars, "manpower");
        (game._luxuryReward, game._luxuryBar) = CartBar("Luxury", bars, "assets");

        // What the dragged product brings. The game ranges the first three bars; Environment gets Luxury's (0..50).
        var info = Make.Panel("Product Info", canvas.transform);
        game._productInfoPanel = info.gameObject;
        game._productNameText = Make.Text("Name", info);
        game._productInfoText = Make.Text("Tooltip", info);
        game._productPriceText = Make.Text("Price", info);
        (game._productLuxuryBar, game._productLuxuryText) = InfoBar("Luxury", info);
        (game._productEnergyBar, game._productEnergyText) = InfoBar("Energy", info);
        (game._productHealthBar, game._productHealthText) = InfoBar("Health", info);
        (game._productEnvironmentBar, game._productEnvironmentText) = InfoBar("Environment", info, 50);

        game._dietIncompatiblePanel = Make.Panel("Diet Incompatible", canvas.transform).gameObject;
        game._dietIncompatibleText = Make.Text("Text", game._dietIncompatiblePanel.transform, "{0} does not fit our diet!");
        game._notEnoughMoneyPanel = Make.Panel("Not Enough Money", canvas.transform).gameObject;
        Make.Text("Text", game._notEnoughMoneyPanel.transform, "Not enough money!");

        // The customers, one portrait an age of the situation; the professor's panel shows while someone speaks.
        var customers = Make.Panel("Customers", canvas.transform);
        for (int i = 1; i <= 2; i++) Make.Image("Customer " + i, customers).gameObject.AddComponent<LayoutElement>();
        game._actorImageHolder = customers;
        game._leftCharacterCamera = Make.Child<Camera>("Professor Camera", game.transform).gameObject;
        game._rightCharacterCamera = Make.Child<Camera>("Customer Camera", game.transform).gameObject;
        game.leftCharacterPanel = CharacterPanel("Professor", canvas.transform, game._leftCharacterCamera.GetComponent<Camera>());
        CharacterPanel("Customer", canvas.transform, game._rightCharacterCamera.GetComponent<Camera>());
        game.leftCharacterSpeechPoint = Make.Go("Professor Speech Point", game.transform, new Vector3(-30, 20, 30)).transform;
        game.rightCharacterSpeechPoint = Make.Go("Customer Speech Point", game.transform, new Vector3(35, 20, 30)).transform;

        // The start dialog speaks at the two speech points (the game sets them), so it has no talker.
        StartCutscene(game, Vector3.zero, 0).GetComponentInChildren<MinigameDialogCutsceneComponent>(true).characters.Clear();
        var hint = Make.Panel("Hint", canvas.transform).gameObject.AddComponent<SituationDependentActivator>();
        hint.situationID = "s1";
        hint.deactivateOnTouch = true;
        Make.Text("Text", hint.transform, "Drag the products from the shelves into the cart!").gameObject.SetActive(false);
        game.tutorial_prefab = TutorialPrefab("Shopping Tutorial", "Fill the cart until every bar reaches its mark, then press Finish.");
    }

    // A product on the shelf: a world-space UI element, whose box the drag starts on (the game adds its model, hidden
    // while none is left), with its name, price table and stock.
    static GameObject CartElementPrefab()
    {
        return Make.Prefab("ShoppingCartElement", () =>
        {
            var e = Make.Panel("ShoppingCartElement", null);
            var element = e.gameObject.AddComponent<ShoppingCartElement>();
            element._canvasGroup = e.gameObject.AddComponent<CanvasGroup>();
            e.gameObject.AddComponent<TransformGesture>();
            Make.Add<BoxCollider>(e.gameObject, c => { c.center = new Vector3(0, 2.5f, 0); c.size = new Vector3(5, 5, 5); });
            element._image = Make.Image("Image", e);
            element._description = Make.Text("Name", e);
            element._remainingText = Make.Text("Remaining", e);
            element._priceTable = Make.Panel("Price Table", e).gameObject;
            element._priceText = Make.Text("Price", element._priceTable.transform);
            return e.gameObject;
        });
    }

    // A pillar bar: its icon (where the thrown icons fly) and the animated slider with the need's arrow, tinted by its parent.
    static (GameObject, AnimatedSlider) CartBar(string name, Transform parent, string icon)
    {
        var p = Make.Panel(name, parent).gameObject;
        var image = Make.Image("Icon", p.transform);
        image.sprite = Resources.Load<Sprite>("GUI/Icons/" + icon);
        p.AddComponent<TintUIElements>().elements = new Graphic[] { image };
        var slider = Make.Slider("Slider", p.transform);
        var bar = slider.gameObject.AddComponent<AnimatedSlider>();
        Make.Set(bar, "m_Arrow", Make.Panel("Need", slider.transform));
        Make.Set(bar, "m_ValueText", Make.Text("Value", slider.transform, "0"));
        Make.Set(bar, "m_AddendumText", Make.Text("Addendum", slider.transform));
        return (p, bar);
    }

    static (Slider, Text) InfoBar(string name, Transform parent, float max = 1)
    {
        var p = Make.Panel(name, parent);
        return (Make.Slider("Slider", p, 0, max), Make.Text("Text", p));
    }
}
