// Job 35 (HUD and level end) and job 36 (exit to the menu with the result) through the level scene.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Plays the level scene to check the HUD counters and alarms and the ways back to the menu:
/// clearing the sector, dying, leaving from the slowed perk menu, and leaving an online room,
/// including one whose connection is gone. Where zombie kills matter, tests seed Random with 1 so
/// runs repeat, kill the zombies near the player until a condition holds, and then read the log and
/// the saved PlayerPrefs. Exit results pass through PlayerPrefs: the level stores a result, and the
/// menu adds it to the totals and the map's record and then zeroes it.
/// </summary>
public class HudExitTests : GameTest
{
    /// <summary>
    /// Name of the local player clone that the send commands below target.
    /// </summary>
    const string Player = "Mult_MainPlayerLocal_S(Clone)";

    static string Text(string name) { return Find<Text>(name).text; }
    static float Bar(string name) { return Find<Slider>(name).value; }
    static bool InMenu { get { return GameObject.Find("MainMenu") != null; } }
    /// <summary>
    /// Counts literal occurrences in the whole log. Regex.Escape stops characters such as '.' from
    /// acting as patterns, so a count of 1 shows an event happened exactly once.
    /// </summary>
    int Count(string line) { return Regex.Matches(Log, Regex.Escape(line)).Count; }

    // Kills, as a player shooting them would, the zombies that came within 8 units of the player.
    void KillNear()
    {
        // Distance is taken from the NavMeshAgent child rather than from the zombie root, and
        // zombies already dead are skipped.
        Vector3 p = GameObject.FindGameObjectWithTag("Player").transform.position;
        foreach (var z in Object.FindObjectsOfType<ZombieManager>())
            if (!z.isDead && (z.GetComponentInChildren<NavMeshAgent>().transform.position - p).magnitude < 8f)
                z.gameObject.SendMessage("RPC_SetDead");
    }

    /// <summary>
    /// Checks done before each round, then kills nearby zombies and waits half a second, for at
    /// most the given seconds of game time; the default 40 allows at most 80 rounds. It returns
    /// quietly on timeout, so callers check the condition afterwards.
    /// </summary>
    void KillUntil(System.Func<bool> done, float seconds = 40f)
    {
        for (float t = 0; t < seconds && !done(); t += 0.5f)
        {
            KillNear();
            Do("wait 0.5");
        }
    }

    [Fact]
    public void HudTextsFollowAShotAndAHit()
    {
        StartLevel();
        // A fresh level has a full 12-round magazine, 4 spare cartridges, 3 grenades and the
        // objective for map1 sector 0.
        Assert.Equal("12/12", Text("AmmoText"));
        Assert.Equal("4", Text("CartridgesText"));
        Assert.Equal("3", Text("GrenadesText"));
        Assert.Equal(Constants.objectives["map1_0"], Text("ObjectiveText"));
        Do("click FireButton", "wait 0.2");
        Assert.Equal("11/12", Text("AmmoText"));
        // With 30 armor given first, a 20-point bullet hit leaves the health slider at 0.9 and the
        // armor slider at 0.2, compared to three decimals.
        Do("send " + Player + " LutArmor 30", "send " + Player + " toGetHitByBullet 20", "wait 0.1");
        Assert.Equal(0.9f, Bar("HealthSlider"), 3);
        Assert.Equal(0.2f, Bar("ArmorSlider"), 3);
    }

    [Fact]
    public void ClearingTheSectorBringsTheMenuBackWithItsFrags()
    {
        Random.InitState(1);
        PlayerPrefs.SetInt("totalFrags", 10);
        PlayerPrefs.SetInt("totalFunds", 100);
        PlayerPrefs.SetInt("frags", 40);
        StartLevel();
        KillUntil(() => HUDProcessing.i_frags_zombies > 0);
        Do("wait 0.1");
        Assert.Equal("1", Text("FragsText"));
        KillUntil(() => InMenu);
        Assert.True(InMenu);
        Do("wait 0.1");
        Assert.Equal(1, Count("Sector cleared: 6 frags"));
        Assert.Equal(1, Count("ExitToMainMenu"));
        // Each frag adds one to every counter: 10 + 6 = 16 total frags, 100 + 6 = 106 funds and 40
        // + 6 = 46 frags. The 6 goes to the first slot of result_map1 because sector 0 was played.
        Assert.Equal(16, PlayerPrefs.GetInt("totalFrags"));
        Assert.Equal(106, PlayerPrefs.GetInt("totalFunds"));
        Assert.Equal("6;0;0", PlayerPrefs.GetString("result_map1"));
        Assert.Equal(46, PlayerPrefs.GetInt("frags"));
    }

