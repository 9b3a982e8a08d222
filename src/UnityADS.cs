using UnityEngine;

/// <summary>
/// Both show methods are empty, so calling them does nothing.
/// </summary>
public class UnityADS : MonoBehaviour {
	bool adsOnLevelStart = false;
	GameObject caller;
	string gameID = "YOUR_UNITY_ADS_GAME_ID"; // Store ID
	
	public void ShowRewardedVideo () {

	}
	
	/// <summary>
	/// TO Show ads from others scripts
	/// </summary>
	public void ShowVideo(GameObject go){

    }
}
