/*
 * Drives one character in the aid distribution minigame through a state machine. It waits and
 * advances along the queue spline, can be grabbed and dragged by the finger, walks a found path
 * back to the spot it occupies or to the exit, and finally leaves happy or walking out. Assigning
 * State runs setState, which starts the matching animation and prepares paths or timers; Update
 * then moves the character according to the current state. The hero tracks its needed and consumed
 * amounts per resource, its slot in the queue array and the one AidSpot it occupies, and it spawns
 * its own UI display.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AidDistributionHero : MonoBehaviour
{
  public AidHeroDisplay displayPrefab;
  /// <summary>
  /// Created in Start from displayPrefab and linked back to this hero; destroyed in OnDisable.
  /// </summary>
  private AidHeroDisplay displayObject;
  /// <summary>
  /// Parented to the character's batyu node. Start creates it in the recycle game, LateUpdate
  /// creates it in the other mode once the hero is satisfied, and destroy_batyu removes it.
  /// </summary>
  private GameObject batyu;
  public GameObject flyingIconPrefab;
  public enum eState
  {
    standinginqueue,
    walkinginqueue,
    grabbed,
    onspot,
    walkingback,
    exit,
    exithappy,
    exitwalkout,
  }
  /// <summary>
  /// Shared timing argument passed to every start_anim call in setState.
  /// </summary>
  public static float ft = 0.2f;
  public AidHeroDisplay DisplayObject
  {
    get { return displayObject; }
  }

  public void destroy_batyu()
  {
    if (batyu != null)
    {
      Destroy(batyu);
      batyu = null;
    }
  }
  public GameObject model = null;
  public MinigameCharacter mc;
  public GameObject shadow;
  public Vector3 GrabPos
  {
    get
    {
      return mc.grab_node.transform.position;
    }
  }
  private float turnSpeed = 360;
  /// <summary>
  /// One entry per resource index 0 to 3; AidHeroDisplay reads the same four indices through
  /// resourcetypes.
  /// </summary>
  private float[] NeededAmounts = new float[4];
  private float[] ConsumedAmounts = new float[4];
  public float[] neededAmounts { get { return NeededAmounts; } }
  public float[] consumedAmounts { get { return ConsumedAmounts; } }
  public bool Satisfied
  {
    get
    {
      // Example: with needs {1,0,2,0} and consumed {1,0,1,0}, this stays false until index 2
      // reaches 2.
      if (!Distributed || Nasty)
      {
        return false;
      }
      for (int i = 0; i < consumedAmounts.Length; i++)
      {
        if (consumedAmounts[i] < neededAmounts[i])
        {
          return false;
        }
      }
      return true;
    }
  }
  public bool Nasty
  {
    get
    {
      // The array starts all zero, so Nasty is also true before needs are written; callers pair it
      // with Distributed for that reason.
      return neededAmounts[0] + neededAmounts[1] + neededAmounts[2] + neededAmounts[3] == 0;
    }
  }
  private bool distributed;
  public bool Distributed
  {
    get { return distributed; }
    // Any assignment sets the flag to true regardless of the value, so registration cannot be
    // cleared.
    set { distributed = true; }
  }
  private Vector3 exitdir = Vector3.zero;
  public Vector3 ExitDir
  {
    set { exitdir = value; }
  }
  private void setState(eState oldstate, eState newstate)
  {
    // The new state is stored before the switch, so the nested State assignment in the exit case
    // overwrites it with exithappy or exitwalkout.
    _state = newstate;
    switch (newstate)
    {
      case eState.grabbed:
        mc.start_anim(character_anim.hang, ft, character_anim.num);
        break;
      case eState.onspot:
        if (actSpot && actSpot.Type == AidSpot.eType.consume)
        {
          mc.start_anim(character_anim.put, ft, character_anim.num);
        }
        else if (Distributed && Nasty)
        {
          mc.start_anim(character_anim.angry, ft, character_anim.num);
        }
        else
        {
          mc.start_anim(character_anim.idle1, ft, character_anim.num);
        }
        break;
      case eState.standinginqueue:
        mc.start_anim(character_anim.idle1, ft, character_anim.num);
        break;
      case eState.walkingback:
        // The path is planned once on entry. With no occupied spot the hero heads for the queue's
        // exit point, and Update destroys it on arrival.
        if (actSpot == null)
        {
          get_path(queue.exitSpot.position);
        }
        else
        {
          get_path(actSpot.transform.position);
        }
        mc.start_anim(character_anim.walk, ft, character_anim.num);
        break;
      case eState.walkinginqueue:
        mc.start_anim(character_anim.walk, ft, character_anim.num);
        break;
      case eState.exit:
        // exit never persists; it immediately resolves into one of the two leaving states.
        if (Satisfied)
        {
          State = eState.exithappy;
        }
        else
        {
          State = eState.exitwalkout;
        }
        break;
      case eState.exithappy:
        // Leaving releases the occupied spot so that another hero can take it.
        occupyslot(null);
        mc.start_anim(character_anim.beckon, ft, character_anim.num);
        // Beckoning lasts half the clip length before Update switches to walking out.
        exittimer = mc.get_anim_length(character_anim.beckon) / 2f;
        break;
      case eState.exitwalkout:
        occupyslot(null);
        mc.start_anim(character_anim.walk, ft, character_anim.num);
        exittimer = 1;
        break;
    }
  }
  /// <summary>
  /// Spawns a flying icon under the GUI root that uses the sprite of the game's reward element. It
  /// flies in screen space between that element and the hero's grab point, and the amount is added
  /// only in the icon's finish callback.
  /// </summary>
  public void throwReward(WRResource.Type reward_type, int reward_amount)
  {
    GameObject sample_icon = AidDistributionGame.instance.getRewardElement(reward_type).transform.FindChild("Icon").gameObject;
    Vector3 target_position = Camera.main.WorldToScreenPoint(GrabPos);
    Vector3 own_position = sample_icon.transform.position;
    Sprite icon_sprite = sample_icon.GetComponent<UnityEngine.UI.Image>().sprite;
    GameObject icon_object = GameObject.Instantiate(flyingIconPrefab, this.transform.position, this.transform.rotation);
    icon_object.transform.SetParent(AidDistributionGame.instance.getGuiRoot().transform);
    // Scale and rotation are reset after SetParent so that the icon matches the GUI root instead
    // of its world spawn transform.
    icon_object.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
    icon_object.transform.rotation = AidDistributionGame.instance.getGuiRoot().transform.rotation;
    icon_object.transform.FindChild("Icon").GetComponent<UnityEngine.UI.Image>().sprite = icon_sprite;
    icon_object.transform.FindChild("Text").GetComponent<UnityEngine.UI.Text>().text = reward_amount.ToString();
    icon_object.GetComponent<FlyingIcon>().onFinishDelegates += () =>
    {
      AidDistributionGame.instance.appendRewardValue(reward_type, reward_amount);
    };
    icon_object.GetComponent<FlyingIcon>().Fly(1f, 1000.0f, target_position, own_position);
  }
  eState _state;
  public eState State
  {
    get { return _state; }
    set
    {
      setState(_state, value);
    }
  }
  /// <summary>
  /// Slot in queue.HeroesInqueue. A hero moves to the next slot only when that entry is null, which
  /// keeps one hero per slot.
  /// </summary>
  int queueindex = 0;
  /// <summary>
  /// Parameter along the queue spline. It advances by walk speed and is capped at t_at(queueindex).
  /// </summary>
  float splineTime = 0;
  public AidQueue queue;
  public void set_start_pos()
  {
    this.transform.position = queue.Queue.get_pos(0);
  }
  void OnEnable()
  {
    // Any previous model is replaced by a freshly generated one. If generation fails the hero is
    // destroyed, because the rest of the code relies on mc.
    if (model)
    {
      Destroy(model);
    }
    string character_id = AidDistributionGame.instance.get_character_id();
    model = CharacterGenerator.instance.generate_character(character_id);
    if (model)
    {
      model.SetActive(true);
      model.transform.SetParent(this.transform, false);
      mc = model.GetComponent<MinigameCharacter>();
      mc.ScaleModifier = AidDistributionGame.instance.characterSizeMultiplier;
    }
    else
    {
      Destroy(this.gameObject);
    }
  }
  /// <summary>
  /// State is set last so that the standing animation runs on the model created in OnEnable.
  /// </summary>
  void Start()
  {
    if (!queue)
    {
      Destroy(this.gameObject);
      return;
    }
    for (int i = 0; i < consumedAmounts.Length; i++)
    {
      consumedAmounts[i] = 0;
    }
    actSpot = null;

    queueindex = 0;
    splineTime = 0;

    // Only the yaw of the spline's start tangent is used, which keeps the character upright.
    Vector3 tangent = queue.Queue.m_Spline.get_vel(0.0f).normalized;
    float phi = 0, theta = 0;
    MathUtil.Vector3ToEuler(tangent, ref theta, ref phi);
    Quaternion rotation = new Quaternion();
    rotation.eulerAngles = new Vector3(0.0f, phi * Mathf.Rad2Deg, 0.0f);
    transform.rotation = rotation;
    if (displayPrefab != null)
    {
      displayObject = Instantiate(displayPrefab);
      displayObject.transform.SetParent(AidDistributionGame.instance.InGameGUI.transform.GetChild(0),false);
      displayObject.transform.localScale = Vector3.one;
      displayObject.Hero = this;
    }


    // In the recycle game the hero arrives carrying the object.
    if (AidDistributionGame.instance.batyu_prefab != null && AidDistributionGame.instance.RecycleGame && mc != null && mc.batyu_node != null)
    {
      batyu = Instantiate(AidDistributionGame.instance.batyu_prefab);
      batyu.transform.SetParent(mc.batyu_node.transform, false);
    }

    State = eState.standinginqueue;
  }
  void OnDisable()
  {
    // Runs on destruction as well, so the game is always told the hero is gone and the display is
    // removed with it.
    AidDistributionGame.instance.heroExited(this);
    if (displayObject != null)
    {
      Destroy(displayObject.gameObject);
      displayObject = null;
    }
  }
  private List<Vector3> path;
  public List<Vector3> Path
  {
    set
    {
      path = value;
    }
  }
  /// <summary>
  /// Set to -1 when there is no path and to 1 after a path is found, so the first target is the
  /// second path point.
  /// </summary>
  int pathIndex = -1;
  public int PathIndex
  {
    set
    {
      pathIndex = value;
    }
  }
  float exittimer = 0;
  void Update()
  {
    float dt = GameEngine.DT;
    float walk_speed = CharacterGenerator.instance.walk_speed;
    switch (State)
    {
      case eState.standinginqueue:
        if (queueindex < queue.MaxQueueIndex)
        {
          // The next slot is claimed and the old one freed in the same step.
          if (queue.HeroesInqueue[queueindex + 1] == null)
          {
            queue.HeroesInqueue[queueindex + 1] = this;
            queue.HeroesInqueue[queueindex] = null;
            queueindex++;
            State = eState.walkinginqueue;
          }
        }
        else
        {
          // At MaxQueueIndex the hero waits for the shared queue spot instead of another array
          // slot. Taking that spot frees its array entry and sends it walking to the spot.
          AidQueueSpot spot = queue.queuespot;
          if (spot.Occupier == null)
          {
            occupyslot(spot);
            State = eState.walkingback;
            queue.HeroesInqueue[queueindex] = null;
          }
        }
        break;
      case eState.exithappy:
        exittimer -= GameEngine.DT;
        float phi = 0, theta = 0;
        MathUtil.Vector3ToEuler(Vector3.back, ref theta, ref phi);
        turnto(phi * Mathf.Rad2Deg);
        if (exittimer <= 0)
        {
          State = eState.exitwalkout;
        }
        break;
      case eState.exitwalkout:
        exittimer -= GameEngine.DT;
        transform.position += dt * walk_speed * exitdir;
        phi = 0; theta = 0;
        MathUtil.Vector3ToEuler(exitdir, ref theta, ref phi);
        turnto(phi * Mathf.Rad2Deg);
        if (exittimer <= 0)
        {
          Destroy(this.gameObject);
        }
        break;
      case eState.walkinginqueue:
        // While walking, the hero keeps claiming free slots ahead, so it can pass several empty
        // slots without stopping.
        if (queueindex < queue.MaxQueueIndex && queue.HeroesInqueue[queueindex + 1] == null)
        {
          queue.HeroesInqueue[queueindex + 1] = this;
          queue.HeroesInqueue[queueindex] = null;
          queueindex++;
        }
        splineTime += dt * walk_speed;
        // Example: at index 2 the hero stops once splineTime reaches t_at(2), then returns to
        // standing so it can check the next slot.
        float max_splineTime = queue.Queue.m_Spline.t_at(queueindex);
        if (splineTime >= max_splineTime)
        {
          splineTime = max_splineTime;
          State = eState.standinginqueue;
        }
        this.transform.position = queue.Queue.get_pos(splineTime);
        Vector3 tangent = queue.Queue.m_Spline.get_vel(splineTime).normalized;
        phi = 0; theta = 0;
        MathUtil.Vector3ToEuler(tangent, ref theta, ref phi);
        transform.eulerAngles = new Vector3(0.0f, phi * Mathf.Rad2Deg, 0.0f);
        break;
      case eState.walkingback:
        Vector3 targetpos = Vector3.zero;
        if (path != null)
        {
          targetpos = path[pathIndex];
          float dist;
          // If the final point can be reached in a straight line without crossing either collider
          // type, the remaining waypoints are dropped and the hero heads straight there.
          if (RectCollider.segmentIntersection(RectCollider.ColliderType.Excluder, transform.position, path[path.Count - 1], out dist) == null && RectCollider.segmentIntersection(RectCollider.ColliderType.PathFind, transform.position, path[path.Count - 1], out dist) == null)
          {
            targetpos = path[path.Count - 1];
            path = null;
          }
        }
        else if (actSpot != null)
        {
          targetpos = actSpot.transform.position;
        }
        else
        {
          targetpos = queue.exitSpot.position;
        }
        Vector3 dif = targetpos - transform.position;
        float dist2 = dif.magnitude;
        // Arrival means the remaining distance is shorter than one frame's step, which avoids
        // overshooting. The hero then takes the next waypoint or, at the last one, snaps onto the
        // target.
        if (dist2 < walk_speed * dt)
        {
          if (path != null && pathIndex < path.Count - 1)
          {
            pathIndex++;
          }
          else
          {
            path = null;
            this.transform.position = targetpos;
            if (actSpot == null)
            {
              Destroy(this.gameObject);
              return;
            }
            State = eState.onspot;
          }
        }
        else
        {
          dif.Normalize();
          this.transform.position += dt * walk_speed * dif;
          phi = 0; theta = 0;
          MathUtil.Vector3ToEuler(dif, ref theta, ref phi);
          turnto(phi * Mathf.Rad2Deg);
        }
        break;
      case eState.onspot:
        // On a spot the hero turns to match the spot's yaw.
        float target = actSpot.transform.eulerAngles.y;
        turnto(target);
        break;
    }
  }

  /// <summary>
  /// Written while the hero is grabbed, fed to moveHip in LateUpdate and then zeroed, so the hip
  /// sway only reacts to the current frame's drag.
  /// </summary>
  private Vector3 moveVec = Vector3.zero;
  public Vector3 MoveVec
  {
    set { moveVec = value; }
  }
  void LateUpdate()
  {
    var ads = AidDistributionGame.instance;
    if (!ads.RecycleGame)
    {
      if (batyu == null && Satisfied && ads.batyu_prefab != null && mc.batyu_node != null)
      {
        batyu = Instantiate(ads.batyu_prefab);
        batyu.transform.SetParent(mc.batyu_node.transform, false);
      }
    }
    else
    {
      if (Satisfied && batyu != null)
      {
        Destroy(batyu);
        batyu = null;
      }
    }
    // An open dialog forces the grabbed hero to be released.
    if (GameEngine.instance._isDialogActive)
    {
      ads.releaseHero(true);
    }
    if (this == ads.GrabbedHero)
    {
      if (shadow != null)
      {
        shadow.SetActive(true);
        shadow.transform.position = ads.FingerPos;
        shadow.transform.rotation = Camera.main.transform.rotation;
        shadow.transform.position = shadow.transform.position - shadow.transform.forward;
        shadow.transform.localScale = Vector3.one;
      }

      Vector3 posl = ads.GrabbedHero.mc.wrist_left.transform.position;
      Vector3 posr = ads.GrabbedHero.mc.wrist_right.transform.position;
      // Measures the offset from the midpoint of the wrists to the finger, flattened to the ground
      // plane, so that the hands follow the finger. FollowRate controls how much of this offset is
      // applied each frame.
      Vector3 diff = ads.FingerPos - (0.5f * (posl + posr));
      diff.y = 0;
      ads.GrabbedHero.transform.position = ads.GrabbedHero.transform.position + diff * ads.FollowRate;
      // Overlapping an excluder pushes the hero out and drops FollowRate to 0.1. If the finger
      // gets further than maxPullDistance away, the hero is released.
      if (RectCollider.checkPos(RectCollider.ColliderType.Excluder, ads.GrabbedHero.transform.position, ads.characterRadius))
      {
        ads.GrabbedHero.transform.position += RectCollider.PenetrationVector;
        ads.FollowRate = 0.1f;
        ads.GrabbedHero.MoveVec = diff;
        if (diff.magnitude > ads.maxPullDistance)
        {
          ads.releaseHero(true);
        }
      }
      else
      {
        // Away from obstacles, FollowRate grows back by followRateIncSpeed per second, up to 1.
        ads.FollowRate += GameEngine.DT * ads.followRateIncSpeed;
        if (ads.FollowRate > 1)
        {
          ads.FollowRate = 1;
        }
        ads.GrabbedHero.MoveVec = diff;
      }
    }
    else if (shadow != null)
    {
      shadow.SetActive(false);
    }
    moveHip(moveVec);
    moveVec = Vector3.zero;
  }
  /// <summary>
  /// Turns yaw toward the target by at most turnSpeed degrees per second, taking the shorter way.
  /// Example: from 350 to 10, the difference of -340 wraps to +20.
  /// </summary>
  private void turnto(float target)
  {
    float phi = transform.eulerAngles.y;
    float diff = target - phi;
    if (diff > 180)
      diff -= 360;
    if (diff < -180)
      diff += 360;
    float maxmove = turnSpeed * GameEngine.DT;
    if (Mathf.Abs(diff) < maxmove)
    {
      phi = target;
    }
    else
    {
      phi += maxmove * Mathf.Sign(diff);
    }
    transform.eulerAngles = new Vector3(0.0f, phi, 0.0f);
  }
  public bool onGrab()
  {
    // Returns false during the start cutscene, while the hero is queueing or leaving, and, in the
    // recycle game, when it has no spot or stands on a garbage spot.
    if (Minigame.instance.start_cutscene && Minigame.instance.start_cutscene.activeInHierarchy)
    {
      return false;
    }
    var ads = AidDistributionGame.instance;
    if (State == eState.standinginqueue || State == eState.walkinginqueue || State == eState.exit || State == eState.exithappy || State == eState.exitwalkout)
    {
      return false;
    }
    if (ads.RecycleGame)
    {
      if (actSpot == null || (State == eState.onspot && actSpot.Type == AidSpot.eType.garbage))
      {
        return false;
      }
    }
    if (actSpot != null)
    {
      // Grabbing from the queue spot frees it. In the recycle game the hero instead occupies a
      // newly generated garbage slot.
      if (actSpot is AidQueueSpot)
      {
        if (ads.RecycleGame)
        {
          var garbageSlot = AidDistributionGame.instance.generate_garbage_slot();
          occupyslot(garbageSlot);
        }
        else
        {
          occupyslot(null);
        }
      }
    }
    State = eState.grabbed;
    return true;
  }
  private void get_path(Vector3 targetpos)
  {
    path = AidDistributionGame.instance.PathFinder.find_path(this.transform.position, targetpos);
    if (path == null)
    {
      pathIndex = -1;
    }
    else
    {
      pathIndex = 1;
    }
  }
  public void onRelease(AidSpot spot)
  {
    // Dropping sends the hero walking back through setState's path planning.
    State = eState.walkingback;
    DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AidGame/Dropped");
  }
  private AidSpot actSpot = null;
  public AidSpot ActSlot
  {
    get { return actSpot; }
  }
  /// <summary>
  /// Keeps the link between spot and occupier two-sided: the old spot is cleared before the new one
  /// is set, and null only releases.
  /// </summary>
  public void occupyslot(AidSpot spot)
  {
    if (actSpot != null)
    {
      actSpot.Occupier = null;
    }
    actSpot = spot;
    if (actSpot != null)
    {
      actSpot.Occupier = this;
    }
  }
  public float hipAddMul = 1f;
  public float hipAddDamp = 0.99f;
  public float angleMax = 50;
  float hipXAdd = 0;
  float hipZAdd = 0;
  float actXMax, actZMax;

  /// <summary>
  /// Accumulates drag movement into a damped sway. X drives a negated tilt around world forward and
  /// Z a tilt around world right; each is clamped to plus or minus angleMax degrees and added to
  /// the hip's world rotation.
  /// </summary>
  public void moveHip(Vector3 diff)
  {
    if (mc.hip == null)
    {
      return;
    }
    hipXAdd -= diff.x * hipAddMul;
    hipZAdd += diff.z * hipAddMul;
    hipXAdd *= Mathf.Min(0.0166666675f * hipAddDamp, 1);
    hipZAdd *= Mathf.Min(0.0166666675f * hipAddDamp, 1);
    if (Mathf.Abs(hipXAdd) > actXMax)
    {
      actXMax = Mathf.Abs(hipXAdd);
    }
    if (Mathf.Abs(hipZAdd) > actZMax)
    {
      actZMax = Mathf.Abs(hipZAdd);
    }
    hipXAdd = Mathf.Clamp(hipXAdd, -angleMax, angleMax);
    hipZAdd = Mathf.Clamp(hipZAdd, -angleMax, angleMax);
    mc.hip.transform.Rotate(Vector3.forward * hipXAdd + Vector3.right * hipZAdd, Space.World);
  }
}
