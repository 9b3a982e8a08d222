using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


/// <summary>
/// Lists open Photon rooms as buttons under Content; clicking one joins that room and loads its
/// map.
/// </summary>
public class RoomListing : MonoBehaviour {
	public Transform Content;
	public RectTransform itemPrefab;

	void Start() {
	}

	public void JoinPressed() {
		PhotonConnect ();	//Must connect to Photon First
	}
	
	/// <summary>
	/// Already connected goes straight to the lobby step, since the connect callback would not fire
	/// again.
	/// </summary>
	void PhotonConnect() {
		if(PhotonNetwork.connected) {
			OnConnectedToMaster();
		} else {
			PhotonNetwork.ConnectUsingSettings("1.5");
		}
	}
	
	//Called when established connection with Photon cloud
	public virtual void OnConnectedToMaster()
	{
		// Offline mode has no lobby or room list, so joining one is skipped.
		if(!PhotonNetwork.offlineMode){
			Debug.Log("Photon connected, get room list.");
			PhotonNetwork.JoinLobby();
		}
	}
	
	public virtual void OnJoinedLobby() 
	{
		Debug.Log("OnJoinedLobby()");
	}
	
	public virtual void OnReceivedRoomListUpdate() 
	{
		// Rebuilds the whole list on every update, so stale rooms disappear.
		GetRoomList ();
		Debug.Log("OnReceivedRoomListUpdate()");
		
	}
	
	/// <summary>
	/// Pull a room list and populates room list with rooms.
	/// </summary>
	public void GetRoomList() {
		Color panelColor = new Color32(255,0,0,3);
		// Every Button under Content is treated as an old listing; any other button placed there
		// would be destroyed too.
		Button[] buttons = Content.GetComponentsInChildren<Button> ();
		foreach (Button b in buttons) 
		{		
			Destroy (b.gameObject);			//destroy everything with "Button" components
		}
		// An empty list only logs; the loop below then adds nothing.
		if (PhotonNetwork.GetRoomList ().Length == 0) {
			Debug.Log("Currently no games are available.");
		}
		
		int index = 0;
		int moveY = 30;
		foreach (RoomInfo game in PhotonNetwork.GetRoomList())
		{
			RectTransform newListing = Instantiate(itemPrefab, Vector3.zero, Quaternion.identity); //Instantiate RoomName Button prefab
			newListing.parent = Content; //make parent content
			// Rows step down 30 units from a 5 unit top margin, e.g. index 2 sits at y = -65.
			newListing.anchoredPosition3D = new Vector3 (5f, -5-moveY*index,0); 
			newListing.localScale = Vector3.one;
			newListing.localRotation = Quaternion.identity;
			index++;
			// Content grows to fit all rows so the scroll area covers them, e.g. 3 rows give a
			// height of 95.
			Content.GetComponent<RectTransform> ().sizeDelta = new Vector2 (0, Mathf.Abs (-5 - (moveY * index)));
			Content.GetComponent<RectTransform> ().anchoredPosition3D = Vector2.zero;
			
			// index is already incremented, so the first, third, fifth rows get the faint red
			// tint.
			if(index%2>0){//to Paint odd rows
				ColorBlock newCol = newListing.GetComponent<Button>().colors;
				newCol.normalColor = panelColor;
				newListing.GetComponent<Button>().colors = newCol;
			}
			
			// Each room must carry mapName, sectorID and playerName properties; a missing key or
			// wrong type throws here.
			string mapName = (string)game.CustomProperties["mapName"];
			int locID = (int)game.CustomProperties["sectorID"];
			string player = (string)game.CustomProperties["playerName"];
			
			Debug.Log("Room in list: "+mapName+" loc: "+locID +" Player: "+player);
			
			//stringBuilding....
			string str = string.Empty + index + ". ";//RoomNumber
			// Pads with spaces so the map column starts at character 6 and the player column at
			// 24.
			str+=genTabs(6,str.Length);
			str+= mapName;//NameOfBattleground
			str+="-"+locID;//Sector
			str+=genTabs(24,str.Length);
			str+=player;//PlayerName
			newListing.GetComponentInChildren<Text>().text = str;
			string loc = mapName;
			// loc copies mapName so the listener captures this row's value.
			newListing.GetComponent<Button>().onClick.AddListener(()=>JoinAndStart(loc,locID,game.Name));//joinRoom and startGame
			
		}
	}
	
	/// <summary>
	/// Returns next - len spaces; none when len already reaches next.
	/// </summary>
	private string genTabs(int next, int len){
		string str = string.Empty;
		int tNum = (next/4)-(len/4);
		for(int i=0;i<next-len;i++){
			str+=" ";
		}
		
		return str;
	}
	
	/// <summary>
	/// Connects to room to level
	/// </summary>
	private void JoinAndStart(string mapName, int locNum, string roomName){
		Debug.Log("map: "+mapName+" locID: "+locNum+" roomName: "+roomName);
		// Map and sector are stored before joining so the loaded level can read them.
		PlayerPrefs.SetString("locationName",mapName);//Save for pull by LoadLevel on OnJoinProgress
		PlayerPrefs.SetInt("locationNum",locNum);
		PlayerPrefs.Save();
		PhotonNetwork.JoinRoom(roomName);//Automatically Join that room
		PhotonNetwork.LoadLevel(mapName);//Load Room
	}
	
	/// <summary>
	/// Join Random room, called by onClick event
	/// </summary>
	public void JoinRandom(){
		PlayerPrefs.SetString("locationName","map_survive");
		PlayerPrefs.SetInt("locationNum",0);
		PlayerPrefs.Save();
			// Joins any open room and always loads map_survive with sector 0.
			PhotonNetwork.JoinRandomRoom();		//Join already created room or random room
			PhotonNetwork.LoadLevel("map_survive");//Load Room
	}
	
	/// <summary>
	/// Event called when Enter to Photon Room
	/// </summary>	
	public virtual void OnJoinedRoom()
	{
		Debug.Log("OnJoinedRoom()");
	}
}
