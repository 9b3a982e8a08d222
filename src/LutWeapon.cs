/*
 * Holds the type and values of a loot item that LutPickup reads on contact, and spins the item in
 * place.
 */
using UnityEngine;

public class LutWeapon : MonoBehaviour
{
    [Header("------------ Lut -----------")]
    public int lutType;
    // 0 - weapon
    // 1 - ammo
    // 2 - medical
    // 3 - armor

    [Header("---------- Weapon ----------")]
    public string weaponName = "none";
    public int slot = -1;
    
    /// <summary>
    /// Amount passed to LutMedical or LutArmor for types 2 and 3.
    /// </summary>
    public float lutAmount = 25f;
    
    [Header("--------- Rotation ---------")]
    public float rotationSpeed = 180f;

    void Start ()
    {
    
    }

    void Update ()
    {
        // Rotate defaults to local space; the 180 default gives half a turn per second.
        transform.Rotate(Vector3.up, rotationSpeed * Time.deltaTime);
    }
}
