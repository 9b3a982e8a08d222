/*
 * Explodes a grenade once: after a 4 second fuse from Start, or for contact exploders ignitorDelay
 * seconds after its first collision. The blast spawns an effect, plays the sound, hides the mesh,
 * notifies the root of each collider within radius on the lm layers, and destroys the grenade 3
 * seconds later.
 */
using UnityEngine;
using System.Collections;


public class GrenadeExplosion : MonoBehaviour {

	public Transform particleSfx;
	public LayerMask lm;
	public float radius = 10.0f;
	public bool contactExploder = false;
	public float ignitorDelay = 0.0f;
	public bool isArstrike = false;

	private AudioSource soundSfx;

	private bool runOnce = false;

	// Use this for initialization
	void Start () {
		soundSfx = GetComponent<AudioSource>();
		if (!contactExploder) {
			StartCoroutine (explosionHandler ());
		}
		
	}
	
	IEnumerator explosionHandler (float delay = 4.0f) {

		// runOnce makes later collisions start no second explosion.
		if (runOnce)
			yield break;
		
		runOnce = true;
		yield return new WaitForSeconds (delay);

		Transform t = Instantiate<Transform>(particleSfx, transform.position, Quaternion.identity);
		Destroy (t.gameObject, 6);
		soundSfx.Play ();
		transform.GetComponent<Renderer>().enabled = false;
		Collider[] cols = Physics.OverlapSphere (transform.position, radius, lm.value);

		for (int i = 0; i < cols.Length; i++) {
			if (isArstrike)
				cols [i].transform.root.GetComponent<ZombieManager> ().AirstrikeExplosion (transform.position);
			else
				cols[i].transform.root.SendMessage("GrenadeExplosion", transform.position, SendMessageOptions.DontRequireReceiver);
		}

		yield return new WaitForSeconds (3.0f);
		Destroy (transform.gameObject);
	
	}

	void OnCollisionEnter (Collision c)
	{
		if (contactExploder) {
			StartCoroutine (explosionHandler (ignitorDelay));
		}
	}
		
}
