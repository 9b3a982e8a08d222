// Player health (AttackHandler), perks (PerksProcessor) and the AI bot (AIProcessor, RadarTrigger)
// through the level scene of the start.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Plays level scenes through the test host and checks player health and armour, the dead zone,
/// perks and the AI bot by their effects on the HUD, static flags, PlayerPrefs and the log. Calm
/// starts a sector offline with its zombie spawners deactivated, so only the test's own hits land.
/// OnlineWithBot seeds Random and opens the levels container with True where StartLevel passes
/// False. The static helpers look the local player up by name on every access, so they only work
/// once it has spawned, and they give fresh references after each restart.
/// </summary>
public class HealthPerksBotTests : GameTest
{
    /// <summary>
    /// Name of the local player's spawned instance; Find fails unless an active object has it.
    /// </summary>
    const string P = "Mult_MainPlayerLocal_S(Clone)";
    static AttackHandler Me { get { return Find<AttackHandler>(P); } }
    static Transform Body { get { return Find<PlayerMovement>(P).animatorObj; } }
    static HUDProcessing Hud { get { return Find<Transform>(P).GetComponentInChildren<HUDProcessing>(); } }
    static PerksProcessor Perks { get { return Find<PerksProcessor>(P); } }
    /// <summary>
    /// Single throws unless exactly one ZPlayerInput has isAI set, so this helper fits only the
    /// map3 scenes that contain the bot.
    /// </summary>
    static ZPlayerInput Bot { get { return Object.FindObjectsOfType<ZPlayerInput>().Single(z => z.isAI); } }
    static bool Active(string name) { return GameObject.Find(name) != null; }

    // The sector started offline, its zombie spawners switched off before the first zombie.
    void Calm(string map = "map1", int sector = 0)
    {
        // The waits are split so the spawners go inactive 0.7 s into the start, and the test acts
        // 1.5 s in.
        StartLevel(map, sector, 0.7f);
        foreach (ZSpawner z in Object.FindObjectsOfType<ZSpawner>()) z.gameObject.SetActive(false);
        Do("wait 0.8");
    }

    // map3's last sector online: the room's only player spawns after the bot's radar has seen the bot.
    void OnlineWithBot()
    {
        // Seeds UnityEngine.Random so the run's random choices repeat from run to run.
        Random.InitState(3);
        PlayerPrefs.SetInt("tutorPassed", 1);
        StartMenu();
        // SelectMap 2 picks the third menu map and StartLocation 2 its third sector; nothing waits
        // after the spawners are switched off, so callers wait themselves.
        Do("send MainMenu OpenLevelsContainer True", "wait 1", "send LevelChoose SelectMap 2", "send map3 StartLocation 2", "wait 0.8");
        foreach (ZSpawner z in Object.FindObjectsOfType<ZSpawner>()) z.gameObject.SetActive(false);
    }

    /// <summary>
    /// Calls BulletImpact directly for a point distance units ahead of the player's animator, with
    /// the animator's object as the hit object. The tests expect true for a killing shot and false
    /// on a player already dead.
    /// </summary>
    static bool Shoot(AttackHandler a, int weaponType, float distance = 3f)
    {
        Vector3 at = a.ac.transform.position;
        return a.BulletImpact(at + Vector3.forward * distance, at, a.ac.gameObject, weaponType, Vector3.up);
    }

    /// <summary>
    /// Reads the HUD's health and armour fields, compared to 3 decimals, not AttackHandler's own
    /// values.
    /// </summary>
    void AssertHealth(float health, float armor)
    {
        Assert.Equal(health, Hud.f_health, 3);
        Assert.Equal(armor, Hud.f_armor, 3);
    }

    /// <summary>
    /// Prefixes every line except waits with "send" and the player's name, so each becomes a
    /// message to the local player.
    /// </summary>
    void Send(params string[] lines) { Do(lines.Select(l => l.StartsWith("wait") ? l : "send " + P + " " + l).ToArray()); }

    /// <summary>
    /// Opens the perks panel, presses one perk button, and waits after each step so it can run.
    /// </summary>
    void Perk(string button) { Do("click PerksButton", "wait 0.6", "click " + button, "wait 0.3"); }

