/*
 * Pinch-to-zoom that scales the transform uniformly between minScale and maxScale, keeping a
 * decaying delta so scaling carries on briefly after the fingers lift.
 */
using UnityEngine;

public class Zoom : MonoBehaviour 
{
	public float scaleSpeed = 0.01f;
	public float lerpSpeed = 0.01f;

	public float minScale = 1;
	public float maxScale = 4;

	private float oldDelta;

	void Update () 
	{
		if (Input.touchCount == 2)
		{
			Touch touch0 = Input.GetTouch (0);
			Touch touch1 = Input.GetTouch (1);	

			Vector2 touch0PrevPosition = touch0.position - touch0.deltaPosition;
			Vector2 touch1PrevPosition = touch1.position - touch1.deltaPosition;

			float prevTouchDistance = (touch0PrevPosition - touch1PrevPosition).magnitude;
			float touchDistance = (touch0.position - touch1.position).magnitude;
			// Positive when the fingers move together, which shrinks the scale; negative when they
			// spread apart.
			oldDelta = prevTouchDistance - touchDistance;
		}
			
		// A scale exactly equal to a limit matches no branch.
		if (transform.localScale.x > minScale && transform.localScale.x < maxScale)
		{
			transform.localScale -= new Vector3 (oldDelta, oldDelta, oldDelta) * scaleSpeed;
		}
		else if (transform.localScale.x > maxScale)
		{
			// An overshoot snaps back just inside the limit and sets a small delta that pushes the
			// scale away from that limit.
			transform.localScale = new Vector3 (maxScale - 0.01f, maxScale - 0.01f, maxScale - 0.01f);
			oldDelta = -0.1f;
		}
		else if (transform.localScale.x < minScale)
		{
			transform.localScale = new Vector3 (minScale + 0.01f, minScale + 0.01f, minScale + 0.01f);
			oldDelta = 0.1f;
		}

		oldDelta = Mathf.Lerp (oldDelta, 0, Time.time * lerpSpeed);
	}
}
