/*
 * Keeps linear scene fog on while the component is enabled, re-applying the inspector colour and
 * start and end distances every frame, and turns fog off when it is disabled.
 */
using UnityEngine;

public class RescueGameEventData : MonoBehaviour 
{
	public float FogStart;
	[HeaderAttribute("Fog")]
	public Color FogColor = new Color(193.0f / 255.0f, 138.0f / 255.0f, 55.0f / 255.0f);
	public float FogEnd = 70.0f;

	private void set_fog()
	{
		RenderSettings.fog = true;
		RenderSettings.fogColor = FogColor;
		RenderSettings.fogStartDistance = FogStart;
		RenderSettings.fogEndDistance = FogEnd;
		RenderSettings.fogMode = FogMode.Linear;
	}

	private void Update() 
	{
		set_fog();
	}

	private  void OnDisable() 
	{
		RenderSettings.fog = false;
	}
}