    [Fact]
    public void ZombieHitsLandOnceIn2sThenKillOnceAndEndTheLevel()
    {
        Calm();
        AttackHandler me = Me;
        // Health reads 100 after medical 30, so medical does not raise it past its cap; armour
        // takes the 20.
        Send("LutArmor 20", "LutMedical 30");
        AssertHealth(100f, 20f);
        // One zombie hit takes 50 off health and 15 off armour, 100/20 to 50/5, blocks shooting
        // and sets the hit animation flag.
        me.toGetHit(me.transform);
        Do("wait 0.2");
        AssertHealth(50f, 5f);
        Assert.True(GunShootingBase.forbidShoot);
        Assert.True(me.ac.GetBool("IsHit1"));
        // The second hit comes 0.2 s after the first and changes neither value; shooting is
        // allowed again between 2.0 and 2.2 s after the first hit.
        me.toGetHit(me.transform);
        Do("wait 1.8");
        AssertHealth(50f, 5f);
        Assert.True(GunShootingBase.forbidShoot);
        Do("wait 0.2");
        Assert.False(GunShootingBase.forbidShoot);
        // The third hit takes the last 50; exactly one loot weapon with a root named Lut_ exists
        // at once, before the HUD shows the death.
        me.toGetHit(me.transform);
        Assert.Single(Object.FindObjectsOfType<LutWeapon>(), l => l.transform.root.name.StartsWith("Lut_"));
        Do("wait 0.2");
        AssertHealth(0f, 0f);
        Assert.True(me.isDead);
        Assert.True(me.ac.GetBool("IsDead"));
        Assert.Equal(0, PlayerSpawn.playersLive);
        // Shooting a player already dead returns false.
        Assert.False(Shoot(me, 1000));
        // A hit 2.5 s after death changes nothing, and the log shows the interstitial request
        // exactly once.
        Do("wait 2.3");
        me.toGetHit(me.transform);
        Do("wait 0.2");
        Assert.Equal(0, PlayerSpawn.playersLive);
        Assert.Single(Regex.Matches(Log, "interstitial requested"));
        Do("wait 0.5");
        // After a further 0.5 s the sector result is stored as -1.
        Assert.Equal(-1, PlayerPrefs.GetInt("currentLocationResult"));
    }

    [Fact]
    public void BulletDamageGoesByWeaponThroughTheArmourBandsWithinBounds()
    {
        Calm();
        AttackHandler me = Me;
        // With no armour, weapon 556 takes 2 off health, 100 to 98.
        Shoot(me, 556);
        AssertHealth(98f, 0f);
        // Weapon 50 then empties all 60 armour and leaves health at 98.
        Send("LutArmor 60");
        Shoot(me, 50);
        AssertHealth(98f, 0f);
        Send("LutArmor 30");
        // While armour lasts each type takes the same from both: 440 takes 5 each (98/30 to
        // 93/25), 38 takes 2.5, 380 takes 3.5, 442 takes 2 and 44 takes 7.5; type 7 drops armour
        // 9.5 to 0 but health only 1.
        int[] types = { 440, 38, 380, 442, 44, 7 };
        float[] health = { 93f, 90.5f, 87f, 85f, 77.5f, 76.5f }, armor = { 25f, 22.5f, 19f, 17f, 9.5f, 0f };
        for (int i = 0; i < types.Length; i++)
        {
            Shoot(me, types[i]);
            AssertHealth(health[i], armor[i]);
        }
        // Weapon 99 at 5 units, with no armour left, takes health from 76.5 to 22.5, 54 points.
        Shoot(me, 99, 5f);
        AssertHealth(22.5f, 0f);
        // Medical and armour of 200 each read back as 100, the upper bound.
        Send("LutMedical 200", "LutArmor 200");
        AssertHealth(100f, 100f);
        // The same weapon at 0.5 units only empties the full 100 armour and leaves health at 100.
        Shoot(me, 99, 0.5f);
        AssertHealth(100f, 0f);
        // The RPC takes 20 straight off health because armour is 0.
        Send("RPC_GetHitByBullet 20");
        AssertHealth(80f, 0f);
        // Weapon 1000 kills, so Shoot returns true.
        Assert.True(Shoot(me, 1000));
        Assert.True(me.isDead);
    }

