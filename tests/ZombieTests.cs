// Zombie jobs in a level of the start: damage and death, AI, attacks and kicks, spawners,
// ragdoll and removal, radar.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ZombieTests : GameTest
{
    const string Player = "Mult_MainPlayerLocal_S(Clone)";

    void Wait(float s) { Do("wait " + s.ToString(CultureInfo.InvariantCulture)); }

    void Until(Func<bool> done, float max)
    {
        for (float t = 0f; t < max && !done(); t += 0.1f) Wait(0.1f);
    }

    static ZombieManager[] Zombies() { return UnityEngine.Object.FindObjectsOfType<ZombieManager>(); }

    static Vector3 PlayerPos { get { return GameObject.Find(Player).transform.position; } }

    static ZombieManager Spawn(Vector3 p, float yaw = 0f)
    {
        return PhotonNetwork.Instantiate("ZMan_mult_mob", p, Quaternion.Euler(0f, yaw, 0f), 0).GetComponent<ZombieManager>();
    }

    static void Put(ZombieManager z, Vector3 p, float yaw)
    {
        z.navAgent.Warp(p);
        z.animator.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        z.GetComponent<ZombiePlayMakerAction>().navCompass.rotation = z.animator.transform.rotation;
    }

    // A shot at the part from 5 units along -z, as ImpactHandler passes it on.
    static void Shoot(ZombieManager z, int part, int weapon)
    {
        Vector3 p = z.bodies[part].position;
        z.BulletImpact(p + 5f * Vector3.back, p, z.bodies[part].gameObject, weapon, Vector3.back);
    }

    // A level without the scene's spawners, so the test's own zombies are all there is.
    void QuietLevel(int seed, string map = "map1", int sector = 0)
    {
        UnityEngine.Random.InitState(seed);
        StartLevel(map, sector, 1.2f);
        for (int i = 0; i < 3; i++) UnityEngine.Object.Destroy(GameObject.Find("ZSpawner" + i));
        Wait(0.1f);
        Assert.Empty(Zombies());
        Assert.NotNull(GameObject.Find(Player));
    }

    // ---------------------------------------------------------------- one test per job

    [Fact]
    public void ShotZombiesDieAndCountAsFrags()
    {
        UnityEngine.Random.InitState(5);
        StartLevel();
        Do("send " + Player + " PrimaryFire True");
        Until(() => HUDProcessing.i_frags_zombies > 0, 20f);
        Do("send " + Player + " PrimaryFire False", "wait 0.1");
        int frags = HUDProcessing.i_frags_zombies;
        Assert.True(frags > 0);
        Assert.Equal(frags, Zombies().Count(z => z.isDead));
        Assert.Equal(frags, PlayerPrefs.GetInt("frags"));
        Assert.Equal(frags, PlayerPrefs.GetInt("frags_pistols"));
        Assert.Equal(frags.ToString(), Find<Text>("FragsText").text);
    }

    [Fact]
    public void ZombieWakesWalksToThePlayerAndAttacksInReach()
    {
        QuietLevel(1);
        ZombieManager z = Spawn(PlayerPos + new Vector3(0f, 0f, 10f), 180f);
        Wait(0.9f);
        Assert.False(z.navAgent.enabled);
        Wait(0.2f);
        Assert.True(z.navAgent.enabled);
        Wait(3f);
        Assert.Equal(PlayerPos, z.navAgent.destination);
        Assert.Equal(1f, z.animator.GetFloat("Speed"));
        Until(() => z.animator.GetBool("Attack"), 10f);
        Assert.InRange((z.animator.transform.position - PlayerPos).magnitude, 1f, 1.7f);
    }

    [Fact]
    public void AttackingZombieHurtsThePlayer()
    {
        QuietLevel(2);
        Spawn(PlayerPos + new Vector3(0f, 0f, 1.6f), 180f);
        var stray = new GameObject("Stray", typeof(BoxCollider));
        stray.layer = LayerMask.NameToLayer("Player");
        stray.transform.position = PlayerPos + new Vector3(0f, 1.6f, 0.5f);
        stray.GetComponent<BoxCollider>().size = new Vector3(1f, 0.5f, 0.1f);
        Wait(4.5f);
        Assert.Equal(50f, GameObject.Find(Player).GetComponentInChildren<HUDProcessing>().f_health);
        Assert.DoesNotContain("Exception", Log);
    }

    [Fact]
    public void SpawnersFillTheSectorAndTheSpentSideSpawnerDropsTheBarrier()
    {
        UnityEngine.Random.InitState(3);
        StartLevel();
        ZombieManager[] first = Zombies();
        Assert.Equal(3, first.Length);
        Assert.Equal(3, ZSpawner.zombiesTotalOnScene);
        Assert.Equal(6, ZSpawner.zombiesGoal);
        foreach (ZombieManager z in first)
        {
            Vector3 toCam = Camera.main.transform.position - z.transform.position;
            Assert.Equal(Quaternion.LookRotation(new Vector3(toCam.x, 0f, toCam.z)).eulerAngles.y, z.transform.eulerAngles.y, 1);
        }
        Assert.True(GameObject.Find("barrier") != null);
        Until(() => Zombies().Length == 6, 10f);
        Assert.Null(GameObject.Find("barrier"));
        Assert.Equal(6, ZSpawner.zombiesTotalOnScene);
        for (int i = 0; i < 3; i++)
        {
            Vector3 at = GameObject.Find("ZSpawner" + i).transform.position;
            var own = Zombies().Where(z => z.transform.position == at).Select(z => z.name).ToArray();
            Assert.Equal(2, own.Length);
            Assert.NotEqual(own[0], own[1]);
        }
    }

    [Fact]
    public void DeadZombieTurnsRagdollAndIsRemovedOnceOutOfSight()
    {
        QuietLevel(4);
        ZombieManager z = Spawn(PlayerPos + new Vector3(0f, 0f, -20f));
        int count = ZSpawner.zombiesTotalOnScene;
        Wait(1.5f);
        Shoot(z, 0, 440);
        Wait(1.6f);
        Assert.True(z.isDead);
        Assert.False(z.animator.enabled);
        Assert.False(z.navAgent.enabled);
        Assert.True(z.navAgent.isStopped);
        Assert.All(z.bodies, b => Assert.False(b.isKinematic));
        Until(() => z == null, 15f);
        Assert.True(z == null);
        Assert.Equal(count - 1, ZSpawner.zombiesTotalOnScene);
    }

    [Fact]
    public void RadarMarkerRisesAtTheBearingOfZombiesUntilTheyDie()
    {
        QuietLevel(6);
        Transform cam = Camera.main.transform;
        Vector3 fwd = Vector3.ProjectOnPlane(cam.forward, Vector3.up).normalized;
        ZombieManager z = Spawn(Vector3.ProjectOnPlane(cam.position, Vector3.up) + Quaternion.Euler(0f, 90f, 0f) * fwd * 12f);
        var radar = Find<radarProcessing>("Radar");
        float[] bearing = Sweep(radar);
        Assert.True(bearing.Where((y, a) => Math.Abs(a - 90) <= 12).Max() > 88f);
        Assert.All(bearing.Where((y, a) => Math.Abs(a - 90) > 20 && !float.IsNaN(y)), y => Assert.Equal(85f, y));
        var screen = Find<Image>("RadarScreen");
        Assert.Contains(screen.sprite, screen.GetComponent<radarAnim>().sprites);
        Sprite before = screen.sprite;
        float turn = screen.transform.localEulerAngles.z;
        Wait(0.06f);
        Assert.NotSame(before, screen.sprite);
        Assert.Equal((turn + 8f) % 360f, screen.transform.localEulerAngles.z, 1);
        Shoot(z, 0, 440);
        Wait(2f);
        Assert.All(Sweep(radar).Where(y => !float.IsNaN(y)), y => Assert.Equal(85f, y));
    }

    // One turn of the dial, frame by frame, giving the radar's thread time to weigh each bearing:
    // the marker height by the bearing (degrees clockwise from the camera's forward) it was weighed at.
    float[] Sweep(radarProcessing radar)
    {
        float[] heights = Enumerable.Repeat(float.NaN, 360).ToArray();
        for (int i = 0; i < 91; i++)
        {
            float dial = radar.radar.localEulerAngles.z;
            System.Threading.Thread.Sleep(4);
            Engine.Step();
            Assert.Equal((dial - 4f + 360f) % 360f, radar.radar.localEulerAngles.z, 1);
            heights[(int)Math.Round(360f - dial) % 360] = radar.marker.localPosition.y;
        }
        return heights;
    }
}
