/*
 * Drives a networked player character: it reads input through ZPlayerInput, turns it into Animator
 * parameters and body rotation, and places the main camera in the mode that LateUpdate picks from
 * camType each frame. For the owning, non-AI instance it raycasts to find the aim point, sets
 * primaryFire when the hit is on the Player layer or tagged Enemy, and a coroutine turns that flag
 * into fire presses. Remote copies instead ease toward the pose and camera values received in
 * OnPhotonSerializeView. Grenade throws and hit reactions run as coroutines that hold isBusy. A
 * static registry of zombies, keyed by instance ID, stores each one's distance and screen bounds
 * and feeds a weighted random choice of body part.
 */
using UnityEngine;
using UnityEngine.PostProcessing;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// All per-frame work happens in LateUpdate, so it runs after the Animator has posed the body.
/// Start must complete before this component is networked or before any zombie is registered,
/// because those paths use fields that Start fills in.
/// </summary>
public class PlayerMovement : MonoBehaviour
{	
	/// <summary>
	/// animatorObj carries the Animator and is the body that gets moved and turned. fpsCam,
	/// fpsCamAiming and fpsCamSprint are the anchors fpsHolder switches between. LHandIK and
	/// RHandIK are hand goals used only in fps mode.
	/// </summary>
	public Transform animatorObj, fpsCam, fpsCamAiming, fpsCamSprint, commonRaycaster, meleeCam, LHandIK, RHandIK, IKPivot;
	/// <summary>
	/// Left-hand grip goal assigned from outside this class; while it is null, the non-fps IK
	/// branch keeps blendIK at 0.
	/// </summary>
	[HideInInspector] public Transform LHandIK_Weapon;
	/// <summary>
	/// Current first-person camera anchor: Start sets it to fpsCam, and UpdateFPS swaps it for the
	/// aiming or sprint anchor.
	/// </summary>
	private Transform fpsHolder;
	/// <summary>
	/// Start deactivates each entry of multiplayerTurnOffObj on remote copies and on AI players.
	/// </summary>
	public Transform[] multiplayerTurnOffObj, hideSkins;
	/// <summary>
	/// LateUpdate sends fps and tps to UpdateOriginal plus ThirdPersonCamera, and sends side and
	/// melee to UpdatePlatformer plus their own camera methods.
	/// </summary>
	public enum CamType {fps, tps, side, melee};

	[Header("------------ Camera -----------")]
	public Transform gimbalPivot, cameraHolder, aimTarget, crosshair, pl_crosshair, lasercrosshair;
	/// <summary>
	/// Smoothed camera position after the anti-clip linecast in ThirdPersonCamera; this is what the
	/// main camera is set to.
	/// </summary>
	private Vector3 camHolderAnticlipped = Vector3.zero;
	/// <summary>
	/// Blend weight used to return to the unobstructed holder position: it sinks toward 0.01 while
	/// the view is blocked and climbs back toward 1 once it is clear.
	/// </summary>
	private float lerper = 1;
	private Quaternion qr2 = Quaternion.identity;
	private Vector3 lerpos = Vector3.zero;
	private Vector3 fwdLerped = Vector3.zero;
	public Vector3 camAimingOffset, camZoomGain, camFpsOffset;
	/// <summary>
	/// World point under the virtual cursor, written by PlatformerCamera and used to build lookFwd.
	/// </summary>
	private Vector3 autoAimPoint = Vector3.zero;
	/// <summary>
	/// Virtual cursor in screen pixels. It starts at the screen centre in side mode, moves 10
	/// pixels per unit of mouse axis, and is clamped to the screen.
	/// </summary>
	private Vector3 mousePos = Vector3.zero;
	/// <summary>
	/// Multipliers on the side camera's back distance (x) and sideways offset (y); scroll input
	/// grows them by 0.01 and 0.012 per unit.
	/// </summary>
	private Vector3 scrollZoom = Vector3.one;
	private Ray ray = new Ray();
	/// <summary>
	/// Side is the starting mode; Start may switch it to tps depending on the saved location.
	/// </summary>
	private CamType camType = CamType.side;

	[Header("------------ Camera Local poses -----------")]
	private Vector3 camHolderOriginal;
	public Vector3 camDefTPSLocalPos,camDefFpsLocalPos, camDefSideLocalPos;
	
	[Header("------------ Aimer ------------")]
	public LayerMask lm;
	/// <summary>
	/// Derived from lm in Start; used for the camera anti-clip linecast and for the ground check.
	/// </summary>
	private LayerMask lmAnticlip;

	[Header("------------ Grenade ----------")]
	public Transform grenade;
	public Transform grenadeSpawnPoint;
	/// <summary>
	/// A value of 50 makes ComputeProb zero the weights of body indices 1 to 8.
	/// </summary>
	[HideInInspector]public int weaponType;
	/// <summary>
	/// Slots 0 and 2 make primaryAutoFire release the trigger after a few frames instead of holding
	/// it down.
	/// </summary>
	public int weaponSlot;


	[Header("------------ Skins ----------")]
	public SkinnedMeshRenderer[] SkinGroup1;
	/// <summary>
	/// Same rule as SkinGroup1, using MatGroup2.
	/// </summary>
	public SkinnedMeshRenderer[] SkinGroup2;
	public Material[] MatGroup1;
	public Material[] MatGroup2;


	private Animator anim;
	private float inputMagnitude;
	private float horizontal;
	private float vertical;
	private float scroll;
	private float HorAimAngle;
	private float VerAimAngle;
	private float inputAngle;
	private float moveStartAngle;
	private bool grenadeButton, meleeButton, fireButton, sprintButton;
	/// <summary>
	/// True while the grenade or hit coroutine runs. It freezes inputMagnitude, blocks new grenade
	/// throws and turns off left-hand weapon IK.
	/// </summary>
	private bool isBusy;
	private Camera mainCamera;
	private Vector3 camEuler;
	private Quaternion camRotation;
	private CharacterController cc;
	private PostProcessingProfile pp;
	public float vignetteAmount;
	
	private PhotonView m_PhotonView;
	private ZPlayerInput zInput;
	private HUDProcessing hud;
	/// <summary>
	/// Set only at the end of Start; until then OnPhotonSerializeView sends and reads nothing.
	/// </summary>
	private bool isReady = false;
	/// <summary>
	/// Static, so it holds the animatorObj of whichever instance ran Start last; every zombie
	/// distance is measured from it.
	/// </summary>
	private static Transform thisPlayer;
	private Vector3 lookFwdXZ, lookFwd, playerFwd;
	/// <summary>
	/// Left-hand IK weight; it eases toward 1 while weapon IK is active and drops straight to 0
	/// otherwise, so each activation fades in again.
	/// </summary>
	private float blendIK = 0;
	private VignetteModel.Settings vigSettings;
	/// <summary>
	/// True from the first airborne frame until the ground sphere hits again. It makes the fall
	/// crossfade fire once and stops SprintHandler from acting in the air.
	/// </summary>
	private bool isFallingTrig = false;
	private RaycastHit anticlipHit;
	/// <summary>
	/// When true, ThirdPersonCamera and PlatformerCamera return before moving the main camera,
	/// leaving it to whatever set the flag.
	/// </summary>
	public bool sfxInProgress = false;
	private RaycastHit hitInfo;
	private float camLerp;
	/// <summary>
	/// Read by primaryAutoFire every frame; set by the aim methods from what the aim ray hit.
	/// </summary>
	private bool primaryFire = false;
	private RaycastHit rHit;
	
	/// <summary>
	/// Static index into the filtered collider list in updateAimTargetSnapOn. It is kept across
	/// frames so the aim stays on one part, and reset to -1 when the ray leaves a target.
	/// </summary>
	private static int targetColliderNum = -1;

	/// <summary>
	/// sprintDown and sprintUp are one-shot events. SprintHandler sets them, the writer clears them
	/// right after sending them once, and SprintHandlerMultiplayer clears them on the receiver
	/// after acting.
	/// </summary>
	class SyncData{public bool sprintDown = false; public bool sprintUp = false; public Vector3 pos = Vector3.zero; public Quaternion qu = Quaternion.identity; public Vector3 campos = Vector3.zero; public Quaternion camqu = Quaternion.identity;}

	private SyncData syncData = new SyncData();



	void Awake(){
		
	}