    [Fact]
    public void DeadZoneCountsDownAndKillsUnlessLeftAndProximityAlarms()
    {
        Calm();
        HUDProcessing hud = Hud;
        // Entering shows the alarm with a countdown of 10, which reads 7 three seconds later.
        Send("LutArmor 100", "EnterDeadzone", "wait 0.1");
        Assert.True(hud.deadzoneAlarm.gameObject.activeSelf);
        Assert.Equal("10", hud.deadzoneText.text);
        Do("wait 3");
        Assert.Equal("7", hud.deadzoneText.text);
        // Leaving hides the alarm and stops the count: the player lives through 9 more seconds.
        Send("LeftDeadzone");
        Assert.False(hud.deadzoneAlarm.gameObject.activeSelf);
        Do("wait 9");
        Assert.False(Me.isDead);
        // Re-entering starts again from 10: left at 0.5 s and re-entered, the player is alive 9.6
        // s later and dead by 10.2 s with the counter at 0.
        Send("EnterDeadzone", "wait 0.5", "LeftDeadzone", "EnterDeadzone", "wait 9.6");
        Assert.False(Me.isDead);
        Do("wait 0.6");
        Assert.True(Me.isDead);
        Assert.Equal("0", hud.deadzoneText.text);
        Assert.Contains("YOU ARE DEAD!", Log);
        // The proximity alarm follows enter and leave even after death.
        Send("EnterProximity");
        Assert.True(hud.proximityAlarm.gameObject.activeSelf);
        Send("LeftProximity");
        Assert.False(hud.proximityAlarm.gameObject.activeSelf);
    }

    [Fact]
    public void BotShowsBarsMirrorsHitsAndDeathAndCountsAsPlayerFrag()
    {
        Calm("map3", 2);
        AttackHandler bot = Bot.GetComponent<AttackHandler>();
        // Only the bot shows its overhead canvas with bars; the local player's stays hidden.
        Assert.False(Me.canvas2.gameObject.activeSelf);
        Assert.True(bot.canvas2.gameObject.activeSelf);
        // The player and the bot both count as live.
        Assert.Equal(2, PlayerSpawn.playersLive);
        // Weapon 44 takes the bot's bar from 1 to 0.85 and the RPC 20 more to 0.65, while the
        // local HUD stays at 100.
        Shoot(bot, 44);
        Assert.Equal(0.85f, bot.healthBar.value, 3);
        Do("send " + bot.name + " RPC_GetHitByBullet 20");
        Assert.Equal(0.65f, bot.healthBar.value, 3);
        Assert.Equal(100f, Hud.f_health);
        ImpactHandler gun = Find<Transform>(P).GetComponentInChildren<ImpactHandler>();
        Collider hitbox = bot.ac.transform.Find("Hitbox").GetComponent<Collider>();
        // The kill goes through the local player's gun, so it counts as one player frag and leaves
        // one player live.
        gun.BulletImpactCaller(Vector3.zero, hitbox.transform.position, hitbox.gameObject, 1000, Vector3.up, true);
        Assert.True(bot.isDead);
        Assert.Equal(0f, bot.healthBar.value);
        Assert.Equal(1, HUDProcessing.i_frags_players);
        Assert.Equal(1, PlayerSpawn.playersLive);
        Assert.Contains("Was killed", Log);

        // After a restart, the death RPC alone marks the bot dead and drops one loot weapon, and
        // with the local player alive no interstitial is requested.
        Calm("map3", 2);
        bot = Bot.GetComponent<AttackHandler>();
        Do("send " + bot.name + " RPC_SetPlayerDead");
        Assert.True(bot.isDead);
        Assert.True(bot.ac.GetBool("IsDead"));
        Assert.Equal(1, PlayerSpawn.playersLive);
        Assert.Single(Object.FindObjectsOfType<LutWeapon>(), l => l.transform.root.name.StartsWith("Lut_"));
        Assert.DoesNotContain("interstitial requested", Log);
    }

