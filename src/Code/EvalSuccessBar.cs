/*
 * Eases a slider found on a child named "Slider" toward a new value, starting from whatever value
 * was shown when the target changed. append adds its argument to the current value, and setValue
 * reaches an absolute value by storing its difference from the current one. Both restart the
 * easing, which Update advances each frame by GameEngine.DT.
 */
using UnityEngine;

public class EvalSuccessBar : MonoBehaviour {

	private float delta;
	private UnityEngine.UI.Slider slider;
	private float current;
	private float from;
	private float target;

	// Use this for initialization
	void Awake () {
		slider = this.gameObject.transform.FindChild("Slider").GetComponent<UnityEngine.UI.Slider>();
	}

	public void setMinMaxValue(float min, float max){
		slider.minValue = min;
		slider.maxValue = max;
		updateValue ();
	}

	public void append(float target){
		from = current;
		this.target = target;
		delta = 0;
		updateValue ();
	}

	public void setValue(float target){
		from = current;
		this.target = target - from;
		delta = 0;
		updateValue ();
	}
	
	void Start () {
		
	}
	void Update () {
		updateValue ();
	}

	private void updateValue(){
		if(slider == null){
			Debug.LogError ("There is no Slider component among the children gameObjects!");
			return;
		}
		
		// Mathf.SmoothStep clamps delta to 0..1, so the value comes to rest at from + target.
		// Example: with current at 2, append(3) settles at 5, while setValue(3) settles at 3.
		current = from + Mathf.SmoothStep (0, target, delta);
		slider.value = current;
		
		delta += GameEngine.DT;
	}
}
