/*
 * Spawns a floating text label from a prefab that is loaded from Resources once and then cached.
 * The label goes under the given parent at the screen position of a world point. The delayed
 * overload is an iterator, so it waits only when run through StartCoroutine. onAnimationEnded
 * destroys the label.
 */
using UnityEngine;
using UI = UnityEngine.UI;
using System.Collections;

public class FlyingText : MonoBehaviour {

	private static GameObject prefab;
	
	public static IEnumerator start(string text, Vector3 pos, Color color, GameObject parent, float scale, float delay){
		yield return new WaitForSeconds (delay);
		start (text, pos, color, parent, scale);
	}

	public static void start(string text, Vector3 pos, Color color, GameObject parent, float scale = 1){
		if(!prefab){
			prefab = Resources.Load<GameObject>("Prefabs/GUI/Flying Text");
		}

		GameObject fT = Instantiate(prefab);
		fT.transform.SetParent(parent.transform, false);

		// Text and color are set on the prefab's first child, not on its root.
		GameObject fTCopy = fT.transform.GetChild(0).gameObject;
		UI.Text uiText = fTCopy.GetComponent<UI.Text>();
		uiText.text = text;
		uiText.color = color;
		
		fT.transform.position = Camera.main.WorldToScreenPoint(pos);
		
		fT.transform.localScale = scale * Vector3.one;
		fT.SetActive(true);
	}

	public void onAnimationEnded () {
		Destroy(gameObject);
	}
}
