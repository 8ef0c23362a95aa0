/*
 * On Awake, puts a random hint into a Text: it filters the term names known to the localization
 * manager by prefix, picks one uniformly and shows its translation, or the term itself when there
 * is none. If nothing matches, it logs an error.
 */
using DarkTonic.MasterAudio;
using I2.Loc;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingHintRandomizer : MonoBehaviour {

	public Text loadingHintText;

	void Awake()
	{
		if (loadingHintText == null)
			return;

		string category = string.Empty;

		string categoryRequirement = "Did you know/" + category;
		var hintTermsFound = I2.Loc.LocalizationManager.GetTermsList()
			.Where(x => x.StartsWith(categoryRequirement));

		if (hintTermsFound.Count() > 0)
		{
			// The integer Range excludes its maximum, so every index is valid.
			var loadingHintNumber = Random.Range(0, hintTermsFound.Count());
			var hintTermName = hintTermsFound.ElementAt(loadingHintNumber);
			loadingHintText.text = LocalizationManager.GetTranslationOrTerm(hintTermName);
		}
		else
			Debug.LogErrorFormat("Did not found any 'Did you know' localized strings for category {0}", category);
	}
}
