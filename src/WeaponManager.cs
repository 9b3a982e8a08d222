/*
 * Manages a player's three weapon slots (pistol, rifle 1 and rifle 2), each holding an index into
 * both the weapons array and the weapon config list, with -1 meaning an empty rifle slot. The
 * owning client loads the config, fills the slots from enabled entries, equips the pistol and
 * sends the config to other clients with a buffered RPC, which RPC_SetWeapons replays on their
 * side. Every weapon change runs as a coroutine that triggers the switch animation, drops the
 * left-hand IK target, waits, swaps the active weapon object, sets the animator's WeaponNumber,
 * waits again and restores IK. Pickups and the Weapon button both end in these transitions.
 */
using UnityEngine;
using System.Collections;

using System;

public class WeaponManager : MonoBehaviour
{
    /// <summary>
    /// Weapon indices held by each slot; the rifle slots start empty at -1 and the pistol slot at
    /// entry 0.
    /// </summary>
    int pistol_ID = 0;
    int rifle1_ID = -1;
    int rifle2_ID = -1;
    /// <summary>
    /// Slot currently in hand: 0 pistol, 1 rifle 1, 2 rifle 2.
    /// </summary>
    int weaponNumber = 0;

    /// <summary>
    /// Scene weapon objects, indexed the same way as wp.wConf and weaponPrefabs.
    /// </summary>
    public Transform[] weapons;
    public Transform[] weaponPrefabs;



    ZPlayerInput zInput;
    PhotonView m_PhotonView;

    PlayerMovement pm;
    float animWeaponNumber = 1;
    Animator animatorObj;

    private Constants.WeaponsClass wp = new Constants.WeaponsClass();




    void Start()
    {
        m_PhotonView = GetComponent<PhotonView>();
        zInput = GetComponent<ZPlayerInput>();

        // Searched for anywhere under the player's root, not just under this object.
        animatorObj = transform.root.GetComponentInChildren<Animator>();
        pm = transform.GetComponent<PlayerMovement>();




        // Only the owning client loads the config and broadcasts it; other copies fill their slots
        // in RPC_SetWeapons.
        if (m_PhotonView.isMine)
        {
            wp = Constants.LoadWeaponsClass(wp);

            // Loops over weapons.Length but reads wp.wConf, so the config must have at least as
            // many entries as there are weapon objects.
            for (int i = 0; i < weapons.Length; ++i)
            {

				ParseWeapon (i, "Local");

            }

            // Everything is hidden first; fromPistolToPistol then shows only the pistol.
            for (int i = 0; i < weapons.Length; ++i)
            {
                weapons[i].gameObject.SetActive(false);
            }
            StartCoroutine(fromPistolToPistol());


            // OthersBuffered makes Photon keep the call, so players who join later also receive
            // this config.
            m_PhotonView.RPC("RPC_SetWeapons", PhotonTargets.OthersBuffered, Constants.getWeaponsB64(wp));

            if (zInput.isAI)
            {
                InstantiateRandomWeapon();

            }
        }

    }

    public void InstantiateActiveWeapon()
    {
        // Maps the slot in hand to its weapon index; for example, weaponNumber 2 with rifle2_ID 6
        // spawns prefab 6 at weapon 6's pose. The slot in hand must be filled, since -1 is not a
        // valid index.
        int id = weaponNumber == 0 ? pistol_ID : (weaponNumber == 1 ? rifle1_ID : rifle2_ID);
        Instantiate(weaponPrefabs[id], weapons[id].position, weapons[id].rotation);
    }

    private void InstantiateRandomWeapon() {
        // Integer Range excludes its maximum, so r is one of entries 4 to 8.
        int r = UnityEngine.Random.Range(4, 9);
        MSG_WeaponPicked(wp.wConf[r].name, r);
    }

    [PunRPC]
    public void RPC_SetWeapons(string str)
    {

        Debug.Log("RPC_SetWeapons");
        // Calling Start fetches the components used below; on a copy that isn't mine the isMine
        // branch is skipped, so only the lookups run.
        Start();
        wp = Constants.LoadWeaponsClassFromString(str, wp);
        for (int i = 0; i < weapons.Length; ++i)
        {

			ParseWeapon (i, "Remote");

        }

        for (int i = 0; i < weapons.Length; ++i)
        {
            weapons[i].gameObject.SetActive(false);
        }
        StartCoroutine(fromPistolToPistol());
    }

