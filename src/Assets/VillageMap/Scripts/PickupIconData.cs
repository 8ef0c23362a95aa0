/*
 * Holds pickup icon spawn settings: a frequency, a maximum and a chance for resource icons, and
 * the same three for DYK icons.
 */
using UnityEngine;

public class PickupIconData {

	public int resourceFrequency;
	public int resourceMax;
	public int DYKFrequency;
	public int DYKMax;

	public float resourceChance;
	public float dykChance;

	public PickupIconData(int _resourceFrequency, int _resourceMax, float _resourceChance, int _DYKFrequency, int _DYKMax, float _DYKChance)
	{
		resourceFrequency = _resourceFrequency;
		resourceMax = _resourceMax;
		resourceChance = _resourceChance;
		DYKFrequency = _DYKFrequency;
		DYKMax = _DYKMax;
		dykChance = _DYKChance;
	}

	/// <summary>
	/// Being private, this forces outside code to supply all six values.
	/// </summary>
	private PickupIconData()
	{
	}
}
