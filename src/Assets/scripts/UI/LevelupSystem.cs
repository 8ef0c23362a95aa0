/*
 * Drives level progression on the world map. Each frame, Update compares the three resources
 * against levelupData[act_level].value and calls Levelup once all three reach it. Levelup
 * activates that entry's object, raises the level, sets new resource caps, saves, and shows a
 * LevelupDialog whose end returns to onLevelupDialogEnd. The state field then runs a camera
 * transition: 1 zooms out, 2 darkens and moves to the target, 3 lightens, and 4 zooms back in and
 * starts any cutscene. TestAct3 enters the same transition for act3Data.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// One tile in the level-up dialog; text that parses as an integer is shown as an animated count.
/// </summary>
[System.Serializable]
public class UnlockData {
  public Sprite sprite;
  public string text;
}

[System.Serializable]
public class LevelupData  {
  public int value = 100;
  public GameObject gameObjectToActivate = null;
	public GameObject cutscene = null;
  public GameObject cameraTarget = null;
  public GameObject tutorialPrefab;

  public int superpowerReward;

  public List<UnlockData> unlockList = new List<UnlockData>();
}

public class LevelupSystem : MonoBehaviour {
  public GameObject grindHint;

  public List<LevelupData> levelupData = new List<LevelupData>();
  public LevelupData act3Data = new LevelupData();

  public Image DarkeningPlane;

  /// <summary>
  /// The entry the camera transition focuses on; onLevelupDialogEnd or TestAct3 set it before state
  /// becomes 1.
  /// </summary>
  LevelupData act_levelupdata;

  public LevelupDialog levelUpDialog;

  /// <summary>
  /// Number of levels reached. levelupData[act_level] is the next target; once act_level &gt;=
  /// levelupData.Count, no more level-ups happen.
  /// </summary>
  int act_level;

  bool act3Activated = false;

  public int ActLevel {
    get { return act_level; }

  }

  public static LevelupSystem instance;

  bool levelUpDialogActive = false;

  /// <summary>
  /// Camera transition phase: 0 idle, 1 zoom out, 2 darken and move, 3 lighten, 4 zoom back in.
  /// </summary>
  int state;
  float heightRate;
	
  public GameObject hand_prefab;
  GameObject hand_instance;

  /// <summary>
  /// Default list of eight entries with value i * 10, i.e. 0, 10, ..., 70.
  /// </summary>
  public LevelupSystem() {
    for (int i=0; i<8; ++i) {
      LevelupData d = new LevelupData();
      d.value = i * 10;
      levelupData.Add(d);
    }
  }

  void Awake() {
    instance = this;
    state = 0;
  }

  /// <summary>
  /// Past the last entry it returns the act-3 chapter. Otherwise it scans reached levels from
  /// newest back and returns the Chapter of the first entry with an object to activate; act_level 3
  /// checks entries 2, 1, 0 in that order. It returns null at level 0 or when no entry has an
  /// object.
  /// </summary>
  public Chapter LastChapter {
    get {
      if (act_level - 1 >= levelupData.Count) {
        return act3Data.gameObjectToActivate.GetComponent<Chapter>();
      }

      for (int i=act_level; i>0; i--) {
        if (levelupData[i-1].gameObjectToActivate) {
          return levelupData[i-1].gameObjectToActivate.GetComponent<Chapter>();
        }
      }

      return null;
    }
  }

  /// <summary>
  /// Sums only chapters that are not test, not act-3, and active in the hierarchy;
  /// GrindMissionPlayedCount filters the same way.
  /// </summary>
  public int StoryMissionFinishedCount {
    get {
      int r = 0;
      foreach (Chapter c in LoadSave.chapterlist) {
        if (c.test) { continue; }
        if (c.act3) { continue; }
        if (!c.gameObject.activeInHierarchy) { continue; }
        r += c.StoryMissionFinishedCount;
      }
      return r;
    }
  }

  public int GrindMissionPlayedCount {
    get {
    int r =0;
    foreach (Chapter c in LoadSave.chapterlist) {
        if (c.test) { continue; }
        if (c.act3) { continue; }
        if (!c.gameObject.activeInHierarchy) { continue; }
        r += c.GrindMissionPlayedCount;
    }
    return r;
    }
  }

  /// <summary>
  /// Any inactive regular chapter, or any mission that is neither trivia nor random and is locked
  /// or unranked, ends the check. Otherwise act 3 is activated once, saved, and the camera
  /// transition starts with a dialog registered in GameEngine.
  /// </summary>
  public void TestAct3() {
    if (act3Activated == true) return;

    foreach (Chapter c in LoadSave.chapterlist) {
      if (c.test) { continue; }
      if (c.act3) { continue; }
      if (!c.gameObject.activeInHierarchy) { return; }

      foreach (MinigameTest m in c.minigame_list) {
        if ( m.type == MinigameTest.Type.Trivia || m is RandomMinigameLauncher) {
          continue;
        }
        if (m.locked) { return; }
        if (m.Rank == 0) { return; }
      }

    }
    act3Activated = true;
    act_levelupdata = act3Data;

    if (act_levelupdata.gameObjectToActivate) {
      act_levelupdata.gameObjectToActivate.SetActive(true);
    }
    LoadSave.Save();

    state = 1;
    GameEngine.instance.add_dialog();
  }

	// Use this for initialization
	void Start () {
    // Act 3 counts as done when its object is already active after loading, so TestAct3 will not
    // run it again.
    act3Activated = act3Data != null
            && act3Data.gameObjectToActivate != null 
            && act3Data.gameObjectToActivate.activeInHierarchy == true;

    act_level = LoadSave.load_level();
    if (act_level != 0) {
      TrackingController.instance.SetUserLevel(act_level);
    }
    ResourceManager.instance.LevelBar.GetComponent<Text>().text = act_level.ToString();

    ResourceManager rm = ResourceManager.instance;
		
    // Caps use the next level's value; at level 2 the cap is levelupData[2].value, and past the
    // last entry it is 9999999.
    int max = (act_level < levelupData.Count) ? levelupData[act_level].value : 9999999;
    rm.ResourceList[WRResource.Type.Planet].setMaxValue(max);
    rm.ResourceList[WRResource.Type.Manpower].setMaxValue(max);
    rm.ResourceList[WRResource.Type.Assets].setMaxValue(max);

    // Reactivates each reached level's object and points map and camera at its chapter's active
    // mission, or else at its cameraTarget. Later levels overwrite earlier ones, so the newest
    // positioned level sets the final view.
    if ( act_level > 0) {
      for (int i=0; i < act_level; ++i) {
        if (levelupData[i].gameObjectToActivate) {
          levelupData[i].gameObjectToActivate.SetActive(true);
          if (MapPanner.instance != null) {
            Chapter c = levelupData[i].gameObjectToActivate.GetComponent<Chapter>();
            if (c) {
              MapPanner.instance.SetPosition(c.active_minigame.transform.position,0);
              WorldMapCamera.instance.set_position(c.active_minigame.transform.position, 1);
            } else {
              if (levelupData[i].cameraTarget) {
                MapPanner.instance.SetPosition(levelupData[i].cameraTarget.transform.position,0);
                WorldMapCamera.instance.set_position(levelupData[i].cameraTarget.transform.position, 1);
              } 
            }
          }
        }
      }
    } else {
      // At level 0 the view uses the first entry's cameraTarget, which must be assigned.
      MapPanner.instance.SetPosition(levelupData[0].cameraTarget.transform.position,0);
      WorldMapCamera.instance.set_position(levelupData[0].cameraTarget.transform.position, 1);
    }

    // An active act 3 overrides the view chosen above.
    if (act3Activated) {
      MapPanner.instance.SetPosition(act3Data.cameraTarget.transform.position,0);
      WorldMapCamera.instance.set_position(act3Data.cameraTarget.transform.position, 1);
    } 

    // The grind hint appears when the newest chapter's last unlocked mission is a
    // RandomMinigameLauncher.
    Chapter lc = LastChapter;
    if (lc != null && (lc.LastUnlockedMission) is RandomMinigameLauncher) {      
      if (grindHint) grindHint.SetActive(true);
    }
	}

  /// <summary>
  /// From level 2 on, given a camera target and a MapPanner, this starts the camera transition to
  /// the entry just reached. At level 1, reached through Levelup's shortcut, it instead plays the
  /// chapter's unlock cutscene if there is one.
  /// </summary>
  public void onLevelupDialogEnd() {

    if (act_level > 1
      && levelupData[act_level-1].cameraTarget
      && MapPanner.instance != null) {
      act_levelupdata = levelupData[act_level-1];
      state = 1;
      GameEngine.instance.add_dialog();
    }
    levelUpDialogActive = false;

    if (levelupData[act_level-1].gameObjectToActivate
       && act_level == 1) {
      Chapter c = levelupData[act_level-1].gameObjectToActivate.GetComponent<Chapter>();
      if (c != null && c.unlock_cutscene != null) {
        c.start_unlock_cutscene();
      }
    }
  }

  /// <summary>
  /// Debug jump to the last entry: empties resources and caps them at its value without activating
  /// any level objects.
  /// </summary>
  public void DEBUG_set_final_level() {
    if (act_level >= levelupData.Count-1) return;
    act_level = levelupData.Count-1;

    ResourceManager rm = ResourceManager.instance;

    rm.LevelBar.GetComponent<UnityEngine.UI.Text>().text = act_level.ToString();

    rm.ResourceList[WRResource.Type.Planet].setValue(0, false);
    rm.ResourceList[WRResource.Type.Manpower].setValue(0, false);
    rm.ResourceList[WRResource.Type.Assets].setValue(0, false);

    rm.ResourceList[WRResource.Type.Planet].setMaxValue(levelupData[act_level].value);
    rm.ResourceList[WRResource.Type.Manpower].setMaxValue(levelupData[act_level].value);
    rm.ResourceList[WRResource.Type.Assets].setMaxValue(levelupData[act_level].value);

    LoadSave.level_changed(act_level);
    LoadSave.resource_changed();
  }

  /// <summary>
  /// Requires act_level &lt; levelupData.Count, which Update checks. The completed entry is
  /// activated before the increment, so reaching level 3 activates levelupData[2].
  /// </summary>
  public void Levelup() {
    if (levelupData[act_level].gameObjectToActivate) {
      levelupData[act_level].gameObjectToActivate.SetActive(true);
    }

    act_level += 1;
    TrackingController.instance.chapter_unlocked();

    ResourceManager.instance.LevelBar.GetComponent<UnityEngine.UI.Text>().text = act_level.ToString();
    if (levelupData.Count > act_level) {
      ResourceManager rm = ResourceManager.instance;

      rm.ResourceList[WRResource.Type.Planet].setMaxValue(levelupData[act_level].value);
      rm.ResourceList[WRResource.Type.Manpower].setMaxValue(levelupData[act_level].value);
      rm.ResourceList[WRResource.Type.Assets].setMaxValue(levelupData[act_level].value);

      if (act_level != 0) {
        // Resources restart at zero under the new cap.
        rm.ResourceList[WRResource.Type.Planet].setValue(0, false);
        rm.ResourceList[WRResource.Type.Manpower].setValue(0, false);
        rm.ResourceList[WRResource.Type.Assets].setValue(0, false);
      }
    }

    LoadSave.Save();

    // The first level-up skips the dialog and resource_changed and goes straight to
    // onLevelupDialogEnd.
    if (act_level == 1) {
      onLevelupDialogEnd();
      LoadSave.level_changed(act_level);
      return;
    }

    // While the dialog is open, levelUpDialogActive stops Update from testing the next level;
    // onLevelupDialogEnd clears it.
    if (levelUpDialog) {
      LevelupDialog ld = Instantiate(levelUpDialog);
      levelUpDialogActive = true;
      ld.gameObject.SetActive(true);
      LevelupDialogDesc desc = new LevelupDialogDesc(act_level);
      ld.init(desc);
    }

    LoadSave.level_changed(act_level);
    LoadSave.resource_changed();
  }

  void Update () {

    // The hand pointer appears only on levels 1 to 3, outside cutscenes, minigames and the start
    // dialog, and follows the newest chapter's last unlocked mission.
    if (Cutscene.cutscene_running || ActLevel > 3 || ActLevel == 0 || Minigame.instance || MinigameStartDialog.instance != null) {
        if (hand_instance) Destroy(hand_instance);
    } else if (hand_prefab) {
        if (!hand_instance) {
            hand_instance = Instantiate(hand_prefab);
        }
        hand_instance.transform.position = LastChapter.LastUnlockedMission.transform.position;
    }

    switch (state) {
      case 0:
        MapPanner.instance.locked = false;
        WorldMapCamera.instance.locked = false;

        heightRate = 0;
      break;
      case 1:
        MapPanner.instance.locked = true;
        WorldMapCamera.instance.locked = true;

        // heightRate grows by 2 per second, so the zoom-out takes about half a second unless
        // either zoom level reaches 1 first.
        heightRate += 2.0f * GameEngine.DT;

        if (heightRate >= 1 || MapPanner.instance.ZoomLevel == 1 || WorldMapCamera.instance.ZoomLevel == 1) {          
          heightRate = 1.0f;
          state = 2;
        }

        // SmoothStep eases 0..1; the camera target height runs from 1 to 2.
        MapPanner.instance.SetHeightRate(Mathf.SmoothStep(0,1,heightRate));
        WorldMapCamera.instance.set_target_height(Mathf.SmoothStep(0,1,heightRate)+1.0f);
      break;
      case 2:
        Color ca = DarkeningPlane.color;
        // Alpha rises by 2 per second; once fully dark, the map and camera jump to the target
        // while it is covered.
        ca.a += 2.0f * GameEngine.DT;
        if (ca.a >= 1.0f) {
          ca.a = 1.0f;
          state = 3;
          if (act_levelupdata.cameraTarget && MapPanner.instance != null) {
            MapPanner.instance.SetPosition(act_levelupdata.cameraTarget.transform.position, MapPanner.instance.ZoomLevel);
            WorldMapCamera.instance.set_position(act_levelupdata.cameraTarget.transform.position,2);
          }
        }
        DarkeningPlane.color = ca;

      break;
      case 3:
      	Color cb = DarkeningPlane.color;
        cb.a -= 2.0f * GameEngine.DT;
        if (cb.a <= 0.0f) {
          cb.a = 0.0f;
          state = 4;
        }
        DarkeningPlane.color = cb;
      break;
      case 4:
        // Waits until the camera's zoom level is back at 0, then releases the dialog lock and
        // starts the cutscene. When the cutscene finishes, a tutorial plays if one is set, then
        // the chapter walker greets and lives refill; without a tutorial, lives refill only.
        heightRate -= 2.0f * GameEngine.DT;
        WorldMapCamera.instance.set_target_height(1);
        if (WorldMapCamera.instance.ZoomLevel == 0) {
          heightRate = 0;
          state = 0;
          GameEngine.instance.remove_dialog();
          MapPanner.instance.SetZoom(0, 1);

					Chapter c = act_levelupdata.gameObjectToActivate ? act_levelupdata.gameObjectToActivate.GetComponent<Chapter>() : null;

					if (act_levelupdata.cutscene) {
						act_levelupdata.cutscene.SetActive(true);
						// The callback reads act_levelupdata when the cutscene finishes, not when
						// it is added.
						act_levelupdata.cutscene.GetComponent<Cutscene>().onFinishDelegates += () => {
							if (act_levelupdata.tutorialPrefab) {
								GameEngine.instance.add_tutorial(act_levelupdata.tutorialPrefab, () => {
                                    if (c) c.walker.greet();
                                    LifeSystem.instance.refill();
								});
							} else {
								LifeSystem.instance.refill();
							}
						};
					}
        }
      break;

    }

    // No level test while a dialog is open or once past the last entry.
    if (levelUpDialogActive) return;
    if (act_level >= levelupData.Count) return;

    ResourceManager rm = ResourceManager.instance;

    int planet = rm.getResourceValue(WRResource.Type.Planet);    
    int manpower = rm.getResourceValue(WRResource.Type.Manpower);
    int assets = rm.getResourceValue(WRResource.Type.Assets);
    int needed = levelupData[act_level].value;

    // All three resources must reach the target, e.g. 100 each for value 100, and no cutscene may
    // be running.
    if ( needed <= planet && needed <= manpower && needed <= assets && !Cutscene.cutscene_running) {
      Levelup();
    }
	}

}
