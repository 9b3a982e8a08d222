/*
 * Counts down once per emptied-spawner report and deactivates its object when the count reaches
 * zero or below.
 */
using UnityEngine;

public class ZSpawnerBarrier : MonoBehaviour {

	public int spawnersTotalEmpty;

	void Start () {
	
	}

	public void SpawnerEmptiedReport() {

		spawnersTotalEmpty--;

		if(spawnersTotalEmpty <= 0) {
			spawnersTotalEmpty = 0;
			Debug.LogWarning("Disable barrier");
			transform.gameObject.SetActive(false);
		}
	}
}
