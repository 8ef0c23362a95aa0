/*
 * Relays cameraAnimCallback calls to the GlobeSpinner singleton.
 */
using UnityEngine;

public class CameraAnimProxy : MonoBehaviour
{
	public void cameraAnimCallback()
	{
		GlobeSpinner.instance.cameraAnimCallback();
	}
}
