/*
 * Drives a fully automatic gun: a coroutine started on enable fires once per fireRate while Fire1
 * is held, timed in real time so the rate ignores time scale. Each shot goes through ShootingEnv,
 * which either fires or, on an empty magazine, starts the Reloading coroutine and tells other
 * clients by RPC. ShootingEnv and Reloading share isReloading and currentAmmo, which keep a held
 * trigger from stacking reloads.
 */
using UnityEngine;
using System.Collections;
using System;

public class PP90Shooting : GunShootingBase
{
    public ParticleSystem poofSfx;

	ParticleSystem.EmissionModule poofEm;

	/// <summary>
	/// Real time at the start of the current shot, used to subtract ShootingEnv's own cost from the
	/// wait.
	/// </summary>
	float t = 0;
	float lastInterval = 0;
	bool isReloading;
	void Awake()
    {
        Init();
        
    }

    void OnEnable()
    {
        base.OnEnable();

        // Cleared here because OnDisable stops coroutines, and a reload cut off mid-wait would
        // otherwise leave it true and block every later reload.
        isReloading = false;
        poofEm = poofSfx.emission;

        StartCoroutine(ShootingLoop());

        


    }

    void OnDisable()
    {
        try
        {
            StopAllCoroutines();
        }
        catch (Exception e) { }
        try
        {
            StopCoroutine(Reloading());
        }
        catch (Exception e) { }

        animatorObj.SetBool("IsReload", false);

    }


	IEnumerator ShootingLoop()
    {
		while (true)
		{
			// While firing is forbidden the loop puts the poof out and only waits a physics step,
			// so it never tries to reload or fire.
			if (forbidShoot)
			{
				poofEm.enabled = false;
				yield return new WaitForFixedUpdate();
				continue;
			}

			if (zInput.GetButton("Fire1"))
			{
				t = Time.realtimeSinceStartup;
				ShootingEnv();
				// Waits the rest of the interval: with fireRate 0.1 and 0.002 s spent in
				// ShootingEnv, it waits 0.098 s.
				yield return new WaitForSecondsRealtime(fireRate - (Time.realtimeSinceStartup - t));
				lastInterval = Time.realtimeSinceStartup - t;
			}
			else
			{
				poofEm.enabled = false;
                animatorObj.SetBool(isShootAnim, false);
				yield return new WaitForFixedUpdate();
			}




		}




    }

	void ShootingEnv()
    {
        if (forbidShoot)
        {
            return;
        }

        if (currentAmmo > 0)
        {

            poofEm.enabled = true;

            PlayShootSound();
            ShootCast();




            Transform mf = Instantiate(muzzleFlash, raycasterBullets.position, Quaternion.LookRotation(-raycasterBullets.forward));
            Destroy(mf.gameObject, 2f);
            animatorObj.SetBool(isShootAnim, true);
            





        }
        else
        {
            poofEm.enabled = false;
            animatorObj.SetBool(isShootAnim, false);
            // A held trigger on an empty magazine starts one reload here, not one per shot
            // interval.
            if (!isReloading)
            {
                StartCoroutine(Reloading());
                pView.RPC("RPC_Reloading", PhotonTargets.Others, cartridges);
            }
        }
        
    }

    public void MSG_Reloading()
    {
        Debug.Log("MSG_Reloading");
        StartCoroutine(Reloading());
    }

    protected IEnumerator Reloading()
    {
        // Emptied and flagged at once, so ShootingEnv keeps taking its empty branch until the wait
        // ends.
        currentAmmo = 0;
        isReloading = true;

        animatorObj.SetBool(isShootAnim, false);




        if (cartridges > 0)
        {
            PlayReload();




            animatorObj.SetBool("IsReload", true);

            yield return new WaitForSeconds(reloadTime);
            animatorObj.SetBool("IsReload", false);
            // Taken once the wait is over, so a switch that cuts the reload off costs no cartridge.
            cartridges -= 1;

            currentAmmo = ammoInCartidge;
            if (zInput.isLocal && !zInput.isAI)
            {
                hud.i_currentCartridges = cartridges;
                hud.i_currentAmmo = currentAmmo;
                forbidShoot = false;
            }


        }
        else
        {
            currentAmmo = 0;
            yield return new WaitForSeconds(reloadTime);
        }
        isReloading = false;
        yield return new WaitForFixedUpdate();


    }
}
