using UnityEngine;

public class AidSecurityGuy : MonoBehaviour {
	public Animator animator;
	
	// Update is called once per frame
	public void Update() {
		if (animator) {
			// Copied every frame, so the animator follows the game's flag with no events.
			bool nasty = AidDistributionGame.instance.NastyAround;
			animator.SetBool("nasty", nasty);
		}
	}
}
