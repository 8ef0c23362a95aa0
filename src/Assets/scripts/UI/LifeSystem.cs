/*
 * Keeps a life count up to max_life_count that regains one life per life_load_sec seconds.
 * PlayerPrefs stores LifeCount and LastSaveDate, the moment the current refill period began. On
 * start and on resume, real time elapsed since that date becomes whole lives plus a leftover
 * timer. Update then advances the timer and shows the countdown. set_hearts mirrors the count onto
 * the heart images, animating each change once through heartsEnabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class LifeSystem : MonoBehaviour {


  public Text life_timer_text;

  public GameObject lifeShopButton;

  /// <summary>
  /// When false, hearts and the shop button are hidden and use_life does nothing; setting it does
  /// not redraw the hearts.
  /// </summary>
  bool _activated;
  public bool activated
  {
    get {
      return _activated;
    }
    set {
      _activated = value;
    }
  }

  int life = 5;

  public int max_life_count = 5;
  public float life_load_sec = 600; // in sec

  float life_timer;

  public List<Image> hearts = new List<Image>();

  public List<bool> heartsEnabled = new List<bool>();

	public static LifeSystem instance;

  void Awake() {
		instance = this;
    // One heartsEnabled flag per heart image, all false until set_hearts fills them.
    foreach (Image i in hearts) {
      heartsEnabled.Add(false);
    }
  }

	public void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus == false) { // getting back online!
      life = PlayerPrefs.GetInt("LifeCount", max_life_count);

			// The default date is now, so a first run counts no elapsed time.
			string lastSaveStr = PlayerPrefs.GetString("LastSaveDate", System.DateTime.Now.ToBinary().ToString());
      System.DateTime lastSaveData = System.DateTime.FromBinary(System.Convert.ToInt64(lastSaveStr));

        life_timer = (float)(System.DateTime.Now - lastSaveData).TotalSeconds;

      // Same catch-up as in Start.
      while (life_timer >= life_load_sec && life < max_life_count) {
        add_life();
        life_timer -=  life_load_sec;
      }
      if (life == max_life_count) life_timer = 0;

      set_hearts();
		}
	}

	// Use this for initialization
	void Start () {
      life = PlayerPrefs.GetInt("LifeCount", max_life_count);
      string lastSaveStr = PlayerPrefs.GetString("LastSaveDate", System.DateTime.Now.ToBinary().ToString());
      System.DateTime lastSaveData = System.DateTime.FromBinary(System.Convert.ToInt64(lastSaveStr));

      life_timer = (float)(System.DateTime.Now - lastSaveData).TotalSeconds;

      // Turns elapsed time into lives: 1500 s at 600 s per life with 3 lives adds two lives (timer
      // 900, then 300); full lives then reset the timer to 0.
      while (life_timer >= life_load_sec && life < max_life_count) {
        add_life();
        life_timer -=  life_load_sec;
      }
      if (life == max_life_count) life_timer = 0;

      // All hearts start dimmed to alpha 0.3; set_hearts then brightens the filled ones.
      for (int i=0; i<hearts.Count; ++i) {
        if (hearts[i]) {
          Color c = hearts[i].color;
          c.a = 0.3f;
          hearts[i].color = c;
        }
      }

      set_hearts();
	}

  /// <summary>
  /// Hearts below index life fill after (life - i) * 0.1 s, so with 3 lives heart 2 pops at 0.1 s
  /// and heart 0 at 0.3 s; the remaining hearts dim.
  /// </summary>
  void set_hearts() {
    for (int i=0; i<hearts.Count; ++i) {
      if (hearts[i]) {
        hearts[i].gameObject.SetActive(_activated);
        if (_activated) {
          if (i+1 <= life) {
            StartCoroutine(enableHeart((life-i) *0.1f, i));
          } else {
            disableHeart(i);
          }
        }
      }
    }

    lifeShopButton.SetActive(_activated);
  }

  IEnumerator enableHeart(float delay, int id) {
    Image heart = hearts[id];

    // The flag ensures a heart animates only when its state changes, however often set_hearts
    // runs.
    if (heartsEnabled[id] == false) {
      
      heartsEnabled[id] = true;

      yield return new WaitForSeconds(delay);

      DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("GUI/LifeFilled");

      heart.gameObject.transform.localScale = Vector3.zero;

      Color c = heart.color;
      c.a = 1.0f;
      heart.color = c;
      this.animateT(1.0f, (t) => {
        heart.gameObject.transform.localScale = EasingFunction.EaseVector3(EasingFunction.Ease.EaseOutElastic,Vector3.one*2,Vector3.one,t);
       }); 
    }
  }

  void disableHeart(int id) {
    Image heart = hearts[id];

    if (heartsEnabled[id]) {

      heartsEnabled[id] = false;
      this.animateT(0.2f, (t) => {
        Color c = heart.color;
        c.a = EasingFunction.EaseFloat(EasingFunction.Ease.EaseOutElastic, 1.0f, 0.3f,t);
        heart.color = c;
       }); 
    }
  }

  public void refill() {
    life = max_life_count;
    life_timer = 0;

    PlayerPrefs.SetInt("LifeCount", life);
    PlayerPrefs.SetString("LastSaveDate", System.DateTime.Now.ToBinary().ToString());

    set_hearts();
  }

  public int Life {
    get { return life; }
  }

  public void use_life(int sub=1) {
    if (!_activated) return;

    if (life >= sub) {
      life-= sub;

      PlayerPrefs.SetInt("LifeCount", life);
      // Backdating LastSaveDate by the running timer keeps partial refill progress across
      // restarts.
      PlayerPrefs.SetString("LastSaveDate", System.DateTime.Now.AddSeconds(-life_timer).ToBinary().ToString());

      set_hearts();
    } else {
      Debug.Break();
    }
  }

  public void add_life() {
    life++;

    PlayerPrefs.SetInt("LifeCount", life);
    // The modulo keeps only the partial period: a timer of 700 s at 600 s per life stores 100 s of
    // progress.
    PlayerPrefs.SetString("LastSaveDate", System.DateTime.Now.AddSeconds(-(life_timer % life_load_sec)).ToBinary().ToString());

    set_hearts();
  }
	
	void Update () {
    if (life < max_life_count) {
      if (life_timer_text) {
        life_timer_text.gameObject.SetActive(true);
        // Shows the time left in the current period: 600 - 125 = 475 s prints 7:55.
        int seconds = (int)(life_load_sec - life_timer);
        int minutes = seconds/60;
        seconds -= minutes*60;
        life_timer_text.text = string.Format("{0:D1}:{1:D2}", minutes,seconds);
      }
      // Frames with RealDT of one second or more are not counted.
      if (GameEngine.RealDT < 1) {
          life_timer += GameEngine.RealDT;
      }
      if ( life_timer > life_load_sec) {
        add_life();
        life_timer -= life_load_sec;
      }
    } else {
      // At full lives the countdown is hidden and the timer stays at zero.
      if (life_timer_text) life_timer_text.gameObject.SetActive(false);
      life_timer = 0;
    }
    
	}
}
