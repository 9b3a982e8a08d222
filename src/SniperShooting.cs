/*
 * Fires a single-shot gun: a Fire1 press starts the Shooting coroutine when it is not busy. The
 * coroutine casts once and then holds isBusy for fireRate, or reloads when the magazine is empty.
 */
using UnityEngine;
using System.Collections;
using System;

public class SniperShooting : GunShootingBase
{
    private bool isBusy;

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
        // GetButtonDown means holding Fire1 fires only one shot.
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
        
        // Reset because StopAllCoroutines skips the coroutine's own isBusy reset.
        isBusy = false;
        animatorObj.SetBool("IsReload", false);


    }

    protected IEnumerator Shooting()
    {
        isBusy = true;

        if (currentAmmo > 0)
        {
            PlayShootSound();
            ShootCast();

            Transform mf = Instantiate(muzzleFlash, raycasterBullets.position, Quaternion.LookRotation(-raycasterBullets.forward));
            Destroy(mf.gameObject, 2f);
            // The shoot animation flag stays on through the fireRate wait and is cleared at the
            // end of the coroutine.
            animatorObj.SetBool(isShootAnim, true);
            yield return new WaitForSeconds(fireRate);


        }
        else
        {
            animatorObj.SetBool(isShootAnim, false);
            if (cartridges > 0)
            {
                PlayReload();

                // Refilled before the wait, so disabling mid-reload keeps the new magazine; the
                // HUD only catches up after reloadTime.
                currentAmmo = ammoInCartidge;
                cartridges -= 1;

                animatorObj.SetBool("IsReload", true);

                yield return new WaitForSeconds(reloadTime);
                animatorObj.SetBool("IsReload", false);
                if (zInput.isLocal && !zInput.isAI)
                {
                    hud.i_currentCartridges = cartridges;
                    hud.i_currentAmmo = currentAmmo;
                }




            }
            else
            {
                yield return new WaitForSeconds(reloadTime);
            }

        }

        isBusy = false;
        animatorObj.SetBool(isShootAnim, false);
    }
}