    [Fact]
    public void PerkChargesOpensTheSlowedMenuAndAirstrikeHitsFromAbove()
    {
        Calm("map1", 2);
        PerksProcessor perks = Perks;
        Text percent = perks.perkCircle.GetComponentInChildren<Text>();
        // Two seconds in, the circle is between 40 and 80 percent and its label shows the same
        // number with a percent sign.
        Do("wait 2");
        Assert.InRange(perks.perkCircle.fillPercent, 40, 80);
        Assert.Equal(perks.perkCircle.fillPercent + "%", percent.text);
        // By 4.5 s it reads READY, and the first, fourth and sixth perk buttons are the ones
        // active on this sector.
        Do("wait 2.5");
        Assert.Equal("READY", percent.text);
        Assert.True(perks.perkReady.gameObject.activeSelf);
        Assert.Equal(new[] { true, false, false, true, false, true }, perks.perkButtons.Select(b => b.gameObject.activeSelf));
        // The open panel slows time to 0.05 and forbids shooting.
        Do("click PerksButton", "wait 0.6");
        Assert.True(perks.perksPanel.gameObject.activeSelf);
        Assert.Equal(0.05f, Time.timeScale);
        Assert.True(GunShootingBase.forbidShoot);
        // Airstrike sets time back to 1, closes the panel, hides its own button, adds one to the
        // airstrikes pref and restarts the charge.
        Do("click AirstrikeButton", "wait 0.5");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(perks.perksPanel.gameObject.activeSelf);
        Assert.False(perks.perkButtons[3].gameObject.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("airstrikes"));
        Assert.NotEqual("READY", percent.text);
        // The strike object is absent at first and appears 10 units above the player 1.2 s later.
        Assert.False(Active("Airstrike(Clone)"));
        Do("wait 1.2");
        Assert.Equal(perks.player.position + Vector3.up * 10f, GameObject.Find("Airstrike(Clone)").transform.position);
        Assert.False(GunShootingBase.forbidShoot);
        // The charge reads READY again 4 s later.
        Do("wait 4");
        Assert.Equal("READY", percent.text);
    }

    [Fact]
    public void MapPerksOnlyAndNoPerkBeforeReady()
    {
        Calm();
        PerksProcessor perks = Perks;
        // On map1 sector 0 only the third and fifth perk buttons are active.
        Assert.Equal(new[] { false, false, true, false, true, false }, perks.perkButtons.Select(b => b.gameObject.activeSelf));
        // Fear picked before the charge is ready has no effect and the panel stays open; pressing
        // the panel button again closes it and restores time and shooting.
        Do("click PerksButton", "wait 0.3", "click FearButton", "wait 0.3");
        Assert.False(ZombiePlayMakerAction.isFear);
        Assert.True(perks.perksPanel.gameObject.activeSelf);
        Do("click PerksButton", "wait 0.5");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(GunShootingBase.forbidShoot);
    }

