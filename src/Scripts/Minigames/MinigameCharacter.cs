/*
 * Drives one generated minigame character. On Awake it rebuilds the legacy Animation component and
 * loads the shared clip list from CharacterGenerator. On enable it records the clip names so that
 * a character_anim value can index them. start_anim cross-fades a clip and swaps in matching hand
 * prefabs textured with head_texture, and the idle timer keeps replaying random idle clips.
 * LateUpdate runs after animation each frame: it reapplies age and scale sizing, then layers a
 * smoothed head turn on top of the animated pose, aimed either at target pitch/yaw or at
 * lookDirection. HeadTexture should be set before start_anim so that new hands pick it up.
 */
using System.Collections.Generic;
using UnityEngine;

public class MinigameCharacter : MonoBehaviour
{
    public Vector3 lookDirection = new Vector3(0f, 0f, 0f);
    public GameObject model;
    public GameObject hair_bone;
    public GameObject body_material_node;
    public SphereCollider head_collider;
    public GameObject batyu_node;
    public GameObject grab_node;
    public GameObject left_hand_node;
    public GameObject right_hand_node;
    public GameObject hip;
    public GameObject wrist_left;
    public GameObject wrist_right;
    public GameObject head;
    public Animation anim; //Only valid if not using mecanim.
    public Texture2D HeadTexture { set { head_texture = value; } }
    private Texture2D head_texture;
    public character_age age;
    public character_gender gender;
    public character_race race;
    public string displayname;
    public float height;
    public float head_pitch; //X  felenuio dole
    public float head_yaw; //Y  jobbra
    private bool enableLookDirection;
    private Quaternion headSmoothQuaternion;
    private float prev_target_pitch;
    public float target_pitch; //X  felenuio dole
    private float prev_target_yaw;
    public float target_yaw; //Y
    private float head_yaw_speed;
    private float head_pitch_speed;
    private GameObject left_hand;
    private GameObject right_hand;
    /// <summary>
    /// Seeds the smoothing quaternion with the current head rotation, so a mode switch starts from
    /// where the head is rather than from a stale value.
    /// </summary>
    public bool EnableLookDirection { set { enableLookDirection = value; headSmoothQuaternion = head.transform.rotation; } }
    private float headSmoothFollowSpeed = 0.1f;
    private float head_yaw_time = 1f;
    private float head_pitch_time = 1f;
    private float idle_min = 2.0f;
    private float idle_max = 4.0f;
    private bool idle;
    private float idletimer;
    private float scale_modifier = 1f;
    /// <summary>
    /// The head collider shrinks inversely to the modifier: an original radius of 0.5 with a
    /// modifier of 2 gives 0.25. Walk speed reads the modifier only in OnEnable.
    /// </summary>
    public float ScaleModifier
    {
        get { return scale_modifier; }
        set
        {
            scale_modifier = value;
            if (head_collider)
                head_collider.radius = orig_collider_size / scale_modifier;
        }
    }
    /// <summary>
    /// The anim value indexes both anim_names and the generator's hand prefab lists, so those lists
    /// must follow character_anim order. Only clips from beckon through handexit, with _idle true,
    /// arm the idle timer. A nextanim of character_anim.num queues nothing.
    /// </summary>
    public void start_anim(character_anim anim, float ft = 0f, character_anim nextanim = character_anim.num, bool _idle = true)
    {

        int anim_index = (int)anim;
        this.anim.CrossFade(anim_names[anim_index], ft);
        idle = anim >= character_anim.beckon && anim <= character_anim.handexit && _idle;
        if (idle)
            idletimer = Random.Range(idle_min, idle_max);
        if (nextanim != character_anim.num)
            this.anim.CrossFadeQueued(anim_names[(int)nextanim], ft);
        if (left_hand)
            GameObject.Destroy(left_hand);
        if (right_hand)
            GameObject.Destroy(right_hand);

        CharacterGenerator cg = CharacterGenerator.instance;
        if (left_hand)
            GameObject.DestroyImmediate(left_hand);
        if (right_hand)
            GameObject.DestroyImmediate(right_hand);
        // Hand prefabs are picked per animation, so each clip has its own hand pose. Any gender
        // other than male uses the female lists.
        if (gender == character_gender.male)
        {
            left_hand = Object.Instantiate(cg.male_left_hand_list[anim_index]);
            right_hand = Object.Instantiate(cg.male_right_hand_list[anim_index]);
        }
        else
        {
            left_hand = Object.Instantiate(cg.female_left_hand_list[anim_index]);
            right_hand = Object.Instantiate(cg.female_right_hand_list[anim_index]);
        }
        // Parenting with worldPositionStays false keeps the prefab's local transform relative to
        // the hand node, and the position is then zeroed onto the node.
        left_hand.transform.SetParent(left_hand_node.transform, false);
        right_hand.transform.SetParent(right_hand_node.transform, false);

        left_hand.transform.localPosition = Vector3.zero;
        right_hand.transform.localPosition = Vector3.zero;

        Renderer r = left_hand.GetComponent<Renderer>();
        if (r)
        {
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            r.receiveShadows = false;
            // The renderer's current material is copied and the old instance destroyed right
            // after, so only the copy stays assigned.
            Material m = r.material;
            r.material = Object.Instantiate(r.material);
            if (m)
                Object.DestroyImmediate(m);

            // Hands are shaded with head_texture on both the emission and main maps.
            r.material.SetTexture("_EmissionMap", head_texture);
            r.material.SetTexture("_MainTex", head_texture);
        }
        r = right_hand.GetComponent<Renderer>();
        if (r)
        {
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            r.receiveShadows = false;
            Material m = r.material;
            r.material = Object.Instantiate(r.material);
            if (m)
                Object.DestroyImmediate(m);

            r.material.SetTexture("_EmissionMap", head_texture);
            r.material.SetTexture("_MainTex", head_texture);
        }
    }
    /// <summary>
    /// These lookups resolve the clip name through anim_names, so they only work after OnEnable has
    /// filled it.
    /// </summary>
    public float get_anim_length(character_anim an)
    {
        return anim[anim_names[(int)an]].length;
    }
    public void set_anim_once_played(character_anim an)
    {
        anim[anim_names[(int)an]].wrapMode = WrapMode.Once;
    }
    public void set_anim_speed(character_anim an, float sp)
    {
        anim[anim_names[(int)an]].speed = sp;
    }
    /// <summary>
    /// Clip names in Animation enumeration order, indexed by a character_anim value and filled in
    /// OnEnable.
    /// </summary>
    private List<string> anim_names = new List<string>();
    private float orig_collider_size = 1f;
    /// <summary>
    /// The order matters here. The Animation component is rebuilt before clips are added, and the
    /// collider's authored radius is stored before ScaleModifier can change it.
    /// </summary>
    void Awake()
    {
        clearAnimStateArray();
        fillAnimStateArray();

        if (head_collider)
            orig_collider_size = head_collider.radius;
    }
    private void fillAnimStateArray()
    {
        foreach (AnimationClip anim_clip in CharacterGenerator.instance.anim_clip_list)
            anim.AddClip(anim_clip, anim_clip.name);
    }
    /// <summary>
    /// Removes every existing clip by destroying the Animation component and adding a fresh one.
    /// Wrap mode, auto-play, physics and culling settings are copied over, so only the clip set
    /// changes.
    /// </summary>
    private void clearAnimStateArray()
    {
        Animation temp_anim = anim;
        GameObject node = temp_anim.gameObject;
        WrapMode cachedWrapMode = temp_anim.wrapMode;
        bool cachedPlayAutomatically = temp_anim.playAutomatically;
        bool cachedAnimatePhysics = temp_anim.animatePhysics;
        AnimationCullingType cachedCullingType = temp_anim.cullingType;
        Object.DestroyImmediate(temp_anim);
        Animation newAnim = (Animation)node.AddComponent(typeof(Animation));
        newAnim.wrapMode = cachedWrapMode;
        newAnim.playAutomatically = cachedPlayAutomatically;
        newAnim.animatePhysics = cachedAnimatePhysics;
        newAnim.cullingType = cachedCullingType;
        anim = newAnim;
    }
    /// <summary>
    /// Walk playback is divided by the visual scale: with walk_anim_speed 1, child_body_scale 0.8
    /// and modifier 1, a child walks at 1.25. The character then starts on beckon with no queued
    /// clip.
    /// </summary>
    void OnEnable()
    {
        foreach (AnimationState state in anim)
            anim_names.Add(state.clip.name);

        if (age == character_age.child)
            set_anim_speed(character_anim.walk, CharacterGenerator.instance.walk_anim_speed / (CharacterGenerator.instance.child_body_scale * scale_modifier));
        else
            set_anim_speed(character_anim.walk, CharacterGenerator.instance.walk_anim_speed / scale_modifier);

        start_anim(character_anim.beckon, ft: 0f, nextanim: character_anim.num);
    }

