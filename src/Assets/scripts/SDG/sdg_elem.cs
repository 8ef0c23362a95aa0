/*
 * One goal's place in SDGManager.list, its progress state and its optional fact pack.
 */
using UnityEngine;

public class sdg_elem
{
	public int index;
	public sdg_state state = sdg_state.locked;
	public dyn_pack pack;
}
