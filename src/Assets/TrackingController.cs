/*
 * Records gameplay events by writing each one as a formatted line to the Unity log. Every public
 * method passes a fixed event name, and for some a details string, to track. The latest awakened
 * instance is kept in a static field, and OnDestroy clears that field only if it still holds this
 * instance.
 */
using UnityEngine;

public class TrackingController : MonoBehaviour
{
    public static TrackingController instance = null;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    /// <summary>
    /// Details default to empty, so an event with no details still gets a space after its name,
    /// e.g. "Tracking: session_open ".
    /// </summary>
    void track(string eventName, string details = "")
    {
        Debug.LogFormat("Tracking: {0} {1}", eventName, details);
    }

    public void session_open()
    {
        track("session_open");
    }

    public void session_suspended()
    {
        track("session_suspended");
    }

    public void session_ended()
    {
        track("session_ended");
    }

    public void logged_in_facebook()
    {
        track("logged_in_facebook");
    }

    public void mission_completed(MinigameTest m, int rank, ResourceBundle score)
    {
        // A null score is not read and is logged as 0, e.g. rank 2 with no score ends the line in
        // "rank 2 score 0".
        track("mission_completed", string.Format("{0} {1} {2} rank {3} score {4}", m.name, m.type, m.situationID, rank, score != null ? score.ScoreSum : 0));
    }

    public void missionsolvedbysuperpower(MinigameTest m)
    {
        track("missionsolvedbysuperpower", string.Format("{0} {1} {2}", m.name, m.type, m.situationID));
    }

    public void chapter_finished(Chapter c)
    {
        track("chapter_finished", c.name);
    }

    public void chapter_unlocked()
    {
        track("chapter_unlocked");
    }

    public void SetUserLevel(int level)
    {
        track("user_level", level.ToString());
    }

    public void BuyIAP(BuyIAPParams p, string receipt, string currency)
    {
        // Logs the item name, amount and the item's own currency, then the currency argument; the
        // receipt does not appear in the line.
        track("buy_iap", string.Format("{0} {1} {2} {3}", p.Item_name, p.Real_amount, p.Real_currency, currency));
    }

    public void like_the_game()
    {
        track("like_the_game");
    }

    public void dislike_the_game()
    {
        track("dislike_the_game");
    }

    public void more_games_opened()
    {
        track("more_games_opened");
    }

    public void more_games_item_clicked(int index, string title)
    {
        track("more_games_item_clicked", string.Format("{0} {1}", index, title));
    }
}
