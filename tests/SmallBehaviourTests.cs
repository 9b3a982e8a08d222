// The small behaviours of the level scene, its camera, the zombies and the player (job 37).
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test loads a level and watches one small scene behaviour over simulated time, measured in
/// seconds of waits and key events.
/// </summary>
public class SmallBehaviourTests : GameTest
{
    // Starts sector map1_0 and stops on the frame the level scene has loaded, before its first Start.
    void LoadLevel()
    {
        // Marking the tutorial passed makes map1 load instead of the tutorial map.
        PlayerPrefs.SetInt("tutorPassed", 1);
        StartMenu();
        Do("send MainMenu OpenLevelsContainer False", "send map1 StartLocation 0");
        // Stepping stops as soon as FireLight exists or after 300 frames. If it never appears,
        // later Find calls return null.
        for (int i = 0; i < 300 && GameObject.Find("FireLight") == null; i++) Engine.Step();
    }

    static bool Exists(string name) { return GameObject.Find(name) != null; }

    /// <summary>
    /// Accepts only angles within 0.01 of an integer, so 37.004 passes and 37.5 fails.
    /// </summary>
    static void AssertWholeDegrees(float angle) { Assert.True(Mathf.Abs(angle - Mathf.Round(angle)) < 0.01f, "angle " + angle); }

    [Fact]
    public void FireLightJittersNearItsStartAndBorderCreepsForwardUntilItsTravel()
    {
        // The fixed seed makes the fire light's random jitter repeatable from run to run.
        Random.InitState(1);
        LoadLevel();
        Transform fire = GameObject.Find("FireLight").transform, border = GameObject.Find("MapBorder").transform;
        Vector3 fireStart = fire.position, borderStart = border.position;
        Do("wait 2");
        float off = Vector3.Distance(fireStart, fire.position);
        Assert.True(off > 0f && off <= 0.1f, "fire light off by " + off);
        Assert.Equal(0f, border.position.x, 4);
        // The border creeps forward 0.1 per second from z = 40, so after 2 s it is at 40 - 0.2 =
        // 39.8.
        Assert.Equal(40f - 0.1f * 2f, border.position.z, 3);
        // With travelAmount set to 0.5, the border stops after covering 0.5 from its start. The
        // range allows one 60th-of-a-second step of overshoot, and a further second of waiting
        // leaves z unchanged.
        border.GetComponent<MapBorderMove>().travelAmount = 0.5f;
        Do("wait 4");
        float z = border.position.z;
        Assert.InRange(borderStart.z - z, 0.5f, 0.5f + 0.1f / 60f);
        Do("wait 1");
        Assert.Equal(z, border.position.z);
    }

    [Fact]
    public void CameraCutsceneSwitchesItsAnimatorOffAtItsEnd()
    {
        LoadLevel();
        Animator cut = Camera.main.GetComponent<Animator>();
        // F5 is pressed at 1 s and released at 1.1 s. The animator is still enabled 0.8 s after
        // the release and off 0.15 s later, so the cutscene ends in that window.
        Do("wait 1", "key F5 down", "wait 0.1", "key F5 up");
        Assert.True(cut.enabled);
        Do("wait 0.8");
        Assert.True(cut.enabled);
        Do("wait 0.15");
        Assert.False(cut.enabled);
    }

    [Fact]
    public void LoaderSpawnsEveryHalfSecondAndSplatGoesAfterTwo()
    {
        LoadLevel();
        // The crate appears before 0.45 s, and the barrel between 0.45 s and 0.55 s. The blood
        // splat still exists at 1.95 s and is gone by 2.05 s.
        Do("wait 0.45");
        Assert.True(Exists("Crate(Clone)"));
        Assert.False(Exists("Barrel(Clone)"));
        Do("wait 0.1");
        Assert.True(Exists("Barrel(Clone)"));
        Do("wait 1.4");
        Assert.True(Exists("BloodSplat"));
        Do("wait 0.1");
        Assert.False(Exists("BloodSplat"));
    }

    [Fact]
    public void RotatorTurnsWholeDegreesOnItsAxisWhenEnabledAndEachPeriod()
    {
        // Seed 3 makes the three random headings repeatable. Each one stays fixed for 0.9 s and
        // changes within the next 0.1 s, and only the y axis turns.
        Random.InitState(3);
        LoadLevel();
        Transform rotator = GameObject.Find("RandomRotator").transform;
        var seen = new System.Collections.Generic.List<float>();
        for (int i = 0; i < 3; i++)
        {
            Vector3 e = rotator.eulerAngles;
            Assert.Equal(0f, Mathf.DeltaAngle(0f, e.x), 2);
            Assert.Equal(0f, Mathf.DeltaAngle(0f, e.z), 2);
            AssertWholeDegrees(e.y);
            seen.Add(e.y);
            Do("wait 0.9");
            Assert.Equal(seen[i], rotator.eulerAngles.y);
            Do("wait 0.1");
        }
        Assert.Equal(3, seen.Distinct().Count());
        float y = rotator.eulerAngles.y;
        // Toggling the object off and on picks a new whole-degree heading at once, without waiting
        // for the period.
        rotator.gameObject.SetActive(false);
        rotator.gameObject.SetActive(true);
        Assert.NotEqual(y, rotator.eulerAngles.y);
        AssertWholeDegrees(rotator.eulerAngles.y);
    }