    [Fact]
    public void DyingBringsTheMenuBackWithTheAdAndNothingAdded()
    {
        Random.InitState(1);
        PlayerPrefs.SetInt("totalFrags", 10);
        StartLevel();
        KillUntil(() => HUDProcessing.i_frags_zombies > 0);
        // The deadzone countdown runs out within the 10.5 s wait; death logs its message and
        // requests an interstitial ad.
        Do("send " + Player + " EnterDeadzone", "wait 10.5");
        Assert.Contains("YOU ARE DEAD!", Log);
        Assert.Contains("AdmobReq: interstitial requested", Log);
        Do("wait 2.5");
        // The menu is absent 13 s after entering the deadzone but present by 14.5 s, so the return
        // comes 2.5 to 4 s after the death wait.
        Assert.False(InMenu);
        Do("wait 1.5");
        Assert.True(InMenu);
        Do("wait 0.1");
        Assert.Equal(1, Count("ExitToMainMenu"));
        // Dying adds nothing: totalFrags keeps its preset 10 and sector 0 stays 0, despite the
        // zombie killed first.
        Assert.Equal(10, PlayerPrefs.GetInt("totalFrags"));
        Assert.Equal("0;0;0", PlayerPrefs.GetString("result_map1"));
    }

    [Fact]
    public void ExitFromTheSlowedPerkMenuRestoresTimeAndTheMenuAppliesTheResult()
    {
        StartLevel();
        Do("click PerksButton", "wait 1");
        // The perk menu slows time to 0.05. The exit puts timeScale back to 1 at once, before the
        // menu loads.
        Assert.Equal(0.05f, Time.timeScale, 3);
        Do("send PlayerSpawn ExitToMainMenu 7");
        Assert.Equal(1f, Time.timeScale);
        // The level side stores the result and leaves the room synchronously. The menu, loaded
        // within 0.7 s, then adds the 7 to zero totals, writes it to sector 0 and clears
        // currentLocationResult.
        Assert.Equal(7, PlayerPrefs.GetInt("currentLocationResult"));
        Assert.False(PhotonNetwork.inRoom);
        Do("wait 0.7");
        Assert.True(InMenu);
        Do("wait 0.1");
        Assert.Equal(7, PlayerPrefs.GetInt("totalFrags"));
        Assert.Equal(7, PlayerPrefs.GetInt("totalFunds"));
        Assert.Equal("7;0;0", PlayerPrefs.GetString("result_map1"));
        Assert.Equal(0, PlayerPrefs.GetInt("currentLocationResult"));
    }

    /// <summary>
    /// tutorPassed skips the tutorial, True in OpenLevelsContainer selects multiplayer, and 3 s are
    /// left for the room to be joined.
    /// </summary>
    void StartOnline()
    {
        PlayerPrefs.SetInt("tutorPassed", 1);
        StartMenu();
        Do("send MainMenu OpenLevelsContainer True", "wait 1", "send map1 StartLocation 0", "wait 3");
        Assert.True(PhotonNetwork.inRoom);
    }

    [Fact]
    public void OnlineExitLeavesTheServerRoomAndALostRoomStillExitsWithinThreeSeconds()
    {
        StartOnline();
        string room = PhotonNetwork.room.Name;
        Do("send PlayerSpawn ExitToMainMenu 2", "wait 0.7");
        Assert.True(InMenu);
        Assert.False(PhotonNetwork.inRoom);
        Do("wait 0.5");
        // Half a second after leaving, the server's room list no longer holds the room's name.
        Assert.DoesNotContain(PhotonNetwork.GetRoomList(), r => r.Name == room);
        StartOnline();
        // Disconnecting before the exit leaves no room to quit, yet the menu still returns: later
        // than 2.5 s, but by 3.1 s.
        PhotonNetwork.Disconnect();
        Do("wait 0.1", "send PlayerSpawn ExitToMainMenu 2", "wait 2.5");
        Assert.False(InMenu);
        Do("wait 0.6");
        Assert.True(InMenu);
    }

    [Fact]
    public void FragsRestartWithTheLevelAndNoGoalNeverEndsIt()
    {
        Random.InitState(1);
        // Stale static frag counters from an earlier level must be reset by StartLevel, as the
        // checks for 0 show.
        HUDProcessing.i_frags_zombies = 5;
        HUDProcessing.i_frags_players = 2;
        StartLevel();
        Assert.Equal("0", Text("FragsText"));
        Assert.Equal(0, HUDProcessing.i_frags_players);
        // With a goal of 0, a kill still counts on the HUD, but the level does not exit.
        ZSpawner.zombiesGoal = 0;
        KillUntil(() => HUDProcessing.i_frags_zombies > 0);
        Do("wait 1");
        Assert.Equal("1", Text("FragsText"));
        Assert.DoesNotContain("ExitToMainMenu", Log);
    }

    [Fact]
    public void DeadzoneAlarmCountsDownAndBothAlarmsHide()
    {
        StartLevel();
        var hud = Find<HUDProcessing>("HUD");
        Assert.False(hud.deadzoneAlarm.gameObject.activeSelf);
        Assert.False(hud.proximityAlarm.gameObject.activeSelf);
        // After 2.1 s in the deadzone, its countdown reads 8. Both alarms show while the player is
        // inside and hide within 0.1 s of leaving.
        Do("send " + Player + " EnterDeadzone", "send " + Player + " EnterProximity", "wait 2.1");
        Assert.True(hud.deadzoneAlarm.gameObject.activeSelf);
        Assert.Equal("8", hud.deadzoneText.text);
        Assert.True(hud.proximityAlarm.gameObject.activeSelf);
        Do("send " + Player + " LeftDeadzone", "send " + Player + " LeftProximity", "wait 0.1");
        Assert.False(hud.deadzoneAlarm.gameObject.activeSelf);
        Assert.False(hud.proximityAlarm.gameObject.activeSelf);
    }
}
