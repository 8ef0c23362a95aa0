using UnityEngine;

public class Rotator : MonoBehaviour
{
    public Vector3 start_angle;
    public Vector3 rotation_speed;

    Vector3 angle;
    // Use this for initialization
	void Start ()
    {
        transform.localEulerAngles = start_angle;
        angle = start_angle;
	}
	
	// Update is called once per frame
	void Update ()
    {
        // The angle is kept here because reading localEulerAngles back gives Unity-normalized
        // angles, not the running sum.
        angle += GameEngine.DT * rotation_speed;
        transform.localEulerAngles = angle;
	}
}
