using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// The player's HUD: shows ammo, grenades, health, armour and frags, the dead-zone and proximity
/// warnings and the sector's objective, keeps the saved stats and ends the level.
/// </summary>
public class HUDProcessing : MonoBehaviour {

	public int i_currentCartridges;
	public int i_currentAmmo;
	public int i_ammoInCartridge;
	public int i_currentGrenades;
	public float f_health = 100f;
	public float f_armor;

	// Set on the local player's HUD by PlayerSpawn; the level is ended through it.
	public PlayerSpawn playerSpawner;

	public static int i_frags_zombies;
	public static int i_frags_players;

	public Text ammoText;
	public Text cartridgesText;
	public Text grenadesText;
	public Text fragsText;
	public Text objectiveText;
	public Slider healthSlider;
	public Slider armorSlider;

	public Transform deadzoneAlarm;
	public Text deadzoneText;
	public Transform proximityAlarm;

	public float exitDelay = 3f;
	bool levelEnded;

	void Start () {
		// Bots and remote players carry a HUD too; only the local player's starts the count.
		if (playerSpawner != null) {
			i_frags_zombies = 0;
			i_frags_players = 0;
		}
		deadzoneAlarm.gameObject.SetActive (false);
		proximityAlarm.gameObject.SetActive (false);

		// Not every sector has an objective line.
		string key = PlayerPrefs.GetString ("locationName", "null") + "_" + PlayerPrefs.GetInt ("locationNum", 0);
		if (Constants.objectives.ContainsKey (key))
			objectiveText.text = Constants.objectives [key];
	}

	void Update () {
		ammoText.text = i_currentAmmo + "/" + i_ammoInCartridge;
		cartridgesText.text = i_currentCartridges.ToString ();
		grenadesText.text = i_currentGrenades.ToString ();
		fragsText.text = i_frags_zombies.ToString ();
		healthSlider.value = 0.01f * f_health;
		armorSlider.value = 0.01f * f_armor;

		// Only the local player's HUD has a spawner, so only it ends the level.
		if (levelEnded || playerSpawner == null)
			return;
		if (ZSpawner.zombiesGoal > 0 && i_frags_zombies >= ZSpawner.zombiesGoal) {
			levelEnded = true;
			Debug.Log ("Sector cleared: " + i_frags_zombies + " frags");
			playerSpawner.ExitToMainMenu (i_frags_zombies);
		} else if (f_health <= 0) {
			levelEnded = true;
			StartCoroutine (ExitAfterDeath ());
		}
	}

	IEnumerator ExitAfterDeath () {
		yield return new WaitForSeconds (exitDelay);
		playerSpawner.ExitToMainMenu (-1);
	}

	/// <summary>
	/// Adds 1 to the saved stat of that name.
	/// </summary>
	public static void UpdateStat (string statName) {
		PlayerPrefs.SetInt (statName, PlayerPrefs.GetInt (statName, 0) + 1);
	}

	public void SetDeadzoneAlarm (bool isOn, int seconds) {
		deadzoneAlarm.gameObject.SetActive (isOn);
		deadzoneText.text = seconds.ToString ();
	}

	public void SetProximityAlarm (bool isOn) {
		proximityAlarm.gameObject.SetActive (isOn);
	}
}
