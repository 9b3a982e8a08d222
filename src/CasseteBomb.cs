/*
 * Spawns an ignition effect that is removed after 4 seconds and gives every child GrenadeExplosion
 * a random ignitorDelay from 0 to 1 second. After one physics step it pushes every child Rigidbody
 * outward from this object's position.
 */
using UnityEngine;
using System.Collections;


public class CasseteBomb : MonoBehaviour {

	public Transform IgnitionAnim;
	private GrenadeExplosion[] grenades;
	private Rigidbody[] rigids;


	// Use this for initialization
	void Start () {
		grenades = GetComponentsInChildren<GrenadeExplosion> ();
		rigids = GetComponentsInChildren<Rigidbody>();

		StartCoroutine(Ignition());
	}
	
	IEnumerator Ignition () {

		Transform t = Instantiate(IgnitionAnim, transform.position, Quaternion.identity) as Transform;
		Destroy(t.gameObject, 4.0f);

		for (int i = 0; i < grenades.Length; i++) {
			grenades [i].ignitorDelay = Random.Range (0.0f, 1.0f);
		}

		// Waiting for a physics step makes the impulses below land in the physics update.
		yield return new WaitForFixedUpdate ();

		for (int i = 0; i < rigids.Length; i++) {
			rigids[i].AddExplosionForce (40, transform.position, Random.Range(8.0f, 10.0f), 0.0f, ForceMode.Impulse);
		}
	}
}
