/*
 * Shows a texture with either the positive or the negative marker active. Each reference is used
 * only when it is assigned, so an unset one is skipped.
 */
using UnityEngine;using UnityEngine.UI;

public class EvaluateActionIcon : MonoBehaviour {

	public RawImage _iconImage;
	public GameObject _positiveIcon;
	public GameObject _negativeIcon;

	public void create(Texture texture, bool positive){
		if(_positiveIcon){
			_positiveIcon.SetActive (positive);
		}
		
		if(_negativeIcon){
			_negativeIcon.SetActive (!positive);
		}
		
		if(_iconImage){
			_iconImage.texture = texture;
		}
	}
}
