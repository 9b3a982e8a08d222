/*
 * Runs one networked zombie: hit handling, per-limb damage and dismemberment, death, voice sounds
 * and animator sync over Photon. Awake picks a random animator variant on the owning client and
 * broadcasts it, turns body-part names into hash IDs, scales each part's health pool by total
 * health, tints the skins and starts the sound and radar coroutines. Damage enters through
 * BulletImpact, GrenadeExplosion, RedeemerExplosion or the fire handlers; these set lastWeaponType
 * and impactGain, and BloodSpurt then routes on the hit collider's name hash to deduct that part's
 * pool, spawn blood, detach limbs and call checkDeath or SetDead. SetDead acts only once per
 * client, then records stats, spawns loot and sends a buffered RPC. The first real damage makes
 * CancelOptimizationOnHit swap the single full skin for the per-part skins.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.AI;

public class ZombieManager : MonoBehaviour {

	/// <summary>
	/// Copied into fs_shadow.lightDirection half a second after Awake, and only when realtime
	/// shadows are off.
	/// </summary>
	public Vector3 sunDirection;
	public FS_ShadowSimple fs_shadow;
	public Animator animator;
	/// <summary>
	/// Awake picks a random index into this array; the owner sends it to every client through a
	/// buffered RPC, so the variant matches everywhere.
	/// </summary>
	public AnimatorOverrideController[] animVariants;
	/// <summary>
	/// Its right and forward axes tell side hits from frontal hits in AnimatorProcessing, and its
	/// position is where GiveLut spawns the loot.
	/// </summary>
	public Transform forwardSensor;
	public NavMeshAgent navAgent;
	/// <summary>
	/// Prefab slots used by index: 0 and 2 torso sprays, 1 head burst, 4 the rate-limited omni
	/// spurt, 5 blood attached to stumps, 6 limb spray, 8 trailing blood on detached pieces.
	/// </summary>
	public Transform[] bloods;
	RagdollControl_Lite ragdollControl;
	/// <summary>
	/// Fixed layout that Awake relies on, 16 entries: 0 head, 1-4 arms and shoulders, 5-8 legs, 9
	/// upper torso, 10 lower torso, 11 hips, 12-15 palms and elbows. Explosions target index 10,
	/// and extra pushes go to the hips at 11.
	/// </summary>
	public Rigidbody[] bodies;
	/// <summary>
	/// Torso pieces shown when the lower torso pool empties; entries from index 3 on are also
	/// detached and thrown out.
	/// </summary>
	public Transform[] liver;
	[Header ("Skin objects")]
	public Transform[] bodySkins;
	/// <summary>
	/// Mesh shown while the part skins are hidden. It gets the same tint and becomes shadow-only
	/// once CancelOptimizationOnHit(true) runs.
	/// </summary>
	public Transform fullSkin;
	/// <summary>
	/// Particle object switched on when the zombie catches fire; DeathByFireWait turns its emission
	/// off three seconds after death.
	/// </summary>
	public Transform flame;
	/// <summary>
	/// Skin pieces taken from bodySkins in Awake and hidden by the destruction helpers when the
	/// limb is lost.
	/// </summary>
	private Transform RightArm_Skin;
	private Transform RightShoulder_Skin;
	private Transform RightElbow_Skin;
	private Transform RightPalm_Skin;

	private Transform LeftArm_Skin;
	private Transform LeftShoulder_Skin;
	private Transform LeftElbow_Skin;
	private Transform LeftPalm_Skin;
	//legs
	[Header ("------Deprecated---------")]
	public Transform RightElbow_Phys;
	/// <summary>
	/// These physics pieces start inactive. ShoulderDestruction and PalmHalfDestruction read
	/// activeSelf as an "already detached" flag and return early.
	/// </summary>
	public Transform RightPalm_Phys;
	public Transform LeftElbow_Phys;
	public Transform LeftPalm_Phys;
	/// <summary>
	/// Taken from bodySkins in Awake, as the arm pieces are.
	/// </summary>
	private Transform RightUpLeg_Skin;
	private Transform RightDownLeg_Skin;
	private Transform RightFoot_Skin;
	/// <summary>
	/// Moved to the scene root and switched on when the lower leg is severed in the fatal branch of
	/// DownLegDestruction.
	/// </summary>
	public Transform RightDownLeg_Phys;

	private Transform LeftUpLeg_Skin;
	private Transform LeftDownLeg_Skin;
	private Transform LeftFoot_Skin;
	public Transform LeftDownLeg_Phys;
	//head
	private Transform head_Skin;
	/// <summary>
	/// Hidden together with head_Skin on a headshot.
	/// </summary>
	public Transform hair_Skin;
	[Header ("------END of Deprecated---------")]
	public Transform bloodHole;
	public Transform fakeObject;
	[Header ("------ Zombie Health ---------")]
	public float health = 100f;
	/// <summary>
	/// Fractions of health. With health 100, the three torso pools start at 5 points and each torso
	/// hit removes impactGain, so five hits at gain 1 or one hit at gain 8 empties one.
	/// </summary>
	public float health_Body = 0.05f;
	public float health_upBody = 0.05f;
	public float health_hips = 0.05f;
	/// <summary>
	/// Limb pools scale to 1 point at health 100. Limb hits remove 1, so a single hit empties the
	/// pool.
	/// </summary>
	private float health_RightArm = 0.01f;
	private float health_RightShoulder = 0.01f;
	private float health_RightPalm = 0.01f;
	private float health_RightElbow = 0.01f;
	
	private float health_LeftArm = 0.01f;
	private float health_LeftShoulder = 0.01f;
	private float health_LeftPalm = 0.01f;
	private float health_LeftElbow = 0.01f;
	private float health_LeftUpLeg = 0.01f;
	private float health_LeftDownLeg = 0.01f;
	private float health_RightUpLeg = 0.01f;
	private float health_RightDownLeg = 0.01f;
	/// <summary>
	/// Hash codes of the bodies' names, filled in Awake; BloodSpurt compares the hash of the hit
	/// object's name against them.
	/// </summary>
	private Body body;
	[Header ("------ Aux ---------")]
	public bool singleMaterial = false;
	public bool isDead = false;
	/// <summary>
	/// Copied into the Sprint animator bool by SetDistance once a player is within 50 units.
	/// </summary>
	[HideInInspector]public bool isFastZombie;
	Texture2D bloodDecal;
	public Texture2D tspurt;
	public Texture2D grayTex;

	private Color[][] bloodPixels = new Color[4][];
	private Color[][] nBloodPixels = new Color[4][];
	private Color[] srcPixels;
	/// <summary>
	/// Material copied from bodySkins[0] in Awake, assigned to every part renderer and tinted
	/// there.
	/// </summary>
	private Material upMat;
	[Header ("------SOUNDS---------")]
	public AudioClip[] fleshImpact;
	public AudioClip[] idleSFX;
	public AudioClip[] attackSFX;
	public AudioClip[] pursuitSFX;
	public AudioClip[] rageSFX;
	public AudioClip[] hurtSFX;
	public AudioClip[] onFireSFX;
	/// <summary>
	/// Its AudioSource becomes currentSound, the single voice channel for idle, pursuit, attack,
	/// rage and fire clips.
	/// </summary>
	public Transform headForSound;
	public Collider capsuleLOD;
	AudioSource currentSound;
	[Header ("Lut")]
	public Transform ammoLut;
	
	private bool optimizationGranted = true;
	/// <summary>
	/// Keyed by Rigidbody hash. Counts AddForceToLimb3 calls per body, and once a body reaches 4 it
	/// gets no more force.
	/// </summary>
	Dictionary<int, float> bodyAccels;
	/// <summary>
	/// Static, so it affects every zombie: while true, each BulletImpact also sets the target on
	/// fire.
	/// </summary>
	public static bool fireBullets = false;
	bool explodedByFire;
	/// <summary>
	/// Cleared once when fire starts. It gates both fire handlers so they run once, makes playSound
	/// use fire clips, and stops attacks in SetDistance.
	/// </summary>
	bool notOnFire = true;
	/// <summary>
	/// Set from the weapon code in BulletImpact. It is subtracted from torso pools and scales the
	/// death push, and any value above 1 makes a head hit fatal.
	/// </summary>
	float impactGain = 1f;
	/// <summary>
	/// Scratch buffer for OnPhotonSerializeView; it is reused for both writing and reading.
	/// </summary>
	private class SyncData 
	{
		public Vector3 pos  = Vector3.zero;
		public Quaternion qu = Quaternion.identity;
		public float animatorSpeed;
		public bool isAware;
		public bool sprint;
		public bool attack;
		public float speed;
	}
	/// <summary>
	/// One name hash per body part, matching the bodies index layout set up in Awake.
	/// </summary>
	private struct Body
	{
		public int head;
		public int leftArm;
		public int leftShoulder;
		public int rightArm;
		public int rightShoulder;
		public int leftLeg;
		public int leftUpLeg;
		public int rightLeg;
		public int rightUpLeg;
		public int upTorso;
		public int lowTorso;
		public int hips;
		public int leftPalm;
		public int leftElbow;
		public int rightPalm;
		public int rightElbow;
	}
	SyncData syncData = new SyncData();
	/// <summary>
	/// isMine decides which client broadcasts variant and fire RPCs, writes the stream and runs
	/// SetDistance.
	/// </summary>
	PhotonView pView;
	/// <summary>
	/// One-way latch: once CancelOptimizationOnHit(true) has run, further calls do nothing.
	/// </summary>
	bool optCanceled = false;
	/// <summary>
	/// Static flag; while it is true, each living zombie's ZombieSound loop calls RedeemerExplosion
	/// at PerksProcessor.redeemerPos.
	/// </summary>
	public static bool redeemed = false;

	/// <summary>
	/// Swaps in animVariants[t] and crossfades to Idle with zero duration, so the new controller
	/// starts from its idle state at once. t must be a valid index.
	/// </summary>
	[PunRPC] public void RPC_SetAnimVariant(int t)
	{
		if (pView.isMine) {
			animator.runtimeAnimatorController = animVariants [t];
			animator.CrossFade ("Idle", 0f);
		} else {
			animator.runtimeAnimatorController = animVariants [t];
			animator.CrossFade ("Idle", 0f);
		}
	}

	/// <summary>
	/// Called by name through Invoke from Awake.
	/// </summary>
	void SetShadowDir()
	{
		fs_shadow.lightDirection = sunDirection;
	}

	void Awake() {
		// A stored RTShadows value above 0 disables the projected shadow component; otherwise it
		// stays enabled and gets its direction later.
		bool rTShadows = PlayerPrefs.GetInt ("RTShadows", 0) > 0 ? true : false;
		if (rTShadows) {
			fs_shadow.enabled = false;
		}else {
			fs_shadow.enabled = true;
			Invoke ("SetShadowDir", 0.5f);
		}
		// Must be assigned before ZombieSound starts, which happens further down this method.
		currentSound = headForSound.GetComponent<AudioSource>();

		// Every client rolls r, but only the owner sends it. AllBuffered delivers it to clients
		// that join later as well.
		int r = Random.Range (0, animVariants.Length);
		pView = GetComponent<PhotonView>();
		if (pView.isMine) {
			pView.RPC("RPC_SetAnimVariant", PhotonTargets.AllBuffered, r);
		}
		syncData.pos = animator.transform.position;
		syncData.qu = animator.transform.rotation;
		isDead = false;
		
		isAware = false;
		isAttacking = false;
		isSprint = false;
		zState = ZombieState.idle;
		
		
		// Parts are identified by name hash, so two parts with the same name would share an ID,
		// and the first matching branch in BloodSpurt would take both.
		body.head = bodies[0].name.GetHashCode();
		body.leftArm = bodies[1].name.GetHashCode();
		body.leftShoulder = bodies[2].name.GetHashCode();
		body.rightArm = bodies[3].name.GetHashCode();
		body.rightShoulder = bodies[4].name.GetHashCode();
		body.leftLeg = bodies[5].name.GetHashCode();
		body.leftUpLeg = bodies[6].name.GetHashCode();
		body.rightLeg = bodies[7].name.GetHashCode();
		body.rightUpLeg = bodies[8].name.GetHashCode();
		body.upTorso = bodies[9].name.GetHashCode();
		body.lowTorso = bodies[10].name.GetHashCode();
		body.hips = bodies[11].name.GetHashCode();
		
		body.leftPalm = bodies[12].name.GetHashCode();
		body.leftElbow = bodies[13].name.GetHashCode();
		body.rightPalm = bodies[14].name.GetHashCode();
		body.rightElbow = bodies[15].name.GetHashCode();
		
		// Turns each fraction into points. For example, 0.01 × 100 gives each limb 1 point, and
		// 0.05 × 100 gives each torso pool 5.
		health_RightArm *= health;
		health_RightShoulder *= health;
		health_RightPalm *= health;
		health_RightElbow *= health;
		
		health_LeftArm *= health;
		health_LeftShoulder *= health;
		health_LeftPalm *= health;
		health_LeftElbow *= health;
		
		health_RightUpLeg *= health;
		health_RightDownLeg *= health;
		
		health_LeftUpLeg *= health;
		health_LeftDownLeg *= health;
		
		health_Body *= health;
		health_upBody *= health;
		health_hips *= health;
		
		ragdollControl = GetComponentInChildren<RagdollControl_Lite>();
		m = new Mesh();
		
		// Bitmask with only the noCollision layer's bit set.
		lm = 1 << LayerMask.NameToLayer("noCollision");
		// Adds between -0.1 and +0.05 to the playback speed so zombies do not move in lockstep.
		animator.speed += Random.Range (-0.1f, 0.05f);
		// Part skins cast no shadow; the shadow comes from fs_shadow or from fullSkin once it is
		// shadow-only.
		for (int i = 0; i<bodySkins.Length; i++) {
			var localSkin = bodySkins[i].GetComponentsInChildren<SkinnedMeshRenderer> ();
			for (int k = 0; k<localSkin.Length; k++) {
				localSkin[k].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			}
		}
		
		// Each channel is drawn from 0.8 to 1, giving a slight random tint per zombie.
		Color oneColor = Color.white;
		oneColor.r = Random.Range (0.8f, 1f);
		oneColor.g = Random.Range (0.8f, 1f);
		oneColor.b = Random.Range (0.8f, 1f);
		upMat = new Material (bodySkins [0].GetComponent<SkinnedMeshRenderer> ().material);
		
		for (int i = 0; i<bodySkins.Length; i++) {
			var localSkin = bodySkins[i].GetComponentsInChildren<SkinnedMeshRenderer> ();
			for (int k = 0; k<localSkin.Length; k++) {
				localSkin[k].material = upMat;
				localSkin[k].material.SetColor ("_Color", oneColor);
			}
		}
		// fullSkin gets the same tint, so swapping to the part skins keeps the colour.
		var fullSkinRenderer = fullSkin.GetComponentsInChildren<SkinnedMeshRenderer> ();
		for (int k = 0; k<fullSkinRenderer.Length; k++) {
			fullSkinRenderer[k].material.SetColor ("_Color", oneColor);
		}
		// Fixed bodySkins index mapping; the HoleSpurt calls in BloodSpurt use the same indices.
		RightArm_Skin = bodySkins[9];
		RightShoulder_Skin = bodySkins[7];
		RightElbow_Skin = bodySkins[8];
		RightPalm_Skin = bodySkins[10];
		
		
		LeftArm_Skin = bodySkins[5];
		LeftShoulder_Skin = bodySkins[3];
		LeftElbow_Skin = bodySkins[4];
		LeftPalm_Skin = bodySkins[6];
		
		RightUpLeg_Skin = bodySkins[20];
		RightDownLeg_Skin = bodySkins[19];
		RightFoot_Skin = bodySkins[17];
		
		LeftUpLeg_Skin = bodySkins[16];
		LeftDownLeg_Skin = bodySkins[15];
		LeftFoot_Skin = bodySkins[13];
		
		head_Skin = bodySkins[2];

		setBodyDrag();
		optimizationGranted = true;
		// Passing false hides every part skin without setting the latch, so fullSkin alone is
		// drawn until the first real damage.
		CancelOptimizationOnHit(false);
		notOnFire = true;
		
		StartCoroutine (ZombieSound());
		
		StartCoroutine(ZombieUpdateRadar());
		// Registered under the animator's instance ID; SetDead removes the zombie with the same ID
		// and Update reports its position.
		PlayerMovement.AddZombie (animator.GetInstanceID(), animator.transform.position, ref bodies);
	}
	
	/// <summary>
	/// Creates a zero hit counter for each rigidbody and sets uniform drag and spin limits.
	/// Dictionary.Add throws if the same rigidbody appears twice in bodies.
	/// </summary>
	void setBodyDrag() {
		bodyAccels = new Dictionary<int, float>();
		for (int i = 0; i<bodies.Length; i++) {
			bodyAccels.Add (bodies[i].GetHashCode(), 0f);
			bodies[i].angularDrag = 0.5f;
			bodies[i].drag = 0.1f;
			bodies[i].maxAngularVelocity = 7;
		}
	}
	void HideSkins() {
	}

	/// <summary>
	/// Local entry point for catching fire. Random.Range(0, 2) on ints gives 0 or 1, and the owner
	/// sends that value to the other clients so they play the same death variation.
	/// </summary>
	public void MSG_AttackedByFire()
	{
		if (notOnFire) {
			notOnFire = false;
			flame.gameObject.SetActive (true);
			float deathType = Random.Range (0, 2);
			animator.SetTrigger ("FireAttack");
			animator.SetFloat ("FireVariation", deathType);
			StartCoroutine (DeathByFireWait ());
			if (pView.isMine) {
				pView.RPC ("RPC_AttackedByFire", PhotonTargets.Others, deathType);
			}
		}
	}
	/// <summary>
	/// Remote version of MSG_AttackedByFire. It uses the received variation and does not send it
	/// on.
	/// </summary>
	[PunRPC] public void RPC_AttackedByFire(float deathType) 
	{
		if (notOnFire) {
			notOnFire = false;
			flame.gameObject.SetActive (true);
			animator.SetTrigger ("FireAttack");
			animator.SetFloat ("FireVariation", deathType);
			StartCoroutine (DeathByFireWait ());
		}
	}

	/// <summary>
	/// Burns the zombie until death. explVer from 81 to 99 (19 of 100 rolls) makes it explode 5-7
	/// seconds in; 31 to 80 bursts the head; 0 to 30 keeps looping until the animator becomes
	/// inactive. It then kills the zombie, darkens every skin and stops the flames three seconds
	/// later.
	/// </summary>
	IEnumerator DeathByFireWait()
	{
		bodySkins [21].gameObject.SetActive (true);
		ParticleSystem.EmissionModule em = flame.GetComponent<ParticleSystem>().emission;
		var tstart = Time.realtimeSinceStartup;
		var tExplosion = Random.Range (5f, 7f);
		// The original tint is read before the loop, so the burnt colour is 10% of it.
		var c = bodySkins [0].GetComponent<SkinnedMeshRenderer> ().material.GetColor ("_Color");
		currentSound.Stop ();
		currentSound.PlayOneShot (onFireSFX [Random.Range (0, onFireSFX.Length)]);
		var colorGain = 1f;
		int explVer = Random.Range(0, 100);
		while (animator.isActiveAndEnabled) {
			colorGain -= 0.01f;
			colorGain = Mathf.Clamp (colorGain, 0.3f, 1f);
			yield return new WaitForEndOfFrame ();
			if (explVer > 80) {
				if ((Time.realtimeSinceStartup - tstart) > tExplosion) {
					// Same burst as a sniper hit, but with force 100 and an upward modifier of
					// 0.25, centred on the hips.
					StartCoroutine(SniperProcessing (bodies [11].position, Vector3.up, 100f, 0.25f));
					break;
				}
			} else if (explVer > 30) {
				if ((Time.realtimeSinceStartup - tstart) > tExplosion) {
					// Code 666 is credited as a fire kill in UpdateFragStat.
					lastWeaponType = 666;
					BloodSpurt (bodies [0].gameObject, bodies [0].position, Vector3.up, Vector3.down, Vector3.zero, true, true);
					AudioSource.PlayClipAtPoint (fleshImpact [4], bodies [0].position);
					AudioSource.PlayClipAtPoint (fleshImpact [5], bodies [0].position);
					break;		
				}
			}
		}
		// Also set after the loop so the kill is counted as fire on every exit path.
		lastWeaponType = 666;
		SetDead ();
		for (int i = 0; i<bodySkins.Length; i++) {
			var localSkin = bodySkins[i].GetComponentsInChildren<SkinnedMeshRenderer> ();
			for (int k = 0; k<localSkin.Length; k++) {
				localSkin[k].material.SetColor ("_Color", c * 0.1f);
			}
		}
		var skins = fullSkin.GetComponentsInChildren<SkinnedMeshRenderer> ();
		for (int k = 0; k<skins.Length; k++) {
			skins[k].material.SetColor ("_Color", c * 0.1f);
		}
		yield return new WaitForSeconds (3f);
		em.enabled = false;
	}

	/// <summary>
	/// Main hit entry. It records the weapon code, sets impactGain, handles the sniper torso burst
	/// and chain, then lets BloodSpurt apply damage to the part that was hit. Codes 50, 99 and 1000
	/// set remoteReport, which reaches BloodSpurt as its fatal flag.
	/// </summary>
	public void BulletImpact(Vector3 hitSource, Vector3 hitPoint, GameObject hitTarget, int weaponType, Vector3 hitNormal)
	{
		if (fireBullets) {
			MSG_AttackedByFire ();
		}
		bool remoteReport = false;
		optimizationGranted = false;
		lastWeaponType = weaponType;
		
		// There is no default case, so any other code keeps impactGain from the previous hit.
		switch (weaponType) {
		case 556://ak47
			impactGain = 1f;
			break;
		case 38://.38spec
			impactGain = 3f;
			break;//pistol
		case 380: //igla
			impactGain = 3f;
			break; //pistol
		case 44://zument44
			impactGain = 8f;
			break; //pistol
		case 440://deagle
			impactGain = 10f;
			break; //pistol
		case 442://shotgun
			impactGain = 12f;
			break; //pistol
		case 50://sniper
			impactGain = 16f;
			remoteReport = true;
			break; //pistol
		case 99://grenade
			impactGain = 22f;
			remoteReport = true;
			break; //pistol
		case 1000://desecrator
			impactGain = 999f;
			remoteReport = true;
			break; //pistols
		}
		
		Vector3 hitDir = (hitPoint - hitSource).normalized;
		
		float force = 150f;
		if (weaponType == 0) {
			force = 0f;
		}
		if (weaponType == 50) { //***SNIPER***
			force *= 2f;
			remoteReport = true;
			
			int r = hitTarget.name.GetHashCode();
			// A sniper hit on the upper torso, lower torso or hips bursts the whole body through
			// SniperExplosion.
			if (r == body.upTorso || r == body.lowTorso || r == body.hips) {
				var localSrc = hitPoint;
				SniperExplosion(localSrc, hitDir);
			} else {
				// Otherwise casts a 1-unit ray centred on the hit point and takes the first
				// Enemy-tagged torso collider among the results as the burst centre.
				auxHit = Physics.RaycastAll (hitPoint - 0.5f*hitDir, hitDir, 1f);
				for (int i = 0; i<auxHit.Length; i++) {
					if (auxHit[i].collider.gameObject.tag == "Enemy") {
						r = auxHit[i].collider.transform.name.GetHashCode();
						if (r == body.upTorso || r == body.lowTorso || r == body.hips) {
							SniperExplosion (auxHit[i].point, hitDir);
							break;
						}
					}
				}
			}
			// Started on every sniper hit, whether or not a torso was found.
			StartCoroutine(SniperPropagation(hitPoint, hitDir));

		} //***SNIPER-END***
		health--;
		BloodSpurt (hitTarget, hitPoint, hitDir, hitNormal, hitSource, remoteReport, true);
	}

	/// <summary>
	/// After 0.2 seconds, casts up to 50 units onward from just past the hit. An Enemy-tagged
	/// collider receives a new code-50 BulletImpact, which starts its own propagation, so one shot
	/// can pass through a line of zombies. The collider's root must carry a ZombieManager.
	/// </summary>
	IEnumerator SniperPropagation(Vector3 hitPoint, Vector3 hitDir) 
	{
		yield return new WaitForSeconds(0.2f);
		if (Physics.Raycast (hitPoint + 0.5f*hitDir, hitDir, out secondHit, 50f)) {
			if (secondHit.collider.gameObject.tag == "Enemy") {
				secondHit.collider.transform.root.GetComponent<ZombieManager> ().BulletImpact (hitPoint + 0.5f*hitDir, secondHit.point, secondHit.collider.transform.gameObject, 50, secondHit.normal);
			}					
		}
	}
	/// <summary>
	/// Shared result fields reused by the raycasts in this class.
	/// </summary>
	RaycastHit secondHit, rHit, lHit;
	RaycastHit[] auxHit;
	int lm;
	
	int rndSpurtPrev = 0;
	/// <summary>
	/// Returns 0-3, never the same as the previous result; a repeat draw just recurses to try
	/// again.
	/// </summary>
	int getRndSpurt() {
		var l = Random.Range(0, 4);
		if (l != rndSpurtPrev) {
			rndSpurtPrev = l;
			return l;
		}
		else {
			return getRndSpurt();
		}
	}
	
	int lastWeaponType = 0;
	const float decalSize = 512f;
	const int spurtSize = 32;
	
	const float decalShift = 480f;
	
	Mesh m;
	
	void HoleSpurt(SkinnedMeshRenderer sm, Vector3 hitPoint, Vector3 hitNormal, Vector3 hitDir)
	{
	}
	
	/// <summary>
	/// Pushes one rigidbody after an optional delay. For grenade code 99, strength is scaled by
	/// clamp01(10 / squared distance): a source 5 units away gives 0.4, and anything within about
	/// 3.16 units gives 1. The acceleration is 50 × hitForce, applied after the next physics step,
	/// and the hips get the same push when applyBodyForce is true.
	/// </summary>
	IEnumerator AddForceToLimb3(Vector3 hitForce, Vector3 pnt, Vector3 source, GameObject rg, float delay = 0f, bool applyBodyForce = true)
	{
		Rigidbody rigid = rg.GetComponent<Rigidbody>();
		var rhash = rigid.GetHashCode();
		
		if (delay > 0f) 
			yield return new WaitForSeconds(delay);
		
		var forceAtten = 1f;
		if (lastWeaponType == 99) { 
			forceAtten = (Mathf.Clamp01 ((1f / (source - pnt).sqrMagnitude)* 10f));
		}
		
		// Counts calls for this body; from the fourth call on, the coroutine only waits and
		// applies no force.
		bodyAccels[rhash] += 1f;
		if (bodyAccels[rhash] >= 4f) {
			yield return new WaitForFixedUpdate();
		} else {
			yield return new WaitForFixedUpdate();
			rigid.AddForceAtPosition (forceAtten * 50f * hitForce, pnt, ForceMode.Acceleration);
			if (applyBodyForce== true) {
				bodies[11].AddForceAtPosition (forceAtten * 50f * hitForce, pnt, ForceMode.Acceleration);
			}
			yield return new WaitForFixedUpdate();
		}
		
	}
	
	IEnumerator AddBulletExplosion(Vector3 hitForce, Vector3 hitPoint, GameObject rg)
	{
		yield return new WaitForFixedUpdate();
	}
	
	/// <summary>
	/// Registers with the radar under the transform's hash and updates its position every 0.5
	/// seconds. Removal happens within half a second after death.
	/// </summary>
	IEnumerator ZombieUpdateRadar() 
	{
		var hash = animator.transform.GetHashCode();
		radarProcessing.addZombie(hash, animator.transform.position);
		while (!isDead) {
			yield return new WaitForSeconds(0.5f);
			radarProcessing.UpdateZombiePos(hash, animator.transform.position);
		}
		radarProcessing.removeZombie(hash);
	}
	
	bool isAware = false;
	bool isAttacking = false;
	bool isSprint = false;
	
	/// <summary>
	/// Chosen each frame in ZombieSound; selects the clip set used by playSound.
	/// </summary>
	enum ZombieState {
		idle = 0,
		walking = 1,
		sprint = 2
	}
	
	ZombieState zState;

	/// <summary>
	/// Per-frame voice loop until death. It randomises the pitch between 0.7 and 1.1, mirrors the
	/// IsAware animator bool, derives zState and lets playSound pick a clip.
	/// </summary>
	IEnumerator ZombieSound () {
		currentSound.pitch = 1f + Random.Range (-0.3f, 0.1f);
		while (!isDead) {
			// RedeemerExplosion returns at once after its first use through grenadeOnce, so the
			// repeated calls in this loop do nothing more.
			if (redeemed) {
				RedeemerExplosion(PerksProcessor.redeemerPos);
			}
			yield return new WaitForEndOfFrame ();
			if (!isAware) {
				if (animator.GetBool ("IsAware")) {
					isAware = true;
				}
			} else {
				if (!animator.GetBool ("IsAware")) {
					isAware = false;
				}
			}
			
			if (isSprint) {
				if (zState != ZombieState.sprint) {
					zState = ZombieState.sprint;
					// Stops the current clip when sprint starts, so a rage clip can begin on the
					// same frame.
					currentSound.Stop();
				}
			} else {
				// Speed above 0.1 counts as walking.
				if (animator.GetFloat ("Speed") > 0.1f) {
					zState = ZombieState.walking;
				}else {
					zState = ZombieState.idle;
				}
			}
			playSound ();
		}
	}
	/// <summary>
	/// Priority order: fire clips, then an explicit clip that interrupts, then attack clips, then
	/// the clip set for zState. Apart from the explicit clip, a new clip starts only when nothing
	/// is playing. Each array must be non-empty when its branch is reached.
	/// </summary>
	void playSound(AudioClip clip = null)
	{
		if (!notOnFire) {
			if (!currentSound.isPlaying) {
				currentSound.PlayOneShot (onFireSFX [Random.Range (0, onFireSFX.Length)]);
			}
			return;
		}
		if (clip != null) {
			currentSound.Stop ();
			currentSound.PlayOneShot (clip);
			return;
		}
		if (isAttacking) {
			if (!currentSound.isPlaying) {
				currentSound.PlayOneShot (attackSFX [Random.Range (0, attackSFX.Length)]);
			}
			return;
		}
		switch (zState) {
		case ZombieState.idle:
			if (!currentSound.isPlaying) {
				currentSound.PlayOneShot (idleSFX [Random.Range (0, idleSFX.Length)]);
			}
			break;
		case ZombieState.walking:
			if (!currentSound.isPlaying) {
				currentSound.PlayOneShot (pursuitSFX [Random.Range (0, pursuitSFX.Length)]);
			}
			break;
		case ZombieState.sprint:
			if (!currentSound.isPlaying) {
				currentSound.PlayOneShot (rageSFX [Random.Range (0, rageSFX.Length)]);
			}
			break;
		}
	}
	
	/// <summary>
	/// Hit reaction. rDot and fDot compare the shot's reverse direction with the sensor axes. A
	/// side hit (|rDot| above 0.8) or the idle state passes fall on to the ragdoll. A frontal hit
	/// (fDot above 0.6, within about 53° of facing) fires hitFlag at most every 0.75 seconds.
	/// </summary>
	private void AnimatorProcessing(Vector3 hitDir, bool fall = false) {
		if (isDead) {
			return;
		}
		AudioSource.PlayClipAtPoint (hurtSFX[Random.Range(0, hurtSFX.Length)], bodies[0].transform.position);

		float rDot = Vector3.Dot (forwardSensor.right, -hitDir);
		float fDot = Vector3.Dot (forwardSensor.forward, -hitDir);
		if (ragdollControl.monsterIdleState || Mathf.Abs (rDot) > 0.8f) {
			ragdollControl.shotByBullet = fall;
		}
		
		// While crowing, which DownLegDestruction sets when a lower leg is severed, no hit
		// animation is triggered.
		if (animator.GetBool ("crowing")) {
			return;
		} else {
			
			if (fDot > 0.6f) {
				if ((Time.realtimeSinceStartup - lastHitTime) > 4f) {
					// Integer Random.Range(-1, 1) gives -1 or 0; the variant is only rerolled
					// after 4 quiet seconds.
					animator.SetFloat ("hitRandom", Random.Range (-1, 1));
				}
				
				if ((Time.realtimeSinceStartup - lastHitTime) > 0.75f) {
					animator.SetTrigger ("hitFlag");
					lastHitTime = Time.realtimeSinceStartup;
				}
			}
		}
	}
	
	/// <summary>
	/// Runs only on the owning client, or when there is no PhotonView. Within 50 units the zombie
	/// sprints if it is fast, within 3 it stops sprinting, below 1.7 it starts one attack, and
	/// above 1.9 it stops. Between 1.7 and 1.9 it keeps whatever it was doing.
	/// </summary>
	public void SetDistance(float dist, Transform playerObj) {
		if (pView != null && !pView.isMine) {
			return;
		}
		if (dist < 50f) {
			animator.SetBool ("Sprint", isFastZombie);
			isSprint = isFastZombie;
			
		}
		if (dist < 3f) {
			animator.SetBool ("Sprint", false);
			isSprint = false;
		}
		
		// A burning zombie does not attack.
		if (!notOnFire) {
			animator.SetBool ("Attack", false);
			return;
		}
		if (dist < 1.7f) {
			if (!isAttacking) {
				isAttacking = true;
				animator.SetFloat ("AttackType", Random.Range (0, 3));
				currentSound.Stop();
				animator.SetBool ("Attack", true);
			}
			
		}
		if (dist > 1.9f) {
			isAttacking = false;
			animator.SetBool ("Attack", false);
		}
	}
	
	/// <summary>
	/// Death, run once per client. It hides the shadow, shows bodySkins[21], unregisters from
	/// PlayerMovement, counts the frag, spawns loot and tells the ragdoll it was shot. The buffered
	/// RPC makes every client run SetDead as well, and on the sender the isDead check returns
	/// immediately.
	/// </summary>
	void SetDead()  {
		if (isDead )
			return;

		isDead = true;
		fs_shadow.transform.gameObject.SetActive (false);
		bodySkins [21].gameObject.SetActive (true);
		PlayerMovement.DeleteZombie (animator.GetInstanceID());
		HUDProcessing.i_frags_zombies++;
		UpdateFragStat ();
		GiveLut ();
		ragdollControl.shotByBullet = true;
		ragdollControl.shotInHead = true;
		pView.RPC ("RPC_SetDead", PhotonTargets.AllBuffered, null);
	}

	/// <summary>
	/// Always counts a generic frag, then one category by lastWeaponType; codes without a case,
	/// such as 1000, add only the generic one.
	/// </summary>
	void UpdateFragStat()
	{
		HUDProcessing.UpdateStat ("frags");
		
		switch (lastWeaponType) {
			
		case 556://ak47
			HUDProcessing.UpdateStat ("frags_556");
			break;
		case 38://.38spec
			HUDProcessing.UpdateStat ("frags_pistols");
			break;
		case 380: //igla
			HUDProcessing.UpdateStat ("frags_556");
			break;
		case 44://zument44
			HUDProcessing.UpdateStat ("frags_pistols");
			break;
		case 440://deagle
			HUDProcessing.UpdateStat ("frags_127");
			break;
		case 442://shotgun
			HUDProcessing.UpdateStat ("frags_shotgun");
			break;
		case 50://sniper
			HUDProcessing.UpdateStat ("frags_sniper");
			break;
		case 99://grenade
			HUDProcessing.UpdateStat ("frags_grenade");
			break;
		case 666:
			HUDProcessing.UpdateStat ("frags_fire");
			break;
			
		}
	}
	[PunRPC] public void RPC_SetDead()
	{
		SetDead ();
	}
	[PunRPC] public void RPC_CheckVisibility () {
		GetComponentInChildren<RagdollControl_Lite>().VisibilityReport();
	}
	
	/// <summary>
	/// Spawns loot only when GunShootingBase.lutPossibility is at least 1, records the drop time
	/// and throws the loot up and slightly to the zombie's left with an impulse of 30.
	/// </summary>
	void GiveLut () {
		if (ammoLut == null) return;
		
		if (GunShootingBase.lutPossibility >= 1f) {
			GunShootingBase.lastLutTime = Time.realtimeSinceStartup;
			var lut = Instantiate (ammoLut, forwardSensor.position, Quaternion.identity) as Transform;
			
			lut.GetComponent<Rigidbody>().AddForce ((Vector3.up - 0.25f * forwardSensor.right) * 30f, ForceMode.Impulse);
		}
	}
	
	float lastHitTime = 0f;
	
	/// <summary>
	/// Kills when the smallest of the three torso pools is at 0, or at once for grenade code 99.
	/// The push blends 0.75 of the hit direction, 1.5 up and the direction from the hit point to
	/// the part's centre of mass. Its size is 1.5 × impactGain capped at 80: gain 10 gives 15, and
	/// gain 999 gives 80.
	/// </summary>
	void checkDeath(Vector3 hitDir, Vector3 hitPoint, GameObject rg, Vector3 src)
	{
		if (isDead) {
			return;
		}
		var dl = Mathf.Min (health_Body, Mathf.Min(health_upBody, health_hips));
		
		if (lastWeaponType == 99) { //check if bullet is a grenade
			dl = 0f;
		}
		
		if (dl <= 0f) {
			SetDead();
			
			var dir = (rg.transform.TransformPoint(rg.GetComponent<Rigidbody>().centerOfMass) - hitPoint).normalized;
				
			StartCoroutine(AddForceToLimb3((Mathf.Clamp(1.5f*impactGain, 0f, 80f)) * (0.75f*hitDir.normalized + 1.5f*Vector3.up + dir).normalized, hitPoint, src, rg, 0f, true));
				
		}
	}
	
	float omniSpurtLastTime = 0f;
	/// <summary>
	/// Spawns at most one omni spurt per second for this zombie.
	/// </summary>
	void OmniSpurtLimited(Vector3 hitPoint, Vector3 hitDir)
	{
		if (Time.realtimeSinceStartup < omniSpurtLastTime + 1f ) {
			return;
		}
		var hitObj = Instantiate(bloods[4], hitPoint, Quaternion.LookRotation(hitDir, Vector3.up)) as Transform;
		omniSpurtLastTime = Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Routes a hit by the part's name hash. Torso branches subtract impactGain, limb branches
	/// subtract 1, and fatal empties a limb pool at once. A part's pool reaching 0 detaches or
	/// opens that part. Any name that matches no branch only gets a small spray.
	/// </summary>
	void BloodSpurt(GameObject bodyPart, Vector3 hitPoint, Vector3 hitDir, Vector3 hitNormal, Vector3 hitSource, bool fatal = false, bool hole = true) 
	{
		int l = bodyPart.name.GetHashCode ();
		AudioSource.PlayClipAtPoint (fleshImpact [Random.Range(0, fleshImpact.Length)], hitPoint);
		// Head: rndBlood from 0 to 9 and above 2 blows the head off, so a gain-1, non-fatal hit
		// does so 7 times in 10. Any impactGain above 1, or fatal, always does.
		if (l == body.head) {
			if (hole)
				HoleSpurt (bodySkins[2].GetComponent<SkinnedMeshRenderer> (), hitPoint, hitNormal, hitDir);
			int rndBlood = Random.Range (0, 10);
			if (impactGain > 1f) {
				rndBlood = 9;
				fatal = true;
			}
			Vector3 v = Random.onUnitSphere;
			v.y = 0f;
			var hitObj = Instantiate(bloods[1], hitPoint, Quaternion.LookRotation(v, Vector3.up)) as Transform;
			
			if (fatal) {
				rndBlood = 10;
			}
			if (rndBlood > 2) {
				CancelOptimizationOnHit();
				optimizationGranted = false;
				
				HUDProcessing.UpdateStat ("headshots");
				NoticeSounds.headshotTrigger = true;
				bodySkins[1].gameObject.SetActive (true);
				
				OmniSpurtLimited(hitPoint, hitDir);
				head_Skin.gameObject.SetActive(false);
				hair_Skin.gameObject.SetActive(false);
				
				// Draws of 8 or 9 (2 in 10) delay death by 1.5 seconds; otherwise the zombie dies
				// now and the head alone is pushed up and along the shot.
				if (Random.Range (0, 10) >= 8) {
					Invoke ("SetDead", 1.5f);
				} else {
					SetDead();
					StartCoroutine(AddForceToLimb3(30f*(hitDir + 1f*Vector3.up).normalized, bodies[0].position, Vector3.zero, bodies[0].gameObject, 0f, false));
				}
			}

			
			
			float xPush = Random.Range (-1f, 1f);
			float zPush = Random.Range (-1f, 1f);
			
			var cDuplicate = Instantiate (bloods [5], hitPoint - 0.1f*Vector3.up, Quaternion.LookRotation(xPush*Vector3.left + zPush*Vector3.forward, Vector3.up), bodies[0].transform);
			
		} else if (l == body.upTorso) { //UpTORSO LIVER
			if (hole) {
				HoleSpurt (bodySkins [11].GetComponent<SkinnedMeshRenderer> (), hitPoint, hitNormal, hitDir);
				HoleSpurt (bodySkins [0].GetComponent<SkinnedMeshRenderer> (), hitPoint, hitNormal, hitDir);
			}
			
			TorsoHitSpurt(hitPoint, hitDir);
			AnimatorProcessing(hitDir);
			// Upper torso: if its pool is already empty the hit stops here without checkDeath. The
			// fatal flag does not zero this pool.
			if (health_upBody <= 0f) {
				return;
			} else {
				health_upBody -= impactGain;
				health_upBody = Mathf.Clamp (health_upBody, 0f, 99f);
			}
			checkDeath(hitDir, hitPoint, bodyPart, hitSource);
			
		} else if (l == body.lowTorso) { // LowTORSO LIVER
			if (hole) {
				HoleSpurt (bodySkins [11].GetComponent<SkinnedMeshRenderer> (), hitPoint, hitNormal, hitDir);
				HoleSpurt (bodySkins [12].GetComponent<SkinnedMeshRenderer> (), hitPoint, hitNormal, hitDir);
			}
			TorsoHitSpurt(hitPoint, hitDir);
			AnimatorProcessing(hitDir);
			// Lower torso: a hit on an already empty pool goes straight to checkDeath, which then
			// kills at once.
			if (health_Body <= 0f) {
				checkDeath(hitDir, hitPoint, bodyPart, hitSource);
				return;
			} else {
				health_Body -= impactGain;
				health_Body = Mathf.Clamp (health_Body, 0f, 99f);
				if (fatal) {
					health_Body = 0f;
				}
				// The pool has just emptied: the belly skin is swapped, the liver pieces are shown
				// and thrown, and death is scheduled 5-10 seconds later unless another hit comes
				// first.
				if (health_Body <= 0f) {
					optimizationGranted = false;
					CancelOptimizationOnHit();
					OmniSpurtLimited(hitPoint, hitDir);
					bodySkins[11].gameObject.SetActive (false);
					bodySkins[12].gameObject.SetActive (true);
					for (int i = 0; i<3; i++) {
						liver[i].gameObject.SetActive (true);
					}
					// Pieces from index 3 on move to the scene root and get an impulse of 20 from
					// a random point within one unit of the hit.
					for (int i = 3; i<liver.Length; i++) {
						liver[i].gameObject.SetActive (true);
						liver[i].parent = ragdollControl.transform.root;
						liver[i].GetComponent<Rigidbody>().AddExplosionForce (20f, hitPoint + Random.onUnitSphere, 2f, 1f, ForceMode.Impulse);
						var trailBlood = Instantiate (bloods[8], liver[i].position, Random.rotation) as Transform;
						trailBlood.parent = liver[i];
					}
					Invoke ("SetDead", 5f+ Random.Range(0f, 5f));
				}
			}
			
		} else if (l == body.hips) { //HIPS TORSO LIVER
			if (hole) {
				HoleSpurt (bodySkins [11].GetComponent<SkinnedMeshRenderer> (), hitPoint, hitNormal, hitDir);
				HoleSpurt (bodySkins [21].GetComponent<SkinnedMeshRenderer> (), hitPoint, hitNormal, hitDir);
			}
			
			TorsoHitSpurt(hitPoint, hitDir);
			AnimatorProcessing(hitDir);
			// Hips work like the upper torso: an empty pool returns early, and otherwise the hit
			// goes on to checkDeath.
			if (health_hips <= 0f) {
				return;
			} else {
				health_hips -= impactGain;
				health_hips = Mathf.Clamp (health_hips, 0f, 99f);
			}
			checkDeath(hitDir, hitPoint, bodyPart, hitSource);		
		} else if (l == body.leftShoulder) {
			if (hole) {
				HoleSpurt (bodySkins [0].GetComponent<SkinnedMeshRenderer> (), hitPoint, hitNormal, hitDir);
				HoleSpurt (bodySkins [3].GetComponent<SkinnedMeshRenderer> (), hitPoint, hitNormal, hitDir);
				
			}
			
			AnimatorProcessing(hitDir);
			LegAndShoulderSpurt(hitPoint, hitDir);
			LegAndShoulderSpurt(hitPoint, hitDir);
			// Shoulder pools, like the other limbs below, are checked before the decrement, so
			// only the hit that empties a pool detaches the limb. Left-side calls pass sign -1.
			if (health_LeftShoulder <= 0f) {
				return;
			} else {
				health_LeftShoulder -= 1;
				if (fatal) {
					health_LeftShoulder = 0f;
				}
				if (health_LeftShoulder <= 0f) {
					optimizationGranted = false;
					CancelOptimizationOnHit();
					ShoulderDestruction(bodyPart.transform, LeftArm_Skin, LeftShoulder_Skin, LeftElbow_Skin, LeftPalm_Skin, LeftElbow_Phys, LeftPalm_Phys, bodies[2], -1f);
					OmniSpurtLimited(hitPoint, hitDir);
					bodies[2].drag = 0.2f;
				}
			}	
		} else if (l == body.rightShoulder) {
			if (hole) {
				HoleSpurt (bodySkins [0].GetComponent<SkinnedMeshRenderer>(), hitPoint, hitNormal, hitDir);
				HoleSpurt (bodySkins [7].GetComponent<SkinnedMeshRenderer>(), hitPoint, hitNormal, hitDir);
			}
			
			AnimatorProcessing(hitDir);
			LegAndShoulderSpurt(hitPoint, hitDir);
			
			if (health_RightShoulder <= 0f) {
				return;
			} else {
				health_RightShoulder -= 1;
				if (fatal) {
					health_RightShoulder = 0f;
				}
				if (health_RightShoulder <= 0f) {
					optimizationGranted = false;
					CancelOptimizationOnHit();
					ShoulderDestruction(bodyPart.transform, RightArm_Skin, RightShoulder_Skin, RightElbow_Skin, RightPalm_Skin, RightElbow_Phys, RightPalm_Phys, bodies[4]);
					OmniSpurtLimited(hitPoint, hitDir);
					bodies[4].drag = 0.2f;
				}
			}
		} else if (l == body.leftUpLeg) {
			if (hole) {
				HoleSpurt (bodySkins [21].GetComponent<SkinnedMeshRenderer> (), hitPoint, hitNormal, hitDir);
				HoleSpurt (bodySkins [16].GetComponent<SkinnedMeshRenderer> (), hitPoint, hitNormal, hitDir);
				HoleSpurt (bodySkins [14].GetComponent<SkinnedMeshRenderer>(), hitPoint, hitNormal, hitDir);
			}
			LegAndShoulderSpurt(hitPoint, hitDir, bodyPart, true);
			AnimatorProcessing(hitDir);
			if (health_LeftUpLeg <= 0f) {
				return;
			} else {
				health_LeftUpLeg -= 1;
				if (fatal) {
					health_LeftUpLeg = 0f;
				}
				if (health_LeftUpLeg <= 0f) {
					optimizationGranted = false;
					CancelOptimizationOnHit();
					UpLegDestruction(bodyPart.transform, LeftUpLeg_Skin, -1f);
					OmniSpurtLimited(hitPoint, hitDir);
					bodies[6].drag = 0.2f;
				}
			}
		} else if (l == body.rightUpLeg) {
			if (hole) {
				HoleSpurt (bodySkins [21].GetComponent<SkinnedMeshRenderer>(), hitPoint, hitNormal, hitDir);
				HoleSpurt (bodySkins [20].GetComponent<SkinnedMeshRenderer>(), hitPoint, hitNormal, hitDir);
				HoleSpurt (bodySkins [18].GetComponent<SkinnedMeshRenderer>(), hitPoint, hitNormal, hitDir);
			}
			LegAndShoulderSpurt(hitPoint, hitDir, bodyPart, true);
			AnimatorProcessing(hitDir);
			if (health_RightUpLeg <= 0f) {
				return;
			} else {
				health_RightUpLeg -= 1;
				if (fatal) {
					health_RightUpLeg = 0f;
				}
				if (health_RightUpLeg <= 0f) {
					optimizationGranted = false;
					CancelOptimizationOnHit();
					UpLegDestruction(bodyPart.transform, RightUpLeg_Skin);
					OmniSpurtLimited(hitPoint, hitDir);
					bodies[8].drag = 0.2f;
				}
			}
		} else if (l == body.leftLeg) {
			
			if (hole) {
				HoleSpurt (bodySkins [15].GetComponent<SkinnedMeshRenderer>(), hitPoint, hitNormal, hitDir);
				HoleSpurt (bodySkins [14].GetComponent<SkinnedMeshRenderer>(), hitPoint, hitNormal, hitDir);
				HoleSpurt (bodySkins [13].GetComponent<SkinnedMeshRenderer>(), hitPoint, hitNormal, hitDir);
			}
			LiteHit(hitPoint, hitDir);
			AnimatorProcessing(hitDir);
			// Lower legs break in two stages. Emptying the pool removes the shin skin. After that,
			// plain hits drop it 0, -1, -2, -3, and the next hit severs the leg. A fatal hit on an
			// already empty leg severs it at once.
			if (health_LeftDownLeg <= 0f) {
				
				optimizationGranted = false;
				CancelOptimizationOnHit();
				if (fatal) {
					health_LeftDownLeg = -3f;
				}
				if (health_LeftDownLeg <= -3f) {
					DownLegDestruction(bodyPart.transform, LeftDownLeg_Skin, LeftFoot_Skin, LeftDownLeg_Phys, hitDir, -1f, true);
					bodies[5].drag = 0.2f;
				} else {
					health_LeftDownLeg -= 1;
				}
				
			} else {
				health_LeftDownLeg -= 1;
				if (fatal) {
					health_LeftDownLeg = 0f;
				}
				if (health_LeftDownLeg <= 0f) {
					
					DownLegDestruction(bodyPart.transform, LeftDownLeg_Skin, LeftFoot_Skin, LeftDownLeg_Phys, hitDir, -1f);
					OmniSpurtLimited(hitPoint, hitDir);
					bodies[5].drag = 0.2f;
				}
			}
			
		} else if (l == body.rightLeg) {
			if (hole) {
				HoleSpurt (bodySkins [19].GetComponent<SkinnedMeshRenderer>(), hitPoint, hitNormal, hitDir);
				HoleSpurt (bodySkins [18].GetComponent<SkinnedMeshRenderer>(), hitPoint, hitNormal, hitDir);
				HoleSpurt (bodySkins [17].GetComponent<SkinnedMeshRenderer>(), hitPoint, hitNormal, hitDir);
			}
			LiteHit(hitPoint, hitDir);
			AnimatorProcessing(hitDir);
			if (health_RightDownLeg <= 0f) {
				
				optimizationGranted = false;
				CancelOptimizationOnHit();
				if (fatal) {
					health_RightDownLeg = -3f;
				}
				if (health_RightDownLeg <= -3f) {
					DownLegDestruction(bodyPart.transform, RightDownLeg_Skin, RightFoot_Skin, RightDownLeg_Phys, hitDir, 1f, true);
					bodies[7].drag = 0.2f;
				} else {
					health_RightDownLeg -= 1;
				}
			} else {
				health_RightDownLeg -= 1;
				if (fatal) {
					health_RightDownLeg = 0f;
				}
				if (health_RightDownLeg <= 0f) {
					DownLegDestruction(bodyPart.transform, RightDownLeg_Skin, RightFoot_Skin, RightDownLeg_Phys, hitDir);
					OmniSpurtLimited(hitPoint, hitDir);
					bodies[7].drag = 0.2f;
				}
			}
		} else if (l == body.leftArm) {
			if (hole) {
				HoleSpurt (bodySkins [6].GetComponent<SkinnedMeshRenderer>(), hitPoint, hitNormal, hitDir);
				HoleSpurt (bodySkins [5].GetComponent<SkinnedMeshRenderer>(), hitPoint, hitNormal, hitDir);
				HoleSpurt (bodySkins [4].GetComponent<SkinnedMeshRenderer>(), hitPoint, hitNormal, hitDir);
			}
			LiteHit(hitPoint, hitDir);
			// Arm hits trigger no hit animation; emptying the pool detaches the palm through
			// PalmHalfDestruction.
			if (health_LeftArm <= 0f) {
				return;
			} else {
				health_LeftArm -= 1;
				if (fatal) {
					health_LeftArm = 0f;
				}
				if (health_LeftArm <= 0f) {
					
					optimizationGranted = false;
					CancelOptimizationOnHit();
					PalmHalfDestruction(bodyPart.transform, LeftArm_Skin, LeftPalm_Skin, LeftPalm_Phys, bodies[1], -1f);
					OmniSpurtLimited(hitPoint, hitDir);
					bodies[1].drag = 0.2f;
				}
			}
		} else if (l == body.rightArm) {
			if (hole) {
				HoleSpurt (bodySkins [10].GetComponent<SkinnedMeshRenderer>(), hitPoint, hitNormal, hitDir);
				HoleSpurt (bodySkins [9].GetComponent<SkinnedMeshRenderer>(), hitPoint, hitNormal, hitDir);
				HoleSpurt (bodySkins [8].GetComponent<SkinnedMeshRenderer>(), hitPoint, hitNormal, hitDir);
			}
			LiteHit(hitPoint, hitDir);
			if (health_RightArm <= 0f) {
				return;
			} else {
				health_RightArm -= 1;
				if (fatal) {
					health_RightArm = 0f;
				}
				if (health_RightArm <= 0f) {
					
					optimizationGranted = false;
					CancelOptimizationOnHit();
					PalmHalfDestruction(bodyPart.transform, RightArm_Skin, RightPalm_Skin, RightPalm_Phys, bodies[3]);
					OmniSpurtLimited(hitPoint, hitDir);
					bodies[3].drag = 0.2f;
				}
			}
		} else {
			LiteHit(hitPoint, hitDir);
		}
	}
	
	/// <summary>
	/// A coin flip, draws 5-9 against 0-4, between an exit spray turned back toward the shooter and
	/// tilted up, and a spray along the shot tilted down. Each gets up to ±0.3 sideways jitter and
	/// is destroyed after 1.5 seconds.
	/// </summary>
	void TorsoHitSpurt(Vector3 hitPoint, Vector3 hitDir) {
		int l = Random.Range (0, 10);
		if (l >= 5) {
			float delta = Random.Range (0f, .5f);
			float az = Random.Range (-0.3f, 0.3f);
			var hitObj = Instantiate(bloods[2], hitPoint, Quaternion.LookRotation(-hitDir+delta*Vector3.up+az*Vector3.Cross(-hitDir, Vector3.up), Vector3.up)) as Transform;
			Destroy (hitObj.gameObject, 1.5f);
		} else {
			float delta = Random.Range (-0.5f, 0f);
			float az = Random.Range (-0.3f, 0.3f);
			var hitObj = Instantiate(bloods[0], hitPoint, Quaternion.LookRotation(hitDir+delta*Vector3.up+az*Vector3.Cross(hitDir, Vector3.up), Vector3.up)) as Transform;
			Destroy (hitObj.gameObject, 1.5f);
		}
	}
	/// <summary>
	/// Sprays back toward the shooter. When isFlow is set, draws 91-99 of 100 (9%) also attach a
	/// dripping prefab to bodyPart, which must then be non-null.
	/// </summary>
	void LegAndShoulderSpurt(Vector3 hitPoint, Vector3 hitDir, GameObject bodyPart = null, bool isFlow = false) {
		float delta = Random.Range (-0.5f, 0.5f);
		float xPush = Random.Range (-1f, 1f);
		float zPush = Random.Range (-1f, 1f);
		
		var hitObj = Instantiate(bloods[6], hitPoint, Quaternion.LookRotation(-hitDir+delta*Vector3.up+xPush*Vector3.Cross(-hitDir, Vector3.up), Vector3.up)) as Transform;
		
		Destroy (hitObj.gameObject, 1.5f);
		
		if (Random.Range (0, 100) > 90 && isFlow) {
			var cDuplicate = Instantiate (bloods [5], hitPoint, Quaternion.LookRotation(xPush*Vector3.left + zPush*Vector3.forward, Vector3.up), bodyPart.transform);
		}
	}
	/// <summary>
	/// Small spray along the shot direction, destroyed after 1.5 seconds.
	/// </summary>
	void LiteHit(Vector3 hitPoint, Vector3 hitDir) {
		float delta = Random.Range (-0.5f, 0.5f);
		float zPush = Random.Range (-1f, 1f);
		
		var hitObj = Instantiate(bloods[6], hitPoint, Quaternion.LookRotation(hitDir+delta*Vector3.up+zPush*Vector3.Cross(-hitDir, Vector3.up), Vector3.up)) as Transform;
		Destroy (hitObj.gameObject, 1.5f);
	}
	
	/// <summary>
	/// Replaces a whole arm with its physics elbow piece, once per side, since an active elbowPhys
	/// returns early. It hides the four arm skins, frees the elbow at the scene root with break
	/// limits, and moves the arm rigidbody to noCollision. If the palm piece was already detached
	/// it is joined to the elbow; otherwise it is placed at a fixed pose under the elbow and
	/// switched on.
	/// </summary>
	void ShoulderDestruction(Transform hitTarget, Transform armSkin, Transform shoulderSkin, Transform elbowSkin, Transform palmSkin, Transform elbowPhys, Transform palmPhys, Rigidbody handRigidbody, float sign = 1f)
	{
		if (elbowPhys.gameObject.activeSelf) {
			return;
		}
		var cj = elbowPhys.GetComponent<ConfigurableJoint> ();
		armSkin.gameObject.SetActive (false);
		shoulderSkin.gameObject.SetActive (false);
		elbowSkin.gameObject.SetActive(false);
		palmSkin.gameObject.SetActive(false);
		
		
		elbowPhys.gameObject.SetActive(true);
		StartCoroutine(SetJointLimit(cj, 400f, 300f));
		
		cj = palmPhys.GetComponent<ConfigurableJoint> ();
		var bl = Instantiate (bloods [5], elbowPhys.transform.position, Random.rotationUniform, elbowPhys.transform);
		handRigidbody.gameObject.layer = LayerMask.NameToLayer("noCollision");
		elbowPhys.transform.parent = elbowPhys.transform.root;

		// Without a joint on the palm piece, the palm step is skipped.
		if (cj == null) 
			return;
		
		if (palmPhys.gameObject.activeSelf) {
			elbowPhys.GetChild(1).gameObject.SetActive(false);
			cj.connectedBody = elbowPhys.GetComponent<Rigidbody>();
		} else {
			palmPhys.transform.parent = elbowPhys.transform;
			palmPhys.transform.localPosition = new Vector3(0.2622f, 0.0012f, 0.015f);
			palmPhys.localEulerAngles = new Vector3(90f, -2f, -2f);
			cj.connectedBody = elbowPhys.GetComponent<Rigidbody>();
			
			palmPhys.gameObject.SetActive (true);
		}
	}
	
	/// <summary>
	/// Detaches only the palm: frees the joint's three angular axes, sets break limits of 200,
	/// moves the arm rigidbody to noCollision, and reparents the palm to the root. An already
	/// active palm piece, for example from ShoulderDestruction, returns early.
	/// </summary>
	void PalmHalfDestruction(Transform hitTarget, Transform armSkin, Transform palmSkin, Transform palmPhys, Rigidbody handRigidbody, float sign = 1f)
	{
		if (palmPhys.gameObject.activeSelf) {
			return;
		}
		
		var cj = palmPhys.GetComponent<ConfigurableJoint> ();
		armSkin.gameObject.SetActive (false);
		palmSkin.gameObject.SetActive(false);
		
		cj.angularXMotion = ConfigurableJointMotion.Free;
		cj.angularYMotion = ConfigurableJointMotion.Free;
		cj.angularZMotion = ConfigurableJointMotion.Free;
		
		
		StartCoroutine(SetJointLimit(cj, 200f, 200f));
		handRigidbody.gameObject.layer = LayerMask.NameToLayer("noCollision");
		
		palmPhys.transform.parent = armSkin.transform.root;
		palmPhys.gameObject.SetActive (true);
		
		var bl = Instantiate (bloods [5], palmPhys.transform.position, Random.rotationUniform, palmPhys.transform);
		return;
	}
	
	/// <summary>
	/// BloodSpurt leaves fatal false, so this hides the thigh skin and puts stump blood 0.25 units
	/// along local X times sign, turned 180° about X on the negative side.
	/// </summary>
	void UpLegDestruction(Transform hitTarget, Transform uplegSkin, float sign = 1f, bool fatal = false) {
		if (!fatal) {
			uplegSkin.gameObject.SetActive(false);
			
			var blood = Instantiate(bloods[5], hitTarget.transform.position, Quaternion.identity, hitTarget.transform) as Transform;
			var signX = 0f;
			if (sign < 0f) {
				signX = 180f;
			}
			blood.localRotation = Quaternion.Euler (signX, 0f, 0f);
			blood.localPosition = 0.25f*Vector3.right*sign;
		}
	}
	
	/// <summary>
	/// The non-fatal stage hides the shin and adds stump blood, as UpLegDestruction does. The fatal
	/// stage moves the part to noCollision, hides the foot, frees the shin physics piece at the
	/// root with trailing blood and sets crowing, which blocks later hit animations.
	/// </summary>
	void DownLegDestruction(Transform hitTarget, Transform downlegSkin, Transform footSkin, Transform downlegPhys, Vector3 hitDir, float sign = 1f, bool fatal = false) {
		if (!fatal) {
			downlegSkin.gameObject.SetActive(false);
			
			var blood = Instantiate(bloods[5], hitTarget.transform.position, Quaternion.identity, hitTarget.transform) as Transform;
			var signX = 0f;
			if (sign < 0f) {
				signX = 180f;
			}
			blood.localRotation = Quaternion.Euler (signX, 0f, 0f);
			blood.localPosition = 0.25f*Vector3.right*sign;
		} else {
			ragdollControl.shotByBullet = true;
			hitTarget.gameObject.layer = LayerMask.NameToLayer("noCollision");
			footSkin.gameObject.SetActive(false);
			
			downlegPhys.transform.parent = downlegPhys.transform.root;
			
			
			downlegPhys.gameObject.SetActive(true);
			
			var bloodLeg = Instantiate(bloods[8], downlegPhys.position, Quaternion.identity) as Transform;
			bloodLeg.parent = downlegPhys;
			
			Vector3 dirs = Vector3.zero;
			dirs.x = Random.rotationUniform.x;
			dirs.y = Random.rotationUniform.y;
			dirs.z = Random.rotationUniform.z;
			
			animator.SetBool("crowing", true);
		}
	}
	
	/// <summary>
	/// Sets breakTorque to f and breakForce to t one physics step after the caller activated and
	/// reparented the joint's object.
	/// </summary>
	IEnumerator SetJointLimit(ConfigurableJoint cj, float f = 200f, float t = 200f)
	{
		yield return new WaitForFixedUpdate();
		cj.breakTorque = f;
		cj.breakForce = t;
	}
	
	public void SniperExplosion(Vector3 pos, Vector3 dir) 
	{
		StartCoroutine (SniperProcessing (pos, dir));
	}
	
	/// <summary>
	/// Whole-body burst. Unless already dead, it shows the part skins, then sends fatal, hole-less
	/// hits to every limb and the lower torso and kills the zombie. One physics step later it
	/// applies an explosion impulse to every rigidbody within radius 4.
	/// </summary>
	IEnumerator SniperProcessing(Vector3 pos, Vector3 dir, float force = 50f, float upMod = 0f) 
	{
		if (isDead) {
			yield break;
		}
		CancelOptimizationOnHit ();
		yield return new WaitForFixedUpdate ();
		BloodSpurt (bodies [1].gameObject, pos, (bodies [1].position - pos).normalized, Vector3.up, Vector3.zero, true, false);
		BloodSpurt (bodies [3].gameObject, pos, (bodies [3].position - pos).normalized, Vector3.up, Vector3.zero, true, false);
		
		BloodSpurt (bodies [2].gameObject, pos, (bodies [2].position - pos).normalized, Vector3.up, Vector3.zero, true, false);
		BloodSpurt (bodies [4].gameObject, pos, (bodies [4].position - pos).normalized, Vector3.up, Vector3.zero, true, false);
		
		// Bodies 5 and 7 are hit twice: the first fatal call empties the lower-leg pool, and the
		// second, now on an empty pool, severs the leg.
		BloodSpurt (bodies [5].gameObject, pos, (bodies [5].position - pos).normalized, Vector3.up, Vector3.zero, true, false);
		BloodSpurt (bodies [7].gameObject, pos, (bodies [7].position - pos).normalized, Vector3.up, Vector3.zero, true, false);
		
		BloodSpurt (bodies [6].gameObject, pos, (bodies [6].position - pos).normalized, Vector3.up, Vector3.zero, true, false);
		BloodSpurt (bodies [8].gameObject, pos, (bodies [8].position - pos).normalized, Vector3.up, Vector3.zero, true, false);
		
		BloodSpurt (bodies [5].gameObject, pos, (bodies [5].position - pos).normalized, Vector3.up, Vector3.zero, true, false);
		BloodSpurt (bodies [7].gameObject, pos, (bodies [7].position - pos).normalized, Vector3.up, Vector3.zero, true, false);
		
		BloodSpurt (bodies [10].gameObject, pos, (bodies [10].position-pos).normalized, Vector3.up, Vector3.zero, true, false);
		SetDead ();
		yield return new WaitForFixedUpdate ();
		for (int i = 0; i < bodies.Length; i++) {
			bodies [i].AddExplosionForce (force, pos, 4f, upMod, ForceMode.Impulse);
		}
		yield return new WaitForFixedUpdate ();
	}
	
	/// <summary>
	/// Shared by GrenadeExplosion and RedeemerExplosion, so at most one of them acts on a zombie.
	/// </summary>
	bool grenadeOnce = false;
	
	
	/// <summary>
	/// Two code-99 impacts on the lower torso. The first, with gain 22 and fatal, empties the
	/// 5-point pool and throws the liver pieces. The second finds the pool empty, so checkDeath
	/// kills the zombie and pushes it with grenade distance falloff from pos.
	/// </summary>
	public void GrenadeExplosion(Vector3 pos) 
	{
		if (grenadeOnce) {
			return;
		}
		if (bodies [10] == null)
			return;

		grenadeOnce = true;
		BulletImpact (pos, bodies[10].position, bodies[10].gameObject, 99, (bodies[10].position - pos).normalized);
		BulletImpact (pos, bodies[10].position, bodies[10].gameObject, 99, (bodies[10].position - pos).normalized);
		
	}
	
	public void AirstrikeExplosion(Vector3 pos)  
	{
		RedeemerExplosion (pos);
	}
	
	/// <summary>
	/// Kills at once, then pushes the hips up and away from pos after 0.02 seconds per unit of
	/// distance. The strength is 30 × clamp(30 / d, 0.1, 1): 60 units gives 15 with a 1.2-second
	/// delay, and anything within 30 units gives 30.
	/// </summary>
	void RedeemerExplosion(Vector3 pos) 
	{
		if (grenadeOnce) {
			return;
		}
		
		if (bodies [10] == null)
			return;
		
		SetDead();
		grenadeOnce = true;
		
		float d = (bodies[10].position - pos).magnitude;
		float lDelay = 0.02f * d;
		d = Mathf.Clamp (30f / d, 0.1f, 1f);
		StartCoroutine (AddForceToLimb3 (d*30f*(1f*(bodies[11].position-pos).normalized+1f*Vector3.up).normalized, pos, Vector3.zero, bodies[11].gameObject, lDelay));
	}
	
	void fixParticleSystem(Transform t) {
	}
	
	/// <summary>
	/// After 0.4 seconds, switches every child particle system to world simulation space, so
	/// particles already emitted stay put when the parent moves. The list is taken before the wait.
	/// </summary>
	IEnumerator fixParticleSystemCo(Transform t) {
		var particleSystemLocal = t.GetComponentsInChildren<ParticleSystem> ();
		yield return new WaitForSeconds(0.4f);
		for (int i = 0; i<particleSystemLocal.Length; i++) { 
			var psm = particleSystemLocal[i].main;
			psm.simulationSpace = ParticleSystemSimulationSpace.World;
		}
	}
	
	/// <summary>
	/// With false (Awake only) it hides all part skins and leaves the latch unset. With true it
	/// shows them, sets the latch and makes fullSkin shadow-only, so fullSkin still casts the
	/// shadow while the shadowless pieces are drawn. After the latch, later calls leave skins
	/// hidden by damage alone.
	/// </summary>
	void CancelOptimizationOnHit(bool state = true) {
		if (optCanceled) {
			return; 
		}
		if (state) {
			optCanceled = true;	
		}
		for (int i = 0; i<bodySkins.Length; i++) {
			bodySkins [i].gameObject.SetActive (state);
		}
		if (state) {
			var temR = fullSkin.GetComponentsInChildren<SkinnedMeshRenderer> ();
			for (int i = 0; i<temR.Length; i++) {
				temR[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
			}
		}
	}

	/// <summary>
	/// Reports the position to PlayerMovement every frame while alive.
	/// </summary>
	private void Update()
	{
		if (!isDead) {
			PlayerMovement.ReportPos (animator.GetInstanceID(), animator.transform.position);
		}
	}

	/// <summary>
	/// The owner writes its transform and animator parameters; other clients read them in the same
	/// order and apply speed, Sprint, IsAware and Attack to their animator. The write and read
	/// order must stay identical.
	/// </summary>
	public void OnPhotonSerializeView (PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting) {
			syncData.pos = animator.transform.position;
			syncData.qu = animator.transform.rotation;
			syncData.animatorSpeed = animator.speed;
			syncData.isAware = animator.GetBool ("IsAware");
			syncData.speed = animator.GetFloat ("Speed");
			syncData.sprint = animator.GetBool ("Sprint");
			syncData.attack = animator.GetBool ("Attack");
			stream.Serialize (ref syncData.pos);
			stream.Serialize (ref syncData.qu);
			stream.Serialize (ref syncData.animatorSpeed);
			stream.Serialize (ref syncData.speed);
			stream.Serialize (ref syncData.isAware);
			stream.Serialize (ref syncData.sprint);
			stream.Serialize (ref syncData.attack);
		} else {
			stream.Serialize (ref syncData.pos);
			stream.Serialize (ref syncData.qu);
			stream.Serialize (ref syncData.animatorSpeed);
			stream.Serialize (ref syncData.speed);
			stream.Serialize (ref syncData.isAware);
			stream.Serialize (ref syncData.sprint);
			stream.Serialize (ref syncData.attack);
			animator.speed = syncData.animatorSpeed;
			animator.SetFloat ("Speed", syncData.speed);
			animator.SetBool ("Sprint", syncData.sprint);
			animator.SetBool ("IsAware", syncData.isAware);
			animator.SetBool ("Attack", syncData.attack);
		}
	}
	
}
