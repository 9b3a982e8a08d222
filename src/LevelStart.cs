/*
 * Unlocks a map's sector buttons from a saved result string and launches the chosen sector after a
 * short delay. Start reads "result_" + mapName, a semicolon-separated list with one number per
 * button. Passed sectors are tinted and unlocked, and so are up to two further sectors.
 * StartLocation stores the location in PlayerPrefs and shows the loading screen. Offline, the map
 * loads directly; online, the path runs through Photon: connect, OnConnectedToMaster, CreateRoom,
 * then OnCreatedRoom loads the map. While the tutorial is not marked as passed, the target is
 * replaced with "map_tutor".
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

using ExitGames.Client.Photon;

public class LevelStart : MonoBehaviour {

	public string mapName;
	public Transform loadingScreen;

	public Button[] mapsButtons;
	// "0;0;0;0;0"; - sectors in map

	int[] locResult;
	int locationNum;

	ExitGames.Client.Photon.Hashtable roomProps;

	/// <summary>
	/// Counts unpassed sectors still to unlock, taken in button order. Example: results "1;0;0;0"
	/// unlock button 0 (tinted) plus buttons 1 and 2, while button 3 is left as it is.
	/// </summary>
	int maxNext = 2;
	Color passedColor = 0.7f * Color.red;

	void Start() {

		string defaultResults = PlayerPrefs.GetString("result_" + mapName, string.Empty);

		// A saved string under two characters counts as missing and is rebuilt with one "0" per
		// button, e.g. three buttons give "0;0;0".
		if(defaultResults.Length < 2) {
			
			defaultResults = string.Empty;
			
			for (int i = 0; i < mapsButtons.Length; i++) {
				defaultResults += "0;";
			}
			
			defaultResults = defaultResults.TrimEnd(';');
			
			PlayerPrefs.SetString("result_" + mapName, defaultResults);
		}

		string[] arrayResults = PlayerPrefs.GetString("result_" + mapName, defaultResults).Split(';');

		locResult = new int[mapsButtons.Length];
		
		for (int i = 0; i < mapsButtons.Length; i++) {

			// Each button reads the entry at its own index in the split string.
			locResult[i] = int.Parse(arrayResults[i]);

			if(locResult[i] > 0) {
				mapsButtons[i].interactable = true;
				ColorBlock cb = mapsButtons[i].colors;
				cb.normalColor = passedColor;
				mapsButtons[i].colors = cb;
				continue;
			}

			if(maxNext > 0) {
				mapsButtons[i].interactable = true;
				maxNext--;
			} else {
				continue;
			}
		}

		if(MainMenu.godMode)
			for (int i = 0; i < mapsButtons.Length; i++) {
				mapsButtons[i].interactable = true;
			}
	}

	public void StartLocation (int num) {
		PlayerPrefs.SetString("locationName", mapName);
		PlayerPrefs.SetInt("locationNum", num);
		PlayerPrefs.Save();

		locationNum = num;
		PlayerPrefs.Save();

		loadingScreen.gameObject.SetActive(true);
		// Invoked by name after 0.5 s, so the loading screen is shown before the level load
		// starts.
		Invoke("PhotonLoadLevel", 0.5f);
	}

	public void StartLevelAfterAds() {
		Debug.Log("StartAfterAds");
		Invoke("PhotonLoadLevel", 0.5f);
	}

	void PhotonLoadLevel() {
		if(PlayerPrefs.GetInt("tutorPassed", 0) < 1) {
			PlayerPrefs.SetInt("tutorPassed", 1);
			mapName = "map_tutor";
			PlayerPrefs.SetString("locationName", mapName);
			// Clamp01 on the stored sector number sends 0 or below to 0 and 1 or above to 1.
			PlayerPrefs.SetInt("locationNum", (int)Mathf.Clamp01(locationNum));
			PlayerPrefs.Save();
		}
		
		if(PhotonNetwork.offlineMode) {
			PhotonNetwork.LoadLevel(mapName);
		} else {
			PhotonConnect();
		}
	}

	void PhotonConnect() {
		
		if (PhotonNetwork.connected) {
			OnConnectedToMaster();
		} else {
			// Connects with game version "1.5". Photon then calls OnConnectedToMaster, which
			// continues at CreateRoom.
			PhotonNetwork.ConnectUsingSettings("1.5");
		}
	}

	void CreateRoom() {
		
		RoomOptions ro = new RoomOptions();
		string playerName = "Player";

		roomProps = new ExitGames.Client.Photon.Hashtable() {
			{"rate", 10}, {"mapName", mapName},  {"sectorID", locationNum}, {"playerName", playerName + "'s room"} };
		ro.MaxPlayers = 4;
		ro.IsVisible = true;
		ro.IsOpen = true;
		ro.CustomRoomProperties = roomProps;
		// Only these three properties are listed in the lobby; "rate" is visible only inside the
		// room.
		ro.CustomRoomPropertiesForLobby = new string[] { "mapName", "sectorID", "playerName" };
		
		if (PhotonNetwork.offlineMode)
		{
		}
		else
		{
			// The device's unique identifier is used as the room name; a successful creation
			// triggers OnCreatedRoom.
			PhotonNetwork.CreateRoom(SystemInfo.deviceUniqueIdentifier, ro, TypedLobby.Default);
		}
	}

	public virtual void OnConnectedToMaster() {

		if(PhotonNetwork.offlineMode == false) {
			Debug.Log("Photon connected, creating room.");
			CreateRoom();
		}
	}

	public virtual void OnCreatedRoom () {
		PhotonNetwork.LoadLevel(mapName);

		Debug.Log("OnCreatedRoom");
	}

	public void ShowADafterDeath() {
		PhotonNetwork.LoadLevel("mainmenu_mob");
	}
}
