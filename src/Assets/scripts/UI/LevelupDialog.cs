/*
 * Level-up dialog. init takes the new level, shows the old and new level numbers, and reads the
 * matching LevelupSystem.levelupData entry at index ActLevel - 1. It grants that entry's
 * superpower reward and starts two coroutines. One fills the three resource sliders over about two
 * seconds and then spawns unlock tiles one by one. The other keeps spawning fireworks at random
 * screen anchors. OnOK calls die(); once the disappear animation finishes, LevelupSystem is
 * notified after half a second.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Carries the level just reached; the dialog indexes level data with ActLevel - 1, so ActLevel
/// must be at least 1.
/// </summary>
public class LevelupDialogDesc {

  public LevelupDialogDesc(int actLevel) {
    this.actLevel = actLevel;
  }

  public int ActLevel {
    get { return actLevel; }
  }

  int actLevel;

}

public class LevelupDialog : AbstractDialog {

  private LevelupDialogDesc desc;

  public Text oldlevel;
  public Text newlevel;

  public GameObject planetBar;
  public GameObject manpowerBar;
  public GameObject assetsBar;

  public Slider planetBarSlider;
  public Slider manpowerBarSlider;
  public Slider assetsBarSlider;

  public Text planetBarText;
  public Text manpowerBarText;
  public Text assetsBarText;

  public GameObject fireworksPrefab;

  public GameObject unlockPrefab;
  public RectTransform unlocks;

  private Coroutine dieAnim;

	public void init (LevelupDialogDesc desc) {
    this.desc = desc;

    oldlevel.text = (desc.ActLevel - 1).ToString();
    newlevel.text = desc.ActLevel.ToString();

    // This is the entry whose value was just reached, because LevelupSystem compares resources
    // against levelupData[act_level] before incrementing it. For example, reaching level 2 shows
    // levelupData[1].value on all three sliders.
    planetBarSlider.maxValue = LevelupSystem.instance.levelupData[desc.ActLevel - 1].value;
    manpowerBarSlider.maxValue = LevelupSystem.instance.levelupData[desc.ActLevel - 1].value;
    assetsBarSlider.maxValue = LevelupSystem.instance.levelupData[desc.ActLevel - 1].value;

    if (LevelupSystem.instance.levelupData[desc.ActLevel-1].superpowerReward > 0) {
      ResourceManager.instance.AddSuperpower(LevelupSystem.instance.levelupData[desc.ActLevel-1].superpowerReward);
    }

    StartCoroutine(resourcesAnimation());
    StartCoroutine(fireworksAnimation());

    DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("GUI/Evaluation success");
  }

  IEnumerator resourcesAnimation() {
    float time = 2.0f;

    // t grows by frame time / 2, so the sliders fill linearly in about two seconds; at 60 fps each
    // frame adds about 0.0083.
    for (float t =0; t<1.0;t+=Time.deltaTime/time) {

      planetBarSlider.value = planetBarSlider.maxValue * t;
      manpowerBarSlider.value = manpowerBarSlider.maxValue * t;
      assetsBarSlider.value = assetsBarSlider.maxValue * t;   

      planetBarText.text =((int)planetBarSlider.value).ToString();
      manpowerBarText.text =((int)manpowerBarSlider.value).ToString();
      assetsBarText.text =((int)assetsBarSlider.value).ToString();

      yield return null;
    }

    // The loop exits while t is still below 1, so the exact final values are set here.
    planetBarSlider.value = planetBarSlider.maxValue;
    manpowerBarSlider.value = manpowerBarSlider.maxValue;
    assetsBarSlider.value = assetsBarSlider.maxValue;  

    planetBarText.text =((int)planetBarSlider.value).ToString();
    manpowerBarText.text =((int)manpowerBarSlider.value).ToString();
    assetsBarText.text =((int)assetsBarSlider.value).ToString();
    
    yield return new WaitForSeconds (0.5f);

    // The first tile always shows the superpower reward as a number, so it takes the counter path
    // in unlock even when the reward is 0.
    unlock(null,LevelupSystem.instance.levelupData[desc.ActLevel - 1].superpowerReward.ToString());

    List <UnlockData>  unlockList = LevelupSystem.instance.levelupData[desc.ActLevel - 1].unlockList;
    if (unlockList != null) {
      foreach (UnlockData u in unlockList) {
        yield return new WaitForSeconds (0.5f);
        unlock(u.sprite, u.text);
      }
    }
  }

  /// <summary>
  /// Spawns one tile under the unlocks container. Text that parses as an int becomes the
  /// CounterText's maximum (minimum 0) with auto animation. Any other text is written as-is, with
  /// the counter disabled. A null sprite keeps the prefab's image.
  /// </summary>
  void unlock(Sprite sprite, string text="") {
    GameObject go = Instantiate(unlockPrefab);
    if (sprite){
      go.GetComponentInChildren<Image>().sprite = sprite;
    }

    int i;
    if (int.TryParse(text, out i)) {
      go.GetComponentInChildren<CounterText>().setMinMaxValue(0,i);
      go.GetComponentInChildren<CounterText>().enableAutoAnim();
    } else {
      go.GetComponentInChildren<CounterText>().enabled = false;
      go.GetComponentInChildren<Text>().text = text;
    }

    // worldPositionStays false keeps the prefab's local layout inside the container.
    go.transform.SetParent(unlocks, false);
    go.GetComponent<Animator>().SetTrigger("Start");
  }

  /// <summary>
  /// Endless loop: a burst of six fireworks, each followed by a random wait of up to 0.25 s, then a
  /// sound and a half-second pause. It runs until the dialog object is destroyed.
  /// </summary>
  IEnumerator fireworksAnimation() {
    while (true) {
      for (int i=0;i<6;++i) {
        float x = Random.Range(0.0f,1.0f);
        float y = Random.Range(0.0f,1.0f);
        GameObject go = Instantiate(fireworksPrefab,new Vector3(0,0,0),Quaternion.identity);
        go.transform.SetParent(GetComponentInChildren<Canvas>().transform,false);
        go.transform.position += Vector3.back * 5;
        RectTransform rt = go.transform as RectTransform;
        // Equal min and max anchors pin the firework to a single random point in normalized canvas
        // space, such as (0.3, 0.8).
        rt.anchorMin = new Vector2(x,y);
        rt.anchorMax = rt.anchorMin;
        go.GetComponentInChildren<ParticleSystem>().GetComponent<Renderer>().sortingOrder = 101;
        WRUtil.applyLayerRecursively(go.transform, LayerMask.NameToLayer("UI"));

        yield return new WaitForSeconds(Random.Range(0.0f,0.25f));
      }

      DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("GUI/Fireworks");
      yield return new WaitForSeconds(0.5f);
    }
  }

  public void OnOK() {
    die();
  }

  protected override void appearAnimationDone() {
  }

  /// <summary>
  /// removeDialog runs first; onLevelupDialogEnd and the destroy follow half a second later, and
  /// dieAnim holds the handle returned by delay.
  /// </summary>
  protected override void disappearAnimationDone() {
    removeDialog();

    dieAnim = this.delay(.5f, ()=> {
			LevelupSystem.instance.onLevelupDialogEnd();
      Destroy(gameObject);
    });
  }
	
}
