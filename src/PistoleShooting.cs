/*
 * Semi-automatic gun: each Fire1 press starts one Shooting coroutine, and isBusy blocks new
 * presses until that coroutine ends. With ammo it fires and waits zInput.semiAutoRate. When empty,
 * the press reloads instead or, with no cartridges left, just waits reloadTime.
 */
using UnityEngine;
using System.Collections;


public class PistoleShooting : GunShootingBase {

	private bool isBusy = false;

	// Use this for initialization
	void Start () {
		Init ();
	}
	
	// Update is called once per frame
	void Update () {
		if (GunShootingBase.forbidShoot) {
			return;
		}
		if (zInput.GetButtonDown ("Fire1") && (!isBusy))
        {
            StartCoroutine(Shooting());
		}
	}

	void OnDisable()
	{
		try {
			// Stops the running shot or reload, so clearing isBusy on the next line lets no second
			// one overlap it.
			StopAllCoroutines();
		}
		catch (System.Exception) {}
		isBusy = false;
		animatorObj.SetBool ("IsReload",false);
	}


	protected IEnumerator Shooting ()
	{
		isBusy = true;
		if (currentAmmo > 0) {
			PlayShootSound ();
			ShootCast ();
			Transform inst = Instantiate<Transform> (muzzleFlash, raycasterBullets.position, Quaternion.LookRotation (-raycasterBullets.forward));

			Destroy (inst.gameObject, 2.0f);
			yield return new WaitForSeconds (zInput.semiAutoRate);
		} else {
			animatorObj.SetBool (isShootAnim,false);
			isBusy = true;
			animatorObj.SetBool (isShootAnim,false);
			if (cartridges > 0) {
				PlayReload();
				// The refill and the cartridge cost happen before the wait, so disabling the gun
				// mid-reload keeps the reload. The HUD updates only after the wait.
				currentAmmo = ammoInCartidge;
				cartridges--;
				animatorObj.SetBool ("IsReload",true);
				yield return new WaitForSeconds (reloadTime);
				animatorObj.SetBool ("IsReload",false);
				if ((zInput.isLocal) && (!zInput.isAI)) 
				{
					hud.i_currentCartridges = cartridges;
					hud.i_currentAmmo = currentAmmo;
				}
			} else {
				yield return new WaitForSeconds (reloadTime);
			}		
			isBusy = false;
		}

		animatorObj.SetBool (isShootAnim,false);
		isBusy = false;
	}
}
