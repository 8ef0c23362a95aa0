/*
 * Moves this object's transform along a Spline, advancing the spline parameter by speed times
 * GameEngine.DT each frame and facing the direction of travel. On a closed spline the parameter
 * wraps around. On an open one the mover stops at the end and restarts from the beginning every
 * restartperiod seconds. Separately, it plays the named sound at random intervals between
 * sound_delay_min and sound_delay_max.
 */
using UnityEngine;

using DarkTonic.MasterAudio;

public class SplineMover : MonoBehaviour
{
    public Spline spline;
    public string sound;

    public float sound_time_offset = 5.0f;
    public float sound_delay_min = 2.0f;
    public float sound_delay_max = 4.0f;
    public float speed = 10;
    public float restartperiod = 13.4f;

    float sound_timer;

    public float timeOffset;

    enum eState
    {
        idle,
        running
    }

    eState state;
    float time;
    float restarttimer;

    void Start()
    {
        // timeOffset is a starting spline parameter, and dividing it by speed gives the seconds
        // already spent, which keeps the restart cycle in phase. With speed 10 and offset 20, the
        // first restart comes 11.4 s later under the default period.
        restarttimer = timeOffset / speed;
        time = timeOffset;
        state = eState.running;

        sound_timer = UnityEngine.Random.Range(sound_delay_min, sound_delay_max);
    }

    void update_sound()
    {
        if (!string.IsNullOrEmpty(sound))
        {
            sound_timer -= GameEngine.DT;
            if (sound_timer <= 0)
            {
                MasterAudio.PlaySoundAndForget(sound, 1, null, 0, null);

                sound_timer = UnityEngine.Random.Range(sound_delay_min, sound_delay_max);
            }
        }
    }

    void Update()
    {
        update_sound();

        if (!spline.m_Closed)
        {
            restarttimer += GameEngine.DT;
            if (restarttimer >= restartperiod)
            {
                restarttimer = 0;
                state = eState.running;
                time = 0;
            }
        }

        switch(state)
        {
        case eState.idle:
            break;
        case eState.running:

            // Spline uses distance as its parameter, so speed is in local distance units per
            // second.
            time += GameEngine.DT * speed;

            float maxtime = spline.m_Spline.max_time;
            if(time > maxtime)
            {
                if(spline.m_Closed)
                {
                    time -= maxtime;
                }
                else
                {
                    state = eState.idle;
                    return;
                }
            }

            transform.position = spline.transform.TransformPoint( spline.m_Spline.get_pos(time) );
            Vector3 vel = spline.transform.TransformDirection( spline.m_Spline.get_vel(time) );
            // The velocity is the spline's derivative, so the object looks along its path, with
            // world up setting its roll.
            transform.LookAt(transform.position + vel, Vector3.up);

            break;
        }
    }
}