    public void MSG_WeaponPicked(string name, int number)
    {
        int slot = -1;
        int old_wpID = -1;

        // A name that doesn't match the config entry at that index leaves all slots unchanged.
        if (name != wp.wConf[number].name)
        {
            Debug.LogError("Wrong weapon name! " + name + " != " + wp.wConf[number]);
            return;
        }

        // Records the weapon being replaced in the picked weapon's slot. A slot value outside 0 to
        // 2 leaves slot and old_wpID at -1, so only the flags below change and no transition
        // starts.
        switch (wp.wConf[number].slot)
        {
            case 0: //pistol slot
                {
                    old_wpID = pistol_ID;
                    pistol_ID = number;
                    slot = 0;
                } break;

            case 1: //rifle 1 slot
                {
                    old_wpID = rifle1_ID;
                    rifle1_ID = number;
                    slot = 1;
                } break;
   
            case 2: //rifle 2 slot
                {
                    old_wpID = rifle2_ID;
                    rifle2_ID = number;
                    slot = 2;
                } break;
   
            default:
                break;
        }


        // The replaced weapon is disabled and made unavailable in the config; an empty slot has
        // nothing to clear.
        if (old_wpID >= 0)
        {
            wp.wConf[old_wpID].en = false;
            wp.wConf[old_wpID].avail = false;
        }
        wp.wConf[number].en = true;
        wp.wConf[number].avail = true;
        // Example: holding rifle 1 with rifle1_ID 5 and picking entry 6 with slot 1 gives old_wpID
        // 5, so object 5 is swapped for 6 in hand. Picking a slot-2 entry instead runs the rifle 1
        // to rifle 2 transition.
        StartCoroutine(fromWeaponToWeaponWhenPick(slot, old_wpID, number));
    }

    IEnumerator fromWeaponToWeaponWhenPick(int slot, int wpID, int newID)
    {
        // Same slot as in hand: the old object is swapped for the new one directly over 0.7 s plus
        // 0.3 s, without changing weaponNumber.
        if (weaponNumber == slot)
        { //if pickup item already in use

            animatorObj.SetTrigger("SwitchWeapon");



            SetWeaponIKTransform(null);



            yield return new WaitForSeconds(0.7f);

            weapons[wpID].gameObject.SetActive(false);
            weapons[newID].gameObject.SetActive(true);

            animatorObj.SetFloat("WeaponNumber", slot);

            yield return new WaitForSeconds(0.3f);

            SetWeaponIKTransform(weapons[newID]);

            try
            {
                // GetComponentInChildren skips inactive objects, so after the swap it finds the
                // newly shown gun; if none is found, the null access is caught and weaponType
                // becomes 666.
                transform.GetComponent<PlayerMovement>().weaponType = transform.GetComponentInChildren<GunShootingBase>().weaponType;
            }
            catch (Exception e)
            {
                transform.GetComponent<PlayerMovement>().weaponType = 666;
            }


        }
        else
        {
            // Another slot: the matching transition is started, so a pickup also switches to the
            // picked weapon.
            if (weaponNumber == 0)
            {
                if (slot == 2)
                {
                    StartCoroutine(fromPistolToRifle2());

                }
                else
                {
                    if (slot == 1)
                    {
                        StartCoroutine(fromPistolToRifle1());
                    }
                }

            } else
            {
                if (weaponNumber == 1)
                {
                    if (slot == 2)
                    {
                        StartCoroutine(fromRifle1ToRifle2());
                    }
                    else
                    {
                        if (slot == 0)
                        {
                            StartCoroutine(fromRifle1ToPistol());
                        }
                    }
                }
                else
                {
                    if (weaponNumber == 2)
                    {
                        if (slot == 1)
                        {
                            StartCoroutine(fromRifle2ToRifle1());
                        }
                        else
                        {
                            if (slot == 0)
                            {
                                StartCoroutine(fromRifle2ToPistol());
                            }
                        }
                    }
                }
            }
        }

        // In the other-slot branch, StartCoroutine runs the transition up to its first wait at
        // once, and each transition sets weaponNumber before that, so the new slot is already
        // stored here.
        transform.GetComponent<PlayerMovement>().weaponSlot = weaponNumber;
    }

