/*
 * Exit spot that sends heroes away. accept filters heroes by the registration and recycle rules,
 * and OccupationUpdate switches an arriving hero into the exit state with a matching sound and
 * walk-out direction.
 */
using UnityEngine;

public class AidExitSpot : AidSpot
{
  public string happy_text = "TELI A POCAKOM";
  public string sad_text = "NA IDE IS MINEK JOTTEM";
  public AidExitSpot() : base()
  {
    type = eType.exit;
  }

  public override void OnEnable()
  {
    base.OnEnable();
    SetSlotTexture("Slot_exit");
  }

  public override bool accept(AidDistributionHero h)
  {
    // Rejects registered nasty heroes, and in the recycle game any hero that is not satisfied.
    return (!h.Distributed || !h.Nasty) && (!AidDistributionGame.instance.RecycleGame || h.Satisfied);
  }
  public override void onOccupationEnter()
  {
    base.onOccupationEnter();
    AidDistributionHero hero = occupier;
    if (index == 1)
    {
    }
    else
    {
      // For any spot index other than 1, the hero frees its slot and is destroyed at once.
      occupier.occupyslot(null);
      Destroy(hero.gameObject);
    }
  }

  public override void OccupationUpdate()
  {
    base.OccupationUpdate();
    if (occupier.State != AidDistributionHero.eState.exit && occupier.State != AidDistributionHero.eState.exitwalkout && occupier.State != AidDistributionHero.eState.exithappy)
    {
      AidDistributionHero h = occupier;
      h.State = AidDistributionHero.eState.exit;
      if (h.Satisfied)
      {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AidGame/ExitSatisfied");
      }
      else
      {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AidGame/ExitUnhappy");
      }
      // The walk-out direction is this spot's forward axis.
      h.ExitDir = transform.forward;
    }
  }

  public override void onOccupationExit()
  {
    base.onOccupationExit();
  }
}
