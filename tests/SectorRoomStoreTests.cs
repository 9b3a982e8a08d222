// Sector start (offline and online), the room list and the in-app store, through the example's menu.
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class SectorRoomStoreTests : GameTest
{
    /// <summary>
    /// xUnit builds a new instance for every fact, so this reset runs before each test. GetField
    /// must find both private static fields by exactly these names, or the SetValue call throws and
    /// every test in the class fails.
    /// </summary>
    public SectorRoomStoreTests()
    {
        // A fresh launch: the store's static controller from an earlier test is gone.
        foreach (string f in new[] { "m_StoreController", "m_StoreExtensionProvider" })
            typeof(Purchaser).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    static string Scene { get { return SceneManager.GetActiveScene().name; } }
    /// <summary>
    /// The local player is recognised only by this clone name, so a renamed player prefab would
    /// make every spawn check false.
    /// </summary>
    static bool PlayerSpawned { get { return GameObject.Find("Mult_MainPlayerLocal_S(Clone)") != null; } }

    /// <summary>
    /// Builds the three custom properties the room list reads. For example, Props("map2", 0, "P0's
    /// room") is what the first row shows as "map2-0" followed by the player text.
    /// </summary>
    static Hashtable Props(string map, int sector, string player)
    {
        return new Hashtable { { "mapName", map }, { "sectorID", sector }, { "playerName", player } };
    }

    /// <summary>
    /// The rows are queried again on each access, so a read after the list refreshes sees the
    /// rebuilt buttons, not the old array.
    /// </summary>
    Button[] Rows { get { return Find<RoomListing>("RoomListing").Content.GetComponentsInChildren<Button>(); } }

    /// <summary>
    /// Opens the menu and adds the rooms to the fake server, then presses JoinButton and waits 0.1
    /// s for the list to fill. Each room starts with 1 player of 4. The first room gets map2 and
    /// the others map3, with sectorID equal to the room's index and player name "P&lt;index&gt;'s
    /// room". Called with no names, it only opens the list.
    /// </summary>
    void OpenRoomList(params string[] rooms)
    {
        StartMenu();
        Do("send MainMenu OpenLevelsContainer True");
        for (int i = 0; i < rooms.Length; i++)
            PhotonServer.AddRoom(rooms[i], 1, 4, Props(i == 0 ? "map2" : "map3", i, "P" + i + "'s room"));
        Do("click JoinButton", "wait 0.1");
    }

    [Fact]
    public void FirstStartEverLoadsTheTutorialOfflineAndSpawnsThePlayer()
    {
        StartMenu();
        // Without tutorPassed, the requested sector is map1 location 2. That choice lands in
        // PlayerPrefs and the loading screen appears at once. After six seconds the game has
        // replaced it with map_tutor location 1, started offline, and marked the tutorial passed.
        Do("send MainMenu OpenLevelsContainer False", "send map1 StartLocation 2");
        Assert.Equal("map1", PlayerPrefs.GetString("locationName"));
        Assert.Equal(2, PlayerPrefs.GetInt("locationNum"));
        Assert.True(GameObject.Find("LoadingScreen") != null);
        Do("wait 6");
        Assert.Equal("map_tutor", Scene);
        Assert.Equal("map_tutor", PlayerPrefs.GetString("locationName"));
        Assert.Equal(1, PlayerPrefs.GetInt("locationNum"));
        Assert.Equal(1, PlayerPrefs.GetInt("tutorPassed"));
        Assert.Contains("RPC_SpawnCommand: Local Player Joined, mode: offline", Log);
        Assert.True(PlayerSpawned);
        Assert.NotEmpty(Object.FindObjectsOfType<ZombieManager>());
    }

    [Fact]
    public void OnlineStartCreatesTheDeviceRoomAndSpawnsThePlayerInIt()
    {
        // Setting tutorPassed keeps the tutorial from taking over, so the chosen map2 sector 1
        // loads online.
        PlayerPrefs.SetInt("tutorPassed", 1);
        StartMenu();
        Do("send MainMenu OpenLevelsContainer True", "send LevelChoose SelectMap 1", "send map2 StartLocation 1", "wait 2");
        Assert.Equal("map2", Scene);
        Room room = PhotonNetwork.room;
        // The created room is named after the device's unique identifier, and its properties carry
        // the map, the sector and the fixed player text.
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, room.Name);
        Assert.Equal(4, room.MaxPlayers);
        Assert.Equal(10, room.CustomProperties["rate"]);
        Assert.Equal("map2", room.CustomProperties["mapName"]);
        Assert.Equal(1, room.CustomProperties["sectorID"]);
        Assert.Equal("Player's room", room.CustomProperties["playerName"]);
        Assert.Contains("RPC_SpawnCommand: Local Player Joined, mode: online", Log);
        Assert.True(PlayerSpawned);
    }

    [Fact]
    public void StartWhileConnectedCreatesTheRoomAtOnceAndATakenNameLoadsNothing()
    {
        PlayerPrefs.SetInt("tutorPassed", 1);
        OpenRoomList();
        Do("send MainMenu OpenLevelsContainer True", "send map1 StartLocation 0", "wait 2");
        Assert.Equal("map1", Scene);
        Assert.True(PlayerSpawned);

        // After the reset, a room is registered under this device's identifier first. Starting a
        // sector then tries to create a name that is already taken, so the menu scene stays and no
        // room is joined.
        PhotonServer.Reset();
        PhotonServer.AddRoom(SystemInfo.deviceUniqueIdentifier, 1, 4, Props("map3", 0, "Old"));
        StartMenu();
        Do("send MainMenu OpenLevelsContainer True", "send map1 StartLocation 0", "wait 2");
        Assert.Equal("mainmenu_mob", Scene);
        Assert.False(PhotonNetwork.inRoom);
    }

    [Fact]
    public void RoomListRowsJoinTheirRoomAndLoadItsMap()
    {
        OpenRoomList("roomA", "roomB", "roomC");
        Button[] rows = Rows;
        Assert.Equal(3, rows.Length);
        // The row text is the index starting at 1, then mapName-sectorID, then the player name.
        // For example, roomC becomes "3.    map3-2            P2's room".
        Assert.Equal("1.    map2-0            P0's room", rows[0].GetComponentInChildren<Text>().text);
        Assert.Equal("3.    map3-2            P2's room", rows[2].GetComponentInChildren<Text>().text);
        // Rows are laid out 30 units apart from y = -5, so row i sits at -5 - 30*i: -5, -35, -65.
        // Colours alternate, so rows 0 and 2 match and row 1 differs. A content height of 95
        // equals three 30-unit rows plus 5.
        Assert.Equal(new[] { -5f, -35f, -65f }, rows.Select(r => r.transform.localPosition.y));
        Assert.Equal(rows[0].colors.normalColor, rows[2].colors.normalColor);
        Assert.NotEqual(rows[0].colors.normalColor, rows[1].colors.normalColor);
        Assert.Equal(95f, Find<RoomListing>("RoomListing").Content.GetComponent<RectTransform>().sizeDelta.y);

        // Re-adding roomA with 4 of 4 players makes it full, so the refreshed list drops it and
        // renumbers roomB as row 1.
        PhotonServer.AddRoom("roomA", 4, 4, Props("map2", 0, "P0's room"));
        Do("wait 0.1");
        Assert.Equal(2, Rows.Length);
        Assert.Equal("1.    map3-1            P1's room", Rows[0].GetComponentInChildren<Text>().text);

        // Clicking roomC's row stores its map and sector (map3, 2) before the scene loads, then
        // joins that room.
        Do("click RoomRow(Clone) 2");
        Assert.Equal("map3", PlayerPrefs.GetString("locationName"));
        Assert.Equal(2, PlayerPrefs.GetInt("locationNum"));
        Do("wait 2");
        Assert.Equal("map3", Scene);
        Assert.Equal("roomC", PhotonNetwork.room.Name);
        Assert.True(PlayerSpawned);
    }

    [Fact]
    public void JoinRandomJoinsAnOpenRoomOnMapSurvive()
    {
        StartMenu();
        // The full map1 room is left out of the list, leaving roomA as the only row.
        Do("room full map1 2 4 4", "room roomA map2 0", "send MainMenu OpenLevelsContainer True", "click JoinButton", "wait 0.1");
        Assert.Single(Rows);
        Do("click JoinRandomButton");
        // Join random stores map_survive location 0 no matter which map roomA advertises, yet it
        // still joins roomA.
        Assert.Equal("map_survive", PlayerPrefs.GetString("locationName"));
        Assert.Equal(0, PlayerPrefs.GetInt("locationNum"));
        Do("wait 2");
        Assert.Equal("map_survive", Scene);
        Assert.Equal("roomA", PhotonNetwork.room.Name);
        Assert.True(PlayerSpawned);
    }

    [Fact]
    public void UnpaidPurchasesFailAndGrantNothing()
    {
        StartMenu();
        // Without a paid test module, the store initialises but declines each purchase. No
        // PlayerPrefs reward is written and no status window opens. Restore is refused because the
        // player platform is Linux.
        Do("send Purchaser Buy1000z", "send Purchaser BuyGrenades", "send Purchaser BuyPerks", "send Purchaser RestorePurchases");
        Assert.Contains("OnInitialized: PASS", Log);
        foreach (string id in new[] { "z1000_identifier_sub", "plus5grenades_identifier_sub", "allperks_identifier1_sub" })
            Assert.Contains("OnPurchaseFailed: FAIL. Product: '" + id + "', PurchaseFailureReason: PaymentDeclined", Log);
        Assert.Equal(0, PlayerPrefs.GetInt("totalFunds"));
        Assert.Equal(0, PlayerPrefs.GetInt("grenadesBought"));
        Assert.Equal(0, PlayerPrefs.GetInt("allPerks"));
        Assert.Equal(0, PlayerPrefs.GetInt("removeAds"));
        Assert.True(GameObject.Find("PurchaseStatusWindow") == null);
        Assert.Contains("RestorePurchases FAIL. Not supported on this platform. Current = LinuxPlayer", Log);
    }

    [Fact]
    public void PaidPurchasesGrantFundsGrenadesAndPerks()
    {
        PlayerPrefs.SetInt("totalFrags", 1000);
        StartMenu();
        // TestPaid is switched on after the menu has started, so from here on purchases go
        // through.
        UnityEngine.Purchasing.StandardPurchasingModule.TestPaid = true;
        Do("send Purchaser Buy1000z");
        // The 1000 z pack also sets removeAds, and it updates the menu's funds label and status
        // string straight away.
        Assert.Equal(1000, PlayerPrefs.GetInt("totalFunds"));
        Assert.Equal(1, PlayerPrefs.GetInt("removeAds"));
        Assert.Equal("Available funds:  1000 z", Find<MainMenu>("MainMenu").totalFunds.text);
        Assert.Equal("ProcessPurchase: PASS.\nProduct: 'z1000_identifier_sub'", Find<Text>("StatusString").text);
        Do("send Purchaser BuyGrenades", "send Purchaser BuyPerks");
        Assert.Equal(5, PlayerPrefs.GetInt("grenadesBought"));
        Assert.Equal(1, PlayerPrefs.GetInt("allPerks"));

        // In the level, the grenade label reads 10 once the 5 bought grenades are added. Every
        // perk button is active because allPerks is 1.
        StartLevel("map1", 0);
        Assert.Equal("10", Find<Text>("GrenadesText").text);
        PerksProcessor perks = Object.FindObjectOfType<PerksProcessor>();
        Assert.True(perks.perkButtons.All(b => b.gameObject.activeSelf));
    }
}
