// Zombie jobs in a level of the start: damage and death, AI, attacks and kicks, spawners,
// ragdoll and removal, radar.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class ZombieTests : GameTest
{
    /// <summary>
    /// Name of the local player object that the tests look up and send commands to. Unity adds the
    /// "(Clone)" suffix to instantiated objects.
    /// </summary>
    const string Player = "Mult_MainPlayerLocal_S(Clone)";

    /// <summary>
    /// InvariantCulture keeps the decimal point a dot whatever the machine's culture, so 0.1f
    /// becomes "wait 0.1" and never "wait 0,1".
    /// </summary>
    void Wait(float s) { Do("wait " + s.ToString(CultureInfo.InvariantCulture)); }

    void Until(Func<bool> done, float max)
    {
        // Waits in 0.1 s steps until done returns true or max seconds have passed, so max 20
        // allows at most 200 waits. It never fails by itself, so every caller asserts the outcome
        // afterwards.
        for (float t = 0f; t < max && !done(); t += 0.1f) Wait(0.1f);
    }

    /// <summary>
    /// Returns active ZombieManagers, dead ones included while their objects still exist. A count
    /// shrinks only when a zombie is removed.
    /// </summary>
    static ZombieManager[] Zombies() { return Object.FindObjectsOfType<ZombieManager>(); }

    /// <summary>
    /// Looks the player up by name on every call. If the player object is gone, GameObject.Find
    /// returns null and .transform throws.
    /// </summary>
    static Vector3 PlayerPos { get { return GameObject.Find(Player).transform.position; } }

    /// <summary>
    /// Offsets are world x and z from the player, at the player's height. For example, At(0, -15)
    /// is 15 units along -z.
    /// </summary>
    static Vector3 At(float x, float z) { return PlayerPos + new Vector3(x, 0f, z); }

    static int Pref(string key) { return PlayerPrefs.GetInt(key); }

    static bool On(Component c) { return c.gameObject.activeSelf; }

    /// <summary>
    /// Measures from the animator's transform, not from the zombie's root transform.
    /// </summary>
    static float Dist(ZombieManager z) { return (z.animator.transform.position - PlayerPos).magnitude; }

    static ZombieManager Spawn(Vector3 p, float yaw = 0f)
    {
        // Spawning through PhotonNetwork.Instantiate creates the zombie as a networked object. A
        // yaw of 180 points the zombie's forward along -z.
        return PhotonNetwork.Instantiate("ZMan_mult_mob", p, Quaternion.Euler(0f, yaw, 0f), 0).GetComponent<ZombieManager>();
    }

    // A shot at the part from 5 units along -z, as ImpactHandler passes it on.
    static void Shoot(ZombieManager z, int part, int weapon)
    {
        // part indexes z.bodies, so it must be within that array.
        Vector3 p = z.bodies[part].position;
        z.BulletImpact(p + 5f * Vector3.back, p, z.bodies[part].gameObject, weapon, Vector3.back);
    }

    // A level without the scene's spawners (nor the frag goal that would end it): the test's own
    // zombies are all there is.
    void QuietLevel(int seed, string map = "map1", int sector = 0, bool online = false)
    {
        // Seeding first makes the level's random choices repeat from run to run.
        UnityEngine.Random.InitState(seed);
        if (online)
        {
            // The online path sets the tutorPassed preference, opens the start menu, then picks
            // map 0 and location 0 through UI messages and waits 1.2 s.
            PlayerPrefs.SetInt("tutorPassed", 1);
            StartMenu();
            Do("send MainMenu OpenLevelsContainer True", "send LevelChoose SelectMap 0", "send map1 StartLocation 0", "wait 1.2");
        }
        else StartLevel(map, sector, 1.2f);
        // Destroy takes effect at the end of the frame, which is why the 0.1 s wait comes before
        // the empty check.
        for (int i = 0; i < 3; i++) Object.Destroy(GameObject.Find("ZSpawner" + i));
        Wait(0.1f);
        ZSpawner.zombiesGoal = 0;
        Assert.Empty(Zombies());
    }

    // ---------------------------------------------------------------- one test per job

    [Fact]
    public void ShotZombiesDieAndCountAsFrags()
    {
        // Not a quiet level: the scene's own spawners supply the targets.
        UnityEngine.Random.InitState(5);
        StartLevel();
        Do("send " + Player + " PrimaryFire True");
        // Fires without pause for up to 20 s until at least one frag is counted. The short wait
        // after releasing fire lets the counters settle before they are compared.
        Until(() => HUDProcessing.i_frags_zombies > 0, 20f);
        Do("send " + Player + " PrimaryFire False", "wait 0.1");
        int frags = HUDProcessing.i_frags_zombies;
        Assert.True(frags > 0);
        // The HUD count must equal the dead zombies, both frag preferences and the FragsText
        // label.
        Assert.Equal(frags, Zombies().Count(z => z.isDead));
        Assert.Equal(frags, Pref("frags"));
        Assert.Equal(frags, Pref("frags_pistols"));
        Assert.Equal(frags.ToString(), Find<Text>("FragsText").text);
    }

    [Fact]
    public void ZombieWakesChasesThePlayerAndAttacksInReach()
    {
        QuietLevel(1);
        // The player walks 3 m left of the spawn point first: the zombie, nearer that point, chases his body.
        Do("touch 1 began 300 250", "wait 0.02", "touch 1 moved 200 250", "wait 2", "touch 1 ended 200 250", "wait 0.02");
        Transform body = GameObject.Find("PlayerModel").transform;
        Assert.True((body.position - PlayerPos).magnitude > 2.5f);
        // Spawned 1 m right and 3 m ahead with yaw 180, so it faces the player.
        ZombieManager z = Spawn(At(1f, 3f), 180f);
        Wait(0.9f);
        // The nav agent is still off at 0.9 s and on by 1.1 s, which brackets when the zombie
        // wakes.
        Assert.False(z.navAgent.enabled);
        Wait(0.2f);
        Assert.True(z.navAgent.enabled);
        Wait(3f);
        // The destination follows the moved body within 0.5 m, not the player root. Speed is 1
        // while it chases.
        Assert.True((z.navAgent.destination - body.position).magnitude < 0.5f);
        Assert.Equal(1f, z.animator.GetFloat("Speed"));
        Until(() => z.animator.GetBool("Attack"), 10f);
        // The attack flag is expected only once the zombie is between 1 and 1.7 m from the body.
        Assert.InRange((z.animator.transform.position - body.position).magnitude, 1f, 1.7f);
    }

    [Fact]
    public void AttackingZombieHurtsThePlayer()
    {
        QuietLevel(2);
        Spawn(At(0f, 0.9f), 180f);
        // A 1 x 0.5 x 0.1 box on the Player layer at 1.6 m height, between zombie and player. The
        // test expects the swing to land without any exception logged.
        var stray = new GameObject("Stray", typeof(BoxCollider));
        stray.layer = LayerMask.NameToLayer("Player");
        stray.transform.position = At(0f, 0.5f) + 1.6f * Vector3.up;
        stray.GetComponent<BoxCollider>().size = new Vector3(1f, 0.5f, 0.1f);
        HUDProcessing hud = GameObject.Find(Player).GetComponentInChildren<HUDProcessing>();
        Until(() => hud.f_health < 100f, 4.5f);
        // A single landed swing takes health from 100 to 50.
        Assert.Equal(50f, hud.f_health);
        Assert.DoesNotContain("Exception", Log);
        // The zombie's reach overlaps the body, yet a push away from it moves the body.
        Transform body = GameObject.Find("PlayerModel").transform;
        Vector3 from = body.position;
        Do("touch 1 began 300 250", "wait 0.02", "touch 1 moved 300 150", "wait 1", "touch 1 ended 300 150");
        // The swipe toward lower screen y must move the body more than 1 m along -z.
        Assert.True(from.z - body.position.z > 1f);
        // The zombie follows and its swings land again once the 2.1 s relax window is over.
        Wait(3f);
        // A second swing takes the remaining 50.
        Assert.Equal(0f, hud.f_health);
    }

    [Fact]
    public void SpawnersFillTheSectorAndDropTheBarrier()
    {
        UnityEngine.Random.InitState(3);
        StartLevel();
        // With seed 3 the three spawners start with three zombies on the scene and a goal of six.
        Assert.Equal(3, Zombies().Length);
        Assert.Equal(3, ZSpawner.zombiesTotalOnScene);
        Assert.Equal(6, ZSpawner.zombiesGoal);
        foreach (ZombieManager z in Zombies())
        {
            Vector3 toCam = Camera.main.transform.position - z.transform.position;
            // Each zombie's yaw must match a horizontal look toward the camera, compared to one
            // decimal place.
            Assert.Equal(Quaternion.LookRotation(new Vector3(toCam.x, 0f, toCam.z)).eulerAngles.y, z.transform.eulerAngles.y, 1);
        }
        Assert.NotNull(GameObject.Find("barrier"));
        Until(() => Zombies().Length == 6, 10f);
        // The barrier is gone once all six are on the scene.
        Assert.Null(GameObject.Find("barrier"));
        Assert.Equal(6, ZSpawner.zombiesTotalOnScene);
        for (int i = 0; i < 3; i++)
        {
            Vector3 at = GameObject.Find("ZSpawner" + i).transform.position;
            // Zombies still standing exactly on a spawner's position are that spawner's own. Each
            // spawner must have two, with different names.
            string[] own = Zombies().Where(z => z.transform.position == at).Select(z => z.name).ToArray();
            Assert.Equal(2, own.Length);
            Assert.NotEqual(own[0], own[1]);
        }
    }

    [Fact]
    public void DeadZombieTurnsRagdollAndIsRemoved()
    {
        QuietLevel(4);
        // 20 m behind the player. The 1.5 s wait lets the zombie wake before the shot.
        ZombieManager z = Spawn(At(0f, -20f));
        int count = ZSpawner.zombiesTotalOnScene;
        Wait(1.5f);
        Shoot(z, 0, 440);
        Wait(1.6f);
        // After 1.6 s the dead zombie has its animator and agent off and its agent stopped, and no
        // body is kinematic.
        Assert.True(z.isDead && !z.animator.enabled && !z.navAgent.enabled && z.navAgent.isStopped);
        Assert.All(z.bodies, b => Assert.False(b.isKinematic));
        // Unity's overloaded == reports a destroyed object as null, which is how removal is
        // detected. The scene total must drop by one.
        Until(() => z == null, 15f);
        Assert.True(z == null);
        Assert.Equal(count - 1, ZSpawner.zombiesTotalOnScene);
    }

    [Fact]
    public void RadarMarkerRisesAtTheBearingOfZombies()
    {
        QuietLevel(6);
        Transform cam = Camera.main.transform;
        Vector3 fwd = Vector3.ProjectOnPlane(cam.forward, Vector3.up).normalized;
        // On the ground plane, 12 units from the camera and 90 degrees clockwise from its flat
        // forward.
        ZombieManager z = Spawn(Vector3.ProjectOnPlane(cam.position, Vector3.up) + Quaternion.Euler(0f, 90f, 0f) * fwd * 12f);
        var radar = Find<radarProcessing>("Radar");
        float[] byBearing = Sweep(radar);
        // Near bearing 90 the marker must rise above 88. Bearings more than 20 degrees away stay
        // at the resting height of 85.
        Assert.True(byBearing.Where((y, a) => Math.Abs(a - 90) <= 12).Max() > 88f);
        Assert.All(byBearing.Where((y, a) => Math.Abs(a - 90) > 20 && !float.IsNaN(y)), y => Assert.Equal(85f, y));
        var screen = Find<Image>("RadarScreen");
        Sprite before = screen.sprite;
        float turn = screen.transform.localEulerAngles.z;
        Wait(0.06f);
        // After 0.06 s the screen shows another of radarAnim's sprites and has turned 8 degrees.
        Assert.NotSame(before, screen.sprite);
        Assert.Contains(screen.sprite, screen.GetComponent<radarAnim>().sprites);
        Assert.Equal((turn + 8f) % 360f, screen.transform.localEulerAngles.z, 1);
        Shoot(z, 0, 440);
        Wait(2f);
        // Toggling the radar off and on again before the second sweep, after the kill, must leave
        // no raised marker.
        radar.gameObject.SetActive(false);
        radar.gameObject.SetActive(true);
        Assert.All(Sweep(radar).Where(y => !float.IsNaN(y)), y => Assert.Equal(85f, y));
    }

    // One turn of the dial frame by frame, giving the radar's thread time to weigh each bearing:
    // the marker height by the bearing (degrees clockwise from the camera's forward) weighed.
    float[] Sweep(radarProcessing radar)
    {
        // NaN marks bearings the sweep never sampled, and callers skip them.
        float[] heights = Enumerable.Repeat(float.NaN, 360).ToArray();
        // Each step moves the dial by -4 degrees, so 91 steps cover 364 degrees, slightly more
        // than a full turn.
        for (int i = 0; i < 91; i++)
        {
            float dial = radar.radar.localEulerAngles.z;
            System.Threading.Thread.Sleep(10);
            Engine.Step();
            Assert.Equal((dial + 356f) % 360f, radar.radar.localEulerAngles.z, 1);
            // The bearing is 360 minus the dial angle, taken modulo 360. A dial of 270 gives
            // bearing 90, and a dial of 0 gives 360 % 360 = 0.
            heights[(int)Math.Round(360f - dial) % 360] = radar.marker.localPosition.y;
        }
        return heights;
    }

    // ---------------------------------------------------------------- rules the jobs rest on

    [Fact]
    public void TorsoPartsLoseTheWeaponsGain()
    {
        QuietLevel(7);
        // Three zombies 4 m apart, 15 m behind the player.
        ZombieManager up = Spawn(At(-4f, -15f)), hips = Spawn(At(0f, -15f)), low = Spawn(At(4f, -15f));
        // Four hits on part 9 with weapon 556 leave health_upBody at 1 and the zombie alive. The
        // fifth hit kills it.
        for (int i = 0; i < 4; i++) Shoot(up, 9, 556);
        Assert.Equal(1f, up.health_upBody);
        Assert.False(up.isDead);
        Shoot(up, 9, 556);
        // Weapon 38 on part 11 needs two hits to kill.
        Shoot(hips, 11, 38);
        Assert.False(hips.isDead);
        Shoot(hips, 11, 38);
        Assert.True(up.isDead && hips.isDead);
        for (int i = 0; i < 5; i++) Shoot(low, 10, 556);
        // Five hits on part 10 activate liver[4] and reparent it to the zombie's root. Death
        // follows later: not by 4.9 s, but by 10.1 s.
        Assert.True(On(low.liver[4]));
        Assert.Same(low.transform, low.liver[4].parent);
        Wait(4.9f);
        Assert.False(low.isDead);
        Wait(5.2f);
        Assert.True(low.isDead);
    }

    [Fact]
    public void HeadShotsKillAndLimbsComeOff()
    {
        QuietLevel(8);
        // Ten zombies 2 m apart, x from -9 to 9. With seed 8, one head hit with 556 is expected to
        // kill between four and nine of them.
        ZombieManager[] zs = Enumerable.Range(0, 10).Select(i => Spawn(At(2f * i - 9f, -15f))).ToArray();
        foreach (ZombieManager z in zs) Shoot(z, 0, 556);
        Wait(1.6f);
        int killed = zs.Count(z => z.isDead);
        Assert.InRange(killed, 4, 9);
        // The headshots preference counts only the kills.
        Assert.Equal(killed, Pref("headshots"));
        // The survivors are finished with weapon 440, bringing headshots and frags to ten.
        foreach (ZombieManager z in zs.Where(z => !z.isDead)) Shoot(z, 0, 440);
        Wait(1.6f);
        Assert.All(zs, z => Assert.True(z.isDead));
        Assert.Equal(10, Pref("headshots"));
        Assert.Equal(10, HUDProcessing.i_frags_zombies);

        ZombieManager limbs = Spawn(At(0f, -25f));
        Shoot(limbs, 1, 556);
        Shoot(limbs, 4, 556);
        // Hits on parts 1 and 4 switch on the separate palm and elbow pieces.
        Assert.True(On(limbs.LeftPalm_Phys) && On(limbs.RightElbow_Phys));
        Shoot(limbs, 5, 556);
        // One hit on part 5 is not yet enough. Four more turn on the lower-leg piece and set
        // crowing, and the zombie stays alive.
        Assert.False(On(limbs.bodySkins[15]) || On(limbs.LeftDownLeg_Phys));
        for (int i = 0; i < 4; i++) Shoot(limbs, 5, 556);
        Assert.True(On(limbs.LeftDownLeg_Phys) && limbs.animator.GetBool("crowing"));
        Assert.False(limbs.isDead);
    }

    [Fact]
    public void SniperTorsoHitBlowsApartAndPassesOn()
    {
        QuietLevel(9);
        // In a line at x = 20, at z offsets -10, -40 and -95.
        ZombieManager a = Spawn(At(20f, -10f)), b = Spawn(At(20f, -40f)), c = Spawn(At(20f, -95f));
        Vector3 p = a.bodies[9].position;
        // A hit with weapon 50 on part 9 kills a at once. Its pieces appear within 0.1 s.
        a.BulletImpact(p + 5f * Vector3.forward, p, a.bodies[9].gameObject, 50, Vector3.forward);
        Assert.True(a.isDead);
        Wait(0.1f);
        Assert.True(On(a.LeftElbow_Phys) && On(a.RightDownLeg_Phys));
        Assert.False(b.isDead);
        Wait(0.5f);
        // b, 30 units further, dies within the next 0.5 s. c, 85 units further, does not, and the
        // sniper frag count is two.
        Assert.True(b.isDead);
        Assert.False(c.isDead);
        Assert.Equal(2, Pref("frags_sniper"));
    }

    [Fact]
    public void BurningZombiesNeverAttackAndDieInTime()
    {
        QuietLevel(10);
        // Spawned 1.5 m ahead and facing the player, next to five others 20 m behind.
        ZombieManager near = Spawn(At(0f, 1.5f), 180f);
        ZombieManager[] zs = Enumerable.Range(0, 5).Select(i => Spawn(At(3f * i - 6f, -20f))).Concat(new[] { near }).ToArray();
        foreach (ZombieManager z in zs) z.SendMessage("MSG_AttackedByFire");
        Wait(4.9f);
        // Within 4.9 s the burning zombie comes within 1.7 m, yet never sets Attack. No burning
        // zombie dies before 4.9 s, and all are dead by 7.1 s.
        Assert.True(Dist(near) < 1.7f);
        Assert.False(near.animator.GetBool("Attack"));
        Assert.All(zs, z => Assert.False(z.isDead));
        Wait(2.2f);
        Assert.All(zs, z => Assert.True(z.isDead));
        Assert.Equal(6, Pref("frags"));
    }

    [Fact]
    public void BlastsKill()
    {
        QuietLevel(11);
        ZombieManager[] zs = Enumerable.Range(0, 4).Select(i => Spawn(At(3f * i, -15f))).ToArray();
        // Each blast point is 2 m along +z from part 10.
        zs[0].SendMessage("GrenadeExplosion", zs[0].bodies[10].position + 2f * Vector3.forward);
        Assert.True(zs[0].isDead);
        Assert.Equal(1, Pref("frags_grenade"));
        zs[1].AirstrikeExplosion(zs[1].bodies[10].position + 2f * Vector3.forward);
        Assert.True(zs[1].isDead);
        // While the static redeemed flag is on for 0.1 s, the remaining two die. It is cleared at
        // once so the flag is not left set.
        ZombieManager.redeemed = true;
        Wait(0.1f);
        ZombieManager.redeemed = false;
        Assert.All(zs, z => Assert.True(z.isDead));
        Assert.Equal(4, HUDProcessing.i_frags_zombies);
    }

    [Fact]
    public void DeathCountsOnceAndDropsAmmoWhenDue()
    {
        QuietLevel(12);
        ZombieManager z = Spawn(At(0f, -15f)), y = Spawn(At(4f, -15f));
        // A possibility of 1 makes the first kill drop ammo, stamped with the same frame's
        // realtimeSinceStartup.
        GunShootingBase.lutPossibility = 1f;
        Shoot(z, 9, 440);
        Assert.Equal(Time.realtimeSinceStartup, GunShootingBase.lastLutTime);
        // Calling RPC_SetDead on a zombie already dead must not count it again: two kills give
        // exactly two frags.
        z.RPC_SetDead();
        GunShootingBase.lutPossibility = 0.9f;
        // With the possibility at 0.9 just after a drop, the second kill leaves the single AmmoLut
        // in place.
        Shoot(y, 9, 440);
        Assert.Equal(2, HUDProcessing.i_frags_zombies);
        Assert.Equal(2, Pref("frags"));
        Assert.Equal(2, Pref("frags_127"));
        Assert.Single(Object.FindObjectsOfType<Rigidbody>(), r => r.name == "AmmoLut(Clone)");
    }

    [Fact]
    public void LookAndStreamOrder()
    {
        QuietLevel(13);
        ZombieManager a = Spawn(At(0f, -15f)), b = Spawn(At(4f, -15f));
        // The controller in use is one of animVariants.
        Assert.Contains(a.animator.runtimeAnimatorController, a.animVariants);
        a.animator.speed = 0.93f;
        a.animator.SetFloat("Speed", 0.5f);
        a.animator.SetBool("IsAware", true);
        a.animator.SetBool("Sprint", true);
        var write = new PhotonStream(true, null);
        a.OnPhotonSerializeView(write, default(PhotonMessageInfo));
        object[] data = write.ToArray();
        // Stream order: position, rotation, animator speed, Speed, IsAware, Sprint and Attack.
        Assert.Equal(new object[] { a.animator.transform.position, a.animator.transform.rotation, 0.93f, 0.5f, true, true, false }, data);
        b.animator.SetBool("Attack", true);
        // Reading the stream into b overwrites its own values, so its Attack flag goes back to
        // false.
        b.OnPhotonSerializeView(new PhotonStream(false, data), default(PhotonMessageInfo));
        Assert.Equal(0.93f, b.animator.speed);
        Assert.Equal(0.5f, b.animator.GetFloat("Speed"));
        Assert.True(b.animator.GetBool("IsAware") && b.animator.GetBool("Sprint") && !b.animator.GetBool("Attack"));
    }

    [Fact]
    public void FarZombiesFollowSightOrALaterShot()
    {
        QuietLevel(14);
        // sees faces the player 70 m back. away is 10 m to the side and turned away. far is 105 m
        // back.
        ZombieManager sees = Spawn(At(0f, -70f)), away = Spawn(At(10f, -70f), 180f), far = Spawn(At(-10f, -105f));
        Wait(4f);
        // After 4 s only sees heads for the player's position. The other two stand with Speed 0.
        Assert.Equal(PlayerPos, sees.navAgent.destination);
        Assert.Equal(0f, away.animator.GetFloat("Speed"));
        Assert.Equal(0f, far.animator.GetFloat("Speed"));
        Object.Destroy(sees.gameObject);
        // A 0.2 s burst records lastShootPlace. Both remaining zombies set it as their
        // destination, and far starts walking.
        Do("send " + Player + " PrimaryFire True", "wait 0.2", "send " + Player + " PrimaryFire False", "wait 0.6");
        Vector3 shot = ZombiePlayMakerAction.lastShootPlace;
        Assert.Equal(shot, away.navAgent.destination);
        Assert.Equal(shot, far.navAgent.destination);
        Assert.Equal(1f, far.animator.GetFloat("Speed"));
        Object.Destroy(away.gameObject);
        // A shot 6 m along -z from far, stamped now, draws far to it. far stops between 1.2 and 4
        // m short of the spot.
        ZombiePlayMakerAction.lastShootPlace = far.animator.transform.position + 6f * Vector3.back;
        ZombiePlayMakerAction.lastShootTime = Time.realtimeSinceStartup;
        Until(() => far.animator.GetFloat("Speed") == 0f, 5f);
        Assert.InRange((ZombiePlayMakerAction.lastShootPlace - far.animator.transform.position).magnitude, 1.2f, 4f);
    }

    [Fact]
    public void SprintAttackRangeAndFear()
    {
        QuietLevel(15);
        ZombieManager fast = Spawn(At(0f, -20f));
        // Set after spawning. By 4 s the zombie sprints, and its sprint ends when the attack
        // begins.
        fast.isFastZombie = true;
        Wait(4f);
        Assert.True(fast.animator.GetBool("Sprint"));
        Until(() => fast.animator.GetBool("Attack"), 15f);
        Assert.False(fast.animator.GetBool("Sprint"));
        // Warped 2.5 m behind the player, it drops the attack within 0.6 s.
        fast.navAgent.Warp(At(0f, -2.5f));
        Wait(0.6f);
        Assert.False(fast.animator.GetBool("Attack"));
        ZombiePlayMakerAction.isFear = true;
        Wait(2f);
        ZombiePlayMakerAction.isFear = false;
        // During 2 s of fear the destination moves more than 5 m from the player, and the zombie
        // ends more than 3 m away.
        Assert.True((fast.navAgent.destination - PlayerPos).magnitude > 5f);
        Assert.True(Dist(fast) > 3f);
    }

    [Fact]
    public void KickHitsOncePerContactAndSprintBumps()
    {
        QuietLevel(16);
        // The contact point is offset from the RightFoot position and taken before the zombie
        // exists.
        Vector3 touch = GameObject.Find("RightFoot").transform.position + new Vector3(0.12f, -0.1f, 0.15f);
        ZombieManager z = Spawn(At(0f, 1.2f), 180f);
        Wait(0.5f);
        Do("click MeleeButton");
        Wait(0.8f);
        // The melee click costs 1 health, which is expected to leave 99.
        Assert.Equal(99f, z.health);
        z.navAgent.Warp(touch);
        Wait(0.1f);
        z.navAgent.Warp(touch + 3f * Vector3.right);
        Wait(0.1f);
        z.navAgent.Warp(touch);
        Wait(0.1f);
        // Two fresh contacts, separated by a 3 m move away, cost 1 each. Health ends at 97, and
        // the kick does not play HitFrontal.
        Assert.Equal(97f, z.health);
        Assert.False(z.animator.GetCurrentAnimatorStateInfo(0).IsName("HitFrontal"));
        GameObject.Find(Player).GetComponent<ZPlayerInput>().updateButton("Sprint", true);
        Wait(0.1f);
        // Turning the Sprint input on makes the zombie play HitFrontal.
        Assert.True(z.animator.GetCurrentAnimatorStateInfo(0).IsName("HitFrontal"));
    }

    static ZSpawner Spawner(Vector3 at, Action<ZSpawner> set)
    {
        var go = new GameObject("TestSpawner");
        go.transform.position = at;
        ZSpawner s = go.AddComponent<ZSpawner>();
        // Takes the zombie prefabs from the level scene's ZombieNames through Resources.
        s.zombies = Example.LevelScene.ZombieNames.Select(n => ((GameObject)Resources.Load(n)).transform).ToArray();
        s.periodOfSpawn = 0f;
        set(s);
        return s;
    }

    [Fact]
    public void SpawnerReachPaceTypesAndLimits()
    {
        QuietLevel(17);
        // The spawner at 8 m is in reach and the one at 60 m is not. A spawnLimit of 0 still
        // yields four zombies here.
        Spawner(At(0f, 8f), s => s.spawnLimit = 0);
        Spawner(At(60f, 8f), s => s.spawnLimit = 0);
        // A forced total of 10 keeps both spawners idle for 2 s. Resetting it to 0 lets them
        // start.
        ZSpawner.zombiesTotalOnScene = 10;
        Wait(2f);
        Assert.Empty(Zombies());
        ZSpawner.zombiesTotalOnScene = 0;
        var born = new List<ZombieManager>();
        var times = new List<float>();
        for (int i = 0; i < 480; i++)
        {
            foreach (ZombieManager z in Zombies().Except(born)) { born.Add(z); times.Add(Time.time); }
            // Each new zombie is warped 20 m ahead, keeping the spawn point clear for the next
            // one.
            foreach (ZombieManager z in born) z.navAgent.Warp(At(0f, 20f));
            Engine.Step();
        }
        Assert.Equal(4, born.Count);
        // All four come from the near spawner, more than 1 s apart, and no two in a row have the
        // same name.
        Assert.All(born, z => Assert.Equal(At(0f, 8f), z.transform.position));
        for (int i = 1; i < 4; i++)
        {
            Assert.True(times[i] - times[i - 1] > 1f);
            Assert.NotEqual(born[i].name, born[i - 1].name);
        }
    }

    [Fact]
    public void SpawnerOptionsAndMasterOnly()
    {
        QuietLevel(18, "map3", 1);
        var barrier = new GameObject("TestBarrier").AddComponent<ZSpawnerBarrier>();
        barrier.spawnersTotalEmpty = 2;
        // spawnOnce with overrideHealth gives health 50/20/10 and a fast zombie, and the spawner
        // removes itself afterwards.
        ZSpawner once = Spawner(At(0f, 8f), s => { s.spawnOnce = true; s.overrideHealth = true; });
        // The side-scroller spawners each allow one zombie and report to a barrier that waits for
        // two spawners to be empty.
        Action<ZSpawner> side = s => { s.SideScroller = true; s.spawnLimit = 1; s.barrier = barrier; };
        Spawner(At(-8f, 8f), side);
        ZSpawner late = Spawner(At(60f, 8f), side);
        // Produces one AI ZPlayerInput instead of a zombie.
        Spawner(At(0f, -8f), s => s.spawnHumanBot = true);
        Wait(1.5f);
        Assert.Single(Object.FindObjectsOfType<ZPlayerInput>(), i => i.isAI);
        ZombieManager z = Zombies().Single(c => c.transform.position == At(0f, 8f));
        Assert.Equal(new[] { 50f, 20f, 10f }, new[] { z.health_Body, z.health_upBody, z.health_hips });
        Assert.True(z.isFastZombie);
        Assert.True(On(barrier));
        // late, 60 m away, spawns only once alwaysVisible is set. After that, and with z moved
        // away, the barrier switches off.
        late.alwaysVisible = true;
        z.navAgent.Warp(At(0f, 20f));
        Wait(2f);
        Assert.False(On(barrier));
        Assert.True(once == null);
        Assert.Equal(3, Zombies().Length);
        // Outside offline mode this client is not master. The new spawner only logs and adds no
        // zombie.
        PhotonNetwork.offlineMode = false;
        Spawner(PlayerPos, s => s.alwaysVisible = true);
        Wait(1.5f);
        Assert.Contains("Not master, no zombie spawning", Log);
        Assert.Equal(3, Zombies().Length);
    }

    [Fact]
    public void KickedZombieStaysAndDeadOneSinksOnline()
    {
        QuietLevel(19, online: true);
        ZombieManager kicked = Spawn(At(-3f, -20f)), dead = Spawn(At(3f, -20f));
        int count = ZSpawner.zombiesTotalOnScene;
        Wait(1.5f);
        // The kicked zombie goes ragdoll with its animator off and body 11 not kinematic, but
        // stays alive.
        kicked.GetComponentInChildren<RagdollControl_Lite>().kicked = true;
        Shoot(dead, 0, 440);
        Wait(1.6f);
        Assert.False(kicked.animator.enabled || kicked.bodies[11].isKinematic || kicked.isDead);
        // The dead zombie sinks below -0.5 while still present and is removed within 5 s more. The
        // kicked one is never removed.
        Until(() => dead.transform.position.y < -0.5f, 20f);
        Assert.True(dead != null);
        Until(() => dead == null, 5f);
        Assert.True(dead == null);
        Assert.Equal(count - 1, ZSpawner.zombiesTotalOnScene);
        Assert.True(kicked != null);
    }
}