    [Fact]
    public void EachPerkTakesEffect()
    {
        Random.InitState(2);
        // allPerks and 1250 total frags turn every perk button on, and the 6 s start lets zombies
        // spawn.
        PlayerPrefs.SetInt("allPerks", 1);
        PlayerPrefs.SetInt("totalFrags", 1250);
        StartLevel(seconds: 6f);
        Transform player = Find<Transform>(P);
        Assert.True(Perks.perkButtons.All(b => b.gameObject.activeSelf));
        ZombieManager[] zombies = Object.FindObjectsOfType<ZombieManager>();
        Assert.NotEmpty(zombies);
        Perk("FearButton");
        Assert.True(ZombiePlayMakerAction.isFear);
        Do("wait 5");
        Perk("FireBulletsButton");
        // With fire bullets on, a weapon 38 hit on a zombie lights its flame.
        Assert.True(ZombieManager.fireBullets && ImpactHandler.fireBullets);
        Vector3 z0 = zombies[0].transform.position;
        zombies[0].BulletImpact(z0 + Vector3.back, z0, zombies[0].gameObject, 38, Vector3.back);
        Assert.True(zombies[0].flame.gameObject.activeSelf);
        Do("wait 5");
        Perk("UndeadButton");
        Assert.True(AttackHandler.undead);
        Do("wait 5");
        // Inactive guns are included, so the refill is checked on every weapon, not only the held
        // one; grenades go to 5 in movement and the HUD.
        GunShootingBase[] guns = player.GetComponentsInChildren<GunShootingBase>(true);
        FirethrowerShooting flamer = player.GetComponentInChildren<FirethrowerShooting>(true);
        foreach (GunShootingBase g in guns) g.cartridges = 0;
        flamer.cartridges = 0;
        Perk("AllAmmoButton");
        Assert.All(guns, g => Assert.Equal(g.defaultCartdidges, g.cartridges));
        Assert.Equal(flamer.defaultCartdidges, flamer.cartridges);
        Assert.Equal(5, player.GetComponent<PlayerMovement>().grenadeCount);
        Assert.Equal(5, Hud.i_currentGrenades);
        Do("wait 5", "click PerksButton", "wait 0.6");
        // The explosion lands 1 unit above the aim point read before the click, 1.5 s after
        // launch, kills every zombie found at the start, and adds one to the redeemer pref.
        Vector3 aim = Perks.aimObject.position;
        Do("click RedeemerButton", "wait 0.3");
        Assert.True(Active("RedeemerRocket(Clone)"));
        Do("wait 1.5");
        Assert.Equal(aim + Vector3.up, GameObject.Find("RedeemerExplosion(Clone)").transform.position);
        Assert.All(zombies, z => Assert.True(z.isDead));
        Assert.Equal(1, PlayerPrefs.GetInt("redeemer"));
    }

    [Fact]
    public void PerkRpcsReplayTheEffectsOnACopyAndTheTimedOnesEndAfter20s()
    {
        Calm();
        Transform player = Find<Transform>(P);
        PhotonView view = player.GetComponent<PhotonView>();
        // The three timed perk RPCs set their flags within a second.
        Send("RPC_InitiateFear", "RPC_InitiateFireBullets", "RPC_InitiateUndead", "wait 1");
        Assert.True(ZombiePlayMakerAction.isFear && ZombieManager.fireBullets && AttackHandler.undead);
        Vector3 aim = Perks.aimObject.position;
        // The airstrike and redeemer RPCs carry positions: the rocket starts at its given point
        // and the strike appears at its point, but the explosion still lands at this player's own
        // aim point plus 1 up.
        view.RPC("RPC_InitiateAirstrike", PhotonTargets.All, new Vector3(3f, 12f, 0f));
        view.RPC("RPC_InitiateRedeemer", PhotonTargets.All, new Vector3(5f, 30f, 40f));
        Assert.Equal(new Vector3(5f, 30f, 40f), GameObject.Find("RedeemerRocket(Clone)").transform.position);
        Do("wait 1.6");
        Assert.Equal(new Vector3(3f, 12f, 0f), GameObject.Find("Airstrike(Clone)").transform.position);
        Assert.Equal(aim + Vector3.up, GameObject.Find("RedeemerExplosion(Clone)").transform.position);
        GunShootingBase[] guns = player.GetComponentsInChildren<GunShootingBase>(true);
        foreach (GunShootingBase g in guns) g.cartridges = 0;
        Send("RPC_InitiateAllAmmo");
        Assert.All(guns, g => Assert.Equal(g.defaultCartdidges, g.cartridges));
        // The replays add nothing to the airstrikes or redeemer prefs.
        Do("wait 3");
        Assert.Equal("READY", Perks.perkCircle.GetComponentInChildren<Text>().text);
        Assert.Equal(0, PlayerPrefs.GetInt("airstrikes") + PlayerPrefs.GetInt("redeemer"));
        // The timed flags still hold 1 + 1.6 + 3 + 14 = 19.6 s after the RPCs and are all off by
        // 22.6 s.
        Do("wait 14");
        Assert.True(ZombiePlayMakerAction.isFear && ZombieManager.fireBullets && AttackHandler.undead);
        Do("wait 3");
        Assert.False(ZombiePlayMakerAction.isFear || ZombieManager.fireBullets || ImpactHandler.fireBullets || AttackHandler.undead);
    }

