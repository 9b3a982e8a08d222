// Stand-in for the Photon game server and its rooms: an in-process room list (PhotonServer), RoomInfo, Room, RoomOptions, TypedLobby.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

public class RoomInfo
{
    internal string name;
    internal Hashtable props = new Hashtable();
    internal int playerCount;
    internal byte maxPlayers;
    internal bool open = true, visible = true;

    public string Name { get { return name; } }
    public Hashtable CustomProperties { get { return props; } }
    public byte MaxPlayers { get { return maxPlayers; } }
    public bool IsOpen { get { return open; } }
    public bool IsVisible { get { return visible; } }
    internal bool IsFull { get { return maxPlayers > 0 && playerCount >= maxPlayers; } }
}

public class Room : RoomInfo
{
    internal string[] lobbyProps;

    internal Room(string name, RoomOptions options)
    {
        this.name = name;
        lobbyProps = new string[0];
        if (options == null) return;
        maxPlayers = options.MaxPlayers;
        open = options.IsOpen;
        visible = options.IsVisible;
        if (options.CustomRoomProperties != null) props = new Hashtable(options.CustomRoomProperties);
        if (options.CustomRoomPropertiesForLobby != null) lobbyProps = options.CustomRoomPropertiesForLobby;
    }

    /// <summary>
    /// Both setters change the room directly and refresh the lobby list. There is no check that the
    /// client is in this room and no request to a server, as in PUN.
    /// </summary>
    public new bool IsOpen { get { return open; } set { open = value; PhotonServer.Changed(); } }
    public new bool IsVisible { get { return visible; } set { visible = value; PhotonServer.Changed(); } }

    // What the lobby's room list shows: only the properties listed for the lobby (all when null).
    internal RoomInfo ForLobby()
    {
        var info = new RoomInfo { name = name, playerCount = playerCount, maxPlayers = maxPlayers, open = open, visible = visible };
        foreach (var p in props)
            if (lobbyProps == null || lobbyProps.Contains(p.Key as string)) info.props[p.Key] = p.Value;
        return info;
    }
}

public class RoomOptions
{
    public byte MaxPlayers;
    public bool IsVisible = true;
    public bool IsOpen = true;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby = new string[0];
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

public static class PhotonServer
{
    static readonly List<Room> rooms = new List<Room>();

    /// Host call: puts an open, visible room on the server as another client would have made it.
    public static void AddRoom(string name, int playerCount, int maxPlayers, Hashtable customProperties)
    {
        rooms.RemoveAll(r => r.name == name);
        var room = new Room(name, null) { playerCount = playerCount, maxPlayers = (byte)maxPlayers, lobbyProps = null };
        if (customProperties != null) room.props = new Hashtable(customProperties);
        rooms.Add(room);
        Changed();
    }

    /// Host call: empties the server and puts the client back to its start (disconnected, not offline).
    public static void Reset()
    {
        rooms.Clear();
        PhotonNetwork.Reset();
    }

    internal static void Changed() { PhotonNetwork.RoomListChanged(); }

    internal static RoomInfo[] Listing()
    {
        return rooms.Where(r => r.visible && r.open && !r.IsFull).Select(r => r.ForLobby()).ToArray();
    }

    internal static Room Find(string name) { return rooms.FirstOrDefault(r => r.name == name); }

    internal static Room Create(string name, RoomOptions options)
    {
        if (name != null && Find(name) != null) return null;
        var room = new Room(name ?? Guid.NewGuid().ToString(), options);
        rooms.Add(room);
        return room;
    }

    internal static Room JoinRandom() { return rooms.FirstOrDefault(r => r.visible && r.open && !r.IsFull); }

    internal static void Leave(Room room)
    {
        if (room == null || !rooms.Contains(room)) return;
        if (--room.playerCount <= 0) rooms.Remove(room);
    }
}
