/*
 * Hides every child of this object while a cutscene runs or the linked chapter object is active,
 * and shows them otherwise, rechecking each frame.
 */
using UnityEngine;

public class ChapterLock : MonoBehaviour {
  public GameObject chapter;
  // Update is called once per frame
  void Update () {
    setActive(!(Cutscene.cutscene_running || chapter != null && chapter.activeSelf));
  }

  void setActive(bool active) {
    foreach (Transform child in transform) {
      child.gameObject.SetActive(active);
    }
  }
}
