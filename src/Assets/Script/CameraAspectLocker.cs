/*
 * Keeps a camera's framing constant across screen shapes, also in the editor. Perspective cameras
 * go through CamUtil.SetAspect2; orthographic ones rescale their size every frame.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraAspectLocker : MonoBehaviour {
	Camera m_camera;
	[Range(0.0001f, 4)]
	public float m_originalAspect = 1.7777777f;
	[Range(10,100)]
	public float m_fov = 60;
	public float m_originalOrthographicSize = 300;
	bool orthographic;

	void Awake ()
	{
		m_camera = GetComponent<Camera> ();
		orthographic = m_camera.orthographic;
	}
	
	void Update ()
	{
		if (m_camera != null) {
			if (!orthographic) {
				CamUtil.SetAspect2(m_camera, m_originalAspect, m_fov);
			} else {
				// Example: a target aspect of 1.7778 on a 4:3 screen (1.3333) gives a scale of
				// 1.3333, so a size of 300 becomes 400.
				float scale = m_originalAspect / m_camera.aspect;
				m_camera.orthographicSize = m_originalOrthographicSize * scale;
			}
		}
	}
}
