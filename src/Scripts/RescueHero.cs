/*
 * Drives one rescuable character through a state machine. It walks to its slot and waits there,
 * and the player can grab and drag it. On release it settles on a normal slot, leaves through an
 * exit slot with a flying reward, or falls and spawns a savior. Update moves it according to its
 * state. LateUpdate follows the grab position, applies hip sway from MoveVec, orients the body and
 * records the wrist midpoint that the next frame's drag uses. Slot ownership goes through
 * occupyslot, which keeps each RescueSlot's Occupier pointing back at its hero.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using UnityEngine.UI;

public class RescueHero : MinigameHero {
    public GameObject flyingIconPrefab;
    public float gravity = 5.0f;
    public float falltime = 1.0f;

    /// <summary>
    /// Midpoint of both wrists from the last LateUpdate. grab_hero measures the pull from here, so
    /// dragging uses the previous frame's wrist positions.
    /// </summary>
    private Vector3 wristpos;
    private float head_pitch_timer;
    /// <summary>
    /// Grows by gravity every frame in the fallen state, so the drop accelerates.
    /// </summary>
    private float fallspeed;
    private SpeechBubble_v2 exit_bubble;
    /// <summary>
    /// Counts down the beckon animation while exiting, and counts up the time spent falling while
    /// fallen.
    /// </summary>
    private float exittimer;
    private RescueSlot actSlot;
    private CharacterData chardata;
    private Vector3 target_pos;
    private float heading;
    public float holding_sound_timer;
    /// <summary>
    /// Stays true until the hero first leaves onspot or shows its entry bubble. The entry bubble
    /// and the cutscene dialog hook run only while it is true.
    /// </summary>
    private bool firstspot = true;
    private eState _state = eState.invalid;
    private Vector3 moveVec = Vector3.zero;
    /// <summary>
    /// In the rescued state it drops by upvecblendspeed per second, so at 2.0 the blend takes half
    /// a second.
    /// </summary>
    private float rescuedtimer = 1.0f; // 1 means maximum in hip up, 0 means zero adjustment
    private float upvecblendspeed = 2.0f;

    private static readonly string[] gender_string = { "Female", "Male" };
    private static readonly string[] age_string = { "Child", "Adult" };
    private static int type_counter = 0;

    /// <summary>
    /// True once the hero stands on an exit slot, or when it has no slot and is walking away.
    /// </summary>
    public bool exited
    {
        get
        {
            return (actSlot && actSlot.exitslot) || (!actSlot && _state == eState.walking);
        }
    }

    /// <summary>
    /// Cross-fade time passed to every start_anim call.
    /// </summary>
    private const float ft = 0.2f;

    /// <summary>
    /// While onspot, target_pitch flips between -70 and 0 every 2 to 3 seconds, because -70 - (-70)
    /// = 0 and -70 - 0 = -70. While grabbed or on an exit slot it is held at -70, and otherwise it
    /// is 0.
    /// </summary>
    private void update_head_pitch()
    {
        if (_state == eState.grabbed || (actSlot != null && actSlot.exitslot))
        {
            mc.target_pitch = -70;
        }
        else if (_state == eState.onspot)
        {
            head_pitch_timer -= GameEngine.DT;
            if (head_pitch_timer <= 0)
            {
                head_pitch_timer = Random.Range(2.0f, 3.0f);
                mc.target_pitch = -70 - mc.target_pitch;
            }
        }
        else
        {
            mc.target_pitch = 0;
        }
    }

    /// <summary>
    /// Frees the previous slot before claiming the new one, so no stale slot keeps pointing at this
    /// hero. Passing null only frees the current slot.
    /// </summary>
    public void occupyslot(RescueSlot spot)
    {
        if (ActSlot != null)
        {
            ActSlot.Occupier = null;
        }
        actSlot = spot;
        if (ActSlot != null)
        {
            ActSlot.Occupier = this;
        }
    }

    /// <summary>
    /// Appends gender and age to a sound name. For example, "RescueGame/Grab" with gender index 1
    /// and age index 0 becomes "RescueGame/Grab_Male_Child". The enums must convert to 0 or 1.
    /// </summary>
    private string adjs(string s)
    {
        return s + "_" + gender_string[(int)mc.gender] + "_" + age_string[(int)mc.age];
    }

    private void throwReward()
    {
        // Relies on Pillar and WRResource.Type sharing numeric values. A zero amount shows no icon
        // and changes no bar.
        WRResource.Type reward_type = (WRResource.Type)(int)CD.pillar;
        int reward_amount = CD.reward_amount;
        if (reward_amount == 0)
        {
            return;
        }

        var element = AidBDistributionGame.getRewardElement(reward_type);
        // The icon starts at the head's screen position and flies to the matching reward element
        // in the UI.
        var source_pos = Camera.main.WorldToScreenPoint(mc.head.transform.position);
        var target_pos = element.transform.position;
        var target_image = element.GetComponent<Image>().sprite;

        // The icon is re-parented under the in-game GUI with unit scale and the GUI's rotation, so
        // it is drawn in canvas space.
        GameObject newIcon = Instantiate(flyingIconPrefab, transform.position, transform.rotation);
        newIcon.transform.parent = RescueGame.instance.IngameGUI.transform;
        newIcon.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        newIcon.transform.rotation = RescueGame.instance.IngameGUI.transform.rotation;

        newIcon.transform.FindChild("Icon").GetComponent<Image>().sprite = target_image;
        newIcon.transform.FindChild("Text").GetComponent<Text>().text = reward_amount.ToString();

        // The bar changes only when the flight finishes. The lambda captures the type and amount.
        newIcon.GetComponent<FlyingIcon>().onFinishDelegates += () =>
        {
            RescueGame.instance.bar_GUI.change_bar_value(reward_type, reward_amount);
        };

        var fi = newIcon.GetComponent<FlyingIcon>();
        fi.Fly(0.5f, 100.0f, source_pos, target_pos);
    }
    /// <summary>
    /// invalid is the value held until Start first sets walking.
    /// </summary>
    public enum eState
    {
        walking,
        grabbed,
        onspot,
        exit,
        fallen,
        rescued,
        invalid

    }

    /// <summary>
    /// The onspot check reads the state being left, so any transition out of onspot ends the
    /// first-spot behaviour, including onspot to onspot.
    /// </summary>
    private void setState(eState oldstate, eState newstate)
    {
        RescueGame game = RescueGame.instance;

        if (_state == eState.onspot)
        {
            firstspot = false;
        }

        _state = newstate;
        switch (newstate)
        {
            // Grabbing frees the slot, so actSlot is empty during the drag unless another call
            // assigns one before onRelease.
            case eState.grabbed:
                mc.start_anim(character_anim.hang, ft, character_anim.num, true);
                occupyslot(null);
                break;
            case eState.onspot:
                mc.start_anim(character_anim.idle1, ft, character_anim.num, true);
                break;
            // exittimer is reset so that Update counts fall time from zero. A lost soul is counted
            // only when the level's life setting is above zero.
            case eState.fallen:
                MasterAudio.PlaySoundAndForget(adjs("RescueGame/Falling"));
                mc.start_anim(character_anim.fall, ft, character_anim.num, true);
                exittimer = 0;
                if (game._act_level_data.life > 0)
                {
                    RescueGame.instance.lost_soul_count++;
                }
                // The fall-in animators are optional, and a missing one is skipped.
                if (RescueGame.instance.newLostSoulFallIn)
                    RescueGame.instance.newLostSoulFallIn.SetTrigger("Fall");
                break;
            case eState.rescued:
                mc.start_anim(character_anim.hang, ft, character_anim.num, true);
                break;
            case eState.walking:
                mc.start_anim(character_anim.walk, ft, character_anim.num, true);
                break;
            // The reward and the saved count happen on entering exit. exittimer lasts one beckon
            // animation before Update starts the walk away.
            case eState.exit:
                throwReward();
                mc.start_anim(character_anim.beckon, ft, character_anim.num, true);
                exittimer = mc.get_anim_length(character_anim.beckon);
                RescueGame.instance.saved_soul_count++;
                if (RescueGame.instance.newSavedSoulFallIn)
                    RescueGame.instance.newSavedSoulFallIn.SetTrigger("Fall");
                // The exit bubble is also stored as the game's EntryBubble, which keeps onspot
                // heroes from showing entry bubbles until it is gone.
                if (actSlot != null && actSlot.exitslot && !string.IsNullOrEmpty(chardata.exit_text))
                {
                    // show exit text bubble
                    SpeechBubble_v2.Descriptor sbd = new SpeechBubble_v2.Descriptor();
                    sbd.followObject = mc.head;
                    sbd.timeout = game.global_data.entry_bubble_time;
                    sbd.fade_out_time = game.global_data.entry_bubble_fadeout_time;
                    sbd.autoAngle = true;
                    game.EntryBubble = SpeechBubble_v2.create(sbd, chardata.exit_text, RescueGame.instance.IngameGUI.gameObject);
                    game.ExitBubble = game.EntryBubble;
                    exit_bubble = game.EntryBubble;
                }
                break;
        }
    }

    /// <summary>
    /// Setting State always runs setState, even when the value is unchanged, and that restarts the
    /// state's animation.
    /// </summary>
    public eState State
    {
        get
        {
            return _state;
        }
        set
        {
            setState(_state, value);
        }
    }

    public RescueSlot ActSlot
    {
        get
        {
            return actSlot;
        }
    }

    public Vector3 MoveVec
    {
        set
        {
            moveVec = value;
        }
    }

    public CharacterData CD
    {
        get
        {
            return chardata;
        }
    }

    /// <summary>
    /// Takes the next character data from the game. The first hero for that data builds the model
    /// from actor_name and caches it in CharacterData.model, and later heroes reuse it.
    /// </summary>
    public void OnEnable()
    {
        chardata = RescueGame.instance.get_next_chardata();

        if (chardata.model)
        {
            init_character(chardata.model);
        }
        else
        {
            chardata.model = init_character(chardata.actor_name);
        }
    }

    /// <summary>
    /// Unregisters from the game and kills any exit bubble. While the game object is active, the
    /// model is parked inactive under Minigame.instance for reuse. The reference is dropped either
    /// way.
    /// </summary>
    private void OnDisable()
    {
        RescueGame game = RescueGame.instance;
        game.RemoveHero(this);
        if (exit_bubble != null)
        {
            exit_bubble.Kill();
        }
        if (model && game.gameObject.activeSelf)
        {
            model.transform.SetParent(Minigame.instance.transform, false);
            model.SetActive(false);
        }
        model = null;
    }
    void Start()
    {
        // Starting in walking sends the hero toward the slot the spawner assigned right after
        // Instantiate, before Start runs.
        State = eState.walking;
        type_counter = (type_counter + 1) % 4;
        head_pitch_timer = Random.Range(2.0f, 3.0f);
    }

    public Vector3 TargetPos
    {
        set
        {
            target_pos = value;
        }
    }

    void Update()
    {
        float dt = GameEngine.DT;
        // Walking speed in units per second.
        float speed = 6.0f;
        RescueGame game;
        switch (State)
        {
            case eState.exit:
                // Faces world back while beckoning. When the animation ends, the hero targets a
                // point exitwalkdistance along the slot's right, frees the slot and walks off.
                // Walking with no slot destroys it on arrival.
                exittimer -= GameEngine.DT;
                // turnto velocity
                float backPitch = 0, backYaw = 0;
                MathUtil.Vector3ToEuler(Vector3.back, ref backPitch, ref backYaw);
                heading = turnto(heading, backYaw * Mathf.Rad2Deg);
                if (exittimer <= 0)
                {
                    TargetPos = actSlot.transform.position + RescueGame.instance.layout_data.exitwalkdistance * actSlot.transform.right;
                    occupyslot(null);
                    State = eState.walking;
                }
                break;
            case eState.fallen:
                game = RescueGame.instance;
                float oldtimer = exittimer;
                exittimer += GameEngine.DT;
                // Fires once, on the frame the timer crosses falltime. For example, with falltime
                // 1.0 and frames at 0.98 and 1.01, it fires at 1.01 only. It lowers act_life when
                // life is above zero and spawns a savior aimed at this hero.
                if (oldtimer < falltime && exittimer >= falltime)
                {
                    if (game._act_level_data.life > 0)
                    {
                        game._act_level_data.act_life--;
                    }
                    RescueSavior savior = Instantiate(RescueGame.instance.savior_prefab);
                    savior.transform.SetParent(RescueGame.instance.transform, true);
                    savior.HeroToRescue = this;
                }
                // Gravity step: speed grows by gravity times dt, and height drops by speed times
                // dt.
                fallspeed += GameEngine.DT * gravity;
                Vector3 pos = transform.position;
                pos.y -= GameEngine.DT * fallspeed;
                transform.position = pos;
                break;
            case eState.rescued:
                break;
            case eState.grabbed:
                break;
            case eState.onspot:
                game = RescueGame.instance;
                if (ActSlot)
                {
                    // Stays pinned to the slot every frame and turns toward the slot's yaw.
                    transform.position = actSlot.transform.position;
                    heading = turnto(heading, actSlot.transform.eulerAngles.y);
                }
                if (firstspot)
                {
                    // During the start cutscene, the first hero to reach a spot becomes the dialog
                    // hero instead of showing a bubble.
                    if (Minigame.instance.start_cutscene_running)
                    {
                        if (Minigame.instance.dialog_hero == null)
                        {
                            Minigame.instance.dialog_hero = mc;
                        }
                    }
                    else
                    {
                        // Only one entry bubble at a time: none may exist, no hero may be grabbed
                        // and the exit bubble delay must be over. Until then firstspot stays true,
                        // so the check retries the next frame.
                        if (game.EntryBubble == null && !game.GrabbedHero && !string.IsNullOrEmpty(chardata.entry_text) && game.ExitBubbleDelay <= 0.0f)
                        {
                            firstspot = false;
                            SpeechBubble_v2.Descriptor sbd = new SpeechBubble_v2.Descriptor();
                            sbd.followObject = mc.head;
                            sbd.timeout = game.global_data.entry_bubble_time;
                            sbd.fade_out_time = game.global_data.entry_bubble_fadeout_time;
                            sbd.autoAngle = true;
                            game.EntryBubble = SpeechBubble_v2.create(sbd, chardata.entry_text, RescueGame.instance.IngameGUI.gameObject);
                        }
                        // A hero that was the cutscene's dialog hero restarts its idle animation
                        // once after the cutscene.
                        if (Minigame.instance.dialog_hero == mc)
                        {
                            firstspot = false;
                            mc.start_anim(character_anim.idle1, ft, character_anim.num, true);
                        }
                    }
                }
                break;
            case eState.walking:
                Vector3 targetpos = Vector3.zero;
                if (ActSlot != null)
                {
                    targetpos = ActSlot.transform.position;
                }
                else
                {
                    targetpos = target_pos;
                }

                Vector3 delta = targetpos - transform.position;
                float delta_mag = delta.magnitude;
                // Snaps when the remaining distance is below one frame's step. For example, dt
                // 0.02 gives a 0.12 step, so a target 0.1 away is reached without overshoot.
                if (delta_mag < speed * dt)
                {
                    transform.position = targetpos;
                    // With no slot the hero has reached its exit point, so it is destroyed
                    // together with its exit bubble.
                    if (actSlot == null)
                    {
                        Destroy(gameObject);
                        if (exit_bubble)
                        {
                            Destroy(exit_bubble.gameObject);
                        }
                        break;
                    }
                    State = eState.onspot;
                }
                else
                {
                    // Moves at constant speed and turns the heading toward the direction of
                    // travel.
                    delta.Normalize();
                    transform.position = transform.position + dt * speed * delta;
                    //turnto velocity
                    float pitch = 0, yaw = 0;
                    MathUtil.Vector3ToEuler(delta, ref pitch, ref yaw);
                    heading = turnto(heading, yaw * Mathf.Rad2Deg);
                }
                break;
        }
    }

    /// <summary>
    /// Called each LateUpdate for the grabbed hero. It moves the hero a FollowRate fraction of the
    /// way so the wrist midpoint approaches targetpos, horizontally only unless rescued. On hitting
    /// an Excluder collider, it pushes the hero out and drops FollowRate to 0.1. It releases the
    /// hero if the pull exceeds maxPullDistance times the collider's tolerance. Free movement ramps
    /// FollowRate back toward 1 at followRateIncSpeed per second.
    /// </summary>
    public void grab_hero(Vector3 targetpos, bool rescued = false, float swingmul = 1.0f)
    {

        RescueGame game = RescueGame.instance;
        if (!rescued)
        {
            // The shadow marks the grab position, scaled by shadow_scale and facing the camera.
            if (shadow != null)
            {
                shadow.SetActive(true);
                shadow.transform.position = game.grabpos;
                shadow.transform.localScale = Vector3.one * game.shadow_scale;
                shadow.transform.rotation = Camera.main.transform.rotation;
            }
        }

        // Repeats the don't-drop sound at random intervals drawn from the global holding range.
        holding_sound_timer -= GameEngine.DT;
        if (holding_sound_timer <= 0)
        {
            var gv = RescueGame.instance.global_data;
            MasterAudio.PlaySoundAndForget(adjs("RescueGame/DontDropMe"));

            holding_sound_timer = Random.Range(gv.holding_sound_repeat_min, gv.holding_sound_repeat_max);
        }

        Vector3 fromwrist = wristpos;
        Vector3 newpos_delta = targetpos - fromwrist;
        if (!rescued)
        {
            newpos_delta.y = 0;
        }

        // Example: with the wrist 2 units from the target and FollowRate 0.5, the hero moves 1
        // unit this frame.
        transform.position = transform.position + newpos_delta * game.FollowRate;
        RectCollider collider = rescued ? null : RectCollider.checkPos(RectCollider.ColliderType.Excluder, transform.position, game.characterRadius);
        if (collider)
        {
            transform.position += RectCollider.PenetrationVector;
            game.FollowRate = 0.1f;
            MoveVec = newpos_delta;
            if (newpos_delta.magnitude > game.maxPullDistance * collider.tolerance_multiplier)
            {
                game.releaseHero(false);
            }
        }
        else
        {
            game.FollowRate += GameEngine.DT * game.followRateIncSpeed;
            if (game.FollowRate > 1.0f)
            {
                game.FollowRate = 1.0f;
            }
            // moveHip consumes MoveVec in LateUpdate, so swingmul scales the hip swing.
            MoveVec = newpos_delta * swingmul;
        }
    }
    /// <summary>
    /// Runs after every Update, so the grab, the hip sway and the orientation use this frame's
    /// positions.
    /// </summary>
    void LateUpdate()
    {
        update_head_pitch();

        RescueGame game = RescueGame.instance;
        if (this == game.GrabbedHero)
        {
            grab_hero(game.grabpos, false);
        }
        else
        {
            if (shadow != null)
            {
                shadow.SetActive(false);
            }
        }
        // MoveVec is cleared after use, so the sway comes only from this frame's grab.
        moveHip(moveVec);
        moveVec = Vector3.zero;

        // The body's up axis points at the camera. While rescued it blends toward world up as
        // rescuedtimer falls. For example, at 0.25 it is three quarters of the way to straight up,
        // and after that it stays fully up.
        Vector3 p = (Camera.main.transform.position - transform.position).normalized;
        if (_state == eState.rescued || _state == eState.rescued)
        {
            if (rescuedtimer > 0)
            {
                rescuedtimer -= upvecblendspeed * GameEngine.DT;
                if (rescuedtimer <= 0)
                {
                    rescuedtimer = 0;
                }
                p += (1.0f - rescuedtimer) * (Vector3.up - p);
                p.Normalize();
            }
            else
            {
                p = Vector3.up;
            }
        }
        transform.up = p;

        // Heading is applied to the first child as yaw, separately from the camera-facing up axis.
        transform.GetChild(0).localEulerAngles = new Vector3(0, heading, 0);

        Vector3 l = mc.wrist_left.transform.position;
        Vector3 r = mc.wrist_right.transform.position;

        // Stored for the next frame's grab_hero.
        wristpos = 0.5f * (l + r);
    }

    // return false when can't grab hero
    public bool onGrab()
    {
        // Refused while the start cutscene object is active, while the UI is blocked, and while
        // walking, exiting or falling. A successful grab restarts the holding sound timer.
        RescueGame game = RescueGame.instance;
        if (Minigame.instance.start_cutscene && Minigame.instance.start_cutscene.activeInHierarchy
            || game.blockUI)
        {
            return false;
        }
        if (State == eState.walking || State == eState.exit || State == eState.fallen)
        {
            return false;
        }
        State = eState.grabbed;
        MasterAudio.PlaySoundAndForget(adjs("RescueGame/Grab"));

        var gv = RescueGame.instance.global_data;
        holding_sound_timer = Random.Range(gv.holding_sound_repeat_min, gv.holding_sound_repeat_max);

        return true;
    }

    /// <summary>
    /// Plays the exit or dropped sound for the current slot. When that slot is the one given, the
    /// hero goes onspot or exit. No slot or a different slot makes the hero fall.
    /// </summary>
    public void onRelease(RescueSlot spot)
    {
        // play sound depends on slot
        if (actSlot != null)
        {
            if (actSlot.exitslot)
            {
                MasterAudio.PlaySoundAndForget(adjs("RescueGame/Exit"));
            }
            else
            {
                MasterAudio.PlaySoundAndForget(adjs("RescueGame/Dropped"));
            }
        }


        // change state
        if (actSlot != null && actSlot == spot)
        {
            if (!ActSlot.exitslot)
            {
                State = eState.onspot;
            }
            else
            {
                State = eState.exit;
            }
        }
        else
        {
            State = eState.fallen;
        }
    }
}
