/*
 * Turns a bullet hit into its effects. BulletImpactCaller sends hits on objects tagged Enemy to
 * the root ZombieManager and hits on the Player layer to the root AttackHandler. It sends anything
 * else to ImpactCreator, which spawns hit effects and plays a sound chosen by material. The static
 * fireBullets adds a fire effect at every hit, and spawned effects are destroyed after 3 or 4
 * seconds.
 */
using UnityEngine;

public class ImpactHandler : MonoBehaviour {


	/// <summary>
	/// Looked up by MaterialType. The entry at index 7 is the fallback, so the array needs at least
	/// 8 entries.
	/// </summary>
	public ImpactInfo[] effects;
	public Transform fireBulletEffect;
	public Transform bulletExplosion;
	public Transform bulletBodyExplosion;

	public AudioClip[] metalImpact;
	public AudioClip[] concreteImpact;
	public AudioClip[] mudImpact;
	public AudioClip[] rockImpact;
	public AudioClip[] woodImpact;

	[System.Serializable]
	public class ImpactInfo
	{
		public MaterialType.MaterialTypeEnum MaterialType;
		public GameObject ImpactEffect;
	}

	public static bool fireBullets;
	private int playerLayer;


	// Use this for initialization
	void Start () {
		// Clears the last shot place and time shared through ZombiePlayMakerAction, which the guns
		// set on each shot.
		ZombiePlayMakerAction.lastShootPlace = Vector3.zero;
		ZombiePlayMakerAction.lastShootTime = 0.0f;
		playerLayer = LayerMask.NameToLayer ("Player");
	}

	public void ImpactCreator (GameObject target, Vector3 position, Vector3 normal)
	{
		Transform impactInstance;
		if (bulletExplosion != null) {
			Transform tr = Instantiate (bulletExplosion, position, new Quaternion ()) as Transform;
			tr.transform.LookAt (position + normal);
			Destroy (tr.gameObject, 3);
		}


		// GetImpactEffect also plays the matching impact sound at the hit position.
		impactInstance = Instantiate (GetImpactEffect (target, position).transform, position, new Quaternion ()) as Transform;
		impactInstance.transform.LookAt (position + normal);
		Destroy (impactInstance.gameObject,4);
	}

	private GameObject GetImpactEffect (GameObject impactedGameObject, Vector3 pos)
	{
		MaterialType material = impactedGameObject.GetComponent<MaterialType> ();

		if (material == null) {
			PlaySound (MaterialType.MaterialTypeEnum.Dirt, pos);
			return effects[7].ImpactEffect;
			//The user did not add the material component
		}
		// The first entry whose MaterialType matches wins, so later duplicates are ignored.
		foreach (ImpactInfo info in effects) {
			if (info.MaterialType == material.TypeOfMaterial) {
				PlaySound (info.MaterialType, pos);
				return info.ImpactEffect;
			}
		}
		return effects[7].ImpactEffect; //unknown material
	}

	void PlaySound (MaterialType.MaterialTypeEnum mtype, Vector3 pos)
	{
		int clip = 0;
		// Brick uses the concrete clips, while Dirt and any unlisted type use the mud clips; each
		// case picks a random clip from its array.
		switch (mtype) 
		{
		case MaterialType.MaterialTypeEnum.Brick:
			clip = Random.Range (0, concreteImpact.Length);
			AudioSource.PlayClipAtPoint (concreteImpact [clip], pos);
			break;
		case MaterialType.MaterialTypeEnum.Concrete:
			clip = Random.Range (0, concreteImpact.Length);
			AudioSource.PlayClipAtPoint (concreteImpact [clip], pos);
			break;
		case MaterialType.MaterialTypeEnum.Rock:
			clip = Random.Range (0, rockImpact.Length);
			AudioSource.PlayClipAtPoint (rockImpact [clip], pos);
			break;
		case MaterialType.MaterialTypeEnum.Wood:
			clip = Random.Range (0, woodImpact.Length);
			AudioSource.PlayClipAtPoint (woodImpact [clip], pos);
			break;
		case MaterialType.MaterialTypeEnum.Metall:
			clip = Random.Range (0, metalImpact.Length);
			AudioSource.PlayClipAtPoint (metalImpact [clip], pos);
			break;
		case MaterialType.MaterialTypeEnum.Dirt:
			clip = Random.Range (0, mudImpact.Length);
			AudioSource.PlayClipAtPoint (mudImpact [clip], pos);
			break;
		default:
			clip = Random.Range (0, mudImpact.Length);
			AudioSource.PlayClipAtPoint (mudImpact [clip], pos);
			break;
		}
	}

	public void BulletImpactCaller (Vector3 hitSource, Vector3 hitPoint, GameObject hitTarget, int weaponType, Vector3 hitNormal, bool isHit)
	{
		// A miss does nothing, not even the fire effect.
		if (!isHit) return;
		if (fireBullets) {
			Transform fireImpactInstance = Instantiate (fireBulletEffect, hitPoint, new Quaternion ()) as Transform;
			fireImpactInstance.transform.LookAt (hitPoint + hitNormal);
			Destroy (fireImpactInstance.gameObject, 4);
		}

		if (hitTarget.tag == "Enemy") 
		{
			if (bulletBodyExplosion != null) {
				Transform tr = Instantiate (bulletBodyExplosion, hitPoint, new Quaternion ()) as Transform;
				tr.transform.LookAt (hitPoint + hitNormal);
				Destroy (tr.gameObject, 3);
			}

			hitTarget.transform.root.GetComponent<ZombieManager> ().BulletImpact (hitSource, hitPoint, hitTarget, weaponType, hitNormal);
		} else if (hitTarget.layer == playerLayer) {
			
			// When AttackHandler reports the hit as a kill, the shooter's root AIProcessor is
			// told.
			if (hitTarget.transform.root.GetComponent<AttackHandler> ().BulletImpact (hitSource, hitPoint, hitTarget, weaponType, hitNormal)) 
			{
				transform.root.GetComponent<AIProcessor> ().KilledReport ();
			}
		} else {
			ImpactCreator (hitTarget, hitPoint, hitNormal);
		}

	}
}