  	/// <summary>
  	/// Waits five end-of-frames, then reads the saved skin index and folds values above 4 down by 5
  	/// (7 becomes 2). AI picks 0 to 4, since the integer Random.Range excludes its max. The choice
  	/// is sent as a buffered RPC to all, so players who join later also get it.
  	/// </summary>
  	private IEnumerator SetSkinPending(){
	    yield return new WaitForEndOfFrame ();
	    yield return new WaitForEndOfFrame ();
	    yield return new WaitForEndOfFrame ();
	    yield return new WaitForEndOfFrame ();
	    yield return new WaitForEndOfFrame ();
	    int r = PlayerPrefs.GetInt("playerSkin", 0);
	    if(r>4){r = r - 5;}
	    if(zInput.isAI){r = Random.Range(0,5);}
      	m_PhotonView.RPC("RPC_SetSkin", PhotonTargets.AllBuffered, r);   
  	}

  	
	[PunRPC]
	public void RPC_SetSkin(int num){
		if( SkinGroup1.Length > 0 ){
			foreach(SkinnedMeshRenderer SMR in SkinGroup1){
				SMR.material = MatGroup1[num];
			}
		}

		if( SkinGroup2.Length > 0 ){
			foreach(SkinnedMeshRenderer SMR in SkinGroup2){
				SMR.material = MatGroup2[num];
			}
		}
	}

	/// <summary>
	/// Gets components and settings first, because the camera and skin steps below use
	/// m_PhotonView, zInput, hud and the main camera.
	/// </summary>
	void Start(){

		fpsHolder = fpsCam;
		sensitivityX = PlayerPrefs.GetFloat("SensX", 2.0f);
		sensitivityY = PlayerPrefs.GetFloat("SensY", 2.0f);
		invertY = PlayerPrefs.GetFloat("InvertY", -1.0f);
		m_PhotonView = GetComponent< PhotonView >();
		zInput = GetComponent<ZPlayerInput>();
		hud = GetComponentInChildren<HUDProcessing>();
		cc = GetComponentInChildren<CharacterController>();
		rotationX = 0;

		mainCamera = Camera.main;
		anim = animatorObj.GetComponent<Animator>();
		// Each Start overwrites this shared static, so distance checks follow the latest spawned
		// player.
		PlayerMovement.thisPlayer = animatorObj;
		// The 1.4-unit lift above the feet is the same offset every update method uses for the
		// camera pivot.
		gimbalPivot.position = animatorObj.position + 1.4f*Vector3.up;
		// Animator layer 1 runs at full weight; grenadeCoroutine fades it to 0 and then restores
		// it.
		anim.SetLayerWeight(1, 1.0f);
		
		//---------- Camera -------//
		camHolderOriginal = cameraHolder.localPosition;

		pp = mainCamera.GetComponent<PostProcessingBehaviour>().profile;
		vigSettings = pp.vignette.settings;
		// lookForwardVector turned 90 degrees about Y; with the default (0,0,1) this gives
		// (1,0,0). The side camera uses it for its sideways offset.
		lookRightVector = Quaternion.Euler(0, 90, 0)*lookForwardVector;

		if(!m_PhotonView.isMine || zInput.isAI){
			for(int i = 0; i < multiplayerTurnOffObj.Length; i++){
				multiplayerTurnOffObj[i].gameObject.SetActive(false);
			}
		}
		
        StartCoroutine(primaryAutoFire());
        // Integer division: 3 base grenades, plus 1 per 500 total frags, plus purchased ones. For
        // example, 1200 frags and 2 bought give 3+2+2 = 7.
        grenadeCount = 3 + PlayerPrefs.GetInt("totalFrags", 0)/500 + PlayerPrefs.GetInt("grenadesBought", 0);
        hud.i_currentGrenades = grenadeCount;
        StartCoroutine(primaryAutoFire());

        crosshair.gameObject.SetActive(false);
        // XOR flips the Player, Water and Enemy bits of lm. If lm has those layers set they are
        // cleared, which keeps the camera linecast and ground sphere from hitting characters or
        // water.
        lmAnticlip.value = lm.value ^ ( 1<<LayerMask.NameToLayer("Player")|1<<LayerMask.NameToLayer("Water")|1<<LayerMask.NameToLayer("Enemy"));
        // Side mode starts with the virtual cursor centred and touch input on, except in the
        // Windows editor.
        if(camType == CamType.side){ 
        	crosshair.gameObject.SetActive(false);
        	mousePos.x = Screen.width * 0.5f;
		    mousePos.y = Screen.height * 0.5f;
		    zInput.isTouch = true;
		    if( Application.platform == RuntimePlatform.WindowsEditor ){
		    	zInput.isTouch = false;
		    }
        }

        // The key is the saved location name and number joined by an underscore; a true entry
        // calls SwitchCamera, which moves from side to tps.
        if( Constants.fpsCam[ PlayerPrefs.GetString("locationName", "null")+"_"+PlayerPrefs.GetInt("locationNum", 0) ] ){
        	SwitchCamera();
        }else{
        	camType = CamType.side;
        }

        // Starting camera spot: 4 units back scaled by zoom, 1.3 to the right, 0.3 up from the
        // pivot.
        mainCamera.transform.position = gimbalPivot.position - Vector3.forward*4.0f*scrollZoom.x + Vector3.right*1.3f*scrollZoom.y + 0.3f*Vector3.up;

        // Only the owner picks a skin; the buffered RPC carries it to every other copy.
        if(m_PhotonView.isMine){
	        StartCoroutine(SetSkinPending());
	    }
	    StartCoroutine(SendStat());
	    isReady = true;
	}

	/// <summary>
	/// Orders and compares only by dist, so sorting puts the nearest zombie first and two zombies
	/// at the same distance count as equal. The hash is dist cut down to an int.
	/// </summary>
	class ZNode : System.IEquatable<ZNode>, System.IComparable<ZNode> {
		/// <summary>
		/// Must hold at least 12 entries: index 11 is the reference point for bounds, and
		/// ComputeProb reads indices 0 to 11.
		/// </summary>
		public Rigidbody[] bodies;
		public float dist;
		public int instance;
		public Camera mCam;
		/// <summary>
		/// Screen-space rectangle (left, right, top, bottom) in pixels; the constructor collapses
		/// it to one point.
		/// </summary>
		public class ZBounds{
			public float L,R,T,B;
			public ZBounds(Vector3 hips){
				L = hips.x;
				R = hips.x;
				T = hips.y;
				B = hips.y;
			}
		}
		public ZBounds bound;
		
		/// <summary>
		/// Counts ZNode constructions; nothing here lowers it when a zombie is deleted.
		/// </summary>
		public static int indexIncrement = 0;
	 /// <summary>
	 /// Needs thisPlayer already set by some Start, because the distance is taken from it right
	 /// away.
	 /// </summary>
	 public ZNode(int ID, Vector3 p, ref Rigidbody[] bd){
	 	mCam = Camera.main;
	 	dist = (PlayerMovement.thisPlayer.position - p).magnitude;
	 	instance = ID;
	 	bodies = bd;
	 	bound = new ZBounds( mCam.WorldToScreenPoint(	bodies[11].transform.TransformPoint( bodies[11].centerOfMass) 	) );
	 	indexIncrement ++;
	 }
     public int CompareTo(ZNode comparePart) {
         // A null value means that this object is greater.
         if (comparePart == null)
             return 1;
         
         else
             return this.dist.CompareTo(comparePart.dist);
     }
	     
     public override bool Equals(object obj) {
         if (obj == null) return false;
         ZNode objAsPart = obj as ZNode;
         if (objAsPart == null) return false;
         else return Equals(objAsPart);
     }
     public bool Equals(ZNode other) {
         if (other == null) return false;
         return (this.dist.Equals(other.dist));
     }
     public override int GetHashCode() {
         return (int) dist;
     }

     /// <summary>
     /// Seeds the rectangle at body 11's screen point, then widens it by each body's point padded
     /// by 5 pixels. A point at x=100 pushes L to 95 and R to 105 if they are not already wider.
     /// The loop stops before the last body, which is index 11 itself when the array has 12
     /// entries.
     /// </summary>
     public void recalcBounds(){
     	Vector3 h = mCam.WorldToScreenPoint( bodies[11].transform.TransformPoint( bodies[11].centerOfMass) );
     	bound.L = h.x;
     	bound.R = h.x;
     	bound.T = h.y;
     	bound.B = h.y;
     	for(int x=0; x<(bodies.Length-1); x++){
     		h = mCam.WorldToScreenPoint( bodies[x].transform.TransformPoint( bodies[x].centerOfMass) );
     		if(h.x-5 <= bound.L){ bound.L = h.x - 5; }
     		if(h.x+5 >= bound.R){ bound.R = h.x + 5; }
     		if(h.y-5 <= bound.B){ bound.B = h.y - 5; }
     		if(h.y+5 >= bound.T){ bound.T = h.y + 5; }
     	}
     }
	}




