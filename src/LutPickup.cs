/*
 * Handles trigger contacts for a player's pickup collider: loot items by their LutWeapon type,
 * deadzone and proximity limiter triggers, and barriers. Limiter triggers are ignored for 5
 * seconds after Start. Entering a barrier zeroes PlayerMovement's horizontalClamp and shows a
 * warning; leaving the barrier, or inTriggerWatcher seeing no barrier stay for about half a
 * second, restores the clamp to 1 and hides it. Every OnTriggerEnter starts its own watcher, and
 * all watchers share one counter.
 */
using System.Collections;
using UnityEngine.Serialization;
using UnityEngine;

public class LutPickup : MonoBehaviour
{
    public AudioClip pickupClip;
    public Transform mustClearWarning;
    private AudioSource aSource;

    private PlayerMovement pm;
    private int inTriggerCounter;
    private bool ignoreZoneLimiter = true;

    void Start ()
    {
        aSource = GetComponent<AudioSource>();
        pm = GetComponentInParent<PlayerMovement>();
        aSource.loop = false;
        aSource.playOnAwake = false;
        // Spatial blend 0 plays the pickup sound as 2D, with no falloff by distance.
        aSource.spatialBlend = 0;
        mustClearWarning.gameObject.SetActive(false);

        // Disable limiter functionality right after spawn to avoid instant jump after player start the game
        Invoke("enableZoneLimiter", 5f);
    }

    void enableZoneLimiter()
    {
        ignoreZoneLimiter = false;
    }
    
    void OnTriggerEnter (Collider c)
    {
        if (c.tag == "weaponLut")
        {
            // Each case destroys the loot collider's parent, which removes the whole pickup; a
            // lutType outside 0 to 3 matches no case and leaves the loot in place.
            switch (c.GetComponent<LutWeapon>().lutType)
            {
                case 0: // Weapon
                
                    Destroy(c.transform.parent.gameObject);
                    aSource.clip = pickupClip;
                    aSource.Play();

                    transform.root.GetComponent<WeaponManager>().MSG_WeaponPicked(c.GetComponent<LutWeapon>().weaponName, c.GetComponent<LutWeapon>().slot);
                    break;
                
                case 1: // Ammo (1 beltlink = 1 clip)
                
                    Destroy(c.transform.parent.gameObject);
                    aSource.clip = pickupClip;
                    aSource.Play();
                    // One pickup adds one to each of three ammo slots and one grenade.
                    GunShootingBase.ammoPicked[0] += 1;
                    GunShootingBase.ammoPicked[1] += 1;
                    GunShootingBase.ammoPicked[2] += 1;                    
                    pm.grenadeCount += 1;
                    // Sent to this object and its children; no receiver is needed.
                    BroadcastMessage("MSG_AmmoPicked", SendMessageOptions.DontRequireReceiver);
                    break;
                
                case 2: // Medical  

                    Destroy(c.transform.parent.gameObject);
                    aSource.clip = pickupClip;
                    aSource.Play();                    
                    transform.root.GetComponent<AttackHandler>().LutMedical(c.GetComponent<LutWeapon>().lutAmount);
                    break;
                
                case 3: // ARMOR

                    Destroy(c.transform.parent.gameObject);
                    aSource.clip = pickupClip;
                    aSource.Play();
                    transform.root.GetComponent<AttackHandler>().LutArmor(c.GetComponent<LutWeapon>().lutAmount);
                    break;
            }
        }
        else if (c.tag == "limiterTrig" && !ignoreZoneLimiter)
        {
            if (c.name.Contains("deadzone"))
            {
                transform.root.GetComponent<AttackHandler>().EnterDeadzone();
            }
            else if (c.name.Contains("proximity"))
            {
                transform.root.GetComponent<AttackHandler>().EnterProximity();
            }                
        }
        else if(c.name.Contains("barrier"))
        {
            pm.horizontalClamp = 0;
            mustClearWarning.gameObject.SetActive(true);
        }            
        
        StartCoroutine(inTriggerWatcher());
    }
    
    void OnTriggerExit (Collider c)
    {
        if (c.name.Contains("barrier"))
        {
            pm.horizontalClamp = 1;
            mustClearWarning.gameObject.SetActive(false);
        }
        else if (c.tag == "limiterTrig" && !ignoreZoneLimiter)
        {
            if (c.name.Contains("deadzone"))
            {
                transform.root.GetComponent<AttackHandler>().LeftDeadzone();
            }
            else if (c.name.Contains("proximity"))
            {
                transform.root.GetComponent<AttackHandler>().LeftProximity();
            }                
        }
    }

    void OnTriggerStay(Collider c)
    {
        if (c.name.Contains("barrier"))
        {
            // While a barrier stays in contact, the counter is held at zero, which keeps every
            // running watcher looping.
            inTriggerCounter = 0;
        }
    }

    private IEnumerator inTriggerWatcher()
    {
        // The counter climbs once per 0.1 seconds, so five ticks, about 0.5 seconds, without a
        // barrier stay ends the loop.
        while (inTriggerCounter < 5)
        {
            yield return new WaitForSeconds(0.1f);
            inTriggerCounter++;
        }
        pm.horizontalClamp = 1;
        mustClearWarning.gameObject.SetActive(false);
        inTriggerCounter = 0;
    }
}
