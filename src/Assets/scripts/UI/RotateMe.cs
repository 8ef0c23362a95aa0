using UnityEngine;

public class RotateMe : MonoBehaviour {
    public float rotationSpeed = 1;

	// Update is called once per frame
	void Update () {
        Quaternion rot = transform.localRotation;
        // Spins around local Z at rotationSpeed degrees per second. A value of 90 gives a quarter
        // turn per second.
        rot = Quaternion.Euler(0, 0, rotationSpeed * Time.deltaTime) * rot;
        transform.localRotation = rot;
	}
}
