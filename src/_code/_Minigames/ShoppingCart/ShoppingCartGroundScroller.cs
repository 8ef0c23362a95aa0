/*
 * Moves this object along z from touch drags and shakes the shopping cart while it moves. Each
 * drag event sets a stored velocity from the gesture's z delta; Update adds it to the position
 * every frame, clamps z and eases the velocity toward zero, so a released drag coasts to a stop.
 */
using UnityEngine;
using TouchScript.Gestures;

public class ShoppingCartGroundScroller : MonoBehaviour 
{
	[Range(0, 20)]
	public float m_lerpHoldingSpeed = 1;
	[Range(0, 20)]
	public float m_lerpFreeSpeed = 8;
	/// <summary>
	/// Allowed z range as (min, max); the default (0, 1) keeps z within 0..1.
	/// </summary>
	public Vector2 m_clampToZ = Vector2.up;

	Vector3 m_velocity = Vector3.zero;
    Coroutine playSoundCo;

	void OnEnable()
	{
		TransformGesture transformGesture = GetComponent<TransformGesture>();
		if (transformGesture)
		{
			transformGesture.TransformStarted += onTransformStarted;
			transformGesture.Transformed += onTransformed;
		}
	}

    void onTransformStarted(object sender, System.EventArgs e)
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Kosar_tolas");
    }

    void OnDisable()
	{
		TransformGesture transformGesture = GetComponent<TransformGesture>();
		if (transformGesture)
		{
			transformGesture.TransformStarted -= onTransformStarted;
			transformGesture.Transformed -= onTransformed;
		}
	}

	void onTransformed(object sender, System.EventArgs e)
	{
		if (GameEngine.paused) 
            return;

        if (ShoppingCartGame.instance.start_cutscene_running || ShoppingCartGame.instance.finished) 
            return;

        TransformGesture transformGesture = ((TransformGesture)sender);
		Vector3 newVelocity = Vector3.zero;
		newVelocity.z = transformGesture.DeltaPosition.z;
		// Vector3.Lerp clamps its factor to 0..1, so at the default of 1 the velocity becomes the
		// new delta outright.
		m_velocity = Vector3.Lerp(m_velocity, newVelocity, m_lerpHoldingSpeed) * 1;
	}

    float prevZ;

    void Update()
    {
        if (GameEngine.paused)
        {
            return;
        }
        Vector3 pos = transform.position;
        prevZ = pos.z;
        pos += m_velocity;
        pos.z = Mathf.Clamp(pos.z, m_clampToZ.x, m_clampToZ.y);
        transform.position = pos;

        // With m_lerpFreeSpeed 8 and a 0.016 s frame the factor is 0.128, so about 87% of the
        // velocity is kept each frame.
        m_velocity = Vector3.Lerp(m_velocity, Vector3.zero, m_lerpFreeSpeed * GameEngine.DT);
        
        if (m_velocity.magnitude > 0.01f)
        {
            // Uses the distance actually moved after clamping, so at a z limit the tilt drops to
            // zero while the elements are still pushed.
            float delta = Mathf.Abs(prevZ - pos.z);
            delta = delta * 0.001f * ShoppingCartGame.instance.cartReccingSize;
            ShoppingCartGame.instance._cart.transform.FindChild("Model").rotation = Quaternion.Euler(Random.Range(-delta, delta), Random.Range(-delta, delta), Random.Range(-delta, delta));

            delta = ShoppingCartGame.instance.cartReccingSize;
            
            foreach(ShoppingCartElement element in ShoppingCartGame.instance._cart.GetComponentsInChildren<ShoppingCartElement>())
            {
                Rigidbody rigid = element.gameObject.GetComponent<Rigidbody>();
                rigid.AddForce(new Vector3(Random.Range(-delta, delta), Random.Range(-delta, delta), Random.Range(-delta, delta)));
            }
        }
    }
}
