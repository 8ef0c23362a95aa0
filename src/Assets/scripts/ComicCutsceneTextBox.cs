/*
 * Turns a comic text box into a speech bubble: it swaps in the bubble sprite and a material built
 * from the SpeechBubble_v2 shader, then creates a leg and aims it at a given world point. Each
 * frame the body is counter-rotated against its parent's z rotation, so the bubble stays upright
 * while the comic image rotates.
 */
using UnityEngine;
using UnityEngine.UI;

public class ComicCutsceneTextBox : MonoBehaviour
{
	[SerializeField] private Sprite m_BubbleSprite;
	[SerializeField] private Image m_Body;
	[SerializeField] private Text m_Text;
	/// <summary>
	/// Puts the leg at the target point, turns it toward the body and stretches it to their
	/// distance. Vector3.Angle is unsigned, so the side of the target picks the formula.
	/// </summary>
	private void alignLeg(GameObject leg, Vector3 followPos, RectTransform bodyTransform, float legWidth)
	{
		Vector3 from = bodyTransform.up;
		leg.transform.rotation = bodyTransform.rotation;
		leg.transform.position = followPos;
		Vector3 direction = Vector3.Normalize(followPos - bodyTransform.position);
		// The distance is divided by the canvas scale to turn world units into the leg's local
		// scale units.
		float scale = leg.GetComponentInParent<Canvas>().gameObject.transform.localScale.x;
		float dist = Vector3.Distance(followPos, bodyTransform.position) / scale;
		if (followPos.x > bodyTransform.position.x)
		{
			leg.transform.localRotation = Quaternion.Euler(0, 0, Vector3.Angle(from, -direction));
		}
		else
		{

			leg.transform.localRotation = Quaternion.Euler(0, 0, 180 + Vector3.Angle(from, direction));
		}
		leg.transform.localScale = new Vector3(legWidth, dist, 1);
	}

	/// <summary>
	/// The legAnchor argument is a world position; the leg is aimed from the text rect and is 20
	/// units wide.
	/// </summary>
	public void initToSpeechBubble(Vector3 legAnchor)
	{
		Shader bubbleShader = Shader.Find("Custom/SpeechBubble_v2");
		m_Body.sprite = m_BubbleSprite;
		m_Body.material = new Material(new Material(bubbleShader));
		GameObject leg = SpeechBubble_v2.createLeg(bubbleShader, this.transform);
		alignLeg(leg, legAnchor, m_Text.gameObject.transform as RectTransform, 20);
	}

	/// <summary>
	/// Cancels the parent's z rotation on the body only; the parent's rotation still applies to the
	/// leg.
	/// </summary>
	private void Update()
	{
        Vector3 rot = m_Body.transform.localEulerAngles;
        rot.z = -transform.parent.localEulerAngles.z;
        m_Body.transform.localEulerAngles = rot;
	}
}
