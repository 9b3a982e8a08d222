/*
 * Spawns the listed prefabs one at a time from a coroutine, waiting half a second between each.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AsyncLoader : MonoBehaviour {
	
	public Transform[] prefabsToLoad;

	void Start () {
		StartCoroutine(LoadAsync());
	}

	IEnumerator LoadAsync() {
		int i = 0;
		while (i < prefabsToLoad.Length)
		{
			Instantiate(prefabsToLoad[i]);
			i++;
			yield return new WaitForSeconds(0.5f);
		}
	}
}
