/*
 * Drives a row of page selectors and buttons. Enabling the object selects page 0. select pulses
 * the chosen selector's colour in a loop, and updateUnused greys out and hides every page missing
 * from CalendarBElement.pages.
 */
using UnityEngine;

public class Filofax : MonoBehaviour {
  public GameObject[] buttons;
  public GameObject[] selectors;
  private int selected;
  public int Selected { get { return selected; } }
  public Color selectedColor;
  private Color baseColor;
  public Color unusedColor;

  void Awake() {
    // The first selector's colour becomes the base colour restored on every listed page.
    baseColor = selectors[0].GetComponent<MeshRenderer>().material.color;
  }

  void OnEnable() {
    select(0);
  }

  public void select(int id) {
    selected = id;
    StopAllCoroutines();
    var material = selectors[id].GetComponent<MeshRenderer>().material;
    // updateUnused resets all selector colours first, so the previously selected selector loses
    // its pulse colour.
    updateUnused();
    AnimationExtensions.animateTLoop(this, 1, (t) => {
      // The sine maps t onto 0..1: t=0 gives halfway, t=0.25 full selectedColor, and t=0.75 the
      // base colour.
      material.color = Color.Lerp(baseColor, selectedColor, Mathf.Sin(t * 2 * Mathf.PI) * 0.5f + 0.5f);
    }, null);
  }

  public void updateUnused() {
    for (int i = 0; i < selectors.Length; i++) {
      var material = selectors[i].GetComponent<MeshRenderer>().material;
      if (CalendarBElement.pages.Contains(i)) {
        material.color = baseColor;
        buttons[i].SetActive(true);
      }
      else {
        material.color = unusedColor;
        buttons[i].SetActive(false);
      }
    }
  }
}