	/// <summary>
	/// Zombie nodes; SortZombies reorders them by distance.
	/// </summary>
	private static List<ZNode> zombies = new List<ZNode>();
	/// <summary>
	/// Maps a zombie's instance ID to its current index in zombies; RefreshHashes must run after
	/// any change to the list's order or length.
	/// </summary>
	private static SortedList<int, int> zHashes = new SortedList<int, int>(); // Hashed Lookup


	/// <summary>
	/// The node is appended first, and its index is then looked up by ID. SortedList.Add throws on
	/// an ID that is already registered.
	/// </summary>
	public static void AddZombie(int instanceID, Vector3 pos, ref Rigidbody[] bodies){
		zombies.Add( new ZNode(instanceID, pos, ref bodies) );
		zHashes.Add(instanceID, zombies.FindIndex(x => x.instance == instanceID));
		RefreshHashes();
	}
	 
	/// <summary>
	/// Removing from the list shifts every later index down by one, so RefreshHashes recomputes all
	/// of them. An unknown ID gives index -1, and RemoveAt then throws.
	/// </summary>
	public static void DeleteZombie(int instanceID){
		int a = zombies.FindIndex(x => x.instance == instanceID);
		zHashes.Remove(instanceID);
		zombies.RemoveAt(a);
		RefreshHashes();
	}

	/// <summary>
	/// An ID that is not registered throws on the dictionary lookup; the catch swallows it, so the
	/// report is silently dropped.
	/// </summary>
	public static void ReportPos(int ID, Vector3 pos){
		try{
			zombies[ zHashes[ID] ].dist = (thisPlayer.position - pos).magnitude;
			zombies[ zHashes[ID] ].recalcBounds();
		}catch(System.Exception ex){}
	}

	
	/// <summary>
	/// Start overwrites this from PlayerPrefs, where the default is -1.
	/// </summary>
	[HideInInspector] public float invertY = 1.0f;
	private enum RotationAxes { MouseXAndY = 0, MouseX = 1, MouseY = 2 }
    private RotationAxes axes = RotationAxes.MouseXAndY;

    /// <summary>
    /// Yaw limits of plus or minus 360 and pitch limits of plus or minus 45 degrees; GetAxes
    /// applies them only outside fps mode.
    /// </summary>
    private float minimumX = -360f, maximumX = 360f;
    private float minimumY = -45f, maximumY = 45f;

    private Quaternion originalRotation;



    /// <summary>
    /// Upper bound on the horizontal axis; 0 would block rightward input while leaving leftward
    /// input intact.
    /// </summary>
    public float horizontalClamp = 1.0f;
    private Vector2 mouseLook = Vector3.zero;
    private Vector2 movingAxes = Vector2.zero;


	/// <summary>
	/// Only values are reassigned, and setting the value of an existing key leaves the Keys
	/// collection unchanged, so iterating it while writing is fine.
	/// </summary>
	private static void RefreshHashes(){ 
		IList<int> kL = zHashes.Keys;
		for(int i = 0; i < kL.Count; i++){
			zHashes[kL[i]] = zombies.FindIndex(x => x.instance == kL[i]);
		}
	}

	/// <summary>
	/// Forwards MSG_Reloading to every weapon in WeaponManager; weapons without a handler are
	/// skipped because no receiver is required.
	/// </summary>
	[PunRPC]
  public void RPC_Reloading(int dummy){
  	Debug.Log("RPC_Reloading");
    WeaponManager wm = GetComponent<WeaponManager>();
    	for(int w = 0; w < wm.weapons.Length; w++){
    		wm.weapons[w].SendMessage("MSG_Reloading",SendMessageOptions.DontRequireReceiver);
    	}
  }



	public float currentAimingFOV = 60;
	public Vector3 currentAimingOffset = Vector3.zero;
	public int grenadeCount = 3;
	/// <summary>
	/// Saves the value immediately, so it survives a restart and is read back in Start.
	/// </summary>
	public void SensitivityXChanged(float val){PlayerPrefs.SetFloat("SensX", val); this.sensitivityX = val; PlayerPrefs.Save(); }
	public void SensitivityYChanged(float val){PlayerPrefs.SetFloat("SensY", val); this.sensitivityY = val; PlayerPrefs.Save(); }
	/// <summary>
	/// Stores true as 1 and false as -1, then reads the value back so invertY matches what was
	/// stored.
	/// </summary>
	public void InvertYChanged(bool val){ 
		if(val){ 
			PlayerPrefs.SetFloat("InvertY", 1.0f); 
		}else{ 
			PlayerPrefs.SetFloat("InvertY", -1.0f); 
		}
		PlayerPrefs.Save();
		invertY = PlayerPrefs.GetFloat("InvertY", 1.0f); 
	}








