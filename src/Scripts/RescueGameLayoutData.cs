/*
 * Per-layout settings that register themselves as RescueGame.instance.layout_data while enabled
 * and clear it when disabled, so RescueHero reads exitwalkdistance from whichever layout is
 * active.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class RescueGameLayoutData : MonoBehaviour 
{
	/// <summary>
	/// Distance along the exit slot's right axis that a leaving hero walks before it is destroyed.
	/// </summary>
	public float exitwalkdistance=3.0f;
	[HeaderAttribute("Spline Entity")]
	public float spline_entity_sound_time_offset = 5.0f;
    public float spline_entity_sound_delay_min = 2.0f;
    public float spline_entity_sound_delay_max = 4.0f;

    public Text exitTextObject;

    public List<GameObject> rotating_enemy_positions = new List<GameObject>();

    private float sound_timer;

    private void OnEnable()
    {
        RescueGame.instance.layout_data = this;
    }

    private void OnDisable()
    {
        RescueGame.instance.layout_data = null;
    }

	private void Start ()
	{
		sound_timer = Random.Range(spline_entity_sound_delay_min,spline_entity_sound_delay_max);
	}
}
