/*
 * Drives one product slot where a hero consumes a single product type, chosen by the 1-based
 * productIndex. Entering the spot picks the consume mode. After that, OccupationUpdate raises the
 * hero's consumed amount each frame and, outside recycle mode, draws it from the shared product
 * supply. It throws rewards when the need is met, switches the character animation, and drives the
 * hero's progress slider and its colour. A particle effect prepared in Start is shown only while
 * consumption is running.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class AidConsumerSpot : AidSpot
{
    GameObject particle = null;
    eConsumeActionType cat, animstate = eConsumeActionType.invalid;
    float fakkatimer = -1;

    [Range(1,5)]
    public int productIndex = 1;
    public AidConsumerSpot()
    {
        type = eType.consume;
    }
    /// <summary>
    /// Only heroes who have been distributed but are not yet satisfied may occupy this spot.
    /// </summary>
    public override bool accept(AidDistributionHero h)
    {
        return  h.Distributed && !h.Satisfied;
    }

    public eConsumeActionType action_type {get { return cat; } }

    public override void OnEnable()
    {
        base.OnEnable();
        var tex = "Slot_" + AidDistributionGame.instance.resourcetypes[productIndex-1].ToLower();
        SetSlotTexture(tex);        
    }
    void Start()
    {
        var game = AidDistributionGame.instance;
        // The prefab path depends on the mode: "throw_" for the recycle game and "FILLUP_"
        // otherwise, followed by this slot's resource type.
        string path = game.Prefabpath + (game.RecycleGame? "throw_" : "FILLUP_") + game.resourcetypes[productIndex - 1];
        GameObject go = Resources.Load<GameObject>(path);
        if(go != null)
        {
            particle = Instantiate(go);
            // Passing true keeps the world position, so the offsets set below apply in world space
            // next to the product display.
            particle.transform.SetParent(game.productAmountDisplay[productIndex - 1].transform.parent,true);
            if (game.RecycleGame)
            {
                particle.transform.position = this.transform.position + 1 * this.transform.forward + 3 * this.transform.up;
                particle.transform.eulerAngles = this.transform.eulerAngles;
            }
            else
            {
                particle.transform.position = this.transform.position + 3 * this.transform.forward + this.transform.up ;
                particle.transform.eulerAngles = this.transform.eulerAngles + new Vector3(0,180,0);
            }
            particle.SetActive(false);
        }       
    }

    public override void onOccupationEnter()
    {
        MasterAudio.PlaySoundAndForget("AidGame/DropSlot");
        base.onOccupationEnter();
        int pad1 = productIndex - 1;
        float needamount = occupier.neededAmounts[pad1], amount = occupier.consumedAmounts[pad1];
        // A hero who already has enough of this product starts in an over-consumption mode rather
        // than normal.
        if (amount < needamount)
        {
            cat = eConsumeActionType.normal;
        }
        else
        {
            cat = AidDistributionGame.instance.RecycleGame ? eConsumeActionType.overrecycling : eConsumeActionType.overeating;
        }

        fakkatimer = -1;
        occupier.DisplayObject.setMainImage(productIndex - 1);
        // Resetting to invalid makes the next update see a change of state, so the put animation
        // starts again for each new occupier.
        animstate = eConsumeActionType.invalid;
    }
    public override void onOccupationExit()
    {
        base.onOccupationExit();
        occupier.DisplayObject.setMainImage(-1);
    }

    public override void OccupationUpdate()
    {
        base.OccupationUpdate();
        var game = AidDistributionGame.instance;
        var oldag = animstate;
        var percentageCounter = occupier.DisplayObject.slider;
        int pad1 = productIndex - 1;

        float needamount = occupier.neededAmounts[pad1], amount = occupier.consumedAmounts[pad1];
        if (occupier.State == AidDistributionHero.eState.onspot)
        {
            if (cat != eConsumeActionType.waiting)
            {
                animstate = eConsumeActionType.normal;
                if (particle)
                    particle.SetActive(!game.RecycleGame || cat == eConsumeActionType.normal);
                // The step is the per-second consume speed times the frame time. It is capped at
                // the remaining product supply.
                float v = game.consumeSpeed * GameEngine.DT;
                if (v > game.ProductMaxAmounts[pad1]) v = game.ProductMaxAmounts[pad1];
                // If this step would reach the need, it is cut to land exactly on it. For example,
                // with a need of 2, an amount of 1.95 and a step of 0.1, the step becomes 0.05.
                // The hero then waits for 3 seconds.
                if (amount < needamount && amount + v >= needamount)
                {
                    cat = eConsumeActionType.waiting;
                    fakkatimer = 3;
					v = needamount - amount;
					MasterAudio.PlaySoundAndForget("AidGame/TeleVanAPocakom");
                }

                if (!game.RecycleGame)
                {
                    game.ProductMaxAmounts[pad1] -= v;
                }

                var oldamount = amount;
                // Only consumption below the need adds to sumsatisfied, so over-consumption never
                // counts toward the total.
                if (amount < needamount) game.sumsatisfied += v;
                occupier.consumedAmounts[pad1] += v;

                // Rewards are thrown when the need is met. When the need is 2, they are also
                // thrown once when the amount first crosses 1.
                if (cat == eConsumeActionType.waiting || (occupier.neededAmounts[pad1] == 2 && oldamount < 1 && occupier.consumedAmounts[pad1] >= 1))
                {
                    occupier.DisplayObject.setMainImage(productIndex - 1);
                    foreach (var reward in game.needRewardValues[pad1].values)
                    {
                        if (reward.Value > 0)
                        {
                            occupier.throwReward(reward.Key, reward.Value);
                        }
                    }
                }
            }
            else
            {
                animstate = eConsumeActionType.waiting;
                if (particle)
                    particle.SetActive(false);
                // When the 3-second wait ends outside recycle mode, the mode becomes overeating.
                // Because that mode is not waiting, consumption resumes above the need. In recycle
                // mode the hero keeps waiting.
                if (fakkatimer <= 0)
                {
                    if (!game.RecycleGame)
                    {
                        cat = eConsumeActionType.overeating;
                    }
                }
                else
                {
                    fakkatimer -= GameEngine.DT;
                }
            }
        }
        else
        {
            if (particle)
                particle.SetActive(false);
            animstate = eConsumeActionType.invalid;
        }        

        // Animations start only when the state changes, not on every frame.
        if (animstate != oldag)
        {
            switch (animstate)
            {
                case eConsumeActionType.normal:
                    occupier.mc.start_anim(character_anim.put);
                    break;
                case eConsumeActionType.waiting:
                    occupier.mc.start_anim(character_anim.idle1);
                    break;
                default:
                    break;
            }
        }
        oldag = animstate;

        // The fill shows progress within the current unit. For example, with a need of 2 and an
        // amount of 1.4, the fill is 0.4. A need of 0 shows a full bar. The amount is the value
        // read before this frame's increment.
        float p = 1;
        if (needamount > 0)
        {
            if (needamount == 1 || amount < 1)
            {
                p = amount;
            }
            else
            {
                p = amount - 1;
            }

            if (p > 1)
            {
                p = 1;
            }
        }

        percentageCounter.fillAmount = p;

        if (amount >= needamount)
        {
            // Red marks overeating, a zero need, or a recycle-mode wait while the hero is
            // unsatisfied. Otherwise the colour is green.
            var c = (cat == eConsumeActionType.overeating || needamount == 0 || (game.RecycleGame && cat == eConsumeActionType.waiting && !occupier.Satisfied)) ? occupier.DisplayObject.RedColor : occupier.DisplayObject.GreenColor;
            // The alpha pulses between 0 and 1 with sin(time·10), which gives a period of about
            // 0.63 seconds.
            c.a = (Mathf.Sin(Time.time * 10f) + 1) / 2;
            percentageCounter.color = c;
            if (cat != eConsumeActionType.waiting)
            {
                var prev = Mathf.Sin((Time.time- GameEngine.DT ) * 10f);
                var v = Mathf.Sin((Time.time ) * 10f);
                // The sound plays once per pulse, on the frame where the sine crosses from
                // negative to non-negative.
                if (prev < 0 && v >= 0 && occupier.State == AidDistributionHero.eState.onspot)
                    MasterAudio.PlaySoundAndForget("AidGame/QrvaraTeleVagyok");
            }
        }
        else
        {
            percentageCounter.color = occupier.DisplayObject.GreenColor;
        }
    }
}
