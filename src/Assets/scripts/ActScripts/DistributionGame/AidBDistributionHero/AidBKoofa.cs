/*
 * Controls a koofa character at the distribution desk. OnEnable registers the koofa in the game's
 * koofa array by KoofaIndex and builds its model from the situation data. Update walks it along
 * its spline to the end and then switches to idle; after that, LateUpdate from time to time turns
 * its head toward the camera or back to straight ahead. SpotOn, invoked by the distributor spot,
 * only sets register.
 */
using UnityEngine;

public class AidBKoofa : MonoBehaviour {

    public  enum State
    {
        enter=0,
        idle,
    }


	public	Spline					spline	= null;
			/// <summary>
			/// Stays in enter until the end of the spline is reached, then stays idle.
			/// </summary>
			State					state	= State.enter;

	public	MinigameCharacter		mc		= null;

	public	string		actor_name = "professor";
    public  Vector3     speech_bubble_offset = Vector3.zero;

	public	bool		entry	= false;
	public	bool		register = false;

	public	int			KoofaIndex = -1;

	public	void	SpotOn()
	{
		this.register = true;
	}
	
	void	OnEnable()
	{
		// A koofa with index -1 is not registered and gets no generated model, so its mc is only
		// what the inspector set.
		if( this.KoofaIndex != -1 )
		{
			AidBDistributionGame	game = AidBDistributionGame.instance;
      		AidBDistributionGame.instance.koofa[this.KoofaIndex] = this;

			GameObject h = CharacterGenerator.instance.generate_character(game.situationData.koofa_id[this.KoofaIndex]);

			if( h )
			{
				h.SetActive(true);
				h.transform.SetParent(this.transform,false);
				this.mc = h.GetComponent<MinigameCharacter>();     
        	}
		}
	}

	float		head_pitch_timer;

	void	update_head_pitch()
	{
		this.head_pitch_timer -= GameEngine.DT;
		
		if( this.head_pitch_timer <= 0.0f )
		{
			// Every 2 to 3 seconds the head target flips, from straight ahead to the camera or
			// back again.
			this.head_pitch_timer = UnityEngine.Random.Range(2.0f,3.0f);

			if( this.mc.target_pitch == 0.0f )
			{
				Vector3		dv =  Camera.main.transform.position - this.mc.head.transform.position;
				// The direction to the camera is taken in the koofa's local space, and pitch is
				// negated when converted to degrees; a yaw beyond 80 degrees either side leaves
				// the head straight.
				dv = this.transform.InverseTransformDirection(dv).normalized;
	
				MathUtil.Vector3ToEuler(dv,ref this.mc.target_pitch,ref this.mc.target_yaw);
				this.mc.target_yaw *= Mathf.Rad2Deg;
				this.mc.target_pitch *= -Mathf.Rad2Deg;
				if( Mathf.Abs(this.mc.target_yaw) > 80 )
				{
					this.mc.target_yaw = 0.0f;
					this.mc.target_pitch = 0.0f;
				}
			}
			else
			{
				this.mc.target_pitch = 0.0f;
				this.mc.target_yaw = 0.0f;
			}
		}
	}

	void	Start()
	{
		this.state = State.enter;
		this.mc.start_anim(character_anim.walk,0.0f,character_anim.num);

		this.head_pitch_timer = UnityEngine.Random.Range(2.0f,3.0f);
	}

	float	splineTime = 0.0f;

	void	LateUpdate()
	{
		if( this.state == State.idle )
			this.update_head_pitch();
	}
	
	void	Update()
	{
		float GT = GameEngine.DT;

        switch(this.state)
        {
            case    State.enter:
			{
				 // The walk speed comes from CharacterGenerator and is shared by all koofas.
				 this.splineTime += GT*CharacterGenerator.instance.walk_speed;

            	float maxtime = this.spline.m_Spline.max_time;

				if( this.splineTime >= maxtime )
				{
					this.splineTime = maxtime;
					this.state = State.idle;
					this.mc.start_anim(character_anim.idle1,0.0f,character_anim.num);
				}

				this.transform.position = this.spline.get_pos(this.splineTime);
			}
            break;

			case State.idle:
            break;
        }
	}
}
