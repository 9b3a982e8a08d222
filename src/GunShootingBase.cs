/*
 * Base for hitscan guns. Subclasses call Init once, then use ShootCast for the raycast hit,
 * PlayShootSound for audio and ammo, and PlayReload for reload audio. Static fields are shared by
 * all guns: forbidShoot halts firing, ammoPicked queues pickups per weapon slot until that weapon
 * is enabled, and lutPossibility is derived from the ammo left. OnEnable pushes ammo and aiming
 * settings to the HUD and PlayerMovement for a local, non-AI player.
 */
using UnityEngine;
using System.Threading;

public class GunShootingBase : MonoBehaviour {

	public int weaponSlot;

	public float fireRate = 0.1f;
	public float reloadTime = 1.5f;

	public int cartridges = 3;
	public int defaultCartdidges = 3;
	public int ammoInCartidge = 30;
	public int pickCartridges = 1;

	public Transform muzzleFlash;

	public int currentAmmo = 0;

	public Transform raycasterBullets;
	public Transform aimTarget;

	public LayerMask lmask;

	protected ImpactHandler ih;

	public float aimingFOV = 40.0f;
	public Vector3 aimingOffset = Vector3.zero;
	public float aimingVignette = 0.2f;

	protected Animator animatorObj;
	public float weaponPrecision = 0;
	public float pistolNumber = 0;

	public int weaponType = 10;
	public string isShootAnim = "IsShoot";
	public float killRate = 0.5f;

	public static float lutPossibility = 0.0f;
	public static bool forbidShoot = false;
	/// <summary>
	/// Indexed by weaponSlot, so slots must be 0 to 2.
	/// </summary>
	public static int[] ammoPicked = new int[3];

	private AudioSource[] shootSource;
	private int shootNum;
	public AudioClip[] shootSounds;
	public AudioClip reloadLong;
	public AudioClip reloadShot;
	private bool isNotInit = true;
	private Thread apThread;

	public static float lastLutTime = 0.0f;

	protected ZPlayerInput zInput;
	protected HUDProcessing hud;
	protected PhotonView pView;
	private PlayerMovement pm;

	protected int tickCounter = 0;
	protected float realtimeSinceStartup = 0.0f;

	protected void Init() 
	{
		// Subclasses call Init from Start or Awake while OnEnable calls it too: only the first call runs.
		if (!isNotInit)
			return;
		zInput = transform.root.GetComponentInChildren<ZPlayerInput>();
		pView = transform.root.GetComponentInChildren<PhotonView>();
		pm =  transform.root.GetComponent<PlayerMovement>();
		hud =  transform.root.GetComponentInChildren<HUDProcessing>();
		forbidShoot = false;

		lastLutTime = Time.realtimeSinceStartup;

		animatorObj = transform.root.GetComponentInChildren<Animator>();
		animatorObj.SetBool (isShootAnim,false);

		shootSource = GetComponents<AudioSource> ();
		ParticleSystem[] pts = muzzleFlash.GetComponentsInChildren<ParticleSystem>();

		for (int i = 0; i < pts.Length; i++) {
			ParticleSystem.MainModule ma = pts[i].main;
			ma.duration = fireRate;
		}

		ih = GetComponent<ImpactHandler> ();
		// Loads one cartridge at start, so the defaults of 3 cartridges and 30 rounds become 2
		// spare and 30 loaded.
		cartridges--;
		currentAmmo = ammoInCartidge;

		if ((zInput.isLocal) && (!zInput.isAI)) 
		{
			hud.i_currentCartridges = cartridges;
			hud.i_currentAmmo = currentAmmo;
		}

		apThread = new Thread (apThreadRun);
		apThread.Start();

		isNotInit = false;
	}

	void GetLutPossibility()
	{
		// Within 20 seconds of lastLutTime the value stays 0. After that it is 20 divided by the
		// remaining rounds times killRate: 2 cartridges of 30 plus 10 loaded at killRate 0.5 give
		// 20/35, about 0.57, so fewer rounds give a higher value.
		if ((Time.realtimeSinceStartup - lastLutTime) < 20.0f) {
			lutPossibility = 0.0f;
		} 
		else {
			lutPossibility = 20.0f / ((cartridges * ammoInCartidge + currentAmmo) * killRate);
		}
	}

