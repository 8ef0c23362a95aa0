/*
 * Shows a short-lived icon above a hero in the in-game GUI that fades out once any hero is
 * grabbed. create loads the prefab once into a static cache, returns null while a hero is already
 * grabbed, and places the icon at the screen point two units above the hero's grab position.
 */
using UnityEngine;
using UnityEngine.UI;

public class AidBHeroIcon : MonoBehaviour
{

    public Image imageObject;

    static GameObject prefab;

    public static AidBHeroIcon create(string image,AidBDistributionHero h)
    {
        if (!prefab)
            prefab = Resources.Load<GameObject>("Minigames/Aidgame/Prefabs/AidBHeroIcon");

        AidBDistributionGame game = AidBDistributionGame.instance;
        if (game.GrabbedHero != null)
            return null;

        GameObject go = Instantiate<GameObject>(prefab);

        // Parented to the first child of the in-game GUI, keeping the prefab's local layout.
        go.transform.SetParent(game.InGameGUI.transform.GetChild(0), false);

        AidBHeroIcon icon = go.GetComponent<AidBHeroIcon>();
        icon.imageObject.overrideSprite = Resources.Load<Sprite>(image);

        go.transform.position = Camera.main.WorldToScreenPoint(h.GrabPos + icon.offset);
        return icon;
    }

    int state;
    Vector3 offset =  new Vector3(0.0f, 2.0f, 0.0f);
    float timer = 0.5f;
    float fade_out_time = 0.5f;

    CanvasGroup cg;

	void Start ()
 
    {
        state = 0;
        timer = fade_out_time;
        cg = GetComponent<CanvasGroup>();
	}

    void Update()
    {
        AidBDistributionGame game = AidBDistributionGame.instance;
        // State 0 waits for a grab; state 1 sets alpha to timer/fade_out_time, which falls from 1
        // to 0 over 0.5 s (0.5 after 0.25 s), and then destroys the icon.
        switch (state)
        {
            case 0:
                {
                    if (game.GrabbedHero != null)
                        state = 1;
                }
                break;

            case 1:
                {
                    if( cg && fade_out_time>0 )
                    {
                        this.cg.alpha = timer / fade_out_time;
                    }

                    timer -= GameEngine.DT;
                    if (timer <= 0.0f)
                        Destroy(gameObject);
                }
                break;
        }
    }
}
