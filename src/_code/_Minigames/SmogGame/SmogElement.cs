/*
 * One smog patch of the smog minigame: it spins at a random speed, fades in as the game's timer
 * runs, and is wiped by a tap, a drag or a swipe over it. A wipe counts once and only after
 * fade-in ends; it reports to the game, then the patch fades out over a quarter second and
 * destroys itself.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SmogElement : MonoBehaviour 
{
	[Range (0, 720)]
	public float _maxRotationSpeed=15;
	public SmogGame _smogGame;
	private float _selectedRotationSpeed=0;
	Image image;
    float max_alpha = 1f - 0.25f;
	void Start()
	{
		_selectedRotationSpeed=Random.Range(-_maxRotationSpeed,_maxRotationSpeed);
		image = GetComponent<Image>();
    }

    /// <summary>
    /// -1 means not yet cleaned; cleaning sets it to the fade-out time.
    /// </summary>
    float timer = -1;
    float fade_out_time = 0.25f;
	void Update()
	{
        if(timer == -1)
        {
            float alpha = Mathf.Clamp(_smogGame.t / _smogGame.fade_in_time, 0f, 1f);
            // Cubing eases the fade in: halfway through fade_in_time alpha is 0.125 × 0.75, about
            // 0.09.
            alpha = alpha * alpha * alpha;
            Color c = image.color;
            c.a = alpha * max_alpha;
            image.color = c;
        }

		if(_selectedRotationSpeed != 0)
		{
			transform.Rotate(Vector3.forward, _selectedRotationSpeed * GameEngine.DT);
		}
	}

    public void onDrag(BaseEventData baseEventData)
    {
        cleaned(baseEventData);
    }
    public void onPointerEnter(BaseEventData baseEventData)
    {
        // Entering counts only while a touch or the left mouse button is down, so swiping across
        // wipes a patch but hovering doesn't.
        if(Input.touchCount != 0 || Input.GetMouseButton(0))
        {
            cleaned(baseEventData);
        }
    }
    public void onButtonDown(BaseEventData baseEventData)
    {
        cleaned(baseEventData);
    }
    public void cleaned(BaseEventData baseEventData)
    {
        if(timer != -1 || _smogGame.t < _smogGame.fade_in_time)
        {
            return;
        }
        if(_smogGame)
        {
            _smogGame.onElementCleaned(this, baseEventData);
        }
        timer = fade_out_time;
        StartCoroutine(fadeoutanddestroy());
    }
    IEnumerator fadeoutanddestroy()
    {
        while(timer > 0)
        {
            timer -= GameEngine.DT;

            float alpha = Mathf.Clamp(timer / fade_out_time, 0f, 1f);
            Color c = image.color;
            c.a = alpha * max_alpha;
            image.color = c;

            yield return null;
        }

        Destroy(gameObject);
    }
}
