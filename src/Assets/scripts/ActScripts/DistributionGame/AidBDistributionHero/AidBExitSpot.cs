/*
 * A spot that accepts only satisfied heroes and starts their exit. At index 1 the hero stays, and
 * on the next occupation update it is switched to exithappy, shown its exit text and given the
 * spot's forward direction to walk out along; at any other index the hero is destroyed on arrival.
 */
using UnityEngine;

public class AidBExitSpot : AidBSpot {

    public string happy_text = "TELI A POCAKOM";
    public string sad_text = "NA IDE IS MINEK JOTTEM";

	public	AidBExitSpot()
	{
		this.type = eType.exit;
	}

    public override void OnEnable()
    {
        base.OnEnable();
        SetSlotTexture("Slot_exit");
    }

    public	override bool accept(AidBDistributionHero h)
	{
		return h.Satisfied;
	}

	public override void	onOccupationEnter()
	{
		base.onOccupationEnter();

        AidBDistributionHero	h	= this.occupier;
		
		// Index 1 keeps the hero so that OccupationUpdate can run the exit sequence.
		if( this.index == 1 )
		{
		}
		else
		{
			occupier.occupyslot(null);
			GameObject.Destroy(h.gameObject);
		}
	}
		
	public override void OccupationUpdate()
	{	
		base.OccupationUpdate();

		// The check stops the exit from restarting while the hero is already leaving; h is kept in
		// a local because exithappy releases this spot through occupyslot(null).
		if(     (occupier.State != AidBDistributionHero.eState.exitwalkout)
		    &&  (occupier.State != AidBDistributionHero.eState.exithappy) )
		{
			AidBDistributionHero	h	= this.occupier;
			
            h.State = AidBDistributionHero.eState.exithappy;

            if( !string.IsNullOrEmpty(h.CD.exit_text) )
            {
                SpeechBubble_v2.Descriptor	desc = new SpeechBubble_v2.Descriptor();
				desc.followObject = h.mc.head;
				desc.followWorldSpaceOffset = Vector3.zero;
				desc.timeout = 5.0f;
				desc.fade_out_time = 0.5f;

                AidBDistributionGame.instance.createBubble(desc,h.CD.exit_text,0.0f);     
            }

            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AidGame/ExitSatisfied");

            h.ExitDir = transform.forward;
		}
	}

	public override void	onOccupationExit()
	{
        base.onOccupationExit();
   }
}
