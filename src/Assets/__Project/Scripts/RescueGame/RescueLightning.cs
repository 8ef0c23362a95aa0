/*
 * Runs a repeating lightning countdown driven by the level's lightning_delay_time; a negative
 * value disables it and hides its GUI every frame. While idle, the timer drains only while the
 * game timer is positive and fills the timer GUI. Within the alert window it flashes the GUI,
 * shows the alert and plays an alert sound once. At zero a lightning prefab spawns, and
 * lightning_time_offset seconds later the strike releases any grabbed hero, plays its sound and
 * restarts the countdown.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class RescueLightning : MonoBehaviour {
    public GameObject alertImage;
	public GameObject lightning_prefab;
	GameObject lightning;

	public GameObject lightning_gui;
	public Image timer_gui;
	public Animator TimeRunningOutAnimator;

	//Lightning anim has 15 frames and fps is 20, duration is 15/20 = 0.75s
	public float lightning_time_offset = 0.2f; //How early should sound be played? 
	public float anim_length = 0.75f;

	float timer;
	int state; //0 IDLE, 1 LIGHTNING

	/// <summary>
	/// Handle of the alert sound, kept so it can be stopped when the strike begins.
	/// </summary>
	PlaySoundResult lsr = null;
    // Use this for initialization
    void Start ()
	{
		RescueGame rg = RescueGame.instance;
        if (rg._act_level_data.lightning_delay_time < 0) //no lightening
        {
            if (lightning_gui) lightning_gui.SetActive(false);
            if (timer_gui) timer_gui.gameObject.SetActive(false);
        }
        else
        {
            if (lightning_gui) lightning_gui.SetActive(true);
            if (timer_gui) timer_gui.gameObject.SetActive(true);
        }
        this.timer = rg._act_level_data.lightning_delay_time;
        state = 0;
    }

    // Update is called once per frame
    void Update ()
	{
        RescueGame rg = RescueGame.instance;
        bool lightningEnabled = rg._act_level_data.lightning_delay_time >= 0;
        if (lightning_gui) lightning_gui.SetActive(lightningEnabled);
        if (timer_gui) timer_gui.gameObject.SetActive(lightningEnabled);
        if (!lightningEnabled)
        {
            if (lightning) { Destroy(lightning); lightning = null; }
            return;
        }

        float old_timer = timer;
		if (RescueGame.instance.GameTimer > 0)
			timer -= GameEngine.DT;
		
		switch (state) {
		case 0: //IDLE
		{
			if (timer_gui)
			{
				// Fraction of the delay elapsed; for example, a delay of 10 and a timer of 4 give
				// 0.6.
				float t = 1.0f - timer / rg._act_level_data.lightning_delay_time;
				if (timer_gui.type == Image.Type.Filled)
					timer_gui.fillAmount = t;
				else
					timer_gui.rectTransform.anchorMax = new Vector2(t, 1);
			}
			// The previous strike's prefab stays until anim_length seconds after the reset, so
			// with a 0.2 offset and a 0.75 length it lives about 0.95 s of counted time.
			if (lightning && timer < rg._act_level_data.lightning_delay_time-anim_length)
			{
				Destroy(lightning);
				lightning = null;
			}

			Color color = timer_gui ? timer_gui.color : Color.white;
			if (timer <= 0)
			{
				lightning = GameObject.Instantiate(lightning_prefab);
				lightning.transform.SetParent(transform, true);

				timer = lightning_time_offset;
				state = 1;
				color.a = 1;

				if (lsr != null)
					lsr.ActingVariation.Stop();

				if (TimeRunningOutAnimator && TimeRunningOutAnimator.enabled)
				{
					TimeRunningOutAnimator.enabled = false;
					TimeRunningOutAnimator.transform.localScale = Vector3.one;
				}

				alertImage.SetActive(false);
			}
			else if (timer < rg._act_level_data.lightning_alert_time)
			{
                alertImage.SetActive(true);
                // Alpha oscillates between 0 and 1 using real time.
                color.a = (Mathf.Sin(Time.time*10)+1)/2;
				// True only on the frame the timer crosses the alert threshold, so the sound and
				// the animator start once.
				if (old_timer >= rg._act_level_data.lightning_alert_time)
				{
					lsr = MasterAudio.PlaySound("RescueGame/LightningAlert");

					if (TimeRunningOutAnimator)
					{
						TimeRunningOutAnimator.enabled = true;
					}
				}
			}
			else
			{
                alertImage.SetActive(false);
                color.a = 1;
			}
			if (timer_gui)
				timer_gui.color = color;
		}
		break;
		case 1: //LIGHTNING
		{
			if (timer <= 0)
			{
				if (rg.GrabbedHero) //explode hero not ball
				{
                    lightning.transform.position = rg.GrabbedHero.transform.position;
                    rg.releaseHero(false);
                }
                MasterAudio.PlaySoundAndForget("RescueGame/Lightning");
                timer = rg._act_level_data.lightning_delay_time;
				state = 0;
			}
		}
		break;
		}

	}
}