    /// <summary>
    /// Null clears the left-hand IK target while weapons swap; otherwise the target is the weapon's
    /// child named LHandIK, or null if it has none.
    /// </summary>
    void SetWeaponIKTransform(Transform t)
    {
        if(t == null)
        {
            
            pm.LHandIK_Weapon = null;
        }
        else
        {
            pm.LHandIK_Weapon = t.Find("LHandIK");
        }
        
    }

	/// <summary>
	/// Assigns weapon num to its slot only if its entry is enabled and never clears a slot; when
	/// several enabled entries share a slot, the highest index wins because the loops run upward.
	/// </summary>
	void ParseWeapon(int num, string tag)
	{
		bool avail = wp.wConf[num].avail;
		bool en = wp.wConf[num].en;
		int slot = wp.wConf[num].slot;

		if (en && slot == 0)
		{
			pistol_ID = num;
		}
		if (en && slot == 1)
		{
			rifle1_ID = num;
		}
		if (en && slot == 2)
		{
			rifle2_ID = num;
		}

	}

    void Update()
    {
        if (zInput.GetButtonDown("Weapon"))
        {
            SwitchToNextWeapon();
        }
        
    }

    /// <summary>
    /// Cycles pistol, rifle 1, rifle 2, pistol, skipping empty rifle slots; with both rifle slots
    /// empty, a press on the pistol does nothing.
    /// </summary>
    void SwitchToNextWeapon()
    {
        switch (weaponNumber)
        {
            case 0:
                if (rifle1_ID >= 0)
                {
                    StartCoroutine(fromPistolToRifle1());
                }
                else
                {
                    if (rifle2_ID >= 0)
                    {
                        StartCoroutine(fromPistolToRifle2());
                    }
                }
                break;

            case 1:
                if (rifle2_ID >= 0)
                {
                    StartCoroutine(fromRifle1ToRifle2());
                }
                else
                {
                    StartCoroutine(fromRifle1ToPistol());
                }
                break;

            case 2: StartCoroutine(fromRifle2ToPistol()); break;

            default: StartCoroutine(fromRifle1ToPistol()); break;
        }
        transform.GetComponent<PlayerMovement>().weaponSlot = weaponNumber;
    }

    IEnumerator fromPistolToRifle1()
    {
        // An empty rifle 1 slot ends the switch before weaponNumber changes.
        if (rifle1_ID < 0) yield break;
        weaponNumber = 1;

        animatorObj.SetTrigger("SwitchWeapon");



        SetWeaponIKTransform(null);



        // Transitions that leave the pistol wait 0.6 s before the swap; the others wait 0.7 s.
        yield return new WaitForSeconds(0.6f);

        weapons[pistol_ID].gameObject.SetActive(false);
        weapons[rifle1_ID].gameObject.SetActive(true);

        animatorObj.SetFloat("WeaponNumber", 1);

        yield return new WaitForSeconds(0.7f);

        SetWeaponIKTransform(weapons[rifle1_ID]);

        transform.GetComponent<PlayerMovement>().weaponType = transform.GetComponentInChildren<GunShootingBase>().weaponType;

    }

    IEnumerator fromPistolToPistol()
    {

        weaponNumber = 0;

        animatorObj.SetTrigger("SwitchWeapon");



        SetWeaponIKTransform(null);



        yield return new WaitForSeconds(0.6f);

        // Turning the pistol off and on again runs OnDisable and then OnEnable on its scripts.
        weapons[pistol_ID].gameObject.SetActive(false);
        weapons[pistol_ID].gameObject.SetActive(true);

        animatorObj.SetFloat("WeaponNumber", 0);

        yield return new WaitForSeconds(0.7f);

        SetWeaponIKTransform(weapons[pistol_ID]);

        transform.GetComponent<PlayerMovement>().weaponType = transform.GetComponentInChildren<GunShootingBase>().weaponType;

    }

