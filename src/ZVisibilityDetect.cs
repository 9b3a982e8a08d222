/*
 * Keeps ZSpawner.zombiesTotalInViewport in step with this renderer's camera visibility, adding one
 * on becoming visible and subtracting one on becoming invisible.
 */
using UnityEngine;

public class ZVisibilityDetect : MonoBehaviour {

	void Start () {
	
	}

	void OnBecameVisible() {

		ZSpawner.zombiesTotalInViewport++;
		Debug.Log("Zombies visible: (++)" + ZSpawner.zombiesTotalInViewport);
	}
	
	void OnBecameInvisible() {

		ZSpawner.zombiesTotalInViewport--;
		Debug.Log("Zombies visible: (--)" + ZSpawner.zombiesTotalInViewport);
	}
}
