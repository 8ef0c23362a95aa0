/*
 * Spawns collectible map icons on timers: three resource types and "did you know" (DYK) icons,
 * using per-level rates loaded from JSON. Icon positions are saved through LoadSave whenever a
 * timed spawn or a pickup changes them, and Awake rebuilds the saved icons. Picking up a resource
 * flies a reward icon to the HUD and adds 3 of that resource when it lands. Picking up a DYK icon
 * opens a ribbon dialog and pans the map and camera to it; when the ribbon dies, its icon flies to
 * the HUD. The static instance allows only one manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using UnityEngine.UI;


public class PickupIconManager : MonoBehaviour {
	public static PickupIconManager instance = null;
	public GameObject flyingIconPrefab;
	public PickupIcon[] resourcePickupIconsPrefab;
	public PickupIcon DYKPickupIconPrefab;
	private int spawned_resource_picked_count;
	private bool _resource_started;
	private List<PickupIconData> levelData = new List<PickupIconData>();
	private List<PickupIconArea> area_list = new List<PickupIconArea>();

	/// <summary>
	/// One list per resource type, indexed 0 to 2 to match Random.Range(0, 3) and the cast to
	/// WRResource.Type.
	/// </summary>
	private List<GameObject>[] resource_icon_list = {
		new List<GameObject>(),
		new List<GameObject>(),
		new List<GameObject>() };

	private List<GameObject> dyk_icon_list = new List<GameObject>();
	
	private float resourceTimer;
	private float dykTimer;
	public float didYouKnowTimeout = 7.5f;

	private int resource_count;
	private int dyk_count;

	public bool ResourceStarted {
		set {
			_resource_started = value;
		}
	}

	public int PickedUpResourceCount {
		get {
			return spawned_resource_picked_count;
		}
	}

	public PickupIconData getPickupLevelData() {
		// ActLevel counts from 1, so level 3 reads levelData[2]; values below 1 fall back to entry
		// 0, and levelData needs an entry for every reachable level.
		int index = LevelupSystem.instance.ActLevel - 1;
		if (index < 0) index = 0;
		return levelData[index];
	}

	private void OnDestroy() {
		if( instance == this ) {
			instance = null;
		}
	}

	void Awake() {
		// only one instance in the game
		if( instance == null ) {
			instance = this;
		} else {
			Debug.LogErrorFormat("Destroying second PickupIconManager {0}", name);
			// A duplicate is destroyed before it loads anything, so only the first manager reads
			// and writes the saved state.
			DestroyImmediate(gameObject);
			return;
		}
		spawned_resource_picked_count = PlayerPrefs.GetInt("pickedupresourcecount", 0);

		loadData("Config/Pickups");

		// counts
		List<Vector3> position_list = new List<Vector3>();
		List<int> type_list = new List<int>();
		resource_count = 0;
		dyk_count = 0;

		// Restoring uses the overloads that take a position; they do not save, so loading leaves
		// the stored lists as they were.
		LoadSave.load_dyk_icons(ref position_list);
		for (int i=0; i<position_list.Count; ++i) {
			new_dyk_icon(position_list[i]);
		}

		position_list.Clear();
		type_list.Clear();
		LoadSave.load_resource_icons(ref position_list, ref type_list);
		// Entries are paired by index, so position_list needs at least as many entries as
		// type_list.
		for (int i=0; i<type_list.Count; ++i) {
			new_resource_icon(type_list[i], position_list[i]);
		}	
	}
	
	void Start () {
		resourceTimer = 0;
		dykTimer = 0;
	}
	
	public List<PickupIconArea> AreaList {
		get {
			return area_list;
		}
	}

	// Update is called once per frame
	void Update () {
		update_resources();
		update_dyk();
	}

	void new_resource_icon(int i) {
		resource_count++;
		
		// Picks a random area and places the icon in that area's local space; the caller has
		// already checked that area_list is not empty.
		PickupIconArea area = area_list[UnityEngine.Random.Range(0, area_list.Count)];
		PickupIcon resourceIcon = Instantiate(resourcePickupIconsPrefab[i]);
		resource_icon_list[i].Add(resourceIcon.gameObject);
		resourceIcon.transform.SetParent(area.transform, false);
		resourceIcon.transform.localPosition = area.getRandomPosition3();
		
		LoadSave.save_resource_icons(i, resource_icon_list[i]);
		
		// The closure captures i so the callback knows which type list the icon belongs to.
		resourceIcon.dieDelegates += delegate(bool _picked, PickupIcon _icon) {
			resourceDieCB(i, _picked, _icon);
		};
	}
	
	void new_resource_icon(int i, Vector3 pos) {
		resource_count++;
		pos.y = 0.2f;
		
		PickupIcon resourceIcon = Instantiate(resourcePickupIconsPrefab[i]);		
		resource_icon_list[i].Add(resourceIcon.gameObject);		
		// Saved positions are in world space, so the icon is parented while keeping its world
		// position; y is forced to 0.2.
		resourceIcon.transform.SetParent(GameEngine.instance.mapHolder.transform, true);		
		resourceIcon.transform.position = pos;
		
		resourceIcon.dieDelegates += delegate(bool _picked, PickupIcon _icon) {
			resourceDieCB(i, _picked, _icon);
		};
	}
	
	void resourceDieCB(int i, bool _picked, PickupIcon _icon) {
		resource_count--;
		
		// The counter always goes down, but the reward, the list removal and the save happen only
		// for an icon that was picked while this manager is active.
		if (_picked && gameObject.activeInHierarchy) {
			throwReward(i, _icon.transform.position);
			resource_icon_list[i].Remove(_icon.gameObject);
			LoadSave.save_resource_icons(i, resource_icon_list[i]);
		}
	}
	
	void new_dyk_icon(Vector3 pos) {
		dyk_count++;
		pos.y = 0.2f;
		
		PickupIcon dykIcon = Instantiate(DYKPickupIconPrefab);
		dykIcon.transform.SetParent(GameEngine.instance.mapHolder.transform, true);
		
		dyk_icon_list.Add(dykIcon.gameObject);
		
		dykIcon.dieDelegates += dykDieCB;
		dykIcon.transform.position = pos;
	}
	
	void new_dyk_icon () {
		dyk_count++;
		
		PickupIconArea area = area_list[UnityEngine.Random.Range(0, area_list.Count)];
		PickupIcon dykIcon = Instantiate(DYKPickupIconPrefab);		
		dyk_icon_list.Add(dykIcon.gameObject);		
		dykIcon.transform.SetParent(area.transform, false);
		dykIcon.transform.localPosition = area.getRandomPosition3();		
		LoadSave.save_dyk_icons(dyk_icon_list);
		
		dykIcon.dieDelegates += dykDieCB;
	}
	
	void dykDieCB(bool _picked, PickupIcon _icon) {
		dyk_count--;
		
		if (_picked && gameObject.activeInHierarchy) {	
			GameObject newRibbon = Instantiate(GameEngine.instance.didYouKnowRibbonDialogPrefab, _icon.transform.position, Quaternion.identity);
			DidYouKnow newRibbonDYK = newRibbon.GetComponentInChildren<DidYouKnow>();

			// The map panner aims at the plain offset, while the camera's offset is scaled by
			// TransformRate; -1 keeps the current zoom.
			MapPanner.instance.SetTargetPosition(_icon.transform.position + Vector3.forward * newRibbonDYK.animdistance, 0);
			WorldMapCamera.instance.set_target_position(_icon.transform.position + Vector3.forward * newRibbonDYK.animdistance * newRibbonDYK.TransformRate, -1);
			newRibbonDYK.dieDelegates += delegate(DidYouKnow self) { throw_dyk(self); };
			
			dyk_icon_list.Remove(_icon.gameObject);
			LoadSave.save_dyk_icons(dyk_icon_list);
		}
	}
		
	void update_resources() {
		if (!_resource_started) return;
		
		PickupIconData data = getPickupLevelData();
		
		resourceTimer += GameEngine.DT;
		// Overshoot is carried over, e.g. frequency 10 and timer 10.3 leaves 0.3; a frequency of 0
		// makes every frame a spawn attempt.
		if (resourceTimer >= data.resourceFrequency) {
			resourceTimer -= data.resourceFrequency;
			
			if (resource_count < data.resourceMax && area_list.Count > 0) {
				float r = UnityEngine.Random.Range(0f, 1f);
				// Random.Range on floats includes both ends, so a chance of 1 always spawns and 0
				// spawns only when r is exactly 0.
				if (r <= data.resourceChance) {
					int i = UnityEngine.Random.Range(0, 3);
					new_resource_icon(i);
				}
			}
		}
	}
	
	void update_dyk() {
		bool completed = SDGManager.instance.Completed;
		
		// Once the SDG goals are completed, every DYK icon is destroyed and the empty list is
		// saved; after that no new ones spawn.
		if (completed && dyk_icon_list.Count > 0) {
			foreach (GameObject item in dyk_icon_list) Destroy(item);
			dyk_count = 0;
			dyk_icon_list.Clear();
			LoadSave.save_dyk_icons(dyk_icon_list);
		}
		
		if (!SDGManager.instance.Started || completed) return;
		
		PickupIconData data = getPickupLevelData();
		
		dykTimer += GameEngine.DT;
		if (dykTimer >= data.DYKFrequency) {
			dykTimer -= data.DYKFrequency;
			
			if (dyk_count < data.DYKMax && area_list.Count > 0) {
				float r = UnityEngine.Random.Range(0f, 1f);
				if (r <= data.dykChance) {
					new_dyk_icon();
				}
			}
		}
	}
	
	
	void loadData(string fileName) {
		TextAsset confFile = Resources.Load<TextAsset>(fileName);
		// The config is a JSON array with one object per level, in ActLevel order; each value
		// starts at zero before the lookup.
		JsonData[] root = JsonMapper.ToObject<JsonData[]>(confFile.text);

		for (int i = 0; i < root.Length; i++) {
			int resourceFrequency = 0,
				resourceMax = 0,
				dykFrequency = 0,
				dykMax = 0;

			float resourceChance = 0f,
				dykChance = 0f;

			WRUtil.TryGetInt(root[i], "Resource Frequency", ref resourceFrequency);
			WRUtil.TryGetInt(root[i], "Resource Max", ref resourceMax);
			WRUtil.TryGetFloat(root[i], "Resource Chance", ref resourceChance);

			WRUtil.TryGetInt(root[i], "DYK Frequency", ref dykFrequency);
			WRUtil.TryGetInt(root[i], "DYK Max", ref dykMax);
			WRUtil.TryGetFloat(root[i], "DYK Chance", ref dykChance);
	
			levelData.Add(new PickupIconData( resourceFrequency, resourceMax, resourceChance,
			                                  dykFrequency, dykMax, dykChance ));
		}		
	}
	
	void throwReward(int resourceIndex, Vector3 start_pos) {
		spawned_resource_picked_count++;
		PlayerPrefs.SetInt ("pickedupresourcecount", spawned_resource_picked_count);

		WRResource.Type resourceType = (WRResource.Type)resourceIndex;
		int reward_amount = 3;

		GameObject sourceIcon = AidBDistributionGame.getRewardElement(resourceType);
		Vector3 proper_start_pos = start_pos;
		// Casts a ray from the camera through the pickup onto the canvas plane, so the flying icon
		// starts where the pickup appears on screen. If the ray misses the plane, the world
		// position is used instead.
		Plane P = new Plane(GameEngine.instance.resourcesCanvasGO.transform.forward, GameEngine.instance.resourcesCanvasGO.transform.position);
		Ray R = new Ray(Camera.main.transform.position, (start_pos - Camera.main.transform.position));
		float dist = 0.0f;
		if( P.Raycast( R, out dist ) ) {
			proper_start_pos = Camera.main.transform.position + (dist * (start_pos - Camera.main.transform.position).normalized);
		}
		
		Vector3 start = proper_start_pos;
		Vector3 end = sourceIcon.transform.position;
		Sprite icon = sourceIcon.GetComponent<Image>().sprite;
		
		GameObject icon_object = Instantiate(flyingIconPrefab, transform.position, transform.rotation);
		// Parenting under the canvas, then resetting the scale to 1 and copying the canvas
		// rotation, makes the icon draw flat on the HUD.
		icon_object.transform.SetParent(GameEngine.instance.resourcesCanvasGO.transform);
		icon_object.transform.localScale = new Vector3(1f, 1f, 1f);
		icon_object.transform.rotation = GameEngine.instance.resourcesCanvasGO.transform.rotation;
		
		icon_object.transform.FindChild("Icon").GetComponent<Image>().sprite = icon;		
		icon_object.transform.FindChild("Text").GetComponent<Text>().text = reward_amount.ToString();
		
		// The resources are added only when the flight finishes, not at pickup time.
		icon_object.GetComponent<FlyingIcon>().onFinishDelegates += delegate {
			ResourceManager.instance.setResourceDelta(resourceType, reward_amount, string.Empty, ResourceManager.GA_itemType.INVALID, false);
			DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("GUI/ResourceIconArrived");
		};
		
		icon_object.GetComponent<FlyingIcon>().Fly(0.5f, 1f, start, end);
	}
	
	void throw_dyk(DidYouKnow ribbon) {
		GameObject sourceIcon = GameObject.Find("DYK/Icon");
		// If no HUD object named "DYK/Icon" exists, nothing flies.
		if (sourceIcon == null) return;
		
		Vector3 start_position = ribbon.transform.position;
		Vector3 proper_start_pos = start_position;
		
		Plane P = new Plane(GameEngine.instance.resourcesCanvasGO.transform.forward, GameEngine.instance.resourcesCanvasGO.transform.position);
		Ray R = new Ray(Camera.main.transform.position, (start_position - Camera.main.transform.position));
		float dist = 0.0f;
		if ( P.Raycast( R, out dist ) ) {
			proper_start_pos = Camera.main.transform.position + (dist * (start_position - Camera.main.transform.position).normalized);
		}
		
		Vector3 start = proper_start_pos;
		Vector3 end = sourceIcon.transform.position;
		Sprite icon = ribbon.icon.sprite;
		
		GameObject icon_object = Instantiate(flyingIconPrefab, transform.position, transform.rotation);
	    icon_object.transform.SetParent(GameEngine.instance.resourcesCanvasGO.transform);
	    icon_object.transform.localScale = new Vector3(1f, 1f, 1f);
    	icon_object.transform.rotation = GameEngine.instance.resourcesCanvasGO.transform.rotation;
		
		icon_object.transform.FindChild("Icon").GetComponent<Image>().sprite = icon;
		icon_object.transform.FindChild("Text").GetComponent<Text>().text = string.Empty;
		
		icon_object.GetComponent<FlyingIcon>().onFinishDelegates += delegate { };
		
		icon_object.GetComponent<FlyingIcon>().Fly(0.5f, 1f, start, end);
	}
}