	/// <summary>
	/// The write and read branches must serialize the same fields in the same order. The reader
	/// applies the camera holder straight away, while the pose in syncData is eased in by the
	/// update methods.
	/// </summary>
	public void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info ) {
		if(!isReady){return;}
		if( stream.isWriting ) {
			syncData.pos = animatorObj.position;
			syncData.qu = animatorObj.rotation;
			syncData.campos = cameraHolder.position;
			syncData.camqu = cameraHolder.rotation;
			stream.Serialize( ref syncData.pos );
			stream.Serialize( ref syncData.qu );
			stream.Serialize( ref syncData.campos );
			stream.Serialize( ref syncData.camqu );
			stream.Serialize( ref inputMagnitude );
			stream.Serialize( ref HorAimAngle );
			stream.Serialize( ref VerAimAngle );
			stream.Serialize( ref horizontal );
			stream.Serialize( ref vertical );
			stream.Serialize( ref inputPlane );
			stream.Serialize( ref xyQuaternion );
			stream.Serialize( ref moveStartAngle );
			stream.Serialize( ref syncData.sprintDown );
			stream.Serialize( ref syncData.sprintUp );
			// Clearing after the send means each sprint press or release goes out in exactly one
			// packet.
			if(syncData.sprintDown){syncData.sprintDown = false;}
			if(syncData.sprintUp){syncData.sprintUp = false;}
		} else {
			stream.Serialize( ref syncData.pos );
			stream.Serialize( ref syncData.qu );
			stream.Serialize( ref syncData.campos );
			stream.Serialize( ref syncData.camqu );
			stream.Serialize( ref inputMagnitude );
			stream.Serialize( ref HorAimAngle );
			stream.Serialize( ref VerAimAngle );
			stream.Serialize( ref horizontal );
			stream.Serialize( ref vertical );
			stream.Serialize( ref inputPlane );
			stream.Serialize( ref xyQuaternion );
			stream.Serialize( ref moveStartAngle );
			stream.Serialize( ref syncData.sprintDown );
			stream.Serialize( ref syncData.sprintUp );
			cameraHolder.position = syncData.campos;
			cameraHolder.rotation = syncData.camqu;
		}
	}
	/// <summary>
	/// The update method for each mode must run before its camera method, because GetAxes and the
	/// aim values feed the camera step.
	/// </summary>
	void LateUpdate(){
		
		switch(camType){
			case CamType.fps: UpdateOriginal();ThirdPersonCamera();break;
			case CamType.tps: UpdateOriginal();ThirdPersonCamera();break;
			case CamType.side: UpdatePlatformer(); PlatformerCamera(); break;
			case CamType.melee: UpdatePlatformer(); MeleeCamera(); break;
		}
		
	}
	/// <summary>
	/// aimingWalkGain is 0.2 while aiming and 1 otherwise; it scales the Horizontal and Vertical
	/// animator parameters, so aiming slows the walk blend.
	/// </summary>
	float animPosZ = 10, aimingWalkGain = 1;
	/// <summary>
	/// Remote copies close 10% of the gap to the synced pose each frame; the owner reads input and
	/// works out aim angles.
	/// </summary>
	void UpdateOriginal(){
		if(!m_PhotonView.isMine){
			animatorObj.position = Vector3.Lerp(animatorObj.position, syncData.pos, 0.1f);
			animatorObj.rotation = Quaternion.Lerp(animatorObj.rotation, syncData.qu, 0.1f);
		}else{

			GetAxes();

			//HorAimAngle --------------------
			HorAimAngle = Vector3.Angle(lookFwdXZ, animatorObj.forward);
			// Vector3.Angle is unsigned (0 to 180), so the sign comes from which side of the body
			// the look direction falls on.
			if(Vector3.Dot(lookFwdXZ, animatorObj.right) < 0){ HorAimAngle*= (-1); }
			// Pitch from the up component of lookFwd: y = 0.5 gives asin 0.5 = 30 degrees. The
			// clamp keeps rounding errors out of the asin range.
			VerAimAngle = Mathf.Asin( Mathf.Clamp( Vector3.Dot(lookFwd, Vector3.up), -1, 1) )*Mathf.Rad2Deg;
			//HorAimAngle --------------------

			
		}
		
		anim.SetFloat("HorAimAngle", HorAimAngle, 0.15f, Time.deltaTime);
		anim.SetFloat("HorAimAngleFake", HorAimAngle, 0.15f, Time.deltaTime);
		anim.SetFloat("VerAimAngle", VerAimAngle, 0.05f, Time.deltaTime);
		
		
		camRotation = Quaternion.Euler(camEuler);
		
		gimbalPivot.position = animatorObj.position + 1.4f*Vector3.up;
		gimbalPivot.localRotation = xyQuaternion;
		//.................. anim magic ..........................

		//.......... InputMagnitude
		if(!isBusy){inputMagnitude = inputPlane.magnitude;}
		
		//.........inputAngle
		Quaternion qr2 = Quaternion.FromToRotation( Vector3.forward, inputPlane );
		moveStartAngle = qr2.eulerAngles.y;
		// Folds 0 to 360 into -180 to 180: pure left input (-1,0,0) gives 270, which becomes -90.
		if(moveStartAngle > 180){ moveStartAngle -=360;}
		
		anim.SetFloat("Horizontal", aimingWalkGain*horizontal, 0.15f, Time.deltaTime);
		anim.SetFloat("Vertical", aimingWalkGain*vertical, 0.15f, Time.deltaTime);
		anim.SetFloat("InputAngle", moveStartAngle, 0.15f, Time.deltaTime);
		anim.SetFloat("InputMagnitude", inputMagnitude);
		anim.SetFloat("WalkStartAngle", moveStartAngle);
		// Under 0.5 means no input, which triggers the stop state. When moving, the owner turns
		// the body 10% per frame toward the camera's flattened forward.
		if(inputMagnitude < 0.5f){
			anim.SetBool("IsStopRU", true);
		}else{
			anim.SetBool("IsStopRU", false);
			if(m_PhotonView.isMine){
				Vector3 fwdXZ = cameraHolder.forward;
				fwdXZ.y = 0;
				animatorObj.rotation = Quaternion.Lerp(animatorObj.rotation, Quaternion.LookRotation(fwdXZ, Vector3.up), 0.1f) ;
			}
			anim.SetFloat("WalkStopAngle", moveStartAngle);
		}
		//................. anim magic ..........................
		
		if(m_PhotonView.isMine){SprintHandler();}else{SprintHandlerMultiplayer(syncData.sprintDown, syncData.sprintUp);}
		


		if(zInput.GetButtonDown("Fire3")){
			toGrenadeThrow();
		}
		
		groundDetect();

		// Everything below is local-camera feel (FOV, holder offset, vignette), so only the human
		// owner runs it.
		if(!m_PhotonView.isMine || zInput.isAI){return;}

		
		// Aiming eases FOV toward currentAimingFOV and moves the holder to camAimingOffset minus
		// the weapon's currentAimingOffset, fading the vignette in. Releasing eases back to 60
		// degrees and the default TPS offset.
		if(zInput.GetAxis("Aim") > 0.1f){
			aimingWalkGain = 0.2f;
			mainCamera.fieldOfView = Mathf.Lerp(mainCamera.fieldOfView, currentAimingFOV, 0.1f);
			cameraHolder.localPosition = Vector3.Lerp(cameraHolder.localPosition, camAimingOffset - currentAimingOffset,  0.1f); 
			
			pp.vignette.enabled = true;
			vigSettings.intensity = Mathf.Lerp(vigSettings.intensity, vignetteAmount, 0.1f);
			pp.vignette.settings = vigSettings;
		}else{
			aimingWalkGain = 1;
			mainCamera.fieldOfView = Mathf.Lerp(mainCamera.fieldOfView, 60f, 0.1f);
			cameraHolder.localPosition =  Vector3.Lerp(cameraHolder.localPosition, camDefTPSLocalPos, 0.1f);
			
			vigSettings.intensity = Mathf.Lerp(vigSettings.intensity, 0.0f, 0.1f);
			pp.vignette.settings = vigSettings;
		}
	}
	void UpdatePlatformer(){
		// The local position is captured before the remote lerp; its z is the drift off the
		// side-scrolling lane, measured in parent space.
		Vector3 posLeft = animatorObj.localPosition;
		if(!m_PhotonView.isMine){
			animatorObj.position = Vector3.Lerp(animatorObj.position, syncData.pos, 0.1f);
			animatorObj.rotation = Quaternion.Lerp(animatorObj.rotation, syncData.qu, 0.1f);
		}else{

			GetAxes();

			//HorAimAngle --------------------
			HorAimAngle = Vector3.Angle(lookFwdXZ, animatorObj.forward);
			if(Vector3.Dot(lookFwdXZ, animatorObj.right) < 0){ HorAimAngle*= (-1); }
			VerAimAngle = Mathf.Asin( Mathf.Clamp( Vector3.Dot(lookFwd, Vector3.up), -1, 1) )*Mathf.Rad2Deg;
			//HorAimAngle --------------------

			if(zInput.isAI){HorAimAngle = 0;VerAimAngle = 0;}
		}



		Vector3 animPos = animatorObj.position;
		float coeff = 0;

		// Pulls the character back toward z = 0 while moving sideways. For posLeft.z = -0.8, coeff
		// is 0.8, kept because it is at least 0.5; with horizontal at 0.5 this adds 0.4 to
		// Vertical. Drift under 0.5 or horizontal input under 0.2 adds nothing.
		coeff = Mathf.Clamp(-posLeft.z, -1, 1);
		if(Mathf.Abs(coeff) < 0.5f){coeff = 0;}
		if(Mathf.Abs(horizontal) >= 0.2f){
			coeff *= Mathf.Abs(horizontal);
		}else{
			coeff = 0;
		}


		// More than 3 units off the lane, forward or back input may only point back toward it.
		if(posLeft.z > 3){
			vertical = Mathf.Clamp(vertical, -1, 0.0f);
			inputPlane.z = vertical;
		}
		if(posLeft.z < (-3)){
			vertical = Mathf.Clamp(vertical, 0.0f, 1);
			inputPlane.z = vertical;
		}

		// Renormalized because the z clamp above can change inputPlane's length.
		inputPlane.Normalize();
		
		
		anim.SetFloat("HorAimAngle", HorAimAngle, 0.15f, Time.deltaTime);
		anim.SetFloat("VerAimAngle", VerAimAngle, 0.05f, Time.deltaTime);
		gimbalPivot.position = animatorObj.position + 1.4f*Vector3.up;
		
		
		//.................. anim magic ..........................

		//.......... InputMagnitude
		if(!isBusy){inputMagnitude = inputPlane.magnitude;}
		
		
		

		// Turns the body toward the lane's facing, faster with more input.
		if(inputMagnitude > 0.1f){
			animatorObj.rotation = Quaternion.Lerp(animatorObj.rotation, Quaternion.LookRotation(lookForwardVector), 0.1f*inputMagnitude);
		}

		//.........inputAngle
		Quaternion qr2 = Quaternion.FromToRotation( Vector3.forward, inputPlane );
		moveStartAngle = qr2.eulerAngles.y;
		if(moveStartAngle > 180){ moveStartAngle -=360;}
		
		anim.SetFloat("Horizontal", aimingWalkGain*horizontal, 0.15f, Time.deltaTime);
		anim.SetFloat("Vertical", aimingWalkGain*vertical + coeff, 0.15f, Time.deltaTime);
		anim.SetFloat("InputAngle", moveStartAngle, 0.15f, Time.deltaTime);
		anim.SetFloat("InputMagnitude", inputMagnitude);
		
		if(inputMagnitude < 0.5f){
			anim.SetBool("IsStopRU", true);
		}else{
			anim.SetBool("IsStopRU", false);
			anim.SetFloat("WalkStopAngle", moveStartAngle);
			anim.SetFloat("WalkStartAngle", moveStartAngle);
		}
		//................. anim magic ..........................

		if(m_PhotonView.isMine){SprintHandler();}else{SprintHandlerMultiplayer(syncData.sprintDown, syncData.sprintUp);}
		
		



	
		if(zInput.GetButtonDown("Fire3")){
			toGrenadeThrow();
		}
		
		groundDetect();








		if(!m_PhotonView.isMine || zInput.isAI){return;}
		
		if(zInput.GetAxis("Aim") > 0.1f){
			aimingWalkGain = 0.2f;
			// Side mode zooms to half the weapon's aiming FOV and rests at 45 degrees rather than
			// 60.
			mainCamera.fieldOfView = Mathf.Lerp(mainCamera.fieldOfView, currentAimingFOV * 0.5f, 0.1f);
			cameraHolder.localPosition = Vector3.Lerp(cameraHolder.localPosition, camAimingOffset - currentAimingOffset,  0.1f); 
			
			pp.vignette.enabled = true;
			vigSettings.intensity = Mathf.Lerp(vigSettings.intensity, vignetteAmount, 0.1f);
			pp.vignette.settings = vigSettings;
		}else{
			aimingWalkGain = 1;
			mainCamera.fieldOfView = Mathf.Lerp(mainCamera.fieldOfView, 45f, 0.1f);
			cameraHolder.localPosition =  Vector3.Lerp(cameraHolder.localPosition, camDefSideLocalPos, 0.1f);
			
			vigSettings.intensity = Mathf.Lerp(vigSettings.intensity, 0.0f, 0.1f);
			pp.vignette.settings = vigSettings;
		}
	}

	/// <summary>
	/// First-person variant of UpdateOriginal. On top of the shared steps it snaps yaw to the mouse
	/// and chooses fpsHolder, with sprint taking precedence over aiming.
	/// </summary>
	void UpdateFPS(){
		
		
		if(!m_PhotonView.isMine){
			animatorObj.position = Vector3.Lerp(animatorObj.position, syncData.pos, 0.1f);
			animatorObj.rotation = Quaternion.Lerp(animatorObj.rotation, syncData.qu, 0.1f);
		}else{

			GetAxes();

			//HorAimAngle --------------------
			HorAimAngle = Vector3.Angle(lookFwdXZ, animatorObj.forward);
			if(Vector3.Dot(lookFwdXZ, animatorObj.right) < 0){ HorAimAngle*= (-1); }
			VerAimAngle = Mathf.Asin( Mathf.Clamp( Vector3.Dot(lookFwd, Vector3.up), -1, 1) )*Mathf.Rad2Deg;
			//HorAimAngle --------------------
		}
		
		anim.SetFloat("HorAimAngle", HorAimAngle, 0.05f, Time.deltaTime);
		anim.SetFloat("VerAimAngle", VerAimAngle, 0.05f, Time.deltaTime);
		anim.SetFloat("HorAimAngleFake", HorAimAngle, 0.05f, Time.deltaTime);
		
		
		camRotation = Quaternion.Euler(camEuler);
		
		gimbalPivot.position = animatorObj.position + 1.4f*Vector3.up;
		gimbalPivot.localRotation = xyQuaternion;
		//.................. anim magic ..........................

		//.......... InputMagnitude
		if(!isBusy){inputMagnitude = inputPlane.magnitude;}
		
		//.........inputAngle
		Quaternion qr2 = Quaternion.FromToRotation( Vector3.forward, inputPlane );
		moveStartAngle = qr2.eulerAngles.y;
		if(moveStartAngle > 180){ moveStartAngle -=360;}
		
		anim.SetFloat("Horizontal", aimingWalkGain*horizontal, 0.15f, Time.deltaTime);
		anim.SetFloat("Vertical", aimingWalkGain*vertical, 0.15f, Time.deltaTime);
		anim.SetFloat("InputAngle", moveStartAngle, 0.15f, Time.deltaTime);
		anim.SetFloat("InputMagnitude", inputMagnitude);
		anim.SetFloat("WalkStartAngle", moveStartAngle);
		
		
		// A rate of 50*deltaTime is at or above 1 for frames of 20 ms or more, so the body's yaw
		// follows the mouse almost at once.
		animatorObj.rotation = Quaternion.Lerp(animatorObj.rotation, xQuaternion, 50*Time.deltaTime);
		if(inputMagnitude > 0.1f){
			animatorObj.rotation = Quaternion.Lerp(animatorObj.rotation, Quaternion.LookRotation(lookForwardVector), 0.1f*inputMagnitude);
		}


		if(inputMagnitude < 0.5f){
			anim.SetBool("IsStopRU", true);
		}else{
			anim.SetBool("IsStopRU", false);
			if(m_PhotonView.isMine){
				animatorObj.rotation = Quaternion.Lerp(animatorObj.rotation, xyQuaternion,0.1f) ;
				anim.SetFloat("InputMagnitude", inputMagnitude);
			}
			anim.SetFloat("WalkStopAngle", moveStartAngle);
		}
		//................. anim magic ..........................

		if(m_PhotonView.isMine){SprintHandler();}else{SprintHandlerMultiplayer(syncData.sprintDown, syncData.sprintUp);}
		


		if(zInput.GetButtonDown("Fire3")){
			toGrenadeThrow();
		}
		
		groundDetect();

		if(!m_PhotonView.isMine || zInput.isAI){return;}

		// Aiming is refused while the Animator reports a reload, so the view does not zoom in
		// during the reload pose.
		bool isReloading = anim.GetBool("IsReload");
		if(zInput.GetAxis("Aim") > 0.1f && !isReloading){
			fpsHolder = fpsCamAiming;
			aimingWalkGain = 0.2f;
			mainCamera.fieldOfView = Mathf.Lerp(mainCamera.fieldOfView, currentAimingFOV, 0.1f);
			cameraHolder.localPosition = Vector3.Lerp(cameraHolder.localPosition, camAimingOffset - currentAimingOffset,  0.1f); 
			pp.vignette.enabled = true;
			vigSettings.intensity = Mathf.Lerp(vigSettings.intensity, vignetteAmount, 0.1f);
			pp.vignette.settings = vigSettings;
		}else{
			fpsHolder = fpsCam;
			aimingWalkGain = 1;
			mainCamera.fieldOfView = Mathf.Lerp(mainCamera.fieldOfView, 60f, 0.1f);
			cameraHolder.localPosition =  Vector3.Lerp(cameraHolder.localPosition, camDefFpsLocalPos, 0.1f);
			vigSettings.intensity = Mathf.Lerp(vigSettings.intensity, 0.0f, 0.1f);
			pp.vignette.settings = vigSettings;
		}


		// Checked after the aiming choice, so sprinting overrides the aiming anchor.
		if(zInput.GetButton("Sprint")){
			fpsHolder = fpsCamSprint;
		}
		
	}


	/// <summary>
	/// In fps mode both hands are pinned to fixed goals on layer 0, but only while aiming. In other
	/// modes the left hand fades onto the weapon grip, except while Rifle_Reload_2 plays on layer 3
	/// or isBusy is set.
	/// </summary>
	public void OnAnimatorIK(int layerIndex){
		int dead = Animator.StringToHash("Rifle_Reload_2");
		int cur = anim.GetCurrentAnimatorStateInfo(3).shortNameHash;
		if(camType == CamType.fps){
			
			if(layerIndex == 0 && aimingWalkGain < 1){
				anim.SetIKPositionWeight(AvatarIKGoal.LeftHand,0.9f);
				anim.SetIKPositionWeight(AvatarIKGoal.RightHand,0.3f);
				
				anim.SetIKRotationWeight(AvatarIKGoal.LeftHand,0.9f);
				anim.SetIKRotationWeight(AvatarIKGoal.RightHand,0.8f);
				
				anim.SetIKPosition(AvatarIKGoal.LeftHand,LHandIK.position);
				anim.SetIKPosition(AvatarIKGoal.RightHand, RHandIK.position);
				
				
				anim.SetIKRotation(AvatarIKGoal.LeftHand, LHandIK.rotation);
				anim.SetIKRotation(AvatarIKGoal.RightHand, RHandIK.rotation);
			}
		}else{
			if(LHandIK_Weapon != null && dead != cur && ! isBusy){
				if(layerIndex == 0){
					 blendIK = Mathf.Lerp(blendIK, 1, 5*Time.deltaTime);
					 anim.SetIKPositionWeight(AvatarIKGoal.LeftHand,blendIK);
				     anim.SetIKRotationWeight(AvatarIKGoal.LeftHand, blendIK);
					 anim.SetIKPosition(AvatarIKGoal.LeftHand,LHandIK_Weapon.position);
				     anim.SetIKRotation(AvatarIKGoal.LeftHand, LHandIK_Weapon.rotation);
				}
			}else{
				blendIK = 0;
			}
		}
	}
    private void groundDetect(){  
    	// AI players never change the falling state here.
    	if(zInput.isAI){return;}
      // A 0.5-radius sphere just above the feet, against the world without players and zombies
      // (the player's own CharacterController is always inside it). isFallingTrig makes the fall
      // crossfade fire once per airborne spell.
      if(Physics.CheckSphere(animatorObj.position + 0.1f*Vector3.up, 0.5f, lmAnticlip.value, QueryTriggerInteraction.Ignore)){
      	anim.SetBool("IsFalling", false);
      	isFallingTrig = false;
      }else{
      	if(!isFallingTrig){
	      	Debug.Log("falling");
	      	anim.SetBool("IsFalling", true);
	      	anim.CrossFadeInFixedTime("Rifle_FallingLoop", 0.2f);
	      	anim.ResetTrigger("SprintEnd");
	      	isFallingTrig = true;
	      	// Clears the shooting block that SprintHandler sets, so a sprint that ends in a fall
	      	// does not leave firing disabled.
	      	GunShootingBase.forbidShoot = false;
	    }
      }  
   }


	/// <summary>
	/// Aims from the current first-person anchor. lookFwd is the body's forward pitched by
	/// rotationY, and IKPivot takes pitch and yaw as Euler angles.
	/// </summary>
	void FPSCamera(){
		updateAimTarget(fpsHolder.position, fpsHolder.forward);
		
		lookFwd = Quaternion.AngleAxis(rotationY, animatorObj.right)*animatorObj.forward;
		lookFwdXZ = lookFwd;
		lookFwdXZ.y = 0;
		lookFwdXZ.Normalize();
		
		Vector3 k = Vector3.zero;
		k.x = rotationY;k.y = rotationX;
		IKPivot.localRotation = Quaternion.Euler(k);


		if(!m_PhotonView.isMine || zInput.isAI){return;}
		
		mainCamera.transform.position = fpsHolder.position;
		mainCamera.transform.rotation = fpsHolder.rotation;
		
	}
	
	/// <summary>
	/// Aims along the camera holder. A linecast from the pivot to the holder catches walls in
	/// between; on a hit the camera eases to 0.5 units in front of the surface along its normal.
	/// </summary>
	void ThirdPersonCamera(){
		updateAimTarget(cameraHolder.position, cameraHolder.forward);

		lookFwd = (aimTarget.position - gimbalPivot.position).normalized;

		lookFwdXZ = lookFwd;
		lookFwdXZ.y = 0;
		lookFwdXZ.Normalize();
		
		if(Physics.Linecast (gimbalPivot.position, cameraHolder.position, out anticlipHit, lmAnticlip.value)){
			camHolderAnticlipped = Vector3.Lerp(camHolderAnticlipped , anticlipHit.point + 0.5f*anticlipHit.normal, 0.1f);
			lerper = Mathf.Lerp(lerper, 0.01f, 0.1f);
		}else{
			lerper = Mathf.Lerp(lerper, 1.0f, 0.05f);
			camHolderAnticlipped = Vector3.Lerp(camHolderAnticlipped , cameraHolder.position , lerper );
		} 
		

		if(sfxInProgress){return;}
		if(!m_PhotonView.isMine || zInput.isAI){return;}
		
		mainCamera.transform.position = camHolderAnticlipped;
		mainCamera.transform.rotation =  cameraHolder.rotation;
	}

	/// <summary>
	/// Moves the virtual cursor, casts through it to find the aim point, and places the camera
	/// beside the pivot. The offsets are: back along lookForwardVector by camDefSideLocalPos.x
	/// times zoom x, sideways by .z times zoom y, and up by .y.
	/// </summary>
	void PlatformerCamera(){
		Cursor.lockState = CursorLockMode.None;
		mousePos.x += 10*zInput.GetAxis("Mouse X");
		mousePos.y += 10*zInput.GetAxis("Mouse Y");
		mousePos.x = Mathf.Clamp(mousePos.x, 0, Screen.width);
		mousePos.y = Mathf.Clamp(mousePos.y, 0, Screen.height);
		float aimDistance = 100;

		if(sfxInProgress){return;}
		if(!m_PhotonView.isMine || zInput.isAI){return;}

		ray = mainCamera.ScreenPointToRay(mousePos);
		// Leaves out the Player layer so the cursor ray cannot hit the character itself.
		LayerMask noPlayerMask = lm.value ^ (1<<LayerMask.NameToLayer("Player"));
		if(Physics.Raycast(ray, out hitInfo, aimDistance + 20, noPlayerMask.value)){
			autoAimPoint = hitInfo.point;
			updateAimTargetPlatformer(mainCamera.transform.position, autoAimPoint, hitInfo.collider.gameObject.layer, hitInfo.collider.tag);
		}else{
			// On a miss the aim point is placed 102 units along the cursor ray, and layer -1 with
			// a null tag turns primaryFire off.
			hitInfo.point = ray.origin + ray.direction*(aimDistance + 2);
			autoAimPoint = hitInfo.point;
			updateAimTargetPlatformer(mainCamera.transform.position, autoAimPoint, -1, null);
		}

		lookFwd = (autoAimPoint - commonRaycaster.position).normalized;
		lookFwdXZ = lookFwd;
		lookFwdXZ.y = 0;
		lookFwdXZ.Normalize();

		scrollZoom.x += 0.01f*scroll;
		scrollZoom.y += 0.012f*scroll;
		Vector3 camPos = gimbalPivot.position - lookForwardVector*camDefSideLocalPos.x*scrollZoom.x + lookRightVector*camDefSideLocalPos.z*scrollZoom.y + Vector3.up*camDefSideLocalPos.y;

		float camAngle = Vector3.Angle(mainCamera.transform.forward, gimbalPivot.position - mainCamera.transform.position);
		float angleBlend = Mathf.Clamp01(0.05f*camAngle);

		Vector3 playerScreenPos = mainCamera.WorldToScreenPoint(anim.transform.position);
		playerScreenPos.x -= 0.5f*Screen.width;
		float innerEdge = -0.25f*Screen.width;
		float outerEdge = -0.35f*Screen.width;
		float edgeGain = 0;
		float inputDamp = 1.0f/(1.0f + (Mathf.Abs(horizontal) + Mathf.Abs(vertical)));
		if(playerScreenPos.x > innerEdge && playerScreenPos.x < outerEdge){
			camLerp = Mathf.Lerp(camLerp, 0.5f + 0.2f*Mathf.Abs(playerScreenPos.x)/Screen.width, 5*Time.deltaTime);
		}else{
			if(playerScreenPos.x >= outerEdge){
				edgeGain = inputDamp*Mathf.Abs(Mathf.Abs(playerScreenPos.x/outerEdge) - 1);
			}else{
				edgeGain = inputDamp*2*Mathf.Abs(Mathf.Abs(playerScreenPos.x/innerEdge) - 1);
			}
			camLerp = edgeGain + 0.2f*Mathf.Abs(playerScreenPos.x)/Screen.width;
		}

		mainCamera.transform.position = camPos;
		// The camera looks along the lane's facing with a slight downward tilt, not at the player.
		mainCamera.transform.LookAt(mainCamera.transform.position + lookForwardVector - 0.05f*Vector3.up);
	}

	/// <summary>
	/// Eases toward the meleeCam anchor at 10*deltaTime per frame.
	/// </summary>
	void MeleeCamera(){
		mainCamera.transform.position = Vector3.Lerp(mainCamera.transform.position, meleeCam.position, 10*Time.deltaTime);
		mainCamera.transform.rotation = Quaternion.Lerp(mainCamera.transform.rotation, meleeCam.rotation, 10*Time.deltaTime);
	}
	

	void updateAimTarget(Vector3 pos, Vector3 fwd){
		// The ray starts 3 units ahead so it does not hit the player's own body, and reaches 70
		// units. The owner snaps aimTarget to the hit while remote copies ease toward it. A miss
		// leaves primaryFire at its last value.
		if(Physics.Raycast(pos + 3*fwd, fwd, out rHit, 70 ,lm.value)){		
			if(m_PhotonView.isMine){
				aimTarget.position = rHit.point;
			}else{
				aimTarget.position = Vector3.Lerp(aimTarget.position, rHit.point, 0.1f);	
			}
			if(m_PhotonView.isMine && !zInput.isAI){
				if(rHit.collider.gameObject.layer == LayerMask.NameToLayer("Player")){
					primaryFire = true;
				}else if(rHit.collider.gameObject.tag == "Enemy"){
					primaryFire = true;
				}else{
					primaryFire = false;
				}
			}
		}else{
			if(m_PhotonView.isMine){
				aimTarget.position = pos + 70*fwd;
			}else{
				aimTarget.position = Vector3.Lerp(aimTarget.position, pos + 70*fwd, 0.1f);
			}
		}
		// Points aimTarget back toward the ray origin.
		aimTarget.LookAt(pos);

		Debug.DrawRay(pos, 100*fwd, Color.magenta);
		pl_crosshair.position = new Vector3(Screen.width/2, Screen.height/2, 0);

	}

	/// <summary>
	/// Aim-assist variant that casts a sphere of radius 1. On a player or enemy it keeps the box
	/// colliders under that target's root and sticks to one of them at random. A remote copy eases
	/// toward the hit point.
	/// </summary>
	void updateAimTargetSnapOn(Vector3 pos, Vector3 fwd){

      if (Physics.SphereCast(pos + 3*fwd, 1.0f, fwd, out rHit ,70, lm.value)){
			
            if (m_PhotonView.isMine && !zInput.isAI)
            {
                if (rHit.collider.gameObject.layer == LayerMask.NameToLayer("Player") ||
			          rHit.collider.gameObject.tag == "Enemy"){

					List<Collider> cols = new List<Collider>(rHit.collider.transform.root.GetComponentsInChildren<BoxCollider>());

					for(int i = 0; i < cols.Count; i++){
						try{
						// Drops boxes whose bounds size has squared length under 0.3 (a 0.3 cube
						// gives 0.27) and those of dead zombies. A root with no ZombieManager
						// throws, and the catch keeps that collider.
						if(cols[i].bounds.size.sqrMagnitude < 0.3f || cols[i].transform.root.GetComponent<ZombieManager>().isDead) {
							cols.RemoveAt(i);i--;
						}
						}catch(System.Exception e){}
					}

					if(cols.Count > 0){
						if(targetColliderNum < 0 || targetColliderNum >= cols.Count){
						targetColliderNum = Random.Range(0, cols.Count);
						}
						aimTarget.position = cols[targetColliderNum].transform.position;
						primaryFire = true;
                        pl_crosshair.position = mainCamera.WorldToScreenPoint(aimTarget.position);
                    } else {
						if(Physics.Raycast(pos + 3*fwd, fwd, out rHit, 70 ,lm.value)){
							aimTarget.position = rHit.point;
						}else{
							aimTarget.position = pos + 70*fwd;
						}
						primaryFire = false;
					}
					
				}else{
					if(Physics.Raycast(pos + 3*fwd, fwd, out rHit, 70 ,lm.value)){
						aimTarget.position = rHit.point;
					}else{
						aimTarget.position = pos + 70*fwd;
					}
					primaryFire = false;
					targetColliderNum = -1;
				}
            }else{
                aimTarget.position = Vector3.Lerp(aimTarget.position, rHit.point, 0.1f);
            }
				
		}else{
			if(m_PhotonView.isMine){
				aimTarget.position = pos + 70*fwd;
			}else{
				aimTarget.position = Vector3.Lerp(aimTarget.position, pos + 70*fwd, 0.1f);
			}
		}
		aimTarget.LookAt(pos);
		
		float pointScale = (aimTarget.position - pos).magnitude * 0.04f;
		Debug.DrawRay(pos, 100*fwd, Color.magenta);
		// Moves the on-screen crosshair 70% of the way to the target's screen point each frame.
		pl_crosshair.position = Vector3.Lerp(pl_crosshair.position, mainCamera.WorldToScreenPoint(aimTarget.position), 0.7f);
	}

	/// <summary>
	/// Owner and human aim at the given point, while remote or AI copies ease to 50 units ahead of
	/// the body. primaryFire is true only for the Player layer or the Enemy tag, so -1 with null
	/// means no fire.
	/// </summary>
	void updateAimTargetPlatformer(Vector3 Origin, Vector3 pos, int layer, string tag){

		if(m_PhotonView.isMine && !zInput.isAI){
			aimTarget.position = pos;
		}else{
			aimTarget.position = Vector3.Lerp(aimTarget.position,  animatorObj.position + 50 * animatorObj.forward, 0.1f);
		}

		
		if(layer == LayerMask.NameToLayer("Player")){
			primaryFire = true;
		}else if(tag == "Enemy"){
			primaryFire = true;
		}else{
			primaryFire = false;
		}

		aimTarget.rotation = mainCamera.transform.rotation;


		
		pl_crosshair.position = Vector3.Lerp(pl_crosshair.position, mainCamera.WorldToScreenPoint(aimTarget.position), 0.9f);
		float pointScale = (aimTarget.position - Origin).magnitude * 0.04f;
		// Crosshair scale grows 0.04 per unit of distance (25 units gives scale 1), so it keeps
		// roughly the same size on screen.
		crosshair.localScale = pointScale * Vector3.one;
		lasercrosshair.localScale = crosshair.localScale;

	}
	
	
	
 	/// <summary>
 	/// Loaded from PlayerPrefs in Start and updated by the settings callbacks above.
 	/// </summary>
 	[HideInInspector] public float sensitivityX;
    [HideInInspector] public float sensitivityY;


    /// <summary>
    /// Accumulated yaw (X) and pitch (Y) in degrees. Melee and GetAxes can reset or clamp them.
    /// </summary>
    public float rotationX = 0F;
    public float rotationY = 0F;
    
    
    private Quaternion xQuaternion;
    private Quaternion yQuaternion;
	private Quaternion xyQuaternion;
	public Vector3 lookForwardVector = Vector3.forward;
	public Vector3 lookRightVector = Vector3.right;
	/// <summary>
	/// x is horizontal and z is vertical input, normalized so that diagonal input is not longer
	/// than straight input.
	/// </summary>
	private Vector3 inputPlane = Vector3.zero;
	/// <summary>
	/// AI skips the mouse but still clamps its angles and rebuilds the quaternions. fps mode leaves
	/// the angles unclamped. With axes fixed at MouseXAndY, only the first branch runs.
	/// </summary>
	void GetAxes(){
		if(axes == RotationAxes.MouseXAndY){      
			if(!zInput.isAI){
	            rotationX += zInput.GetAxis("Mouse X")*sensitivityX;
	            rotationY += zInput.GetAxis("Mouse Y")*sensitivityY*invertY;
	        }
	            if(camType != CamType.fps){
	                rotationY = ClampAngle (rotationY, minimumY, maximumY);	
	                rotationX = ClampAngle (rotationX, minimumX, maximumX);
	            }
	            xyQuaternion = Quaternion.Euler(rotationY, rotationX, 0) ;
	            xQuaternion = Quaternion.AngleAxis (rotationX, Vector3.up);
	            yQuaternion = Quaternion.AngleAxis (rotationY, - Vector3.right);
		}else if (axes == RotationAxes.MouseX){ 
			if(!zInput.isAI){
				rotationX += zInput.GetAxis("Mouse X")*sensitivityX;
			}
			        rotationX = ClampAngle (rotationX, minimumX, maximumX);			        
		            xQuaternion = Quaternion.AngleAxis (rotationX, Vector3.up);
		} else{                                                              
			if(!zInput.isAI){
				rotationY += zInput.GetAxis("Mouse Y")*sensitivityY*invertY;
			}
			        rotationY = ClampAngle (rotationY, minimumY, maximumY);
		            yQuaternion = Quaternion.AngleAxis (-rotationY, Vector3.right);  
		}
		
		
		// PageUp toggles camera mode; it reads Input directly rather than going through zInput.
		if(Input.GetKeyDown(KeyCode.PageUp)){
			SwitchCamera();
		}
		
		
		// Outside tps, melee turns the body toward the aim point flattened to body height and
		// resets yaw to 0.
		if(zInput.GetButtonDown("Melee")){
			if(camType != CamType.tps){
				Vector3 fwdXZ = aimTarget.position;
				fwdXZ.y = animatorObj.transform.position.y;

				animatorObj.LookAt( fwdXZ);
				rotationX = 0.0f;
			}
			anim.SetTrigger("IsMelee");
			
		}

		// Horizontal input is capped above by horizontalClamp; vertical input is not clamped here.
		horizontal = Mathf.Clamp(zInput.GetAxis("Horizontal"), -1f, horizontalClamp);
		vertical = zInput.GetAxis("Vertical");
		scroll = zInput.GetAxis("Mouse ScrollWheel"); 
		inputPlane.z = vertical;
		inputPlane.x = horizontal;
		inputPlane.Normalize();

                     
	}


    /// <summary>
    /// Returns to side mode one second after it is started.
    /// </summary>
    private IEnumerator returnToNormCamera(CamType t){
		yield return new WaitForSeconds(1.0f);
		camType = CamType.side;
	}





	
    /// <summary>
    /// Wraps only once before clamping: 370 becomes 10 and -400 becomes -40, but 800 becomes 440
    /// and is then clamped to max.
    /// </summary>
    public static float ClampAngle (float angle, float min, float max) { 
        if (angle < -360F)
            angle += 360F;
        if (angle > 360F)
            angle -= 360F;			
        return Mathf.Clamp (angle, min, max);
    }

    /// <summary>
    /// Toggles between side and tps; fps or melee both go to side. AI players never switch.
    /// </summary>
    private void SwitchCamera(){
    	if(zInput.isAI){return;}
    	Debug.Log("Cam type: "+camType);
		if(camType == CamType.side ){
			camType = CamType.tps;
		}else{
			camType = CamType.side;
		}
		Debug.Log("Cam type: "+camType);
	}


	/// <summary>
	/// Sprint can only start while moving and not falling. It blocks shooting and sets a one-shot
	/// flag that OnPhotonSerializeView sends.
	/// </summary>
	void SprintHandler(){
		if(isFallingTrig){
				return;
		}
		if(zInput.GetButtonDown("Sprint") && inputMagnitude > 0.5f){
			anim.ResetTrigger("SprintEnd");
			anim.CrossFadeInFixedTime("SprintLoop", 0.3f);
			GunShootingBase.forbidShoot = true;
			syncData.sprintDown = true;
		}
		if(zInput.GetButtonUp("Sprint")){
			anim.SetTrigger("SprintEnd");
	       	GunShootingBase.forbidShoot = false;
	       	syncData.sprintUp = true;
		}
	}
	/// <summary>
	/// Acts only while the synced input says the character is moving, clearing each flag once it is
	/// used.
	/// </summary>
	void SprintHandlerMultiplayer(bool buttonDown, bool buttonUp){
		if(inputMagnitude > 0.5f){
			if(buttonDown){
				anim.ResetTrigger("SprintEnd");
				anim.CrossFadeInFixedTime("SprintLoop", 0.3f);
				syncData.sprintDown = false;
			}
			if(buttonUp){
				anim.SetTrigger("SprintEnd");
				syncData.sprintUp = false;
			}
		}
	}
	
	
	/// <summary>
	/// Refused while busy or out of grenades; otherwise the coroutine takes one grenade.
	/// </summary>
	public void toGrenadeThrow(){
		if(isBusy){
			return;
		}
		if(grenadeCount <= 0){
			return;
		}
		StartCoroutine(grenadeCoroutine());
		
		
	}
	
	/// <summary>
	/// Fades layer 1 out in 0.1 steps, each waiting at least a frame, before the throw animation
	/// plays. The target is fixed before the 0.6-second windup, the grenade is launched with a
	/// 15-unit impulse toward it, and the layer is restored 0.5 seconds later.
	/// </summary>
	private IEnumerator grenadeCoroutine(){
		isBusy = true;
		grenadeCount--;
		hud.i_currentGrenades = grenadeCount;
		float lweight = 1.0f;
		while(lweight > 0.1f){
			lweight -= 0.1f;
			yield return new WaitForSeconds(0.01f);
			anim.SetLayerWeight(1, lweight);
		}
		anim.SetLayerWeight(1, 0f);
		inputMagnitude = 0;
		Vector3 throwPoint = aimTarget.position;
		anim.SetBool("IsGrenade", true);
		yield return new WaitForSeconds(0.6f);
		anim.SetBool("IsGrenade", false);
		Transform t = Instantiate(grenade, grenadeSpawnPoint.position, Quaternion.identity);
		t.LookAt(throwPoint, Vector3.up);
		t.GetComponent<Rigidbody>().AddForce((throwPoint - grenadeSpawnPoint.position).normalized*15, ForceMode.Impulse);
		yield return new WaitForSeconds(0.5f);
		anim.SetLayerWeight(1, 1.0f);
		isBusy = false;
	}
	
	
	
	/// <summary>
	/// Starts a hit reaction that blocks input for half a second.
	/// </summary>
	public void toGetHit(Transform source, float health){
		
		StartCoroutine(hitCoroutine(source, health));
	}
	
	/// <summary>
	/// Cancels any grenade animation and plays the hit pose. Afterwards it turns to face the
	/// source, and counterattacks with melee if health is above 0.
	/// </summary>
	private IEnumerator hitCoroutine(Transform source, float health){
		isBusy = true;
		inputMagnitude = 0;
		anim.SetBool("IsGrenade", false);
		anim.SetBool("IsHit1", true);
		
		yield return new WaitForSeconds(0.5f);
		anim.SetBool("IsHit1", false);
		isBusy = false;

		if(source != null){
			animatorObj.LookAt(source);
			if(health > 0){
				anim.SetTrigger("IsMelee");
			}
		}
	}
	/// <summary>
	/// Inside the Unity editor only, sends one web request and waits for it; in builds the
	/// coroutine ends at once.
	/// </summary>
	private IEnumerator SendStat(){
        string url3 = "http://stats.example/projectstat.php?salt=SALT_PLACEHOLDER";
        if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor){
            using (WWW www = new WWW(url3)){
                Debug.Log("You should remove this coroutine. Thank you for purchase!");
                yield return www;
            }
        }
    }
	

	/// <summary>
	/// Runs only for the local human player. Slots 0 and 2 pulse the trigger (pressed for three
	/// frames, then released for one), while other slots hold it pressed for as long as primaryFire
	/// stays true.
	/// </summary>
	private IEnumerator primaryAutoFire(){
        if(!m_PhotonView.isMine || zInput.isAI){
        	yield break;
        }
        while(true){
		yield return new WaitForEndOfFrame();
		if(primaryFire){
			zInput.PrimaryFire(true);
			if(weaponSlot == 0 || weaponSlot == 2){
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			zInput.PrimaryFire(false);

			yield return new WaitForEndOfFrame();
			}
		}else{
			zInput.PrimaryFire(false);
			yield return new WaitForEndOfFrame();
		}


		}
	}

  /// <summary>
  /// Once a second, sorts zombies nearest first, rebuilds the ID index, and picks a body part on
  /// the nearest one.
  /// </summary>
  private IEnumerator SortZombies(){
  	while(true){
  		yield return new WaitForSeconds(1);
  		zombies.Sort();
  		RefreshHashes();
        if(zombies.Count > 0){
          ComputeProb(zombies[0].dist);
        }
  	}
  }

  /// <summary>
  /// Twelve rows, one per body index. Column 0 is working space, column 1 is the weight at close
  /// range and column 2 the weight at long range.
  /// </summary>
  float[,] bodyAiming = new float[,] {
  	{0.0f, 2.0f, 0.1f},
  	{0.0f, 0.2f, 4.0f},
  	{0.0f, 0.2f, 4.0f},
  	{0.0f, 0.2f, 4.0f},
  	{0.0f, 0.2f, 4.0f},
  	{0.0f, 0.1f, 2.0f},
  	{0.0f, 0.1f, 3.0f},
  	{0.0f, 0.1f, 2.0f},
  	{0.0f, 0.1f, 3.0f},
  	{0.0f, 0.5f, 0.5f},
  	{0.0f, 1.0f, 0.5f},
  	{0.0f, 0.2f, 0.2f}};
  

  /// <summary>
  /// Body index chosen by the last ComputeProb call.
  /// </summary>
  private int targetBodyIndex = 1;


  /// <summary>
  /// Clamps distance to 3 to 15 and blends each row by d/15. For row 1 that gives 0.96 at d = 3 and
  /// 4.0 at d = 15. Parts with rigidbody drag over 0.1 and, for weaponType 50, parts 1 to 8 get
  /// weight 0. The cumulative values end at 100.
  /// </summary>
  void ComputeProb(float d){
  	d = Mathf.Clamp(d, 3, 15);
  	float accum = 0;
  	for(int i = 0; i <= 11; i++){
  		bodyAiming[ i , 0] = Mathf.Lerp(bodyAiming[ i, 1], bodyAiming[ i, 2], d/15.0f);
  		if(zombies[0].bodies[i].drag > 0.1f){bodyAiming[i, 0] = 0;}
  		if(i > 0 && i < 9 && weaponType == 50){bodyAiming[i, 0] = 0;}
  		accum += bodyAiming[i, 0];
  	}
  	// нормализуем сумму вероятностей для случайной стрельбы
  	accum = 1.0f / accum;
  	for(int i = 0; i <= 11; i++){
  		bodyAiming[i, 0] *= accum;
  	}
  	// устанавливаем окно для выбора от 0до1, 0до2 и тд для метода с рандомайзером
  	accum = 0;
  	for(int i = 0; i <= 11; i++){
  		accum += bodyAiming[ i , 0];
  		bodyAiming[i, 0] = accum*100;
  	}
  
  	targetBodyIndex = ChooseTargetBody( Random.Range(0.0f, 100.0f) );
  }
  /// <summary>
  /// Returns the first i whose range (cum[i-1], cum[i]] holds the value. With cum 5 and 20, the
  /// value 12 gives 1; values at or below cum[0] give 0.
  /// </summary>
  private int ChooseTargetBody(float value){
  	for(int i = 1; i < 12; i++){
  		if(value > bodyAiming[i-1, 0] && value <= bodyAiming[i, 0]){
  			return i;
  		}
  	}
  	return 0;
  }

  private void refreshBodyScreenPos(){
  	for(int i = 0; i < zombies[0].bodies.Length; i++){
  	}
  }


}
