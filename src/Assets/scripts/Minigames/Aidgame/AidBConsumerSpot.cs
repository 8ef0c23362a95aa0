using UnityEngine;
using DarkTonic.MasterAudio;

public class AidBConsumerSpot : AidBSpot {

	public AidBConsumerSpot() { type = eType.consume; }
	[Range(1,5)]
	public int productIndex = 1;

	public override bool accept(AidBDistributionHero h) {
		bool ret = h.Distributed && !h.Satisfied && AidBDistributionGame.instance.koofa[productIndex-1].register;
#if AID_DEBUG
		if (ret)
			Debug.LogFormat ("<color=orange>{0} accepted productindex {1}</color>", name, productIndex);
#endif
		return ret;
	}

	eConsumeActionType cat;
	public eConsumeActionType action_type { get { return cat; } }
	public bool Done { get { return timer <= 0; } }

	public override void OnEnable() {
		base.OnEnable ();
		string t = "Slot_" + AidBDistributionGame.instance.resourcetypes [productIndex-1].ToLower ();
		SetSlotTexture (t);
	}

	GameObject particle;
	bool icon;

	void Start() {
		AidBDistributionGame game = AidBDistributionGame.instance;
		string ppath = game.Prefabpath + "FILLUP_" + game.resourcetypes[productIndex-1];
		GameObject part = Resources.Load<GameObject> (ppath);
		if (part != null)
		{
			particle = GameObject.Instantiate(part);
			particle.transform.SetParent(game.productAmountDisplay[productIndex-1].transform.parent, true);
			particle.transform.position = transform.position + 3 * transform.forward + transform.up;
			particle.transform.eulerAngles = transform.eulerAngles + new Vector3(0, 180, 0);
			particle.SetActive(false);
		}
	}

	public override void onOccupationEnter()
	{
		MasterAudio.PlaySoundAndForget ("AidGame/DropSlot");
		base.onOccupationEnter ();
		AidBDistributionGame game = AidBDistributionGame.instance;
		foreach (AidBKoofa k in game.koofa) {
			if (k.KoofaIndex != productIndex - 1) {
				k.register = false;
			} else {
				k.register = true;
			}
		}

		if (occupier.consumed_product_index == -1) {
			cat = eConsumeActionType.normal;
			timer = 2;
		} else {
			cat = eConsumeActionType.waiting;
			create_icon ();
		}
		animstate = eConsumeActionType.invalid;
	}

	private void create_icon() {
		if (!occupier)
			return;
		AidBHeroIcon.create ("Minigames/Aidgame/Items/done", occupier);
	}

	public override void onOccupationExit() {
		base.onOccupationExit ();
	}

	float timer = -1;
	eConsumeActionType animstate = eConsumeActionType.invalid;

	public override void OccupationUpdate()
	{
		base.OccupationUpdate ();
		AidBDistributionGame game = AidBDistributionGame.instance;
		eConsumeActionType oldstate = animstate;
		int ind = productIndex - 1;
		if (occupier.State == AidBDistributionHero.eState.onspot) {
			if (cat != eConsumeActionType.waiting) {
				icon = false;
				animstate = eConsumeActionType.normal;
				if(particle)
					particle.SetActive(cat == eConsumeActionType.normal);
				float delta = game.consumeSpeed * GameEngine.DT;
				if (delta > game.ProductMaxAmounts [ind]) {
					delta = game.ProductMaxAmounts [ind];
				}
				if (timer <= 0) {
					MasterAudio.PlaySoundAndForget("AidGame/QrvaraTeleVagyok");
					cat = eConsumeActionType.waiting;
					timer = 0;
					occupier.consumed_product_index = productIndex -1;
					game.ProductMaxAmounts [occupier.consumed_product_index] -= 1;
					game.sumsatisfied += 1;
					occupier.throwReward ();
				} else {
					timer -= GameEngine.DT;
				}
			} else {
				animstate = eConsumeActionType.waiting;
				if(particle)
					particle.SetActive(false);
				if (!icon) {
					create_icon ();
					icon = true;
				}
			}
		} else {
			icon = false;
			if(particle)
				particle.SetActive(false);
			animstate = eConsumeActionType.invalid;
		}

		if (animstate != oldstate) {
			switch (animstate) {
			case eConsumeActionType.normal:
				occupier.mc.start_anim (character_anim.put, 0f, character_anim.num, true);
				break;
			case eConsumeActionType.waiting:
				occupier.mc.start_anim (character_anim.idle1, 0f, character_anim.num, true);
				break;
			}
		}
	}
}
