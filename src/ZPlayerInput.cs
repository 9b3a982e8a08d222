/*
 * Collects player controls into name-keyed button and axis tables that game code polls the way it
 * would poll Unity's Input class. The local owner fills these tables from on-screen touch zones
 * and from UI callbacks. Online, a coroutine sends five button states each frame by RPC, and other
 * copies apply three of them. For a local player without touch, each query also adds Unity's own
 * input, while AI, remote and touch players use only the tables. Presses become one-shot edges
 * that the Down and Up queries consume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ZPlayerInput : MonoBehaviour {


	private PhotonView photonView;

	public RectTransform leftTP_back;
    public RectTransform leftTP_thumb;
    public RectTransform rightTP_back;
    public RectTransform rightTP_thumb;

    private Vector3 leftTP_defpos;
    private Vector3 rightTP_defpos;

    private object[] axesData = new object[5];
    
    private float screenDpi = 72;
	public float semiAutoRate = 0.3f;
    public bool isDead = false;
    public bool isLocal = false;
    public bool isTouch = false;
    public bool isAI = false;

    public AudioClip fireRateSwitchSound;

    private Dictionary<string,float> axes = new Dictionary<string,float>();
	public Dictionary<string,bool> buttonTrigUp = new Dictionary<string,bool>();
	public Dictionary<string,bool> buttonTrigDown = new Dictionary<string,bool>();
	public Dictionary<string,bool> buttonsState = new Dictionary<string,bool>();

    /// <summary>
    /// Tracks one finger per screen zone: L is the movement stick, R the look pad and C the centre
    /// strip, and an fID of -1 means no finger is held there.
    /// </summary>
    class TouchMovement
    {
    	public bool L_swipe_up = false;
		public bool L_swipe_down = false;

		public bool R_swipe_up = false;
		public bool R_swipe_down = false;

        public bool r_forbid = false;

		public class Mtouch
		{
            public int fID = -1;
			/// <summary>
			/// For L, begin stays at the touch-down point, so delta is the whole drag; R and C move
			/// begin on every update, so their delta is the drag since the previous update.
			/// </summary>
			public Vector2 begin;
			public Vector2 end;
			public Vector2 delta;
			public float tStamp = 0f;
		    public float lastEnded = 0f;
		    public bool swipeUp = false;
		    public bool swipeDown = false;
		}

		public Mtouch L = new Mtouch();
		public Mtouch R = new Mtouch();
        public Mtouch C = new Mtouch();
    }


    TouchMovement tm = new TouchMovement();

    /// <summary>
    /// Only the owner in online mode streams its buttons, so offline play sends no RPCs.
    /// </summary>
    private void Init( bool state )
    {
    	photonView = GetComponent<PhotonView>();
        isLocal = state;
        axesData = new object[5];
        if( state && !PhotonNetwork.offlineMode )
        {
        	StartCoroutine( SendAxesButtons() );
        }
    }

    void SetDefPos()
	{
		leftTP_back.anchoredPosition3D = leftTP_defpos;
        rightTP_back.anchoredPosition3D = rightTP_defpos;
	}


    private bool bypassLeftTouch = false;
    /// <summary>
    /// Turning the bypass on zeroes movement, releases Sprint and forgets the held finger; while it
    /// is on, left-zone touches are ignored.
    /// </summary>
    public void BypassLeftTP( bool state )
    {
        bypassLeftTouch = state;
        if( state )
        {
            updateAxis( "Vertical",0 );
            updateAxis( "Horizontal",0 );
            updateButton( "Sprint",false );
            leftTP_thumb.localPosition = Vector3.zero;
            tm.L.fID = -1;
        }
    }

    private bool bypassRightTouch = false;
    public void BypassRightTP( bool state )
    {
        bypassRightTouch = state;
        if( state )
        {
            tm.R.fID = -1;
            tm.R.delta = Vector2.zero;
            updateAxis( "Mouse X",0 );
            updateAxis( "Mouse Y",0 );
            rightTP_thumb.localPosition = Vector3.zero;
        }
    }
    


    /// <summary>
    /// An unknown name is registered at 0. For local non-touch players, the stored value and
    /// Unity's axis are added together.
    /// </summary>
    public float GetAxis( string name )
	{
		if( !axes.ContainsKey( name ) )
		{
			axes.Add( name, 0 );
		}
		if( isAI || !isLocal || isTouch )
		{
            return ( axes[name] );
        }
		else
		{
            return ( axes[name] + Input.GetAxis( name ) );
        }
	}

	/// <summary>
	/// Returns true only if the button is still held and a down edge is pending, and it clears that
	/// edge either way. A press and release between two polls therefore yields false, and a second
	/// call after a true gives false until the next press.
	/// </summary>
	public bool GetButtonDown( string name )
	{
		if( isDead )
		{
			return(false);
		}

		if( !buttonsState.ContainsKey( name ) )
		{
			buttonsState.Add( name,false );
			buttonTrigDown.Add( name,false );
			buttonTrigUp.Add( name,false );
		}

		bool res = buttonsState[name] & buttonTrigDown[name];
		buttonTrigDown[name] = false;
		if( isAI || !isLocal || isTouch )
		{
			return(  res );
		}
		else
		{
			return( res || Input.GetButtonDown( name ) );
		}
	}

	/// <summary>
	/// Mirror of GetButtonDown: it returns true once after a release, and only if the button is
	/// still up when polled.
	/// </summary>
	public bool GetButtonUp( string name )
	{
		if( isDead )
		{
			return(false);
		}
		if( !buttonsState.ContainsKey( name ) )
		{
			buttonsState.Add( name,false );
			buttonTrigUp.Add( name,false );	
			buttonTrigDown.Add( name,false );
		}


		bool res = !buttonsState[name] & buttonTrigUp[name];
		buttonTrigUp[name] = false;
		if( isAI || !isLocal || isTouch )
		{
			return(  res  );
		}
		else
		{
			return( res || Input.GetButtonUp( name ) );
		}
	}

	public bool GetButton( string name)
	{
		if( isDead )
		{
			return(false);
		}
		if( !buttonsState.ContainsKey( name ) )
		{
			buttonsState.Add( name,false );
			buttonTrigDown.Add( name,false );
			buttonTrigUp.Add( name,false );
		}

		if( isAI || !isLocal || isTouch )
		{
			return( buttonsState[name] );
		}
		else
		{
			return( buttonsState[name] || Input.GetButton( name ) );
		}
	}

	/// <summary>
	/// Records edges for the Down and Up queries. A name never polled by a GetButton query is
	/// missing from the tables, so the lookup throws and the catch drops the update. A button
	/// therefore responds only after something has polled it.
	/// </summary>
	public void updateButton( string name,bool state )
	{
		try
		{
			if( buttonsState[name] == false && state == true )
			{
				buttonTrigDown[name] = true;
			}
			if( buttonsState[name] == true && state == false )
			{
				buttonTrigUp[name] = true;
			}
			buttonsState[name] = state;
		}
		catch( System.Exception )
		{

		}
	}


	public void updateAxis( string name,float value )
    {
        axes[name] = value;
    }


    /// <summary>
    /// Receives SendAxesButtons' array in the order Weapon, Sprint, Fire1, Fire3, Perks. Only
    /// Weapon, Fire1 and Fire3 are applied, and only if this copy has already polled them.
    /// </summary>
    [PunRPC]
    public void RPC_updateControls( bool p0,bool p1,bool p2,bool p3,bool p4 )
    {
    	if( buttonsState.ContainsKey( "Fire1" ) )
    	{
    		updateButton( "Fire1",p2 );
    	}
    	if( buttonsState.ContainsKey( "Fire3" ) )
    	{
    		updateButton( "Fire3",p3 );
    	}
    	if( buttonsState.ContainsKey( "Weapon" ) )
    	{
    		updateButton( "Weapon",p0 );
    	}
    }


    PhotonView m_PhotonView;

	bool forbidUpdate = true;
    // Use this for initialization
    void Awake()
    {
        // Every touch threshold below is a fraction of screenDpi, so resolGain scales all drag
        // distances.
        float resolGain = PlayerPrefs.GetFloat( "resolGain",1 );
        screenDpi = Screen.dpi * resolGain;

		isDead = false;
        m_PhotonView = GetComponent<PhotonView>();

        Init( m_PhotonView.isMine );
        StartCoroutine( WaitForUpdateDictionary() );
    }

    void Start()
    {
    }

	/// <summary>
	/// After one second, this sends the five buttons every frame to all other clients;
	/// OthersBuffered also keeps the calls for clients that join later. Reading through GetButton
	/// registers the names and includes Unity's button state.
	/// </summary>
	IEnumerator SendAxesButtons()
    {
        yield return new WaitForSeconds( 1 );
        while (true)
        {
        	axesData[0] = GetButton( "Weapon" );
        	axesData[1] = GetButton( "Sprint" );
        	axesData[2] = GetButton( "Fire1" );
		    axesData[3] = GetButton( "Fire3" );
		    axesData[4] = GetButton( "Perks" );
		    photonView.RPC("RPC_updateControls",PhotonTargets.OthersBuffered,axesData);
            
            yield return new WaitForEndOfFrame();
        }
    }

    IEnumerator WaitForUpdateDictionary()
	{
		yield return( new WaitForEndOfFrame() );
		yield return( new WaitForEndOfFrame() );
		yield return( new WaitForEndOfFrame() );
		yield return( new WaitForEndOfFrame() );
		yield return( new WaitForEndOfFrame() );
		forbidUpdate = false;
		yield break;
	}

    // Update is called once per frame
    void Update()
    {
        // Only the local human player reads the touch screen; remote copies take their buttons
        // from the RPC.
        if ( isAI || !isLocal)
        {
            return;
        }

        foreach (Touch t in Input.touches)
        {

            if (t.phase == TouchPhase.Began)
            {
            	// The left 40% of the width is the stick and the middle 20% is the centre strip.
            	// The right 40% is the look pad, except a strip 0.4 × screenDpi pixels below the
            	// top edge, where touches are ignored.
            	if( t.position.x < 0.4f*Screen.width )
				{
					if( !bypassLeftTouch )
					{
						// Saved so that release can return the stick base, which now jumps to the
						// touch.
						leftTP_defpos = leftTP_back.position;
						tm.L.begin = t.position;
						leftTP_back.position = t.position;
						tm.L.delta = Vector2.zero;
						tm.L.fID = t.fingerId;
						tm.L.tStamp = Time.realtimeSinceStartup;
						updateButton( "Weapon",false );
					}
				}
				else if( t.position.x > 0.6f*Screen.width )
				{
					if( t.position.y > Screen.height - 0.4f*screenDpi )
					{
					}
					else
					{
						if( !bypassRightTouch )
						{
							rightTP_defpos = rightTP_back.position;
							tm.R.begin = t.position;
							rightTP_back.position = t.position;
							tm.R.delta = Vector2.zero;
							tm.R.fID = t.fingerId;
							tm.R.tStamp = Time.realtimeSinceStartup;
						}
					}
				}
				else
				{
					tm.C.begin = t.position;
					tm.C.delta = Vector2.zero;
					tm.C.fID = t.fingerId;
					tm.C.tStamp = Time.realtimeSinceStartup;
				}
			}
            if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
            {


            	if( (t.fingerId == tm.L.fID)&(!bypassLeftTouch) )
				{
                    updateAxis("Vertical", 0);
                    updateAxis("Horizontal", 0);
                    updateButton("Sprint", false);
                    leftTP_back.position = leftTP_defpos;
					
					leftTP_thumb.localPosition = Vector3.zero;
					tm.L.end = t.position;
					tm.L.fID = -1;
					// A quick flick swipes. Moving more than 0.25 × screenDpi pixels up within 0.8
					// s sets L_swipe_up. Moving more than 0.2 × screenDpi down within 0.8 s
					// presses Weapon, which is held until the next stick touch begins.
					if( (tm.L.delta.y > 0.25f*screenDpi) & ( Time.realtimeSinceStartup - tm.L.tStamp < 0.8f) )
					{
						tm.L_swipe_up = true;
					}
					if( (tm.L.delta.y < (-0.2f*screenDpi)) & ( Time.realtimeSinceStartup - tm.L.tStamp < 0.8f) )
					{
						tm.L_swipe_down = true;
                        updateButton("Weapon", true);
					}

					// Two stick releases under 0.5 s apart toggle semiAutoRate between 0.3 and
					// 0.7.
					if( ( Time.realtimeSinceStartup - tm.L.lastEnded ) < .5f )
		            {
		            	if( semiAutoRate > 0.5f )
		            	{
		            		semiAutoRate = 0.3f;
		            	}
		            	else
		            	{
		            		semiAutoRate = 0.7f;
		            	}
                        AudioSource.PlayClipAtPoint(fireRateSwitchSound, Camera.main.transform.position);
		            }

					tm.L.delta = Vector2.zero;
					tm.L.lastEnded = Time.realtimeSinceStartup;
				}
				if( (t.fingerId == tm.R.fID)&(!bypassRightTouch) )
				{
					tm.R.end = t.position;
					tm.R.fID = -1;
					tm.R.delta = Vector2.zero;
					updateAxis( "Mouse X",0 );
					updateAxis( "Mouse Y",0 );
					rightTP_back.position = rightTP_defpos;

					rightTP_thumb.localPosition = Vector3.zero;
					// Two look-pad releases under 0.5 s apart toggle the Aim axis between 0 and 1.
					if( ( Time.realtimeSinceStartup - tm.R.lastEnded ) < .5f )
		            {
		            	if( GetAxis( "Aim" ) > 0.5f )
		            	{
		            		updateAxis( "Aim",0 );
		            	}
		            	else
		            	{
		            		updateAxis( "Aim",1 );
		            	}

		            }
		            tm.R.lastEnded = Time.realtimeSinceStartup;
				}
				if( t.fingerId == tm.C.fID )
				{
					tm.C.end = t.position;
					tm.C.fID = -1;
					tm.C.delta = Vector2.zero;
					updateAxis( "Mouse ScrollWheel",0 );
				}
			}
			
            if (t.phase == TouchPhase.Moved)
            {
            	if( (t.fingerId == tm.L.fID)&(!bypassLeftTouch) )
				{
					tm.L.delta = t.position - tm.L.begin;
                    leftTP_thumb.position = t.position;
                }
				if( (t.fingerId == tm.R.fID) &(!bypassRightTouch) )
				{
					rightTP_thumb.position = t.position;
					tm.R.delta = t.position - tm.R.begin;
					// The look axes are the per-update drag times 50/screenDpi: with screenDpi
					// 300, a 6-pixel move gives 1.0.
					updateAxis( "Mouse X",50f * tm.R.delta.x/(screenDpi) );
					updateAxis( "Mouse Y",50f * tm.R.delta.y/(screenDpi) );
					tm.R.begin = t.position;
				}
				if( t.fingerId == tm.C.fID )
				{
					// Scrolling works only away from the top and bottom 0.5 × screenDpi pixels,
					// and only while a finger holds the stick.
					if( t.position.y > 0.5f*screenDpi )
					{
						if( t.position.y < Screen.height - 0.5f*screenDpi )
						{
							if( tm.L.fID >= 0 )
							{
								tm.C.delta = t.position - tm.C.begin;
								updateAxis( "Mouse ScrollWheel",50f * tm.C.delta.y/(screenDpi) );
								tm.C.begin = t.position;
							}
						}
					}
				}
			}
            if (t.phase == TouchPhase.Stationary )
            {
            	// A resting finger already sits at begin, so the delta is zero and the look axes
            	// drop to 0.
            	if( t.fingerId == tm.R.fID & (!bypassRightTouch))
				{
					tm.R.delta = t.position - tm.R.begin;
					updateAxis( "Mouse X",50f * tm.R.delta.x/(screenDpi) );
					updateAxis( "Mouse Y",50f * tm.R.delta.y/(screenDpi) );
					tm.R.begin = t.position;
				}
			}

		}




		// Because the drag is in pixels, the clamps saturate and give three speeds. With screenDpi
		// 300, up to 30 pixels gives 0, up to 120 gives ±0.2, and beyond that gives ±1. This runs
		// every frame, so values set elsewhere for Horizontal and Vertical are overwritten.
		try
		{
			if( Mathf.Abs(tm.L.delta.x) > 0.4f*screenDpi )
			{
				updateAxis( "Horizontal",Mathf.Clamp( tm.L.delta.x,-1,1 ) );
			}
			else if( Mathf.Abs(tm.L.delta.x) > 0.1f*screenDpi )
			{
				updateAxis( "Horizontal",Mathf.Clamp( tm.L.delta.x,-0.2f,0.2f ) );
			}
			else
			{
				updateAxis( "Horizontal",0 );
			}

			if( Mathf.Abs(tm.L.delta.y) > 0.4f*screenDpi )
			{
				updateAxis( "Vertical",Mathf.Clamp( tm.L.delta.y,-1,1 ) );
			}
			else if( Mathf.Abs(tm.L.delta.y) > 0.1f*screenDpi )
			{
				updateAxis( "Vertical",Mathf.Clamp( tm.L.delta.y,-0.2f,0.2f ) );
			}
			else
			{
				updateAxis( "Vertical",0 );
			}
		}
		catch( System.Exception )
		{

		}
    }


    /// <summary>
    /// These UI hooks act only once their button name has been polled.
    /// </summary>
    public void PrimaryFire( bool state )
	{
		updateButton( "Fire1",state );
    }

    public void GrenadeThrow( bool state )
	{
		updateButton( "Fire3",state );
    }

    public void MeleeKick( bool state )
	{
		updateButton( "Melee",state );
    }
}
