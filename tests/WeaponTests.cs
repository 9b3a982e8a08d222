// Weapon jobs through the level of the start: loadout and switching, guns, flamethrower, impacts
// and pickups.
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Every test starts the level, adjusts the loadout or the scene, then drives the local player
/// through Do commands. Results are read back from HUD texts, gun fields, spawned clones and the
/// log.
/// </summary>
public class WeaponTests : GameTest
{
    /// <summary>
    /// The same name serves both to find the player and as the target of "send" RPC commands.
    /// </summary>
    const string P = "Mult_MainPlayerLocal_S(Clone)";
    /// <summary>
    /// These lookups run on every access, so they always reach the current player instance.
    /// </summary>
    GameObject Player { get { return GameObject.Find(P); } }
    WeaponManager WM { get { return Player.GetComponent<WeaponManager>(); } }
    PlayerMovement PM { get { return Player.GetComponent<PlayerMovement>(); } }
    HUDProcessing Hud { get { return Player.GetComponentInChildren<HUDProcessing>(); } }
    static string Text(string name) { return Find<Text>(name).text; }
    /// <summary>
    /// FindObjectsOfType returns only active objects, so inactive clones with the name are not
    /// counted.
    /// </summary>
    static int Count(string name) { return Object.FindObjectsOfType<Transform>().Count(t => t.name == name); }

    // Saves the weapon config with these ids enabled besides pistole; a negated id is disabled.
    static void Save(params int[] ids)
    {
        var c = new Constants.WeaponsClass();
        // Mathf.Abs makes a negated id address the same slot, and id >= 0 sets both en and avail.
        // For example, Save(6, -7) enables slot 6 and disables slot 7, the pistol. Because -0
        // equals 0, slot 0 can only be enabled.
        foreach (int id in ids) c.wConf[Mathf.Abs(id)].en = c.wConf[Mathf.Abs(id)].avail = id >= 0;
        Constants.SaveWeaponsClass(c);
    }

    string[] Active(GameObject player = null)
    {
        return (player ?? Player).GetComponent<WeaponManager>().weapons.Where(w => w.gameObject.activeSelf).Select(w => w.name).ToArray();
    }

    /// <summary>
    /// The 1.5 s wait is the time these tests allow a weapon switch to finish before they check the
    /// result.
    /// </summary>
    void Switch() { Do("click WeaponButton", "wait 1.5"); }

    // Fire1 held for a moment from the keys.
    void Fire()
    {
        // Turning touch off makes the Fire1 key events count as the player's input.
        Player.GetComponent<ZPlayerInput>().isTouch = false;
        Do("key Fire1 down", "wait 0.1", "key Fire1 up");
    }

    // A point on the line the gun shoots along, dist from its muzzle.
    Vector3 Ahead(float dist)
    {
        Vector3 m = Player.GetComponentInChildren<GunShootingBase>().raycasterBullets.position;
        // The direction runs from the muzzle's raycast origin toward the aim target. For example,
        // Ahead(4) is 4 units from the muzzle along that line.
        return m + (PM.aimTarget.position - m).normalized * dist;
    }

