/*
 * Drives one customer in the aid distribution minigame from the moment it joins a queue until it
 * leaves the scene. Update runs a state machine: the hero steps forward slot by slot along the
 * queue spline, claims the queue spot when it reaches the front, follows a path-finder route to
 * its current spot, and once satisfied turns, beckons and walks out before destroying itself. The
 * State setter sends every change through setState, which starts the matching animation and does
 * per-state setup such as path finding or releasing the slot. LateUpdate drags the hero toward the
 * finger while the game reports it as grabbed, and feeds the resulting motion into the hip sway.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AidBDistributionHero : MonoBehaviour {

	/// <summary>
	/// States are changed only through State, so each change also runs the entry actions in
	/// setState.
	/// </summary>
	public	enum	eState
	{
		standinginqueue,
		walkinginqueue,
		grabbed,
		onspot,
		walkingback,
		exithappy,
		exitwalkout
	}

	[NonSerialized]
	public	int		consumed_product_index = -1;

	public		GameObject	flyingIconPrefab;

	/// <summary>
	/// World units per second on paths and along the exit direction, and spline time units per
	/// second while in the queue.
	/// </summary>
	float walkSpeed = 4f;
	/// <summary>
	/// Degrees per second that turnto may rotate.
	/// </summary>
	float turnSpeed = 360f;
	
	/// <summary>
	/// Object attached to the character's batyu node once the hero is satisfied; LateUpdate creates
	/// it and destroy_batyu removes it.
	/// </summary>
	GameObject	batyu = null;

	/// <summary>
	/// Shared blend time passed to start_anim for most state changes; the exit walk animations
	/// start with zero blend instead.
	/// </summary>
	public static float		ft = 0.2f;

	bool	came_in = false;

	public	bool	CameIn
	{
		get
		{
			return this.came_in;
		}
		set
		{
			this.came_in = value;
		}
	}

	/// <summary>
	/// Clearing the field lets LateUpdate create a new one if the hero is still satisfied.
	/// </summary>
	public void	destroy_batyu()
	{
		if( this.batyu != null )
		{
			GameObject.Destroy(this.batyu);
			this.batyu = null;
		}
	}

	public	Vector3	GrabPos
	{
		get
		{
			return this.mc.grab_node.transform.position;
		}
	}

	public		bool	Satisfied
	{
		get
		{
			return this.consumed_product_index!=-1;
		}
	}

	public		GameObject		model = null;

	[NonSerialized]
		public		MinigameCharacter		mc = null;

	public		GameObject	shadow;

	eState	_state
		= eState.standinginqueue;

	/// <summary>
	/// Slot this hero holds in queue.HeroesInqueue; 0 is where new heroes spawn and MaxQueueIndex
	/// is the front.
	/// </summary>
	int			queueindex	= 0;
	/// <summary>
	/// Position along the queue spline; it only grows, and is clamped to the spline time of the
	/// current slot.
	/// </summary>
	float		splineTime	= 0.0f;

	public		AidBQueue	queue	= null;

	public	bool	Distributed
	{
		set
		{
			this.distributed = true;
		}

		get
		{
			return this.distributed;
		}
	}

	bool	distributed	= false;

	/// <summary>
	/// Set by the exit spot before exitwalkout; it is not normalized here, so its length scales the
	/// walk-out speed.
	/// </summary>
	Vector3		exitdir	= Vector3.zero;
	float		exittimer	= 0.0f;

	public	Vector3	ExitDir
	{
		set
		{
			this.exitdir = value;
		}
	}

		AidBDistributionGame.CharacterData	character_data;

    /// <summary>
    /// Route from the path finder, with pathIndex as the waypoint currently walked to; null means
    /// walk straight to the spot or the exit.
    /// </summary>
    List<Vector3>   path;
    int             pathIndex = -1;

    /// <summary>
    /// Motion that drives the hip sway for this frame; it is set while grabbed and cleared after
    /// each LateUpdate.
    /// </summary>
    Vector3         moveVec = Vector3.zero;
    /// <summary>
    /// Accumulated hip tilt in degrees around the hip's forward and right axes, built up from
    /// moveVec in moveHip.
    /// </summary>
    float           hipXAdd;
    float           hipZAdd;
    float           actXMax;
    float           actZMax;

    public  float   hipAddMul = 1f;
    public  float   hipAddDamp = 0.99f;
    public  float   angleMax = 50f;

    /// <summary>
    /// Spot this hero currently holds; occupyslot keeps that spot's Occupier in step with this
    /// field.
    /// </summary>
    AidBSpot        actSpot = null;
    
    /// <summary>
    /// oldstate is not read; the entry actions depend only on the new state and on actSpot.
    /// </summary>
    void    setState(eState oldstate, eState newstate)
    {
        this._state = newstate;

        switch(newstate)
        {
            case    eState.grabbed:
            {
                this.mc.start_anim(character_anim.hang, ft, character_anim.num);
            }
            break;

            case eState.onspot:
            {
                // A consume spot plays the put animation; any other spot, or no spot, plays idle1.
                if( (this.actSpot != null) && (this.actSpot.Type==AidBSpot.eType.consume) )
                     this.mc.start_anim(character_anim.put, ft, character_anim.num);
                else this.mc.start_anim(character_anim.idle1, ft, character_anim.num);
            }
            break;

	        case eState.standinginqueue:
	        {
                this.mc.start_anim(character_anim.idle2, ft, character_anim.num);
            }
            break;

            case eState.walkingback:
            {
                // Routes to the held spot, or to the queue's exit when no spot is held; if the
                // path finder returns no route, path stays null and Update walks straight to the
                // target.
                if( this.actSpot == null )
                    this.get_path(this.queue.exitSpot.position);
                else
                    this.get_path(this.actSpot.transform.position);

                this.mc.start_anim(character_anim.walk, ft, character_anim.num);
            }
            break;

            case eState.walkinginqueue:
            {
                this.mc.start_anim(character_anim.walk, ft, character_anim.num);
            }
            break;

            case eState.exithappy:
            {
                // Leaving the spot frees it for the next hero before the exit sequence starts.
                occupyslot(null);

                mc.start_anim(character_anim.beckon,ft,character_anim.num);
                    
                // The beckon plays for half the clip before Update moves on to exitwalkout.
                exittimer = mc.get_anim_length(character_anim.beckon)*0.5f;

            }
            break;

            case eState.exitwalkout:
            {
                occupyslot(null);

                // exit_anim is indexed by the consumed offer, so this state needs Satisfied to be
                // true: 1 picks walksad, 2 walkmixed, and anything else walkhappy.
                int c = CD.exit_anim[this.consumed_product_index];
                switch(c)
                {
                case 1:	
                    mc.start_anim(character_anim.walksad,0.0f,character_anim.num); 
                    break;

                case 2:
                    mc.start_anim(character_anim.walkmixed,0.0f,character_anim.num); 
                    break;

                default:
                    mc.start_anim(character_anim.walkhappy,0.0f,character_anim.num); 
                    break;
                }

                // One second of walking at walkSpeed 4 covers 4 units before Update destroys the
                // hero.
                exittimer = 1.0f;

                string text = this.CD.exit_reaction;
                if( !string.IsNullOrEmpty(text) )
                {
                    AidBDistributionGame	game = AidBDistributionGame.instance;
                    // The reaction bubble follows the fourth koofa's head; storing it in exitdyn
                    // makes the hero at the front of the queue wait while it exists (see the
                    // standinginqueue check).
                    AidBKoofa	koofa = game.koofa[3];
                    SpeechBubble_v2.Descriptor	desc = new SpeechBubble_v2.Descriptor();
                    desc.followObject = koofa.mc.head;
                    desc.followWorldSpaceOffset = koofa.speech_bubble_offset;
                    desc.timeout = 6.0f;
                    desc.fade_out_time = 0.5f;
                    game.exitdyn = game.createBubble(desc,text,0.0f);     
                }
            }
            break;
        }
    }

    /// <summary>
    /// Flies an icon showing the consumed offer's reward from the hero's grab point, in screen
    /// space, to the matching GUI element; the resource bar changes only when the flight finishes,
    /// through onFinishDelegates. Requires consumed_product_index to be a valid offer index.
    /// </summary>
    public void throwReward()
    {

        WRResource.Type type = this.character_data.offer_data[consumed_product_index].reward_type;
        int amount = this.character_data.offer_data[consumed_product_index].reward_amount;
        GameObject r = AidBDistributionGame.getRewardElement(type);

        Vector3  src_pos = Camera.main.WorldToScreenPoint(GrabPos);
        Vector3  dest_pos = r.transform.position;
        Sprite  sprite = r.GetComponent<UnityEngine.UI.Image>().sprite;

        GameObject flyingIcon = Instantiate(flyingIconPrefab,
                                                        this.transform.position, this.transform.rotation);
        
        // Reparenting under the GUI root and resetting scale and rotation make the icon a
        // screen-space element aligned with the GUI.
        flyingIcon.transform.parent = AidBDistributionGame.instance.getGuiRoot().transform;
        flyingIcon.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
        flyingIcon.transform.rotation = AidBDistributionGame.instance.getGuiRoot().transform.rotation;

        flyingIcon.transform.FindChild("Icon").GetComponent<UnityEngine.UI.Image>().sprite = sprite; 
        flyingIcon.transform.FindChild("Text").GetComponent<UnityEngine.UI.Text>().text = amount.ToString();
        flyingIcon.GetComponent<FlyingIcon>().onFinishDelegates += delegate()
        {
            AidBDistributionGame.instance.bar_GUI.change_bar_value(type, amount);
        };

        flyingIcon.GetComponent<FlyingIcon>().Fly(0.5f,100,src_pos,dest_pos);
    }

    public	eState	State
    {
        get
        {
            return this._state;
        }

        set
        {
            setState(this._state,value);
        }
    }

    public void		set_start_pos()
    {
        // Spawns at spline time 0, the tail of the queue.
        this.transform.position
            = this.queue.Queue.get_pos(0.0f);
    }

    public AidBDistributionGame.CharacterData CD
    {
        get
        {
            return this.character_data;
        }
    }

    void	OnEnable()
    {
        // Re-enabling builds a fresh model and character data, so any earlier model is destroyed
        // first.
        if( this.model )
        {
            GameObject.Destroy(this.model);
        }

        this.model = AidBDistributionGame.instance.generate_character(out this.character_data);

        if( this.model )
        {
            this.model.SetActive(true);
            this.model.transform.SetParent(this.transform,false);
            this.mc = this.model.GetComponent<MinigameCharacter>();      
        }
        else
        {
            // Without a model the hero cannot animate, so it pauses the editor and removes itself.
            Debug.Break();
            Destroy(this.gameObject);
        }
    }

    void	Start()
    {
        // A hero not created through AidBQueue.createNewHero has no queue and is removed.
        if( this.queue == null )
        {
            Destroy(this.gameObject);
            return;
        }

        this.actSpot = null;

        this.queueindex = 0;
        this.splineTime = 0.0f;

        // Faces along the spline's start direction, so the hero looks along the queue before it
        // walks.
        Vector3 vel = this.queue.Queue.m_Spline.get_vel(0.0f).normalized;

        float	pitch = 0.0f;
        float	yaw = 0.0f;
        MathUtil.Vector3ToEuler(vel,ref pitch,ref yaw);

        Quaternion	quaternion = new Quaternion();
        quaternion.eulerAngles = new Vector3(0.0f,yaw*Mathf.Rad2Deg,0.0f);
        this.transform.rotation = quaternion;

        State = eState.standinginqueue;
    }

    void	OnDisable()
    {
        // Runs when the hero is destroyed while enabled, including the Destroy calls in Update, so
        // the game is told about each hero that leaves.
        AidBDistributionGame.instance.heroExited(this);
    }

	public	List<Vector3>	Path
	{
		set
		{
			this.path = value;
		}
	}

	public	int		PathIndex
	{
		set
		{
			this.pathIndex = value;   
		}
	}

	AidBDistributionGame		Game
    {
        get
        {
            return AidBDistributionGame.instance;
        }
    }

    void    Update()
    {
        float dt = GameEngine.DT;

		switch(this.State)
		{
        case    eState.standinginqueue:
            {
                // Before the front, the hero steps into the next slot if it is empty and moves its
                // own array entry one place forward.
                if( this.queueindex < this.queue.MaxQueueIndex)
                {
                    if (this.queue.HeroesInqueue[queueindex + 1] == null )
                    {
                        this.queue.HeroesInqueue[queueindex + 1] = this;
                        this.queue.HeroesInqueue[queueindex] = null;

                        this.queueindex++;
                        this.State = eState.walkinginqueue;
                    }
                }
                else
                {
                    AidBQueueSpot spot = this.queue.queuespot;
                    // At the front it waits until the queue spot is free, no hero is being played
                    // and no exit reaction bubble is showing.
                    if( spot.Occupier == null 
                    && Game.playing_hero == null
                    && (Game.exitdyn == null) )
                    {
                        occupyslot(spot);

                        State = eState.walkingback;

                        // The front slot is cleared only after the hero has taken the queue spot,
                        // which lets the next hero move up.
                        this.queue.HeroesInqueue[queueindex] = null;
                    }
                }
             }
            break;

	    case	eState.exithappy:
		    {
			    exittimer -= GameEngine.DT;

			    float	pitch = 0.0f, yaw = 0.0f;
			    // Turns to the yaw of Vector3.back while the beckon plays.
			    MathUtil.Vector3ToEuler(Vector3.back,ref pitch,ref yaw);
			    this.turnto(yaw*Mathf.Rad2Deg);

			    if( exittimer <= 0.0f )
			    {
				    State = eState.exitwalkout;
			    }
		    }
		    break;

	    case	eState.exitwalkout:
		    {
                exittimer -= GameEngine.DT;
			    this.transform.position += dt*this.walkSpeed*this.exitdir;

			    float	pitch = 0.0f;
			    float	yaw = 0.0f;
			    MathUtil.Vector3ToEuler(exitdir,ref pitch,ref yaw);

			    this.turnto(yaw*Mathf.Rad2Deg);
			    
			    if( this.exittimer <= 0.0f )
			    {
				    GameObject.Destroy(this.gameObject);
			    }
		    }
		    break;

        case    eState.walkinginqueue:
            {
                if(queueindex < this.queue.MaxQueueIndex)
                {
                    // While walking, the hero may claim further empty slots, so its target moves
                    // forward and it does not stop at each slot.
                    if (this.queue.HeroesInqueue[queueindex + 1] == null )
                    {
                        this.queue.HeroesInqueue[queueindex + 1] = this;
                        this.queue.HeroesInqueue[queueindex] = null;

                        this.queueindex++;
                    }
                }

                splineTime += walkSpeed * dt;

                // t_at gives the spline time of the slot's point; reaching it clamps splineTime
                // there and switches to standing, which tries the next slot on the following
                // frame.
                float   t = this.queue.Queue.m_Spline.t_at(queueindex);

                if( splineTime >= t )
                {
                    splineTime = t;
                    this.State = eState.standinginqueue;
                }

                this.transform.position = this.queue.Queue.get_pos(splineTime);

                Vector3 vel = this.queue.Queue.m_Spline.get_vel(splineTime).normalized;

                float	pitch = 0.0f;
                float	yaw = 0.0f;
                MathUtil.Vector3ToEuler(vel,ref pitch,ref yaw);

                this.transform.eulerAngles = new Vector3(0.0f,yaw*Mathf.Rad2Deg,0.0f);
             }
            break;

        case    eState.walkingback:
            {
                Vector3 actPos = Vector3.zero;
                if( this.path != null )
                {   
                    actPos = this.path[this.pathIndex];
                    
                    float t = 0.0f;

                    // If the straight line to the last waypoint crosses neither an Excluder nor a
                    // PathFind collider, the hero drops the rest of the route and heads straight
                    // for the end point.
                    if( RectCollider.segmentIntersection(RectCollider.ColliderType.Excluder,
                                    this.transform.position,
                                    path[path.Count-1],out t) == null )
                    {
                        if( RectCollider.segmentIntersection(
                                        RectCollider.ColliderType.PathFind,
                                        this.transform.position,
                                        path[path.Count-1],out t) == null )
                        {
                            actPos = path[path.Count-1];
                            this.path = null;
                        }
                    }
                }
                else
                {
                    if( this.actSpot != null )
                    {
                       actPos = actSpot.transform.position;
                    }
                    else
                    {
                        actPos = this.queue.exitSpot.position;
                    }
                }

                Vector3 dv = actPos - this.transform.position;
                float distance = dv.magnitude;
            
                // The arrival threshold is one frame's step: with walkSpeed 4 and DT 0.02,
                // anything closer than 0.08 units counts as reached.
                if( distance < dt*this.walkSpeed )
                {
                    if( this.path != null 
                    &&  pathIndex < this.path.Count-1 )
                    {
                        // A waypoint partway along the route only advances the index; the last
                        // waypoint, or having no route, ends the walk.
                        pathIndex = pathIndex+1;
                    }
                    else
                    {
                        this.path = null;

                        this.transform.position = actPos;

                        // No spot means the hero was heading to the queue exit, so it is removed
                        // there.
                        if( this.actSpot == null )
                        {
                            GameObject.Destroy(this.gameObject);
                            return;
                        }

                        State = eState.onspot;
                    }
                }
                else
                {
                    dv.Normalize();

                    this.transform.position += dt*this.walkSpeed*dv;

                    float	pitch = 0.0f;
                    float	yaw = 0.0f;
                    MathUtil.Vector3ToEuler(dv,ref pitch,ref yaw);

                    this.turnto(yaw*Mathf.Rad2Deg);
                }
            }
            break;

        case eState.onspot:
            {
                // On a spot, the hero turns to match the spot's own yaw.
                float dstyaw = this.actSpot.transform.eulerAngles.y;
                this.turnto(dstyaw);
            }
            break;
		}
    }

	public	Vector3		MoveVec
	{
		set
		{
			this.moveVec = value;
		}
	}

	void    LateUpdate()
    {
        AidBDistributionGame game = AidBDistributionGame.instance;

        // Attaches the batyu once the hero is satisfied and both the prefab and the attach node
        // exist; the null check on batyu limits it to one instance.
        if( this.batyu == null
        &&  this.Satisfied
        &&  (game.batyu_prefab!=null) 
		&&	(this.mc.batyu_node!=null) )
		{
			this.batyu = GameObject.Instantiate(game.batyu_prefab);
			this.batyu.transform.SetParent(this.mc.batyu_node.transform,false);
	    }

        if( this == game.GrabbedHero  )
        {
            if( this.shadow != null )
            {                   
                this.shadow.SetActive(true);

                // The shadow sits at the finger position, takes the camera's rotation and is moved
                // one unit back along its forward axis.
                shadow.transform.position = game.FingerPos;
                shadow.transform.rotation = Camera.main.transform.rotation;
                shadow.transform.position = shadow.transform.position -
                    shadow.transform.forward;

                shadow.transform.localScale = Vector3.one;
            }
			
			Vector3		lwr  = game.GrabbedHero.mc.wrist_left.transform.position;
			Vector3		rwr  = game.GrabbedHero.mc.wrist_right.transform.position;

			// dv is the horizontal gap between the finger and the midpoint of both wrists, so the
			// hero is pulled until its hands are under the finger.
			Vector3		dv = (game.FingerPos - 0.5f*(lwr+rwr));
				dv.y = 0.0f;

			// Moves by the FollowRate fraction of the gap each frame: at 0.5, a 2-unit gap closes
			// by 1 unit.
			game.GrabbedHero.transform.position += dv*game.FollowRate;

			if( RectCollider.checkPos(RectCollider.ColliderType.Excluder,
											game.GrabbedHero.transform.position,
											game.characterRadius) != null )
			{
				// Pushed back out of the Excluder; FollowRate drops to 0.1 so the hero lags behind
				// the finger, and a gap larger than maxPullDistance releases the hero.
				game.GrabbedHero.transform.position += RectCollider.PenetrationVector;
				
				game.FollowRate = 0.1f; 

                game.GrabbedHero.MoveVec = dv;

				if( dv.magnitude > game.maxPullDistance )
				{
					game.releaseHero(true);
				}
			}
			else
			{
				// Away from obstacles the rate grows by followRateIncSpeed per second, up to 1,
				// where the hero covers the full gap each frame.
				game.FollowRate += GameEngine.DT*game.followRateIncSpeed;
				if( game.FollowRate > 1.0f )
					game.FollowRate = 1.0f;

                game.GrabbedHero.MoveVec = dv;
            }
        }
        else
        {
            if( this.shadow != null )
            {
                this.shadow.SetActive(false);
             }
        }

        // The sway input is used once and then cleared, so the hip gets no new push unless MoveVec
        // is set again.
        this.moveHip(this.moveVec);
        this.moveVec = Vector3.zero;
       
    }

    /// <summary>
    /// Rotates yaw toward target the shorter way by at most turnSpeed*DT degrees, and zeroes pitch
    /// and roll. Example: yaw 350 and target 10 give dy -340, wrapped to 20; with DT 0.02 the step
    /// is 7.2, so yaw becomes 357.2.
    /// </summary>
    void    turnto(float target)
    {
        float yaw = this.transform.eulerAngles.y;

        float dy = target-yaw;
        if( dy > 180.0f )
            dy -= 360.0f;

        if( dy < -180.0f )
            dy += 360.0f;
        
        float maxstep = this.turnSpeed*GameEngine.DT;
        if( Mathf.Abs(dy) < maxstep )
        {
            yaw = target;
        }
        else
        {
            yaw += maxstep*Mathf.Sign(dy);
        }

        this.transform.eulerAngles = new Vector3(0,yaw,0);
    }
    
    /// <summary>
    /// Returns whether the hero may be picked up; on success it switches to grabbed, which starts
    /// the hang animation.
    /// </summary>
    public  bool    onGrab()
    {
        if(     (Minigame.instance.start_cutscene!=null)
             && (Minigame.instance.start_cutscene.activeInHierarchy) )
        {
            return    false;
        }

        if(     this.State == eState.standinginqueue
            ||  this.State == eState.walkinginqueue
            ||  this.State == eState.exithappy
            ||  this.State == eState.exitwalkout )
        {
            return false;
        }

        // A hero on a consumer spot stays there until that spot reports Done.
        if(     (this.actSpot != null)
            &&  (this.actSpot is AidBConsumerSpot)
            &&	(!(this.actSpot as AidBConsumerSpot).Done))
        {
            return false;
        }

        State = eState.grabbed;

        return true;
    }

    void    get_path(Vector3 targetpos)
    {
        // pathIndex starts at 1, which skips the route's first point; -1 marks that there is no
        // route.
        this.path = AidBDistributionGame.instance.PathFinder.find_path(this.transform.position,targetpos);
        if( this.path != null )
        {
            this.pathIndex = 1;
        }
        else
        {
            pathIndex = -1;
        }
    }

    /// <summary>
    /// Dropping the hero sends it walking to the spot it holds, or to the queue exit if it holds
    /// none.
    /// </summary>
    public  void    onRelease()
    {
        this.State = eState.walkingback;
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("AidGame/Dropped");
    }

	public	AidBSpot		ActSlot
	{
		get
		{
			return this.actSpot;
		}
	}

	/// <summary>
	/// Frees the old spot's Occupier before taking the new spot; passing null only leaves the
	/// current spot.
	/// </summary>
	public	void		occupyslot(AidBSpot spot)
	{
		if( this.actSpot!=null )
		{
			this.actSpot.Occupier = null;
		}

		this.actSpot = spot;

		if( this.actSpot != null )
		{
			this.actSpot.Occupier = this;
		}
	}

	/// <summary>
	/// Adds the motion to the tilt, multiplies by 0.016666668*hipAddDamp (about 0.0165 at the
	/// default 0.99) so only a small part carries into the next call, clamps to ±angleMax, then
	/// rotates the hip bone relative to itself. Example: diff.x 1 from zero tilt gives -1, which
	/// becomes about -0.0165 degrees.
	/// </summary>
	public	void	moveHip(Vector3 diff)
	{
  		if( this.mc.hip == null )
			 return;

        hipXAdd -= diff.x*hipAddMul;
        hipZAdd += diff.z*hipAddMul;

        hipXAdd *= Mathf.Min(0.016666668f*hipAddDamp,1.0f);
        hipZAdd *= Mathf.Min(0.016666668f*hipAddDamp,1.0f);

        if( Mathf.Abs(hipXAdd) > this.actXMax )
            this.actXMax = Mathf.Abs(hipXAdd);
        if( Mathf.Abs(hipZAdd) > this.actZMax )
            this.actZMax = Mathf.Abs(hipZAdd);

        hipXAdd = Mathf.Clamp(hipXAdd,-angleMax,angleMax);
        hipZAdd = Mathf.Clamp(hipZAdd,-angleMax,angleMax);

        this.mc.hip.transform.Rotate(Vector3.forward*this.hipXAdd+Vector3.right*this.hipZAdd,Space.Self);
     }
}
