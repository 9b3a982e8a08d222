/*
 * Keeps exactly one entry of maps active, the one for the chosen index, and stores that index
 * (clamped to 0–10) in PlayerPrefs for the next Start.
 */
using UnityEngine;

public class LevelChoose : MonoBehaviour {

	public Transform[] maps;
	
	void Start () {
		SelectMap(PlayerPrefs.GetInt("lastMap", 0));
	}

	public void SelectMap(int num) {
		for (int i = 0; i < maps.Length; i++) {
			maps[i].gameObject.SetActive(false);
		}

		maps[num].gameObject.SetActive(true);

		PlayerPrefs.SetInt("lastMap", Mathf.Clamp(num, 0, 10));
		PlayerPrefs.Save();
	}
}