    static GameObject Wall(Vector3 at, bool metal)
    {
        var go = new GameObject("Wall");
        go.transform.position = at;
        // The 4 x 4 x 0.2 box stands across the z axis. A metal tag makes hits on it produce
        // Impact_Metall; without one they produce Impact_Default.
        go.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 0.2f);
        if (metal) go.AddComponent<MaterialType>().TypeOfMaterial = MaterialType.MaterialTypeEnum.Metall;
        return go;
    }

    // Puts a live zombie's belly on the camera's aim ray, z units ahead of the player.
    ZombieManager InSight(float z)
    {
        Vector3 cam = Camera.main.transform.position, aim = PM.aimTarget.position;
        // Scales the camera-to-aim vector so the point's z equals player z + z. For example, with
        // the camera at z -5, aim at 5, the player at 0 and z = 4, t = 9/10 and the point lands at
        // z 4. aim.z must differ from cam.z.
        Vector3 p = cam + (aim - cam) * ((Player.transform.position.z + z - cam.z) / (aim.z - cam.z));
        var zm = Object.FindObjectsOfType<ZombieManager>().First(x => !x.isDead);
        // Only the animator transform moves, lowered 1.3 so the belly height sits on the ray.
        // First throws if every zombie is dead.
        zm.animator.transform.position = p - new Vector3(0f, 1.3f, 0f);
        return zm;
    }

    // An AI bot, spawned as a ZSpawner with spawnHumanBot does.
    GameObject Bot(Vector3 at)
    {
        var s = new GameObject("BotSpawner");
        s.transform.position = at;
        s.AddComponent<ZSpawner>().spawnHumanBot = true;
        // The spawner needs one 0.1 s wait to create the bot. The first AI input found is taken as
        // that bot.
        Do("wait 0.1");
        return Object.FindObjectsOfType<ZPlayerInput>().First(z => z.isAI).gameObject;
    }

    void Bring(string name) { GameObject.Find(name).transform.position = Player.transform.position; }

    [Fact]
    public void SavedLoadoutShowsThePistolAndTheWeaponButtonCyclesIt()
    {
        // This enables rifle (4) and shotgun (3) beside the pistol (7). Switching goes pistol 38 →
        // rifle 556 → shotgun 442 and back to the pistol, and the hand IK follows each weapon's
        // LHandIK.
        Save(4, 3);
        StartLevel();
        Assert.Equal(new[] { "pistole" }, Active());
        Assert.Equal(38, PM.weaponType);
        Assert.Same(WM.weapons[7].Find("LHandIK"), PM.LHandIK_Weapon);
        Switch();
        Assert.Equal(new[] { "rifle" }, Active());
        Assert.Equal(556, PM.weaponType);
        Assert.Same(WM.weapons[4].Find("LHandIK"), PM.LHandIK_Weapon);
        Switch();
        Assert.Equal(new[] { "shotgun" }, Active());
        Assert.Equal(442, PM.weaponType);
        Switch();
        Assert.Equal(new[] { "pistole" }, Active());
    }

    [Fact]
    public void OtherCopiesRebuildTheirLoadoutFromRPC_SetWeapons()
    {
        StartLevel();
        // With only the pistol enabled, switching leaves it drawn.
        Switch();
        Assert.Equal(new[] { "pistole" }, Active());
        var c = new Constants.WeaponsClass();
        c.wConf[7].en = false;
        c.wConf[8].en = c.wConf[5].en = true;
        // The base64 config disables slot 7 and enables 8 (desert) and 5 (pp90). After 1.4 s the
        // copy holds only those two guns.
        Do("send " + P + " RPC_SetWeapons " + Constants.getWeaponsB64(c), "wait 1.4");
        Assert.Equal(new[] { "desert" }, Active());
        Switch();
        Assert.Equal(new[] { "pp90" }, Active());
    }

    [Fact]
    public void PickedWeaponTakesItsSlotAndAWrongNameIsRefused()
    {
        StartLevel();
        // The desert prefab dropped onto the player is picked up. In the private config it
        // replaces the pistol's slot, which loses both en and avail.
        Object.Instantiate(WM.weaponPrefabs[8], Player.transform.position, Quaternion.identity);
        Do("wait 1.1");
        Assert.Equal(new[] { "desert" }, Active());
        Assert.Equal(440, PM.weaponType);
        var wp = (Constants.WeaponsClass)typeof(WeaponManager).GetField("wp", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(WM);
        Assert.False(wp.wConf[7].en || wp.wConf[7].avail);
        Assert.True(wp.wConf[8].en && wp.wConf[8].avail);
        // A shotgun loot renamed to "rifle" is refused with a log line, and the drawn gun stays
        // the same.
        GameObject.Find("Loot_Shotgun").GetComponentInChildren<LutWeapon>().weaponName = "rifle";
        Bring("Loot_Shotgun");
        Do("wait 1.5");
        Assert.Contains("Wrong weapon name! rifle", Log);
        Assert.Equal(new[] { "desert" }, Active());
    }

    [Fact]
    public void BotGetsARandomWeaponAndAHumanKillingItScoresAndDropsIt()
    {
        // Seed 1 fixes the bot's random pick to the rifle. The bot stands 5 units ahead, lowered
        // 1.3 into the line of fire.
        Save(0);
        StartLevel();
        Switch();
        UnityEngine.Random.InitState(1);
        GameObject bot = Bot(Ahead(5f) - new Vector3(0f, 1.3f, 0f));
        Do("wait 1.4");
        Transform rifle = bot.GetComponent<WeaponManager>().weapons[4];
        Assert.Equal(new[] { "rifle" }, Active(bot));
        // Two shots 1.3 s apart kill the bot. That adds one player frag and drops Lut_rifle where
        // the bot's rifle was.
        Do("click FireButton", "wait 1.3", "click FireButton", "wait 0.1");
        Assert.True(bot.GetComponent<AttackHandler>().isDead);
        Assert.Equal(1, HUDProcessing.i_frags_players);
        Assert.Contains("Was killed", Log);
        Assert.Equal(rifle.position, GameObject.Find("Lut_rifle(Clone)").transform.position);
        // A third shot leaves 2 of the 5-round magazine, but the frag count stays 1 because the
        // dead bot is not scored again.
        Do("wait 1.2", "click FireButton", "wait 0.1");
        Assert.Equal("2/5", Text("AmmoText"));
        Assert.Equal(1, HUDProcessing.i_frags_players);
    }

    [Fact]
    public void PistolShotCostsARoundAndHitsWhatItAims()
    {
        StartLevel();
        Assert.Equal("12/12", Text("AmmoText"));
        Assert.Equal("4", Text("CartridgesText"));
        // One shot at the metal wall 4 units ahead uses one of 12 rounds and leaves exactly one
        // metal impact.
        Wall(Ahead(4f), true);
        Do("click FireButton", "wait 0.1");
        Assert.Equal("11/12", Text("AmmoText"));
        Assert.Equal(1, Count("Impact_Metall(Clone)"));
    }

    [Fact]
    public void EmptyMagazineReloadsAfterReloadTime()
    {
        Save(6, -7);
        StartLevel();
        // With the pistol disabled, slot 6 is the drawn gun, and six shots 0.35 s apart empty its
        // 6 rounds. Clicking while empty starts the reload, which is still pending at 1 s and done
        // by 1.6 s.
        for (int i = 0; i < 6; i++) Do("click FireButton", "wait 0.35");
        Assert.Equal("0/6", Text("AmmoText"));
        Do("click FireButton", "wait 1");
        Assert.Equal("0/6", Text("AmmoText"));
        Do("wait 0.6");
        Assert.Equal("6/6", Text("AmmoText"));
        Assert.Equal("4", Text("CartridgesText"));
    }

    [Fact]
    public void NoShotWhileForbiddenOrWithNothingLeft()
    {
        StartLevel();
        var gun = Player.GetComponentInChildren<GunShootingBase>();
        // forbidShoot is static, so it is cleared again before the next check. While it is set,
        // clicking costs no ammo.
        GunShootingBase.forbidShoot = true;
        Do("click FireButton", "wait 0.4");
        Assert.Equal(12, gun.currentAmmo);
        GunShootingBase.forbidShoot = false;
        // With no rounds and no cartridges left, clicking produces no muzzle flash.
        gun.currentAmmo = gun.cartridges = 0;
        Do("click FireButton", "wait 1.6");
        Assert.Equal(0, gun.currentAmmo + gun.cartridges);
        Assert.Equal(0, Count("MuzzleFlash_pistole(Clone)"));
    }

    [Fact]
    public void ShotgunBlastCastsFourteenRays()
    {
        Save(3);
        StartLevel();
        Switch();
        // One blast spends a single shell (5/6) yet leaves 14 default impacts on the wall 3 ahead.
        Wall(Ahead(3f), false);
        Do("click FireButton", "wait 0.1");
        Assert.Equal("5/6", Text("AmmoText"));
        Assert.Equal(14, Count("Impact_Default(Clone)"));
    }

    [Fact]
    public void PP90FiresEveryFireRateWhileHeldAndReloadsItself()
    {
        Save(5);
        StartLevel();
        Switch();
        var gun = Player.GetComponentInChildren<PP90Shooting>();
        // With a zombie on the aim ray, the PP90 spends 5 to 8 of its 40 rounds in half a second.
        InSight(4f);
        Do("wait 0.5");
        Assert.InRange(40 - gun.currentAmmo, 5, 8);
        // Emptying the magazine by hand makes the gun reload itself from a cartridge within 1.9 s.
        gun.currentAmmo = 0;
        Do("wait 1.9");
        Assert.Equal("2", Text("CartridgesText"));
        Assert.True(gun.currentAmmo > 30);
        Do("send " + P + " RPC_Reloading 0", "wait 0.1");
        Assert.Contains("MSG_Reloading", Log);
        // Switching twice brings the PP90 back. Firing from the keys then leads to another
        // cartridge being used within 2 s.
        Switch();
        Switch();
        Fire();
        Do("wait 2");
        Assert.Equal(1, gun.cartridges);
        Assert.True(gun.currentAmmo > 30);
    }

    [Fact]
    public void AmmoPickedWhileHolsteredReachesTheGunWhenDrawn()
    {
        Save(4);
        StartLevel();
        // The ammo loot is taken and removed while the pistol is drawn. The pistol's cartridges
        // read 5, the static per-slot array records pending picks {0, 1, 1}, and grenades become
        // 4.
        Bring("Loot_Ammo");
        Do("wait 0.1");
        Assert.Null(GameObject.Find("Loot_Ammo"));
        Assert.Equal("5", Text("CartridgesText"));
        Assert.Equal(new[] { 0, 1, 1 }, GunShootingBase.ammoPicked);
        Assert.Equal(4, PM.grenadeCount);
        // Drawing the rifle applies the pending pick: the label then reads 4 and slot 1 of the
        // array goes back to 0.
        Switch();
        Assert.Equal("4", Text("CartridgesText"));
        Assert.Equal(0, GunShootingBase.ammoPicked[1]);
    }

    [Fact]
    public void FlameOnAZombieInSightDrainsFuelAndSetsItAlight()
    {
        Save(2);
        StartLevel();
        Switch();
        var flamer = Player.GetComponentInChildren<FirethrowerShooting>();
        ZombieManager zombie = InSight(3f);
        // One second of flame on the zombie 3 units ahead burns between 0.2 and 1 of the 40 fuel.
        // The label shows the fuel cut to an int, and the zombie's flame object is active.
        Do("wait 1");
        Assert.InRange(flamer.currentAmmo, 39f, 39.8f);
        Assert.Equal((int)flamer.currentAmmo + "/40", Text("AmmoText"));
        Assert.True(zombie.flame.gameObject.activeSelf);
        Player.GetComponent<ZPlayerInput>().isTouch = false;
        Do("key Fire1 down", "wait 0.1");
        // Once forbidShoot is set while Fire1 is held, fuel stops draining.
        GunShootingBase.forbidShoot = true;
        Do("wait 0.1");
        float fuel = flamer.currentAmmo;
        Do("wait 0.5");
        Assert.Equal(fuel, flamer.currentAmmo);
    }

    [Fact]
    public void EmptyTankReloadsFromACartridgeInTwoSeconds()
    {
        Save(2);
        StartLevel();
        Switch();
        var flamer = Player.GetComponentInChildren<FirethrowerShooting>();
        InSight(3f);
        // The last 0.01 of fuel burns down to exactly 0, not below it.
        flamer.currentAmmo = 0.01f;
        Do("wait 0.2");
        Assert.Equal(0f, flamer.currentAmmo);
        Switch();
        Switch();
        // After a switch away and back, firing reloads the tank from one cartridge within 2.1 s,
        // leaving 1 cartridge and more than 39 fuel.
        Fire();
        Do("wait 2.1");
        Assert.Equal("1", Text("CartridgesText"));
        Assert.True(flamer.currentAmmo > 39f);
        // With no cartridges left, a reload RPC leaves the tank empty.
        flamer.cartridges = 0;
        Do("send " + P + " RPC_Reloading 0", "wait 2.1");
        Assert.Equal(0f, flamer.currentAmmo);
    }

    [Fact]
    public void ShotZombieTakesTheBulletImpact()
    {
        StartLevel();
        // The pistol hits a zombie placed 4 units ahead: its health drops below 100 and a body-hit
        // effect spawns.
        ZombieManager zombie = InSight(4f);
        Do("wait 0.2");
        Assert.True(zombie.health < 100f);
        Assert.True(Count("BulletBodyHit(Clone)") > 0);
    }

    [Fact]
    public void SurfacesGetTheirMaterialsEffectAndSoundAndAMissNothing()
    {
        StartLevel();
        var ih = Player.GetComponentInChildren<ImpactHandler>();
        GameObject metal = Wall(new Vector3(0f, 1f, 8f), true), plain = Wall(new Vector3(0f, 1f, 12f), false);
        // PlayClipAtPoint objects are named "One shot audio". Trimming trailing 0 and 1 characters
        // merges numbered clip variants into one name.
        string[] Sounds() { return Object.FindObjectsOfType<AudioSource>().Where(a => a.name == "One shot audio").Select(a => a.clip.name.TrimEnd('0', '1')).ToArray(); }
        ih.BulletImpactCaller(Vector3.zero, metal.transform.position, metal, 38, Vector3.back, true);
        Assert.Equal(1, Count("Impact_Metall(Clone)"));
        Assert.Equal(new[] { "metalImpact" }, Sounds());
        // fireBullets is static and stays set for later calls. With it set, a plain surface gets
        // the default impact plus a fire impact, along with the mud sound.
        ImpactHandler.fireBullets = true;
        ih.BulletImpactCaller(Vector3.zero, plain.transform.position, plain, 38, Vector3.back, true);
        Assert.Equal(1, Count("Impact_Default(Clone)"));
        Assert.Equal(1, Count("FireBulletImpact(Clone)"));
        Assert.Contains("mudImpact", Sounds());
        int all = Object.FindObjectsOfType<Transform>().Length;
        // A miss with no target and the last flag false adds no objects to the scene.
        ih.BulletImpactCaller(Vector3.zero, Vector3.zero, null, 38, Vector3.zero, false);
        Assert.Equal(all, Object.FindObjectsOfType<Transform>().Length);
    }

    [Fact]
    public void ArmourMedkitAndSpinningLoot()
    {
        StartLevel();
        Transform spin = GameObject.Find("Loot_Armor").transform.GetChild(0);
        float y = spin.eulerAngles.y;
        Do("wait 0.25");
        // The loot turns 45 degrees in 0.25 s, which is 180 degrees a second. Precision 0 compares
        // rounded values.
        Assert.Equal(45f, Mathf.DeltaAngle(y, spin.eulerAngles.y), 0);
        Bring("Loot_Armor");
        Bring("Loot_Medkit");
        Do("wait 0.1");
        // The armour pickup sets 25 armour. The medkit logs its pickup and removes its loot.
        Assert.Equal(25f, Hud.f_armor);
        Assert.Contains("Medical picked", Log);
        Assert.Null(GameObject.Find("Loot_Medkit"));
    }

    [Fact]
    public void LimiterTriggersCountOnlyAfterTheFirstFiveSeconds()
    {
        // The level has run 1 s, so the trigger touched at about 1.1 s must not raise the
        // proximity alarm.
        StartLevel(seconds: 1);
        Transform prox = GameObject.Find("proximity").transform, dead = GameObject.Find("deadzone").transform;
        Vector3 home = prox.position;
        prox.position = Player.transform.position;
        Do("wait 0.1");
        Assert.False(Hud.proximityAlarm.gameObject.activeSelf);
        prox.position = home;
        // Five seconds later both triggers raise their alarms, and moving them away clears both.
        Do("wait 5");
        prox.position = dead.position = Player.transform.position;
        Do("wait 0.1");
        Assert.True(Hud.proximityAlarm.gameObject.activeSelf);
        Assert.True(Hud.deadzoneAlarm.gameObject.activeSelf);
        prox.position = dead.position = home;
        Do("wait 0.1");
        Assert.False(Hud.proximityAlarm.gameObject.activeSelf);
        Assert.False(Hud.deadzoneAlarm.gameObject.activeSelf);
    }

    [Fact]
    public void BarrierHoldsWhileStayedInAndLetsGoWhenLeftOrGone()
    {
        StartLevel();
        GameObject barrier = GameObject.Find("barrier"), warning = Find<LutPickup>("PlayerModel").mustClearWarning.gameObject;
        Vector3 home = barrier.transform.position;
        barrier.transform.position = Player.transform.position;
        Do("wait 1");
        // While the barrier overlaps the player, horizontal movement is clamped to 0 and the clear
        // warning shows. Moving the barrier off restores 1 within 0.1 s.
        Assert.Equal(0f, PM.horizontalClamp);
        Assert.True(warning.activeSelf);
        barrier.transform.position = home;
        Do("wait 0.1");
        Assert.Equal(1f, PM.horizontalClamp);
        Assert.False(warning.activeSelf);
        barrier.transform.position = Player.transform.position;
        Do("wait 0.5");
        // Deactivating the barrier inside the player keeps the clamp at 0 for at least 0.1 s. The
        // clamp returns to 1 within a further 0.6 s, and the warning hides.
        barrier.SetActive(false);
        Do("wait 0.1");
        Assert.Equal(0f, PM.horizontalClamp);
        Do("wait 0.6");
        Assert.Equal(1f, PM.horizontalClamp);
        Assert.False(warning.activeSelf);
    }
}
