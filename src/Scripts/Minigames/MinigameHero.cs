/*
 * Base class for minigame heroes. It swaps a generated or given character model in under its first
 * child and caches that model's MinigameCharacter. It tilts the hip from movement and turns toward
 * a heading at a fixed angular speed. Subclasses override Arrived and on_arrive to react when they
 * reach a slot.
 */
using UnityEngine;

public class MinigameHero : MonoBehaviour
{
    protected GameObject model;
    public MinigameCharacter mc;
    public float hipAddMul = 1f;
    public float hipAddDamp = 0.99f;
    public float angleMax = 50f;
    private float hipXAdd = 0f;
    private float hipZAdd = 0f;
    protected float turnSpeed = 360f; //fokszam/masodperc
    public GameObject shadow;
    /// <summary>
    /// Movement feeds a tilt that is scaled on each call by min(hipAddDamp/60, 1) and clamped to
    /// plus or minus angleMax. With diff.x 1, multiplier 1 and damping 0.99, the X tilt is about
    /// -0.0165 degrees, applied in world space about the forward axis. Z movement tilts about the
    /// right axis.
    /// </summary>
    protected void moveHip(Vector3 diff)
    {
        if (mc.hip == null) return;

        hipXAdd -= diff.x * hipAddMul;
        hipZAdd += diff.z * hipAddMul;

        hipXAdd *= Mathf.Min((1f / 60f) * hipAddDamp, 1f);
        hipZAdd *= Mathf.Min((1f / 60f) * hipAddDamp, 1f);

        hipXAdd = Mathf.Clamp(hipXAdd, -angleMax, angleMax);
        hipZAdd = Mathf.Clamp(hipZAdd, -angleMax, angleMax);

        mc.hip.transform.Rotate(Vector3.forward * hipXAdd + Vector3.right * hipZAdd, Space.World);
    }
    protected GameObject init_character(string actor_name)
    {
        if (model)
            Destroy(model);
        model = CharacterGenerator.instance.generate_character(actor_name);
        if (model)
        {
            model.SetActive(true);
            model.transform.SetParent(transform.GetChild(0), false);
            mc = model.GetComponent<MinigameCharacter>();
        }
        else
        {
            Debug.Log(actor_name + " NEM VAN!!!!!!!!!!!!!!!!!!!!!!!");
            Debug.Break();
        }
        return model;
    }
    protected void init_character(GameObject _newmodel)
    {
        if (model)
            Destroy(model);
        model = _newmodel;
        model.SetActive(true);
        model.transform.SetParent(transform.GetChild(0), false);
        mc = model.GetComponent<MinigameCharacter>();
    }

    /// <summary>
    /// Turns the shorter way round. From 350 to 10, the raw -340 wraps to +20; at 360 degrees per
    /// second with DT 0.016 the heading becomes about 355.8. Within one step it snaps to the
    /// target, and only yaw is kept.
    /// </summary>
    public void turnto(float target)
    {
        float act = transform.eulerAngles.y;
        float diff = target - act;
        if (diff > 180f)
            diff -= 360f;
        if (diff < -180f)
            diff += 360f;
        float stepsize = turnSpeed * GameEngine.DT;
        if (Mathf.Abs(diff) < stepsize)
            act = target;
        else
        {
            act += stepsize * Mathf.Sign(diff);
        }
        transform.eulerAngles = new Vector3(0f, act, 0f);
    }

    /// <summary>
    /// Uses the same stepping as above but returns the new angle instead of rotating the transform.
    /// </summary>
    public float turnto(float act, float target)
    {
        float diff = target - act;
        if (diff > 180f)
            diff -= 360f;
        if (diff < -180f)
            diff += 360f;
        float stepsize = turnSpeed * GameEngine.DT;
        if (Mathf.Abs(diff) < stepsize)
            act = target;
        else
        {
            act += stepsize * Mathf.Sign(diff);
        }
        return act;
    }

    public virtual bool Arrived { get { return false; } }
    public virtual void on_arrive(MinigameSlot s) { }
}
