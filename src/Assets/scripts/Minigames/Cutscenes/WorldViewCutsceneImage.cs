/*
 * Fades a black image to transparent over one second while Camera.main copies the position,
 * rotation and field of view of a camera spawned from a prefab. The spawned Camera component is
 * deactivated, so it only drives the pose. A tap on the parent ComicCutscene destroys the spawned
 * camera and the whole cutscene object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class WorldViewCutsceneImage : MonoBehaviour
{
	[SerializeField]
	private GameObject m_CutsceneCameraPrefab;

	private GameObject m_AnimatedCam;

	private Camera m_AnimatedCamComp;

	private Image m_Image;

	private void Awake()
	{
		this.m_AnimatedCam = UnityEngine.Object.Instantiate(this.m_CutsceneCameraPrefab);
		this.m_AnimatedCamComp = this.m_AnimatedCam.GetComponentInChildren<Camera>();
		this.m_AnimatedCamComp.gameObject.SetActive(false);
		this.m_Image = base.GetComponent<Image>();
		base.GetComponentInParent<ComicCutscene>().onTapDelegates += delegate
		{
			UnityEngine.Object.Destroy(this.m_AnimatedCam);
			UnityEngine.Object.Destroy(base.GetComponentInParent<ComicCutscene>().gameObject);
		};
	}

	private void OnEnable()
	{
		this.m_Image.sprite = null;
		this.m_Image.color = Color.black;
		AnimationExtensions.animateT(this, 1f, delegate(float t)
		{
			Color color = this.m_Image.color;
			color.a = EasingFunction.EaseFloat(EasingFunction.Ease.EaseInOutSine, 1f, 0f, t);
			this.m_Image.color = color;
		}, null);
	}

	private void Update()
	{
		Camera.main.transform.position = this.m_AnimatedCam.transform.position;
		Camera.main.transform.rotation = this.m_AnimatedCam.transform.rotation;
		Camera.main.fieldOfView = this.m_AnimatedCamComp.fieldOfView;
	}
}