	public void MSG_AmmoPicked()
	{
		// Lowers the pending count for this slot, once for each pickup applied.
		GunShootingBase.ammoPicked[weaponSlot]--;
		cartridges += pickCartridges;
		if ((zInput.isLocal) && (!zInput.isAI)) 
		{
			hud.i_currentCartridges = cartridges;
		}
	}

	public void MSG_RefreshHUD()
	{
		if ((zInput.isLocal) && (!zInput.isAI)) 
		{
			hud.i_currentCartridges = cartridges;
		}
	}

	void OnDestroy() 
	{
		GunShootingBase.ammoPicked[0] = 0;
		GunShootingBase.ammoPicked[1] = 0;
		GunShootingBase.ammoPicked[2] = 0;
		apThread.Abort();
	}
	protected void OnEnable()
	{
		if (isNotInit) {
			Init();
		}
		if ((zInput.isLocal) && (!zInput.isAI))
		{
			hud.i_currentCartridges = cartridges;
			hud.i_currentAmmo = currentAmmo;
			hud.i_ammoInCartridge = ammoInCartidge;

			pm.currentAimingFOV = aimingFOV;
			pm.currentAimingOffset = aimingOffset;
			pm.vignetteAmount = aimingVignette;
		}
		// Applies every pickup queued for this slot while the weapon was inactive; MSG_AmmoPicked
		// decrements the count, which ends the loop.
		while (GunShootingBase.ammoPicked[weaponSlot] > 0) {
			MSG_AmmoPicked();
		}
		GetLutPossibility();
		animatorObj.SetFloat ("PistolNumber", pistolNumber);
	}

	/// <summary>
	/// Runs on a background thread until OnDestroy aborts it, counting 1 ms sleeps into tickCounter
	/// and converting them to seconds.
	/// </summary>
	void apThreadRun() {
		while (true) {
			Thread.Sleep(1);
			tickCounter++;
			realtimeSinceStartup = tickCounter / 1000.0f;
		}
	}

	protected void PlayShootSound() 
	{
		// With a reloadShot clip, source 1 plays it 0.3 s later and the shot goes to source 0.
		// Without one, shots alternate between sources 0 and 1, so consecutive shots can overlap.
		if (reloadShot != null) 
		{
			shootSource[1].clip = reloadShot;
			shootSource [1].PlayDelayed(0.3f);
			shootNum = 0;
		}
		else
		if (shootNum == 0) 
		{
			shootNum = 1;
		}
		else
		{
			shootNum = 0;
		}

		shootSource[shootNum].clip = shootSounds [Random.Range (0, shootSounds.Length)];
		shootSource [shootNum].Play ();
		shootSource [shootNum].pitch = 1.0f + 0.1f * Random.Range (-1.0f, 1.0f);
		shootSource [shootNum].volume = 1.0f + 0.05f * Random.Range (-1.0f, 1.0f);

		ZombiePlayMakerAction.lastShootPlace = transform.position;
		ZombiePlayMakerAction.lastShootTime = Time.realtimeSinceStartup;

		// Remote and AI copies of the gun keep their ammo count here.
		if ((zInput.isLocal) && (!zInput.isAI)) 
		{
			currentAmmo--;
			hud.i_currentAmmo = currentAmmo;
		}
	}
	protected void PlayReload() 
	{
		if (reloadLong != null) 
		{
			shootSource[1].clip = reloadLong;
			shootSource [1].Play ();
		}
	}

	RaycastHit rHit;

	protected void ShootCast()
	{
		if ((weaponSlot == 0) && (isShootAnim == "IsShoot"))
		{
			animatorObj.CrossFade ("Rifle_ShootLoop_Additive", 0.01f, animatorObj.GetLayerIndex ("Shoot"));
		}
		GetLutPossibility();
		raycasterBullets.LookAt (aimTarget);
		// The aim is jittered by a random point in a sphere scaled by weaponPrecision, so a value
		// of 0 fires straight. The ray reaches 300 units.
		if (Physics.Raycast (raycasterBullets.position, raycasterBullets.forward + weaponPrecision * Random.insideUnitSphere, out rHit, 300, lmask.value)) 
		{
			ih.BulletImpactCaller (raycasterBullets.position, rHit.point, rHit.collider.gameObject, weaponType, rHit.normal, true);
		} 
		else 
		{
			// BulletImpactCaller returns at once when isHit is false, so the rHit values passed on
			// a miss are not used.
			ih.BulletImpactCaller (raycasterBullets.position, rHit.point, null, weaponType, rHit.normal, false);
		}
	}
}