    /// <summary>
    /// While idle, the timer counts down by GameEngine.DT. When it expires, the character
    /// cross-fades over 0.2 s to a random clip from idle1 to idle4 and queues idle1 after it. The
    /// +1 is needed because integer Range excludes its upper bound. A new 2 to 4 s delay is then
    /// drawn.
    /// </summary>
    private void update_idle()
    {
        if (idle)
        {
            idletimer -= GameEngine.DT;
            if (idletimer <= 0f)
            {
                start_anim((character_anim)Random.Range((int)character_anim.idle1, (int)character_anim.idle4 + 1), 0.2f,
                           character_anim.idle1);
                idletimer = Random.Range(idle_min, idle_max);
            }
        }
    }
    void LateUpdate()
    {
        update_idle();

        CharacterGenerator cg = CharacterGenerator.instance;
        // Scales are reset from one every frame before the model is multiplied by scale_modifier,
        // so the modifier never compounds across frames.
        if (age == character_age.child)
        {
            if (head)
                head.transform.localScale = Vector3.one * cg.child_head_scale;
            if (model)
                model.transform.localScale = Vector3.one * cg.child_body_scale;
        }
        else
        {
            if (head)
                head.transform.localScale = Vector3.one;
            if (model)
                model.transform.localScale = Vector3.one;
        }
        if (model)
            model.transform.localScale *= scale_modifier;
        // Height is measured only while it is still zero, as the grab node's world height above
        // the root.
        if (height == 0)
        {
            height = grab_node.transform.position.y - transform.position.y;
        }

        if (!enableLookDirection)
        {
            // A new target sets a smoothing time proportional to the jump: a 90 degree change
            // gives 0.5 s, and 180 degrees gives 1 s.
            if (prev_target_pitch != target_pitch)
            {
                head_pitch_time = Mathf.Abs(prev_target_pitch - target_pitch) / 180f;
                prev_target_pitch = target_pitch;
            }
            if (prev_target_yaw != target_yaw)
            {
                head_yaw_time = Mathf.Abs(prev_target_yaw - target_yaw) / 180f;
                prev_target_yaw = target_yaw;
            }
            // Snaps to the target when it is already reached or the smoothing time is zero.
            // SmoothDampAngle handles wraparound across 360.
            if (head_pitch_time != 0 && head_pitch != target_pitch)
                head_pitch = Mathf.SmoothDampAngle(head_pitch, target_pitch, ref head_pitch_speed, head_pitch_time, Mathf.Infinity, GameEngine.DT);
            else
                head_pitch = target_pitch;

            if (head_yaw_time != 0 && head_yaw != target_yaw)
                head_yaw = Mathf.SmoothDampAngle(head_yaw, target_yaw, ref head_yaw_speed, head_yaw_time, Mathf.Infinity, GameEngine.DT);
            else
                head_yaw = target_yaw;


            // The offset is added to the animated local angles only when none of the four values
            // is NaN, so such a frame keeps the animated pose.
            if (float.IsNaN(head_pitch) || float.IsNaN(head_yaw) || float.IsNaN(head_yaw_speed) || float.IsNaN(head_pitch_speed))
            {
            }
            else
            {
                head.transform.localEulerAngles = head.transform.localEulerAngles + new Vector3(head_pitch, head_yaw, 0f);
            }

            // On each frame where time advances, the stored rotation moves 10% of the way toward
            // the posed head. Frames with zero DT leave it unchanged.
            if (GameEngine.DT != 0)
                headSmoothQuaternion = Quaternion.Lerp(headSmoothQuaternion, head.transform.rotation, headSmoothFollowSpeed);
        }
        else if (GameEngine.DT != 0)
        {
            headSmoothQuaternion = Quaternion.Lerp(headSmoothQuaternion, Quaternion.LookRotation(lookDirection), headSmoothFollowSpeed);
        }
        // In both modes the smoothed rotation replaces the head's final world rotation.
        head.transform.rotation = headSmoothQuaternion;
    }
}
