/*
 * Drives a continuous flame weapon whose ammo is a float that drains on each physics step while
 * the particle emission is on. Each frame, Update turns emission on when fire is held, no reload
 * is running and ammo is left, or starts a reload when ammo is empty. FixedUpdate reads that
 * emission flag to fade the looping sound, drain ammo and record the last shot place for zombies.
 * The HUD is written only for a local, non-AI player. The static GunShootingBase.forbidShoot stops
 * this weapon too.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FirethrowerShooting : MonoBehaviour {

	public int weaponSlot;

	public Transform raycasterBullets;
	public Transform aimTarget;

	public AudioClip ejectionSound;

	public int cartridges = 2;
	public int defaultCartdidges = 2;
	public  float ammoInCartidge = 40;
	public Vector3 aimingOffset;

	public ParticleSystem ps;
	private ParticleSystem.EmissionModule fireSfx;
	public float currentAmmo;

	protected Animator animatorObj;
	private AudioSource throwSource;

	private bool isReloading;

	private PlayerMovement pm;
	private ZPlayerInput zInput;
	private PhotonView pView;
	private HUDProcessing hud;

	void Awake() {
		animatorObj = transform.root.GetComponentInChildren<Animator>();
		zInput = transform.root.GetComponentInChildren<ZPlayerInput>();
		pView = transform.root.GetComponentInChildren<PhotonView>();
		pm =  transform.root.GetComponent<PlayerMovement>();
		hud =  transform.root.GetComponentInChildren<HUDProcessing>();
		throwSource = GetComponent<AudioSource>();
		throwSource.clip = ejectionSound;
		// The loop plays from the start at zero volume, and FixedUpdate fades it up and down
		// instead of starting and stopping it.
		throwSource.volume = 0.0f;
		throwSource.loop = true;
		throwSource.Play ();
		animatorObj.SetBool ("IsShoot",false);
		fireSfx = ps.emission; 
		// One cartridge is loaded at start, so the default 2 leaves 1 spare and 40 loaded.
		cartridges--;
		currentAmmo = ammoInCartidge;

		if ((zInput.isLocal) && (!zInput.isAI)) 
		{
			hud.i_currentCartridges = cartridges;
			hud.i_currentAmmo = (int)currentAmmo;
		}
	}

	void OnEnable()
	{
		isReloading = false;
		throwSource.Play ();
		if ((zInput.isLocal) && (!zInput.isAI)) 
		{
			hud.i_currentCartridges = cartridges;
			hud.i_currentAmmo = (int)currentAmmo;
			hud.i_ammoInCartridge = (int)ammoInCartidge;

			pm.currentAimingFOV = 60.0f;
			pm.currentAimingOffset = aimingOffset;
			pm.vignetteAmount = 0.0f;
		}
	}

	void Update () {
		if (GunShootingBase.forbidShoot) {
			fireSfx.enabled = false;
			return;
		}
		raycasterBullets.LookAt (aimTarget);
		if (zInput.GetButton ("Fire1") && (!isReloading)) {
			if (currentAmmo <= 0) {
				StartCoroutine (Reloading ());
				// Tells the other clients to reload too, sending the current cartridge count.
				pView.RPC ("RPC_Reloading", PhotonTargets.Others, cartridges);
			} else {
				fireSfx.enabled = true;
			}
		} else {
			fireSfx.enabled = false;
		}
	}

	public void MSG_AmmoPicked()
	{
		Debug.Log ("MSG_FirethrowerAmmoPicked");
		cartridges += 1;
		if ((zInput.isLocal) && (!zInput.isAI)) 
		{
			hud.i_currentCartridges = cartridges;
		}
	}
	public void MSG_Reloading()
	{
		Debug.Log ("MSG_Reloading");
		StartCoroutine (Reloading ());
	}

	public void MSG_RefreshHUD()
	{
		if ((zInput.isLocal) && (!zInput.isAI)) 
		{
			hud.i_currentCartridges = cartridges;
		}
	}
	void FixedUpdate () {
		if (fireSfx.enabled) {
			throwSource.volume = Mathf.Lerp(throwSource.volume, 1.0f, 0.5f);
			throwSource.pitch = 0.9f + Random.Range(0.0f, 0.2f);
			// Drains 0.02 per physics step, so a full 40 lasts 2000 steps; the clamp stops it
			// below zero.
			currentAmmo -= 0.02f;
			currentAmmo = Mathf.Clamp(currentAmmo, 0, 999);
			if ((zInput.isLocal) && (!zInput.isAI)) 
			{
				hud.i_currentAmmo = (int)currentAmmo;
			}

			ZombiePlayMakerAction.lastShootPlace = transform.position;
			ZombiePlayMakerAction.lastShootTime = Time.realtimeSinceStartup;
		} else {
			throwSource.volume = Mathf.Lerp(throwSource.volume, 0.0f, 0.2f); 
		}

	}
		
	IEnumerator Reloading()
	{
		// Zeroing ammo first keeps the flame off. With no cartridge left, Update sees an empty
		// weapon again after the 2 second wait, so holding fire retries the reload.
		currentAmmo = 0;
		isReloading = true;
		animatorObj.SetBool ("IsShoot",false);

		if (cartridges > 0) 
		{
			animatorObj.SetBool ("IsReload",true);
			yield return new WaitForSeconds (2f);
			animatorObj.SetBool ("IsReload",false);
			// Taken once the wait is over, so a switch that cuts the reload off costs no cartridge.
			cartridges--;
			currentAmmo = ammoInCartidge;
			if ((zInput.isLocal) && (!zInput.isAI)) 
			{
				hud.i_currentCartridges = cartridges;
				hud.i_currentAmmo = (int)currentAmmo;
			}
		} 
		else 
		{
			yield return new WaitForSeconds (2f);
		}
		isReloading = false;
	}
}
