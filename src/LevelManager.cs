/*
 * Prepares the scene on load by showing only the zone whose index is saved under locationNum,
 * copying isNight into LighterEnable, and setting sun shadows from a saved option.
 */
using UnityEngine;

public class LevelManager : MonoBehaviour {

	public Transform[] zones;
	
	public bool isNight = false;
	public Light theSun;

	void Awake(){

		for(int i=0;i<zones.Length;i++){
			zones[i].gameObject.SetActive(false);
		}
		// The default -1 leaves every zone hidden; a saved index must be below zones.Length.
		int lnum = PlayerPrefs.GetInt("locationNum", -1);
		if(lnum>=0){
			zones[lnum].gameObject.SetActive(true);
		}

		LighterEnable.isEnabled = isNight;

		// Any stored value above 0 gives hard shadows; 0 or no key turns them off.
		bool isRTS = PlayerPrefs.GetInt("RTShadows", 0) > 0 ? true : false;
		if (isRTS)
		{
			theSun.shadows = LightShadows.Hard;
		}
		else
		{
			theSun.shadows = LightShadows.None;
		}
	}
	void Start () {
	}
	void OnDestroy(){
	}
}
