/*
 * RescueSlot subclass that adds only an empty parameterless constructor.
 */
using UnityEngine;

public class RescueExitSlot : RescueSlot {

	public RescueExitSlot()
	{
	}
}
