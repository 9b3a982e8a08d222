/*
 * Spawns the local player over Photon. On joining a room, the client asks the master client for a
 * spawn point. The master picks a random child transform and broadcasts it to all clients with the
 * requester's signature, and only the client whose signature matches creates its player. In
 * offline mode, Start creates a local room, and the master closes and hides the room 60 seconds
 * after joining.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.SceneManagement;

public class PlayerSpawn : MonoBehaviour
{
    static public int playersLive = 0;

    private List<Transform> spawnersList = new List<Transform>();
    public Vector3 fwdVector;
    private PhotonView m_PhotonView;
	private int signature;
	private float leftRoomTstamp;


	void Awake()
    {
        playersLive = 0;
        // A hash of the device identifier that tells clients apart in the broadcast spawn command.
        signature = SystemInfo.deviceUniqueIdentifier.GetHashCode();
    }

    void OnEnable()
    {
        spawnersList.Clear();
        for (int i = 0; i < transform.childCount; i++)
        {
            spawnersList.Add(transform.GetChild(i));
            // Child transforms serve as spawn markers: their meshes are hidden and only their
            // positions and rotations are used.
            transform.GetChild(i).GetComponent<MeshRenderer>().enabled = false;
        }
    }


    void OnDestroy()
    {
    }

    void Start ()
    {
        m_PhotonView = GetComponent<PhotonView>();
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
        }
        playersLive = 0;

        if (PhotonNetwork.offlineMode)
        {
            if (!PhotonNetwork.inRoom)
            {
                Debug.Log("Offline Mode, Create room...");
                PhotonNetwork.CreateRoom("localRoom");
            }
        }
        else
        {
        }
        
    }


    void OnJoinedRoom()
    {
        if (PhotonNetwork.player.IsLocal)
        {
            m_PhotonView.RPC("RPC_RequestSpawn", PhotonTargets.MasterClient, signature);
        }
        else
        {
        }

        if (PhotonNetwork.isMasterClient)
            Invoke("MakeHiddenRoom", 60.0f);
        
    }

    private void MakeHiddenRoom()
    {
        try
        {
            PhotonNetwork.room.IsOpen = false;
            PhotonNetwork.room.IsVisible = false;
        }
        catch (System.Exception)
        {
        }
    }


	[PunRPC]
    public void RPC_RequestSpawn(int sig)
    {
        // Needs at least one marker: with an empty list, Range returns 0 and the index below
        // throws.
        int res = UnityEngine.Random.Range(0, spawnersList.Count);


        Vector3 pos = spawnersList[res].position;
        Quaternion rot = spawnersList[res].rotation;

        UnityEngine.Debug.Log("RPC_RequestSpawn: " + res);

        m_PhotonView.RPC("RPC_SpawnCommand", PhotonTargets.All, new object[]{ pos, rot, sig });



    }

    [PunRPC]
    public void RPC_SpawnCommand(object[] posRot)
    {
		if ((int)posRot [2] == signature) 
		{
			CreatePlayerObject((Vector3)posRot [0], (Quaternion)posRot [1]);
			UnityEngine.Debug.Log ("RPC_SpawnCommand: Local Player Joined, mode: " + (PhotonNetwork.offlineMode ? "offline":"online"));
		} 
		else 
		{
			UnityEngine.Debug.Log ("Spawn command, but not my signature");
		}
    }


    void OnPhotonPlayerConnected()
    {
        Debug.Log("OnPhotonPlayerConnected remote");
    }

    void OnPhotonPlayerDisconnected()
    {
        playersLive--;
        Debug.Log("OnPhotonPlayerDisconnected remote");
        // Lowers the zombie goal by the locationFragsMax setting, or by 10 if it is unset, for
        // each player who leaves.
        ZSpawner.zombiesGoal = ZSpawner.zombiesGoal - PlayerPrefs.GetInt("locationFragsMax", 10);
    }

    void CreatePlayerObject(Vector3 pos, Quaternion rot)
    {
        string faction = "S";

        Vector3 spawnOffset = 2.0f * UnityEngine.Random.onUnitSphere;
        spawnOffset.y = 0;

        GameObject localPlayer = PhotonNetwork.Instantiate("Mult_MainPlayerLocal_" + faction, pos, rot, 0);
        localPlayer.SetActive(true);
        localPlayer.GetComponent<PlayerMovement>().lookForwardVector = fwdVector;
        localPlayer.GetComponentInChildren<HUDProcessing>().playerSpawner = this;
    }

    public void ExitToMainMenu(int result = 0)
    {
        Debug.Log ("ExitToMainMenu");
        PlayerPrefs.SetInt("currentLocationResult", result);
        PlayerPrefs.Save();
        Time.timeScale = 1;
        // The coroutine starts before LeaveRoom so that it can poll for OnLeftRoom setting
        // leftRoomTstamp.
        StartCoroutine(ExitCoroutine());
        PhotonNetwork.LeaveRoom();
    }

	void OnLeftRoom()
	{
		leftRoomTstamp = Time.realtimeSinceStartup;
	}

	IEnumerator ExitCoroutine()
    {
        int exitCounter = 5;


        yield return new WaitForSeconds(0.5f);

        // Waits in 0.5 s steps, at most five more times, so the menu loads after 0.5 to 3 seconds
        // even if leaving never completes.
        while ((leftRoomTstamp == 0.0f) && (exitCounter > 0))
        {

            yield return new WaitForSeconds(0.5f);
            exitCounter--;
        }

        SceneManager.LoadSceneAsync(0);
    }
}
