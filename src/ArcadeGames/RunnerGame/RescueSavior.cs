/*
 * Flies a rescuer past the hero set through HeroToRescue, on a curve through the hero's position.
 * Start picks the flight side and curve direction from that position. Update advances time,
 * positions the rescuer via SetPos, grabs the hero once it passes the hero's x, carries it, and
 * finally removes both objects.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class RescueSavior : MonoBehaviour
{
    /// <summary>
    /// Must be assigned before Start runs, since Start reads its position.
    /// </summary>
    RescueHero hero_to_rescue;

    public Vector3 start_pos = new Vector3(-50, 10, 0);
    public Vector3 end_pos = new Vector3(50, 10, 0);
    public float startheight = 15;
    public float targetheight = 1;

    public float grab_distance = 1;

    public float life_time = 2;  //flight time

    float time = 0; //0 to 1

    bool grabbed = false;

    float sx, sz;

    public RescueHero HeroToRescue
    {
        set { hero_to_rescue = value; }
    }

    void OnDrawGizmos()
    {
        GizmosExtra.drawCircle(start_pos, Vector3.up, 1, 30);
        GizmosExtra.drawCircle(end_pos, Vector3.up, 1, 30);
    }

    // Use this for initialization
    void Start()
    {
        time = 0;
        grabbed = false;
        sx = hero_to_rescue.transform.position.x;
        sz = hero_to_rescue.transform.position.z;
        // Flips the curve so it bends back toward z = 0 from the hero's side.
        if (sz > 0)
            sc = -sc;
        // Starts on the hero's side of x = 0, so the flight passes the hero and ends at the
        // mirrored x on the other side.
        if (sx > 0)
            start_pos.x = -start_pos.x;
        start_pos.z = end_pos.z = hero_to_rescue.transform.position.z;

        x = start_pos.x;

        SetPos();
    }

    float sc = 0.05f;
    float x = 0;
    void SetPos()
    {
        float prevx = x;
        x = start_pos.x + time * (- 2 * start_pos.x);
        float y = sc * (x - sx) * (x - sx) + sz;
        float prevy = sc * (prevx - sx) * (prevx - sx) + sz;
        float angle = -Mathf.Atan2(y - prevy, x - prevx) * Mathf.Rad2Deg;

        if (sx > 0)
            angle += 180;

        transform.localEulerAngles=new Vector3(0, angle + (sz*sx < 0 ? -45 : 45), 0);
        // Height falls with the square of the distance to the hero. For example, with start x -50
        // and hero x 10, at x -50 st clamps from 1.44 to 1, giving startheight, and at x 10 it
        // gives targetheight.
        float st = (x - sx)/ Mathf.Abs(start_pos.x);
        st*=st;
        st=Mathf.Clamp(st,0,1);
        float h = targetheight + st * (startheight - targetheight);
        transform.position = new Vector3(x, h, y);
    }

    // Update is called once per frame
    void Update()
    {
        time += GameEngine.DT/life_time;
        SetPos();

        if (!grabbed)
        {
            // True once x has moved past the hero's x, coming from the starting side.
            if (x * sx < sx * sx)
            {
                grabbed = true;
                MasterAudio.PlaySoundAndForget("RescueGame/SuperHero");
                hero_to_rescue.State = RescueHero.eState.rescued;
                RescueGame.instance.rescuedText.SetActive(false);
                // Turning the text off and then on re-triggers its activation.
                RescueGame.instance.rescuedText.SetActive(true);
            }
        }
        else
        {
            hero_to_rescue.grab_hero(transform.position, true, 25);
            hero_to_rescue.turnto(180);
        }

        if (time >= 1)
        {
            Destroy(gameObject);
            RescueGame.instance.put_character_back(hero_to_rescue);
            Destroy(hero_to_rescue.gameObject);

        }
    }
}
