/*
 * A spot where a hero who has come in but is not yet satisfied gets registered. When the occupier
 * first settles onto the spot, it shows the hero's registration text and, staggered in time, each
 * present koofa's reaction, and calls SpotOn on each of those koofas after its delay. It also
 * marks the hero Distributed the first time the hero is seen on the spot.
 */
using System.Collections.Generic;
using UnityEngine;


public class AidBDistributorSpot : AidBSpot {

    bool regtext = false;

	public	AidBDistributorSpot()
	{
		this.type = eType.distributor;
	}

	public	override bool accept(AidBDistributionHero h)
	{
		return (!h.Satisfied) && (h.CameIn);
	}

    public override void OnEnable()
    {
        base.OnEnable();
        SetSlotTexture("Slot_registration");
    }

	public override void	onOccupationEnter()
	{
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AidGame/DropSlot");

        base.onOccupationEnter();

		// Reset so the bubbles play again for each new occupant.
		regtext = false;
    }

	public override void	onOccupationExit()
	{
        base.onOccupationExit();
    }
		
	public override void OccupationUpdate()
	{
		AidBDistributionGame game = AidBDistributionGame.instance;

		// regtext limits the bubbles to one set per stay on the spot; it resets whenever the
		// occupier leaves the onspot state, for example while grabbed.
		if(!regtext 
		&& occupier.State == AidBDistributionHero.eState.onspot)
		{
			regtext = true;

			float tmo = 66663.0f;

			SpeechBubble_v2.Descriptor	desc = new SpeechBubble_v2.Descriptor();
			desc.followObject = occupier.mc.head;
			desc.followWorldSpaceOffset = Vector3.zero;
			desc.timeout = tmo;
			desc.fade_out_time = 0.5f;
			desc.autoAngle = false;
			desc.Angle = 0.0f;

			game.createBubble(desc,occupier.CD.registration_text,0.0f);

			// -- koofák.		
			for(int i=0;i<4;i++)
			{
                AidBKoofa koofa = game.koofa[i];
                if(koofa != null)
                {
                    string text = occupier.CD.offer_data[i].registration_reaction;
					// Koofa i speaks 0.4+0.3i seconds later (0.4, 0.7, 1.0, 1.3), and its timeout
					// is cut by the same delay.
					float	delay = 0.4f + 0.3f*(float)(i);

                    if ( !string.IsNullOrEmpty(text) )
                    {
						SpeechBubble_v2.Descriptor	desc_2 = new SpeechBubble_v2.Descriptor();
                        desc_2.followObject = koofa.mc.head;
                        desc_2.followWorldSpaceOffset = koofa.speech_bubble_offset;
                        desc_2.timeout = tmo - delay;
                        desc_2.fade_out_time = 0.5f;
                        desc_2.autoAngle = false;
				        desc_2.Angle = -80.0f;

                        game.createBubble(desc_2,text,delay);     

						koofa.Invoke("SpotOn", delay);
                    }
                }
            }
		}
		else
		if(occupier.State != AidBDistributionHero.eState.onspot)
		{
			regtext = false;
		}

		if( occupier.State == AidBDistributionHero.eState.onspot )
		{
            if( occupier.Distributed == false    )
            {
                occupier.Distributed = true;
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AidGame/RegistrationCompleted");
            }
		}

		base.OccupationUpdate();
	}
}