    IEnumerator fromPistolToRifle2()
    {
        if (rifle2_ID < 0) yield break;

        weaponNumber = 2;

        animatorObj.SetTrigger("SwitchWeapon");



        SetWeaponIKTransform(null);



        yield return new WaitForSeconds(0.6f);

        weapons[pistol_ID].gameObject.SetActive(false);
        weapons[rifle2_ID].gameObject.SetActive(true);

        animatorObj.SetFloat("WeaponNumber", 2);
        yield return new WaitForSeconds(0.7f);

        SetWeaponIKTransform(weapons[rifle2_ID]);

        try
        {
            transform.GetComponent<PlayerMovement>().weaponType = transform.GetComponentInChildren<GunShootingBase>().weaponType;
        }
        catch (Exception e)
        {
            transform.GetComponent<PlayerMovement>().weaponType = 666;
        }
    }

    IEnumerator fromRifle1ToPistol()
    {

        weaponNumber = 0;

        animatorObj.SetTrigger("SwitchWeapon");



        SetWeaponIKTransform(null);



        yield return new WaitForSeconds(0.7f);

        weapons[pistol_ID].gameObject.SetActive(true);
        weapons[rifle1_ID].gameObject.SetActive(false);

        animatorObj.SetFloat("WeaponNumber", 0);

        yield return new WaitForSeconds(0.7f);

        SetWeaponIKTransform(weapons[pistol_ID]);

        transform.GetComponent<PlayerMovement>().weaponType = transform.GetComponentInChildren<GunShootingBase>().weaponType;
    }

    IEnumerator fromRifle1ToRifle2()
    {

        weaponNumber = 2;

        animatorObj.SetTrigger("SwitchWeapon");
        SetWeaponIKTransform(null);



        yield return new WaitForSeconds(0.7f);

        weapons[rifle1_ID].gameObject.SetActive(false);
        weapons[rifle2_ID].gameObject.SetActive(true);

        animatorObj.SetFloat("WeaponNumber", 2);

        yield return new WaitForSeconds(0.7f);

        SetWeaponIKTransform(weapons[rifle2_ID]);

        try
        {
            transform.GetComponent<PlayerMovement>().weaponType = transform.GetComponentInChildren<GunShootingBase>().weaponType;
        }
        catch (Exception e)
        {
            transform.GetComponent<PlayerMovement>().weaponType = 666;
        }
    }

    IEnumerator fromRifle2ToRifle1()
    {

        weaponNumber = 1;

        animatorObj.SetTrigger("SwitchWeapon");
        SetWeaponIKTransform(null);



        yield return new WaitForSeconds(0.7f);

        weapons[rifle2_ID].gameObject.SetActive(false);
        weapons[rifle1_ID].gameObject.SetActive(true);

        animatorObj.SetFloat("WeaponNumber", 1);

        yield return new WaitForSeconds(0.7f);

        SetWeaponIKTransform(weapons[rifle1_ID]);

        try
        {
            transform.GetComponent<PlayerMovement>().weaponType = transform.GetComponentInChildren<GunShootingBase>().weaponType;
        }
        catch (Exception e)
        {
            transform.GetComponent<PlayerMovement>().weaponType = 666;
        }
    }

    IEnumerator fromRifle2ToPistol()
    {

        weaponNumber = 0;

        animatorObj.SetTrigger("SwitchWeapon");
        SetWeaponIKTransform(null);



        yield return new WaitForSeconds(0.7f);


        // Hides whichever rifle slots are filled, so the pistol ends up the only weapon shown.
        if (rifle2_ID >= 0) weapons[rifle2_ID].gameObject.SetActive(false);
        if (rifle1_ID >= 0) weapons[rifle1_ID].gameObject.SetActive(false);

        weapons[pistol_ID].gameObject.SetActive(true);


        animatorObj.SetFloat("WeaponNumber", 0);

        yield return new WaitForSeconds(0.7f);

        SetWeaponIKTransform(weapons[pistol_ID]);

        transform.GetComponent<PlayerMovement>().weaponType = transform.GetComponentInChildren<GunShootingBase>().weaponType;
    }
}
