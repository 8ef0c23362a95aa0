/*
 * Registration desk slot that accepts a hero only while it still has garbage left.
 */
using UnityEngine;

public class RecycleBRegistratorSlot : MinigameSlot
{
	public RecycleBRegistratorSlot()
	{
		type = "registrator";
	}
	public override void OnEnable()
	{
		base.OnEnable();
		SetSlotTexture("Slot_registration");
	}
	public override bool accept(MinigameHero h)
	{
		return !((RecycleBHero)h).satisfied;
	}
}