    [Fact]
    public void F8TogglesTheEffectsAndLampsTakeTheSharedSwitchWhenEnabled()
    {
        StartLevel();
        Transform effects = Find<NoticeSounds>("Main Camera").effects;
        // Each press-and-release of F8 flips the effects object, so two presses restore it.
        Do("key F8 down", "wait 0.1", "key F8 up", "wait 0.1");
        Assert.False(effects.gameObject.activeSelf);
        Do("key F8 down", "wait 0.1", "key F8 up");
        Assert.True(effects.gameObject.activeSelf);

        Light lamp = Find<Light>("NightLamp");
        Assert.False(lamp.enabled);
        Assert.Equal(100f, lamp.range);
        Assert.Equal(0f, lamp.bounceIntensity);
        // The lamp reads the shared static switch when it is enabled, so the new value takes
        // effect only after the object is reactivated.
        LighterEnable.isEnabled = true;
        lamp.gameObject.SetActive(false);
        Assert.False(lamp.enabled);
        lamp.gameObject.SetActive(true);
        Assert.True(lamp.enabled);
    }

    [Fact]
    public void ZombieSkinsCountInAndOutOfViewAndLeavingTheBumpClearsHitFlag()
    {
        // The viewport counter is static and outlives earlier tests, so it is zeroed before the
        // level counts its zombies.
        ZSpawner.zombiesTotalInViewport = 0;
        StartLevel();
        ZVisibilityDetect[] skins = Object.FindObjectsOfType<ZVisibilityDetect>();
        System.Func<int> visible = () => skins.Count(s => s.GetComponent<Renderer>().isVisible);
        ZVisibilityDetect seen = skins.First(s => s.GetComponent<Renderer>().isVisible);
        Assert.Equal(visible(), ZSpawner.zombiesTotalInViewport);
        Transform zombie = seen.transform.root;
        // Moving the zombie root 300 units back takes its skin out of view. After one short wait
        // the counter has dropped to match and the leave message has been logged. Moving it back
        // restores both.
        zombie.position += 300f * Vector3.back;
        Do("wait 0.02");
        Assert.False(seen.GetComponent<Renderer>().isVisible);
        Assert.Equal(visible(), ZSpawner.zombiesTotalInViewport);
        Assert.Contains("Zombies visible: (--)", Log);
        zombie.position -= 300f * Vector3.back;
        Do("wait 0.02");
        Assert.True(seen.GetComponent<Renderer>().isVisible);
        Assert.Equal(visible(), ZSpawner.zombiesTotalInViewport);

        var zm = zombie.GetComponent<ZombieManager>();
        // The trigger is set while the animator is forced into HitFrontal. RPC_SetAnimVariant(0)
        // must then clear hitFlag.
        zm.animator.SetTrigger("hitFlag");
        zm.animator.CrossFade("HitFrontal", 0f);
        Assert.True(zm.animator.GetBool("hitFlag"));
        zm.RPC_SetAnimVariant(0);
        Assert.False(zm.animator.GetBool("hitFlag"));
    }

    [Fact]
    public void PlayerModelHandsIkToMovementAndRedeemerRocketLogsItsHits()
    {
        // allPerks makes the perks menu and the Redeemer button available in the level.
        PlayerPrefs.SetInt("allPerks", 1);
        StartLevel();
        var pm = Object.FindObjectOfType<PlayerMovement>();
        Animator anim = pm.animatorObj.GetComponent<Animator>();
        Assert.NotNull(pm.LHandIK_Weapon);
        Assert.True(anim.GetIKPositionWeight(AvatarIKGoal.LeftHand) > 0.5f);
        // The left hand's IK goal sits on the weapon's LHandIK point with a weight above 0.5.
        Assert.Equal(pm.LHandIK_Weapon.position, anim.GetIKPosition(AvatarIKGoal.LeftHand));

        Do("wait 3", "click PerksButton", "wait 0.5", "click RedeemerButton");
        Assert.True(Exists("RedeemerRocket(Clone)"));
        // The rocket logs no collision on the frame it is launched, and it has logged one within
        // half a second.
        Assert.DoesNotContain("redeemer coll", Log);
        Do("wait 0.5");
        Assert.Contains("redeemer coll", Log);
    }
}
