using UnityEngine;

public class SelfDestroy : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Removes the object two seconds after it appears.
		Destroy(transform.gameObject, 2f);			//Gets rid of blood splatter
		
	}
}
