/*
 * Fires a shotgun one press at a time: Update starts the Shooting coroutine on a Fire1 press, and
 * isBusy blocks further presses until it ends. A shot with ammo casts fourteen times behind one
 * muzzle flash, while a press on an empty magazine reloads instead of firing.
 */
using UnityEngine;
using System.Collections;
using System;

public class ShotgunShooting : GunShootingBase
{
    public bool isBusy;

    void Start()
    {
        Init();
        
    }

	void Update()
    {
        if (forbidShoot)
        {
            return;
        }
        if (zInput.GetButtonDown("Fire1") && !isBusy)
        {
            StartCoroutine(Shooting());
        }
    }

    void OnDisable()
    {
        try
        {
            StopAllCoroutines();
        }
        catch (Exception e) { }
        
        // Stopped coroutines never reach their closing isBusy = false, so it is reset here or the
        // gun would stay locked.
        isBusy = false;
        animatorObj.SetBool("IsReload", false);

    }

    protected IEnumerator Shooting()
    {
        isBusy = true;

        if (currentAmmo > 0)
        {
            PlayShootSound();

            for (int i = 0; i < 7; i++)
            {
                ShootCast();
                ShootCast();
            }

            Transform mf = Instantiate(muzzleFlash, raycasterBullets.position, Quaternion.LookRotation(-raycasterBullets.forward));
            Destroy(mf.gameObject, 2f);
            animatorObj.SetBool(isShootAnim, true);
            yield return new WaitForSeconds(fireRate);
            animatorObj.SetBool(isShootAnim, false);

        }
        else
        {
            animatorObj.SetBool(isShootAnim, false);
            if (cartridges > 0)
            {

                PlayReload();

                // Magazine and cartridge count change before the wait, so a reload cut off by
                // disabling still leaves the gun loaded.
                currentAmmo = ammoInCartidge;
                cartridges -= 1;

                animatorObj.SetBool("IsReload", true);

                yield return new WaitForSeconds(reloadTime);
                animatorObj.SetBool("IsReload", false);
                if (zInput.isLocal && !zInput.isAI)
                {
                    hud.i_currentCartridges = cartridges;
                    hud.i_currentAmmo = currentAmmo;
                    forbidShoot = false;
                }




            }
            else
            {
                // With no cartridges left, the press still blocks further shots for reloadTime.
                yield return new WaitForSeconds(reloadTime);
            }

        }

        isBusy = false;
        animatorObj.SetBool(isShootAnim, false);
    }
}
