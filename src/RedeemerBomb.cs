/*
 * Logs a message whenever a particle collides with this object.
 */
using UnityEngine;

public class RedeemerBomb : MonoBehaviour {

    void Start () {
	
	}

    public void OnParticleCollision()
    {
        Debug.Log("redeemer coll");
    }
}
