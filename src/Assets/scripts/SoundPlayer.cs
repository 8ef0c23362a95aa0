/*
 * Plays a named sound on start. A looped sound keeps its play result so that disabling the object
 * stops that voice.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundPlayer : MonoBehaviour {

	public string effect_name;
	public bool looped = false;

	PlaySoundResult psr;

	// Use this for initialization
	void Start () {
		if (!looped) {
			MasterAudio.PlaySoundAndForget(effect_name, 1.0f);
		} else {
			psr = MasterAudio.PlaySound(effect_name, 1.0f);
		}
	}

	void OnDisable() {
		if (psr != null)
			psr.ActingVariation.Stop (false);
	}
}
