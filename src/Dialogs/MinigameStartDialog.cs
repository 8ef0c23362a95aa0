/*
 * Pre-game dialog for one MinigameTest. init fills the texts, difficulty, life price and counters
 * from the tile's game data, and hides buttons that don't apply. The start button either opens a
 * buy-life dialog or closes this dialog through die, with a callback that launches the minigame.
 * The superpower button asks for confirmation before spending and solving. A static instance
 * points at the enabled dialog, and disappearAnimationDone destroys the GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using DarkTonic.MasterAudio;

public class MinigameStartDialog : AbstractDialog
{
    public GameObject noReward;
    public Text title;
    public Text description;

    MinigameTest _launcher;

    public CanvasGroup cg;
    public Button start_button;
    public Button superpower_button;
    public Button cutscene_button;
    public Button back_button;
    public Text superpower_text;
    public Text lifeprice_text;
    public Text mennyibolmennyi_text;
    public Slider difficulty_slider;

    public game_data gameData;

    public MinigameStartDialog() { }
    public static MinigameStartDialog instance = null;

    public MinigameTest launcher
    {
        get { return _launcher; }
    }

    override protected void Awake()
    {
        base.Awake();
        cg.GetComponent<Canvas>().worldCamera = Camera.main;
    }

    /// <summary>
    /// StartGame calls this right after Instantiate and before SetActive(true). If the prefab is
    /// active, OnEnable has already run with no launcher, and Start repeats that setup afterwards.
    /// </summary>
    public void init(MinigameTest launcher)
    {
        _launcher = launcher;

        gameData = MinigameDataPreLoader.get_game_data(launcher.type, launcher.situationID);

        description.text = LocalizationManager.GetTranslationOrTerm(gameData.description_term);
        title.text = LocalizationManager.GetTranslationOrTerm(gameData.start_title);
        // Without cheats, the superpower button is hidden when the price is 0 or the superpower
        // GUI is not active in the hierarchy. Trivia hides it in every case further down.
        if (!GameEngine.instance.cheatEnabled)
            if (launcher.superpower_price == 0 || !ResourceManager.instance.SuperPowerGUI.activeInHierarchy)
                superpower_button.gameObject.SetActive(false);
        GameObject previousGO = _launcher.PrevMinigameCutscene;
        // The empty branch keeps the cutscene button visible only when the tile has a previous
        // cutscene.
        if (previousGO)
        {

        }else
        {
            cutscene_button.gameObject.SetActive(false);
        }
        
        superpower_text.text = launcher.superpower_price.ToString()+"X";

        if (difficulty_slider != null)
        {
            difficulty_slider.value = gameData.difficulty;
        }

        if (launcher.type == MinigameTest.Type.Trivia)
            superpower_button.gameObject.SetActive(false);

        if (lifeprice_text != null)
        {
            // The price follows the tile's rank. For example, a price of 2 shows "-2". The whole
            // parent object is hidden when the life system is off or the price is 0.
            int price = launcher.Rank == 0 ? gameData.life_price_first_play : gameData.life_price_second_play;

            if (LifeSystem.instance.activated && price != 0)
                lifeprice_text.text = "-" + price.ToString();
            else 
                lifeprice_text.transform.parent.gameObject.SetActive(false);
        }

        // Shows the used and total counts of the chapter's dyn_pack, and keeps the text visible
        // only for trivia tiles.
        if (mennyibolmennyi_text != null && launcher.chapter)
        {
            dyn_pack dp = launcher.chapter.dyn_pack;
            mennyibolmennyi_text.text = dp.get_used_count()+"/"+dp.get_count();

            if (launcher.type != MinigameTest.Type.Trivia)
                mennyibolmennyi_text.gameObject.SetActive(false);
        }
    }

    void OnEnable()
    {
        base.OnEnable();

        instance = this;

        if (noReward && _launcher)
        {
            // The no-reward marker appears on trivia tiles that already have a rank, except the
            // SDG trivia tile.
            noReward.SetActive(launcher != GameEngine.instance.SDG_TriviaGame && launcher.type == MinigameTest.Type.Trivia && launcher.Rank > 0);
        }

        if (_launcher && launcher.chapter)
        {
            Vector3 offset=Vector3.zero;
            offset.x = 2.8f;
            offset.z = 0.8f;

            // Zooms the chapter walker in with an offset of (2.8, 0, 0.8).
            GameEngine.instance.zoomInOutChapterWalker(true,_launcher.chapter.walker,offset);
        }
    }

    void Start()
    {
        if (noReward && _launcher)
        {
            noReward.SetActive(launcher != GameEngine.instance.SDG_TriviaGame && launcher.type == MinigameTest.Type.Trivia && launcher.Rank > 0);
        }

        if (_launcher && _launcher.chapter)
        {
            Vector3 offset = Vector3.zero;
            offset.x = 2.8f;
            offset.z = 0.8f;

            GameEngine.instance.zoomInOutChapterWalker(true, _launcher.chapter.walker, offset);
        }
    }

    void OnDisable()
    {
        base.OnDisable();

        if (instance == this)
            instance = null;
    }

    public void on_start_button_clicked()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");
        int life_price = launcher.Rank == 0 ? gameData.life_price_first_play : gameData.life_price_second_play;
        // Lives are checked only when the life system is active. For example, with 1 life and a
        // price of 2, the buy dialog opens and this dialog stays.
        if (LifeSystem.instance.Life < life_price && LifeSystem.instance.activated)
        {
            Instantiate(GameEngine.instance.BuyLifeDialogPrefab);
        }
        else
        {
            die(() =>
                {
                    // The callback runs after die, so it checks the launcher again before
                    // starting.
                    if(_launcher)
                    {
                        _launcher.start_minigame();
                    }
                }
            );
        }
    }

    public void on_cancel_button_clicked()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");

        if (_launcher && _launcher.chapter) {
            GameEngine.instance.zoomInOutChapterWalker(false, _launcher.chapter.walker);
        }

        die();
        if (instance == this)
            instance = null;
    }

    void Update() {
        // Escape closes the dialog like the cancel button: zoom out, then die.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            if (_launcher && _launcher.chapter) {
                GameEngine.instance.zoomInOutChapterWalker(false, _launcher.chapter.walker);
            }
            die();
        }
    }

    public void on_cutscene_button_clicked()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");

        GameObject previousGO = _launcher.PrevMinigameCutscene;
        if (previousGO)
        {
            GameEngine.instance.start_replay(this);
        }
    }

    public GameObject m_AreYouSureDialog;
    static System.Action<bool> lr;

    /// <summary>
    /// Without enough superpower, it offers to open the buy prefab. Otherwise it confirms the cost,
    /// for example "It will cost 1 superpower" or "It will cost 3 superpowers". The tile is solved
    /// only if SpendSuperpower succeeds, but the dialog dies on any "Yes".
    /// </summary>
    public void on_superpower_button_clicked()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");
        int price = _launcher.superpower_price;

        GameObject dialogGO = Instantiate(m_AreYouSureDialog);
        if(!ResourceManager.instance.EnoughSuperpower(_launcher.superpower_price))
        {
            string str ="You don't have enough Superpower, do you want to buy some?";
            dialogGO.GetComponent<AreYouSureDialog> ().init(str, "Yes", "No", (bool result)=>{
                if(result)
                {
                    Instantiate(GameEngine.instance.superpowerBuyPrefab);
                }
            });
        }
        else
        {
            string str = "It will cost "+price.ToString()+(price==1?" superpower":" superpowers");
            dialogGO.GetComponent<AreYouSureDialog> ().init(str, "Yes", "No", (bool result)=>{
				if (result)
				{
					if (_launcher)
					{
						if (ResourceManager.instance.SpendSuperpower (_launcher.superpower_price))
						{
							_launcher.solve_with_superpower ();
						}
					}
					die ();
				}
            });

        }

    }

    override protected void appearAnimationDone()
    {

    }

    override protected void disappearAnimationDone()
    {
        Destroy(gameObject);
    }


}
