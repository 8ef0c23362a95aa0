/*
 * Toggles an Image between the sprite it had at Awake and a serialized alternative. Each toggle
 * plays an elastic scale animation that starts at 4 and settles at 1 on both axes.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
 
public class SpriteSwapper : MonoBehaviour {

    private Image m_Image;
    private Sprite m_OrigSprite;

    [SerializeField]
    private Sprite m_Sprite;

    void Awake () {
        m_Image = GetComponent<Image> ();
        m_OrigSprite = m_Image.sprite;
    }

	// Animate on swap button click
	public void swap () {
       
        if (m_Image.sprite == m_OrigSprite)
            m_Image.sprite = m_Sprite;
        else
            m_Image.sprite = m_OrigSprite;

		// Two animations each write one axis and keep the others from the current scale, so they
		// do not overwrite each other.
		this.animateT(1, (float t) => {
			Vector3 scl = transform.localScale;
			scl.x = EasingFunction.EaseFloat(EasingFunction.Ease.EaseOutElastic, 4f, 1f, t);
			transform.localScale = scl;
		});

		this.animateT(1, (float t) => {
			Vector3 scl = transform.localScale;
			scl.y = EasingFunction.EaseFloat(EasingFunction.Ease.EaseOutElastic, 4f, 1f, t);
			transform.localScale = scl;
		});
    }
}
