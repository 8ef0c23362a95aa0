/*
 * Builds minigame character GameObjects from Character_Type configurations that sit as child
 * objects of this generator. A lookup by child index or by object name finds the configuration.
 * The main overload then clones either a custom prefab or a gender template and randomly picks
 * costume texture, hair model, hair colour and head model from the indices the configuration
 * allows, loading a face texture from Resources when none is given. The inspector lists hold the
 * assets those indices point into, and the general values are also read by other components such
 * as the chapter walker. The first instance becomes the static singleton; duplicates destroy their
 * GameObject.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CharacterGenerator : MonoBehaviour
{
	/// <summary>
	/// Returns the position of region_name among the region_id enum names in declaration order, or
	/// -1 when no name matches exactly (the comparison is case-sensitive).
	/// </summary>
	private static int get_region_id(string region_name)
	{
		var region_ids = Enum.GetNames(typeof(region_id));
		for (int i = 0; i < region_ids.Length; ++i)
		{
			if (region_name == region_ids[i])
			{
				return i;
			}
		}
		return -1;
	}

	public MinigameCharacter female_character;
	public MinigameCharacter male_character;

	private GameObject generated_character;

	public List<AnimationClip> anim_clip_list = new List<AnimationClip>();
	public List<GameObject> hair_list = new List<GameObject>();
    public List<GameObject> head_list = new List<GameObject>();
    public List<Color> hair_color_list = new List<Color>();
	public List<GameObject> male_left_hand_list = new List<GameObject>();
	public List<GameObject> female_left_hand_list = new List<GameObject>();
	public List<GameObject> male_right_hand_list = new List<GameObject>();
	public List<GameObject> female_right_hand_list = new List<GameObject>();
    public List<Texture2D> costume_list = new List<Texture2D>();
    [HideInInspector]
    public List<Color> costume_color_list = new List<Color>();
	public List<MinigameCharacter> custom_character_list = new List<MinigameCharacter>();

	[Header("General")]
	public float child_body_scale = 0.625f;
    public float child_head_scale = 1.3f;
    public float scale_modifier = 10f;
    public float walk_speed = 4f;
    public float walk_anim_speed = 1f;
	/// <summary>
	/// Multiplies the spline velocity when ChapterWalker sets its walk animation speed.
	/// </summary>
	public float chapterwalker_anim_speed_multiplier = 1f;

	/// <summary>
	/// Set by the first Awake and cleared only by that same object's OnDestroy.
	/// </summary>
	public static CharacterGenerator instance = null;

	/// <summary>
	/// Uses the child at position id, so id must be a valid child index and that child must carry a
	/// Character_Type.
	/// </summary>
	public GameObject generate_character(int id)
	{
		//number of child indicates number of available character configs
		var character_type = transform.GetChild(id).GetComponent<Character_Type>();
		return generate_character(character_type);
	}

	/// <summary>
	/// Scans direct children in hierarchy order, skips those without a Character_Type, and builds
	/// the first whose GameObject name equals id; returns null when none matches.
	/// </summary>
	public GameObject generate_character(string id)
	{
		Character_Type character_type;
		foreach (Transform child in this.transform)
		{
			character_type = child.GetComponent<Character_Type>();
			if (character_type == null)
				continue;
			if (character_type.name == id)
				return generate_character(character_type);
		}
		return null;
	}


	/// <summary>
	/// Builds and activates one character from ct. Each random pick takes one entry from the
	/// matching index list on ct and uses it as an index into this generator's asset list, so those
	/// lists must be non-empty and hold valid indices; for example hair_model_index {1, 3} yields
	/// hair_list[1] or hair_list[3] with equal chance.
	/// </summary>
	public GameObject generate_character(Character_Type ct)
	{
		// An index outside custom_character_list, including the default -1, falls back to the
		// gender template.
		bool custom = ct.custom_character_index >= 0
			&& ct.custom_character_index < custom_character_list.Count;

		// Create a character.
		MinigameCharacter mc = null;
		if (custom)
		{
			// Use the prepared prefab for a custom (unique) character.
			mc = Instantiate(custom_character_list[ct.custom_character_index]);
		}
		else
		{
			mc = Instantiate<MinigameCharacter>(ct.gender == character_gender.female ?
			                                    female_character :
			                                    male_character);
		}

		mc.gender = ct.gender;
		mc.age = ct.age;
		mc.race = ct.race;

        // Select costume texture.
        var costume_renderer = mc.body_material_node.GetComponent<Renderer>();
        // Custom prefabs keep their own costume; only template characters get material 0
        // retextured with a random costume_list entry, used as both emission and main texture.
        if (!custom && costume_renderer)
        {
            costume_renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            costume_renderer.receiveShadows = false;
            costume_renderer.materials[0] = Instantiate<Material>(costume_renderer.materials[0]);
            var m = costume_renderer.materials[0];
            var tx = costume_list[ct.costume_texture_index[UnityEngine.Random.Range(0, ct.costume_texture_index.Count)]];
            m.SetTexture("_EmissionMap", tx);
            m.SetTexture("_MainTex", tx);
        }

        // Select face texture.
        Texture2D head_texture = null;
        // Without an explicit face texture the path is built from the enum names as
        // Characters/Minigame/heads/mini_head_<gender>_<race>_<age>; a missing asset only logs an
        // error and leaves head_texture null, which is still assigned below.
        if(ct.face_texture == null)
        {
        string gender = Enum.GetNames(typeof(character_gender))[(int)ct.gender];
        string race = Enum.GetNames(typeof(character_race))[(int)ct.race];
        string age = Enum.GetNames(typeof(character_age))[(int)ct.age];
        string head_tex_path = "Characters/Minigame/heads/mini_head_" + gender + "_" + race + "_" + age;
            head_texture = Resources.Load(head_tex_path) as Texture2D;
        if(head_texture == null)
        {
            Debug.LogError("head texture " + head_tex_path + " not found!!!");
        }
        }
        else
        {
            //handling import from skin window
            head_texture = ct.face_texture;
        }
        
        mc.HeadTexture = head_texture;

        // Use the face emission map as the body emission map without the beard.
        if (costume_renderer)
        {
            costume_renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            costume_renderer.receiveShadows = false;
            costume_renderer.materials[1] = Instantiate<Material>(costume_renderer.materials[1]);
            var m = costume_renderer.materials[1];
            m.mainTexture = head_texture;
        }

		// Find out hair model.
		var hair = Instantiate<GameObject>(hair_list[ct.hair_model_index[UnityEngine.Random.Range(0, ct.hair_model_index.Count)]]);
		var hairren = hair.GetComponent<Renderer>();
		if (hairren)
		{
			hairren.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
			hairren.receiveShadows = false;

            
            // The renderer's material is replaced by a fresh copy so the hair colour set below
            // affects only this character; the material read first is destroyed immediately rather
            // than left behind.
            var mat = hairren.material;
            hairren.material = Instantiate<Material>(hairren.material);
            if(mat)
                DestroyImmediate(mat);
            
            // Find out hair color.
			hairren.material.color = hair_color_list[ct.hair_color_index[UnityEngine.Random.Range(0, ct.hair_color_index.Count)]];

		}
		// Parenting with worldPositionStays false and then zeroing position and rotation puts the
		// hair exactly at the hair bone's origin.
		hair.transform.SetParent(mc.hair_bone.transform, false);
		hair.transform.localPosition = Vector3.zero;
		hair.transform.localEulerAngles = Vector3.zero;

		
        // add head model
        var head = Instantiate<GameObject>(head_list[ct.head_model_index[UnityEngine.Random.Range(0, ct.head_model_index.Count)]]);
        head.transform.SetParent(mc.hair_bone.transform, false);
        head.transform.localPosition = Vector3.zero;
        head.transform.localEulerAngles = Vector3.zero;

        var headren = head.GetComponent<Renderer>();
        if (headren)
        {
            headren.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            headren.receiveShadows = false;

            var mat = headren.material;
            headren.material = Instantiate<Material>(headren.material);
            if (mat)
                DestroyImmediate(mat);

            headren.material.SetTexture("_EmissionMap", head_texture);
            headren.material.SetTexture("_MainTex", head_texture);
        }
        
		// The GameObject takes the configuration's object name, which is what the string overload
		// matches on.
		mc.gameObject.name = ct.name;
		mc.displayname = ct.displayname;
		mc.gameObject.SetActive(true);

		return mc.gameObject;	
	}

	void Start()
	{
	}

	/// <summary>
	/// Clears the singleton only when this object owns it, so a destroyed duplicate cannot unset
	/// the live instance.
	/// </summary>
	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	void Awake()
	{
		// The first generator to wake becomes the singleton; any later one destroys its whole
		// GameObject and stops there.
		if (instance == null)
		{
			instance = this;
		}
		else
		{
			Destroy(this.gameObject);
			return;
		}
	}
}
