/*
 * Registration spot. A hero on this spot waits a random delay; it is then registered and gets its
 * needs from the game, and its slider shows the progress. The timer only runs while the hero
 * stands on the spot or is already registered; otherwise it resets. When full, the slider pulses
 * red.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AidDistributorSpot : AidSpot  
{
    float timer = 0;
    public float delayMin = 1, delayMax = 2;
    float actDelay = 1;
    public AidDistributorSpot() : base()
    {
        type = eType.distributor;
    }
    public override bool accept(AidDistributionHero h)
    {
        // Only heroes that are not yet satisfied may be dropped here.
        return !h.Satisfied;
    }

    public override void OnEnable()
    {
        base.OnEnable();
        SetSlotTexture("Slot_registration");
    }

    public override void onOccupationEnter()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AidGame/DropSlot");
        base.onOccupationEnter();
        // A new delay in the range delayMin to delayMax is rolled each time a hero arrives.
        actDelay = Random.Range(delayMin, delayMax);
        timer = 0;
    }
    public override void onOccupationExit()
    {
        base.onOccupationExit();
    }
    public override void OccupationUpdate()
    {
        if (occupier.State != AidDistributionHero.eState.onspot && !occupier.Distributed)
        {
            timer = 0;
        }
        else
        {
            if (timer < actDelay)
            {
                timer += GameEngine.DT;
                if (timer >= actDelay)
                {
                    timer = actDelay;
                    // Needs are requested only on the first registration. A nasty hero triggers
                    // the game's nasty reaction and re-enters onspot so that its angry animation
                    // plays.
                    if (!occupier.Distributed)
                    {
                        AidDistributionGame.instance.GetNeed(occupier);
                    }
                    occupier.Distributed = true;
                    occupier.DisplayObject.setMainImage(-1);
                    if (occupier.Nasty)
                    {
                        AidDistributionGame.instance.nasty_come();
                        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AidGame/RegistrationCompletedNastyPerson");
                        occupier.State = AidDistributionHero.eState.onspot;
                    }
                    else
                    {
                        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AidGame/RegistrationCompleted");
                    }
                }
            }
        }
        // Example: with a delay of 1.5 and a timer of 0.75, the bar is half filled. At exactly 1
        // its red alpha cycles with a sine wave.
        float t = timer / actDelay;
        var slider = occupier.DisplayObject.slider;
        slider.fillAmount = t;
        if(t == 1)
        {
            Color targetcolor = occupier.DisplayObject.RedColor;
            targetcolor.a = (Mathf.Sin(Time.time * 10) + 1) / 2;
            slider.color = targetcolor;
        }
        else
        {
            slider.color = occupier.DisplayObject.GreenColor;
        }
        base.OccupationUpdate();
    }
}
