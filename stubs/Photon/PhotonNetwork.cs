// Stand-in for PUN's PhotonNetwork: offline mode, and online a client of the in-process PhotonServer answering each operation a frame later.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class PhotonNetwork
{
    enum State { Disconnected, Connecting, Connected, Joining, Joined, Leaving, Disconnecting }

    class Pending { public int frame; public Action action; }

    static bool offline;
    static State state;
    static bool inLobby;
    static Room currentRoom;
    static RoomInfo[] roomList = new RoomInfo[0];
    static readonly PhotonPlayer localPlayer = new PhotonPlayer(true);
    static readonly List<Pending> queue = new List<Pending>();
    static int emitAt = -1;
    static int lastViewId;
    static GameObject ticker;

    public static bool offlineMode
    {
        get { return offline; }
        set
        {
            if (value == offline) return;
            if (value && connected) { Debug.LogError("Can't start OFFLINE mode while connected!"); return; }
            if (value && state != State.Disconnected) Disconnect();
            offline = value;
            currentRoom = null;
            localPlayer.id = -1;
            if (offline) Send("OnConnectedToMaster", null);
        }
    }

    public static bool connected { get { return offline || state == State.Connected || state == State.Joining || state == State.Joined || state == State.Leaving; } }
    public static bool inRoom { get { return offline ? currentRoom != null : state == State.Joined; } }
    public static Room room { get { return inRoom ? currentRoom : null; } }
    public static PhotonPlayer player { get { return localPlayer; } }
    // The local client is the only player, so it is master of any room it is in.
    public static bool isMasterClient { get { return offline || inRoom; } }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (state != State.Disconnected)
        {
            Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + state);
            return false;
        }
        if (offline)
        {
            Debug.LogWarning("ConnectUsingSettings() disabled the offline mode. No longer offline.");
            offlineMode = false;
        }
        state = State.Connecting;
        Later(() => { state = State.Connected; Emit("OnConnectedToMaster", null); });
        return true;
    }

    public static void Disconnect()
    {
        if (offline)
        {
            offlineMode = false;
            Send("OnDisconnectedFromPhoton", null);
            return;
        }
        if (state == State.Disconnected || state == State.Disconnecting) return;
        Room left = state == State.Joined || state == State.Leaving ? currentRoom : null;
        queue.Clear();
        state = State.Disconnecting;
        Later(() =>
        {
            PhotonServer.Leave(left);
            if (!offline) { currentRoom = null; localPlayer.id = -1; }
            state = State.Disconnected;
            inLobby = false;
            Emit("OnDisconnectedFromPhoton", null);
        });
    }

    public static bool JoinLobby()
    {
        if (offline || state != State.Connected) return false;
        Later(() =>
        {
            inLobby = true;
            roomList = PhotonServer.Listing();
            Emit("OnJoinedLobby", null);
            Emit("OnReceivedRoomListUpdate", null);
        });
        return true;
    }

    public static RoomInfo[] GetRoomList() { return offline ? new RoomInfo[0] : (RoomInfo[])roomList.Clone(); }

    public static bool CreateRoom(string roomName) { return CreateRoom(roomName, null, null); }
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (offline) return EnterOfflineRoom(roomName ?? Guid.NewGuid().ToString(), roomOptions, true);
        if (!ReadyForRoom("CreateRoom")) return false;
        Later(() =>
        {
            Room r = PhotonServer.Create(roomName, roomOptions);
            if (r == null) { Failed("OnPhotonCreateRoomFailed", 32766, "A game with the specified id already exist."); return; }
            EnterRoom(r);
            Emit("OnCreatedRoom", null);
            Emit("OnJoinedRoom", null);
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (offline) return EnterOfflineRoom(roomName, null, false);
        if (!ReadyForRoom("JoinRoom")) return false;
        Later(() =>
        {
            Room r = PhotonServer.Find(roomName);
            if (r == null) Failed("OnPhotonJoinRoomFailed", 32758, "Game does not exist");
            else if (!r.open) Failed("OnPhotonJoinRoomFailed", 32764, "Game closed");
            else if (r.IsFull) Failed("OnPhotonJoinRoomFailed", 32765, "Game full");
            else { EnterRoom(r); Emit("OnJoinedRoom", null); }
        });
        return true;
    }

    public static bool JoinRandomRoom()
    {
        if (offline) return EnterOfflineRoom("offline room", null, false);
        if (!ReadyForRoom("JoinRandomRoom")) return false;
        Later(() =>
        {
            Room r = PhotonServer.JoinRandom();
            if (r == null) Failed("OnPhotonRandomJoinFailed", 32760, "No match found");
            else { EnterRoom(r); Emit("OnJoinedRoom", null); }
        });
        return true;
    }

    public static bool LeaveRoom()
    {
        if (offline)
        {
            currentRoom = null;
            localPlayer.id = -1;
            Send("OnLeftRoom", null);
            return true;
        }
        if (state != State.Joined)
        {
            Debug.LogWarning("PhotonNetwork.LeaveRoom() failed to leave room because this client is not in a room. Current state: " + state);
            return false;
        }
        state = State.Leaving;
        Later(() =>
        {
            PhotonServer.Leave(currentRoom);
            currentRoom = null;
            localPlayer.id = -1;
            Emit("OnLeftRoom", null);
            // Back on the master server after one more round trip.
            Later(() => { state = State.Connected; Emit("OnConnectedToMaster", null); });
        });
        return true;
    }

    public static void LoadLevel(string levelName) { SceneManager.LoadScene(levelName); }
    public static void LoadLevel(int levelNumber) { SceneManager.LoadScene(levelNumber); }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        if (!inRoom)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current state: " + (offline ? "offline" : state.ToString()));
            return null;
        }
        var prefab = Resources.Load(prefabName) as GameObject;
        if (prefab == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
            return null;
        }
        PhotonView[] views = prefab.GetComponentsInChildren<PhotonView>(true);
        if (views.Length == 0)
        {
            Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects with a PhotonView component. This prefab does not have one: " + prefabName);
            return null;
        }
        // The prefab's views carry the fresh IDs while it is cloned, so the clone has them from Awake on.
        var saved = new int[views.Length * 2];
        for (int i = 0; i < views.Length; i++)
        {
            saved[2 * i] = views[i].viewID; saved[2 * i + 1] = views[i].ownerId;
            views[i].viewID = AllocateViewId(localPlayer.id);
            views[i].ownerId = localPlayer.id;
        }
        // No OnPhotonInstantiate call reaches the clone's scripts here, and no other client is
        // told of it, as PUN does when it instantiates over the network.
        try { return (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation); }
        finally
        {
            for (int i = 0; i < views.Length; i++) { views[i].viewID = saved[2 * i]; views[i].ownerId = saved[2 * i + 1]; }
        }
    }

    public static void Destroy(PhotonView targetView)
    {
        if (targetView == null) { Debug.LogError("Destroy(targetPhotonView) failed, cause targetPhotonView is null."); return; }
        Destroy(targetView.gameObject);
    }

    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null) { Debug.LogError("Destroy(targetGo) failed, cause targetGo is null."); return; }
        if (targetGo.GetComponentsInChildren<PhotonView>(true).Length == 0)
        {
            Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo);
            return;
        }
        // Any object with a view is destroyed here at once, with no check that this client owns it
        // or is master and no removal sent to other clients, both of which PUN has.
        UnityEngine.Object.Destroy(targetGo);
    }

    // ---------------------------------------------------------------- inside

    internal static int AllocateViewId(int ownerId)
    {
        // The counter is shared by all owners and runs 1 to 999 before it starts over at 1, so
        // owner 2's first ID after a Reset is 2001. Unlike PUN, it does not skip IDs that are
        // still in use.
        lastViewId = lastViewId % 999 + 1;
        return ownerId * 1000 + lastViewId;
    }

    internal static void RoomListChanged()
    {
        if (offline || !inLobby || state != State.Connected) return;
        Later(() =>
        {
            if (!inLobby || state != State.Connected) return;
            roomList = PhotonServer.Listing();
            Emit("OnReceivedRoomListUpdate", null);
        });
    }

    internal static void Reset()
    {
        queue.Clear();
        offline = false;
        state = State.Disconnected;
        inLobby = false;
        currentRoom = null;
        roomList = new RoomInfo[0];
        localPlayer.id = -1;
        lastViewId = 0;
    }

    static bool EnterOfflineRoom(string roomName, RoomOptions options, bool created)
    {
        if (currentRoom != null)
        {
            Debug.LogError("In offline mode you still have to leave a room to enter another: " + currentRoom.Name);
            return false;
        }
        currentRoom = new Room(roomName, options) { playerCount = 1 };
        localPlayer.id = 1;
        if (created) Send("OnCreatedRoom", null);
        Send("OnJoinedRoom", null);
        return true;
    }

    static bool ReadyForRoom(string operation)
    {
        if (state == State.Connected) { state = State.Joining; return true; }
        Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
        return false;
    }

    static void EnterRoom(Room r)
    {
        r.playerCount++;
        currentRoom = r;
        localPlayer.id = r.playerCount;
        inLobby = false;
        state = State.Joined;
    }

    static void Failed(string callback, short code, string message)
    {
        state = State.Connected;
        Emit(callback, new object[] { code, message });
    }

    // An operation's answer, run in the frame after the call, as a round trip would be.
    static void Later(Action answer)
    {
        if (ticker == null)
        {
            ticker = new GameObject("PhotonMono");
            ticker.AddComponent<PhotonMono>();
            UnityEngine.Object.DontDestroyOnLoad(ticker);
        }
        queue.Add(new Pending { frame = Time.frameCount, action = answer });
    }

    // A callback from an answer: queued right after it, so it waits while a scene load is pending.
    static void Emit(string message, object arg)
    {
        var p = new Pending { frame = -1, action = () => Send(message, arg) };
        if (emitAt < 0) queue.Add(p); else queue.Insert(emitAt++, p);
    }

    internal static void Tick()
    {
        while (queue.Count > 0 && !SceneManager.IsLoading && queue[0].frame < Time.frameCount)
        {
            Pending p = queue[0];
            queue.RemoveAt(0);
            emitAt = 0;
            try { p.action(); }
            finally { emitAt = -1; }
        }
    }

    // A callback by name to every active, enabled MonoBehaviour in the scene.
    static void Send(string message, object arg)
    {
        var targets = new List<MonoBehaviour>();
        foreach (GameObject go in Engine.SceneObjects())
            if (go.activeInHierarchy) targets.AddRange(go.GetComponents<MonoBehaviour>());
        foreach (MonoBehaviour mb in targets)
            if (mb && mb.enabled && mb.gameObject.activeInHierarchy) Engine.Call(mb, message, arg, arg != null);
    }
}

// Drives PhotonNetwork's answers once a frame; lives on a DontDestroyOnLoad object made on first use.
internal class PhotonMono : MonoBehaviour
{
    void Update() { PhotonNetwork.Tick(); }
}