    [Fact]
    public void BotHeadsForTheCentreThenChasesShootsAndKillsThePlayer()
    {
        OnlineWithBot();
        ZPlayerInput bot = Bot;
        Transform body = bot.GetComponent<AIProcessor>().animatorObj;
        // The radar is a 20-unit trigger sphere on the radarTrigger layer; the bot's
        // CharacterController is off and its NavMeshAgent heads for the LocationCenter object.
        SphereCollider radar = body.GetComponentInChildren<RadarTrigger>().GetComponent<SphereCollider>();
        Assert.True(radar.isTrigger);
        Assert.Equal(20f, radar.radius);
        Assert.Equal("radarTrigger", LayerMask.LayerToName(radar.gameObject.layer));
        Assert.False(body.GetComponent<CharacterController>().enabled);
        Assert.Equal(GameObject.FindGameObjectWithTag("LocationCenter").transform.position, body.GetComponent<NavMeshAgent>().destination);
        // After 5.5 s the bot creeps forward at 0.2 and faces the player within half a degree, its
        // yaw in degrees from Atan2(x, z).
        Do("wait 5.5");
        Assert.Equal(0.2f, bot.GetAxis("Vertical"));
        Vector3 to = Body.position - body.position;
        Assert.InRange(bot.GetComponent<PlayerMovement>().rotationX - Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg, -0.5f, 0.5f);
        // Counts rising edges of Fire1, sampled every 0.1 s for up to 30 s until the kill shows in
        // the log; more than one edge means it fires in bursts.
        int bursts = 0;
        bool firing = false;
        for (int i = 0; i < 300 && !Log.Contains("Was killed"); i++)
        {
            Do("wait 0.1");
            if (bot.GetButton("Fire1") && !firing) bursts++;
            firing = bot.GetButton("Fire1");
        }
        Assert.True(Me.isDead);
        Assert.True(bursts > 1);
        // Two seconds after the kill the bot has stopped firing.
        Do("wait 2");
        Assert.False(bot.GetButton("Fire1"));
    }

    [Fact]
    public void BotTargetsOnlyLivePlayersInsideItsRadar()
    {
        OnlineWithBot();
        ZPlayerInput bot = Bot;
        Do("wait 5.5");
        Assert.Equal(0.2f, bot.GetAxis("Vertical"));
        // With the player at (0,0,20) the bot drives forward at 1 within 6.5 s; at (0,0,-5) it
        // backs off at -1 within 0.5 s.
        Body.position = new Vector3(0f, 0f, 20f);
        Do("wait 6.5");
        Assert.Equal(1f, bot.GetAxis("Vertical"));
        Body.position = new Vector3(0f, 0f, -5f);
        Do("wait 0.5");
        Assert.Equal(-1f, bot.GetAxis("Vertical"));
        // After KilledReport the bot drives forward again, and moving the player out and back
        // makes it back off once more.
        Do("send " + bot.name + " KilledReport", "wait 6.5");
        Assert.Equal(1f, bot.GetAxis("Vertical"));
        Assert.Contains("Was killed", Log);
        Body.position = new Vector3(0f, 0f, 20f);
        Do("wait 1");
        Body.position = new Vector3(0f, 0f, -5f);
        Do("wait 1");
        Assert.Equal(-1f, bot.GetAxis("Vertical"));
        // exitDelay is set to 10 before the kill, so the 8.5 s of waits after it stay under that
        // delay; the bot then ignores the dead player, moving forward and holding fire.
        Hud.exitDelay = 10f;
        Shoot(Me, 1000);
        Do("wait 6.5");
        Assert.Equal(1f, bot.GetAxis("Vertical"));
        Assert.False(bot.GetButton("Fire1"));
        Body.position = new Vector3(0f, 0f, 20f);
        Do("wait 1");
        Body.position = new Vector3(0f, 0f, -5f);
        Do("wait 1");
        Assert.Equal(1f, bot.GetAxis("Vertical"));
        Assert.False(bot.GetButton("Fire1"));
    }
}
