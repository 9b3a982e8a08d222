// Level jobs through the example's level scene and the spawned player: setup, spawn, input,
// movement and camera, grenades, camera effects.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Drives the level scene and the spawned local player with scripted touches, keys, clicks and
/// messages, then checks level setup, spawning, controls, movement and camera, grenades and camera
/// effects. Touches at x 300 fall on the left pad, which moves the player; touches at x 1620 fall
/// on the right pad, which turns the view and toggles aiming. F steps a single frame. Most tests
/// start through Level, which seeds Random with 1 so random choices repeat between runs.
/// </summary>
public class LevelPlayerTests : GameTest
{
    const string P = "Mult_MainPlayerLocal_S(Clone)";
    /// <summary>
    /// About one frame at 60 frames per second.
    /// </summary>
    const string F = "wait 0.0167";

    /// <summary>
    /// Looked up on every access rather than cached, so it reflects the scene after any reload.
    /// </summary>
    GameObject Player { get { return GameObject.Find(P); } }
    ZPlayerInput In { get { return Player.GetComponent<ZPlayerInput>(); } }
    PlayerMovement Pm { get { return Player.GetComponent<PlayerMovement>(); } }
    Animator Anim { get { return Pm.animatorObj.GetComponent<Animator>(); } }

    void Level(string map = "map1", int sector = 0)
    {
        UnityEngine.Random.InitState(1);
        StartLevel(map, sector);
    }

    /// <summary>
    /// Touches down and up at the same point, with one frame after each, and runs any between
    /// commands while the finger is down. With nothing in between this is a tap; with a move in
    /// between it is a swipe.
    /// </summary>
    void Tap(int id, float x, float y, params string[] between)
    {
        Do("touch " + id + " began " + x + " " + y, F);
        Do(between);
        Do("touch " + id + " ended " + x + " " + y, F);
    }

    [Fact]
    public void LevelSetupTurnsOnTheSectorZoneAndCorrectsTheCamera()
    {
        Level("map1", 1);
        LevelManager level = Find<LevelManager>("LevelManager");
        // Sector 1 of map1 switches on only the second of the three zones.
        Assert.Equal(new[] { false, true, false }, level.zones.Select(z => z.gameObject.activeSelf));
        Assert.Equal(LightShadows.None, level.theSun.shadows);
        Assert.False(Find<Light>("NightLamp").enabled);
        Assert.False(Player.GetComponentInChildren<Light>().enabled);
        // The Water layer culls at 150, and 31 of the 32 layer distances are 300.
        float[] cull = Camera.main.layerCullDistances;
        Assert.Equal(150f, cull[LayerMask.NameToLayer("Water")]);
        Assert.Equal(31, cull.Count(d => d == 300f));
        CameraCorrection corr = Find<CameraCorrection>("CameraCorrection");
        // The correction starts at 24.9 degrees of yaw, swings to 354.7 (30.2 degrees back) within
        // 2 s while isRotate is set, and returns once it is cleared.
        Assert.Equal(24.9f, corr.transform.eulerAngles.y, 1);
        corr.isRotate = true;
        Do("wait 2");
        Assert.Equal(354.7f, corr.transform.eulerAngles.y, 1);
        corr.isRotate = false;
        Do("wait 2");
        Assert.Equal(24.9f, corr.transform.eulerAngles.y, 1);
    }

    [Fact]
    public void ShadowsNightLightsAndNoSectorZone()
    {
        // Real-time shadows enabled in prefs give the sun hard shadows. map3 sector 2 also turns
        // on the lighter, the lamp and the player light, which map1 sector 1 leaves off.
        PlayerPrefs.SetInt("RTShadows", 1);
        Level("map3", 2);
        Assert.Equal(LightShadows.Hard, Find<LevelManager>("LevelManager").theSun.shadows);
        Assert.True(LighterEnable.isEnabled);
        Assert.True(Find<Light>("NightLamp").enabled);
        Assert.True(Player.GetComponentInChildren<Light>().enabled);
        // locationNum -1 loads map1 with no sector. PlayerSpawn is switched off one step after the
        // load so no player spawns, and the level then turns no zone on and the lighter off.
        PlayerPrefs.SetInt("locationNum", -1);
        SceneManager.LoadScene("map1");
        Engine.Step();
        GameObject.Find("PlayerSpawn").SetActive(false);
        Do("wait 0.1");
        Assert.False(LighterEnable.isEnabled);
        Assert.All(Find<LevelManager>("LevelManager").zones, z => Assert.False(z.gameObject.activeSelf));
    }

    [Fact]
    public void PlayerSpawnsAtTheSpawnPointTheMasterPicks()
    {
        Level();
        Assert.Equal("localRoom", PhotonNetwork.room.Name);
        Assert.Contains("Offline Mode, Create room...", Log);
        Assert.Contains("RPC_SpawnCommand: Local Player Joined, mode: offline", Log);
        // The single character after 'RPC_RequestSpawn: ' in the log is taken as the child index
        // of PlayerSpawn.
        int point = int.Parse(Log.Split(new[] { "RPC_RequestSpawn: " }, StringSplitOptions.None)[1].Substring(0, 1));
        PlayerSpawn spawn = Find<PlayerSpawn>("PlayerSpawn");
        Transform sp = spawn.transform.GetChild(point);
        Assert.Equal(sp.position, Player.transform.position);
        // Spawn point markers are hidden, and the player looks along the spawner's forward vector.
        Assert.All(spawn.GetComponentsInChildren<MeshRenderer>(), r => Assert.False(r.enabled));
        Assert.Equal(spawn.fwdVector, Pm.lookForwardVector);
        Assert.Same(spawn, Player.GetComponentInChildren<HUDProcessing>().playerSpawner);
    }

    [Fact]
    public void ForeignSignatureOnlyLogsAndTheRoomClosesAfterAMinute()
    {
        Level();
        // Spawners and zombies are switched off so nothing ends the level during the long wait.
        // The room stays open at 56 s and is closed and hidden by 58 s.
        foreach (var z in UnityEngine.Object.FindObjectsOfType<ZSpawner>()) z.gameObject.SetActive(false);
        foreach (var z in UnityEngine.Object.FindObjectsOfType<ZombieManager>()) z.gameObject.SetActive(false);
        Do("wait 56");
        Assert.True(PhotonNetwork.room.IsOpen);
        Do("wait 2");
        Assert.False(PhotonNetwork.room.IsOpen);
        Assert.False(PhotonNetwork.room.IsVisible);
        PlayerSpawn spawn = Find<PlayerSpawn>("PlayerSpawn");
        PhotonView view = spawn.GetComponent<PhotonView>();
        // A spawn command with a signature other than this device's hash only logs and spawns
        // nothing. The one carrying SystemInfo.deviceUniqueIdentifier.GetHashCode() spawns a
        // second player at the sent position, facing the spawner's current fwdVector.
        view.RPC("RPC_SpawnCommand", PhotonTargets.All, Vector3.one, Quaternion.identity, 12345);
        Assert.Contains("Spawn command, but not my signature", Log);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<PlayerMovement>());
        spawn.fwdVector = Vector3.right;
        view.RPC("RPC_SpawnCommand", PhotonTargets.All, Vector3.one, Quaternion.identity, SystemInfo.deviceUniqueIdentifier.GetHashCode());
        PlayerMovement second = UnityEngine.Object.FindObjectsOfType<PlayerMovement>().Single(p => p != Pm);
        Assert.Equal(Vector3.one, second.transform.position);
        Assert.Equal(Vector3.right, second.lookForwardVector);
    }

    [Fact]
    public void TouchPadsAndButtonsDriveTheControls()
    {
        Level();
        Assert.True(In.isTouch);
        // On the left pad, a drag of +10 x and +30 y reads only the larger axis, as Vertical 0.2;
        // the mirrored drag reads Horizontal 0.2. A drag of -100 x and +150 y reads -1 and 1, and
        // lifting the finger zeroes the axes.
        Do("touch 1 began 300 250", F, "touch 1 moved 310 280", F);
        Assert.Equal(0f, In.GetAxis("Horizontal"));
        Assert.Equal(0.2f, In.GetAxis("Vertical"));
        Do("touch 1 moved 330 240", F);
        Assert.Equal(0.2f, In.GetAxis("Horizontal"));
        Assert.Equal(0f, In.GetAxis("Vertical"));
        Do("touch 1 moved 200 400", F);
        Assert.Equal(-1f, In.GetAxis("Horizontal"));
        Assert.Equal(1f, In.GetAxis("Vertical"));
        Do("touch 1 ended 200 400", F);
        Assert.Equal(0f, In.GetAxis("Horizontal"));
        // On the right pad, a 40 by 20 px drag yields 12.5 and 6.25, which is 0.3125 per pixel on
        // both axes.
        Do("touch 2 began 1620 250", F, "touch 2 moved 1660 270", F);
        Assert.Equal(12.5f, In.GetAxis("Mouse X"));
        Assert.Equal(6.25f, In.GetAxis("Mouse Y"));
        Do("touch 2 ended 1660 270", F);
        // Each tap on the right pad toggles Aim: on, then off.
        Tap(2, 1620, 250);
        Assert.Equal(1f, In.GetAxis("Aim"));
        Tap(2, 1620, 250);
        Assert.Equal(0f, In.GetAxis("Aim"));
        GunShootingBase gun = Player.GetComponentsInChildren<GunShootingBase>().First();
        int ammo = gun.currentAmmo;
        Do("click FireButton", F);
        Assert.Equal(ammo - 1, gun.currentAmmo);
        Do("click MeleeButton", F);
        // Melee plays the Melee animator state. After 0.2 s the grenade button takes the count
        // from 3 to 2.
        Assert.True(Anim.GetCurrentAnimatorStateInfo(0).IsName("Melee"));
        Do("wait 0.2", "click GrenadeButton", F);
        Assert.Equal(2, Pm.grenadeCount);
    }

    [Fact]
    public void SwipeDownSwitchesWeaponAndDoubleTapsSwitchTheFireRate()
    {
        Level();
        // A 50 px downward swipe on the left pad presses Weapon. The same swipe held for a second
        // before lifting leaves Weapon off and semiAutoRate at 0.3.
        Tap(1, 300, 250, "touch 1 moved 300 200", F);
        Assert.True(In.GetButton("Weapon"));
        Do("wait 1");
        Tap(1, 300, 250, "touch 1 moved 300 200", "wait 1");
        Assert.False(In.GetButton("Weapon"));
        Assert.Equal(0.3f, In.semiAutoRate);
        Do("wait 1");
        // Two quick taps switch semiAutoRate from 0.3 to 0.7, and a third quick tap is expected to
        // switch it back. After a 0.6 s pause, a lone tap changes nothing.
        Tap(1, 300, 250);
        Tap(1, 300, 250);
        Assert.Equal(0.7f, In.semiAutoRate);
        Tap(1, 300, 250);
        Assert.Equal(0.3f, In.semiAutoRate);
        Do("wait 0.6");
        Tap(1, 300, 250);
        Assert.Equal(0.3f, In.semiAutoRate);
    }

    [Fact]
    public void KeysWithoutTouchAndControlsFromTheNetwork()
    {
        Level();
        // With isTouch off, the input reads keys and axes directly. Once it is back on, the values
        // sent by RPC_updateControls are expected to press Weapon and Fire1 and leave Fire3 up.
        In.isTouch = false;
        Do("key Fire3 down", "axis Mouse X 0.5", F);
        Assert.True(In.GetButton("Fire3"));
        Assert.Equal(0.5f, In.GetAxis("Mouse X"));
        Do("key Fire3 up", "axis Mouse X 0", F);
        In.isTouch = true;
        Player.GetComponent<PhotonView>().RPC("RPC_updateControls", PhotonTargets.All, true, false, true, false, false);
        Assert.True(In.GetButton("Weapon"));
        Assert.True(In.GetButton("Fire1"));
        Assert.False(In.GetButton("Fire3"));
    }

    [Fact]
    public void MovementSetsTheAnimatorAndTheSideCameraFollowsAndAims()
    {
        // Skin 7 gives the first body renderer the body_S2 material.
        PlayerPrefs.SetInt("playerSkin", 7);
        Level();
        Assert.Equal("body_S2", Pm.SkinGroup1[0].material.name);
        // A drag of +100 x and -100 y saturates the animator axes at 1 and -1, with magnitude 1
        // and input angle 135 degrees. Over one second the body moves 1.4 to 1.6 units in x and
        // keeps its height.
        Do("touch 1 began 300 250", F, "touch 1 moved 400 150", F);
        Assert.Equal(1f, Anim.GetFloat("Horizontal"));
        Assert.Equal(-1f, Anim.GetFloat("Vertical"));
        Assert.Equal(1f, Anim.GetFloat("InputMagnitude"));
        Assert.Equal(135f, Anim.GetFloat("InputAngle"), 1);
        Vector3 from = Pm.animatorObj.position;
        Do("wait 1");
        Assert.InRange(Pm.animatorObj.position.x - from.x, 1.4f, 1.6f);
        Assert.Equal(from.y, Pm.animatorObj.position.y);
        Do("touch 1 ended 400 150", F);
        Assert.Equal(0f, Anim.GetFloat("InputMagnitude"));
        // Moving the body to (5, 0, 0) puts the side camera at (6.5, 2.4, -7) in the next frame.
        // That is an offset of (1.5, 2.4, -7), the same one checked at the end of the airstrike
        // test.
        Pm.animatorObj.position = new Vector3(5f, 0f, 0f);
        Do(F);
        Assert.Equal(new Vector3(6.5f, 2.4f, -7f), Camera.main.transform.position);
        GunShootingBase gun = Player.GetComponentsInChildren<GunShootingBase>().First();
        ZombieManager zombie = UnityEngine.Object.FindObjectsOfType<ZombieManager>().First();
        Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0));
        // A zombie placed 15 units along the screen-centre ray and lowered by 1.2 is shot at
        // within half a second, with no fire input.
        zombie.transform.position = ray.GetPoint(15f) - 1.2f * Vector3.up;
        Do("wait 0.5");
        Assert.True(gun.currentAmmo < gun.ammoInCartidge);
        // PageUp switches the camera type, which is logged as tps.
        Do("key PageUp down", F, "key PageUp up", F);
        Assert.Contains("Cam type: tps", Log);
    }

    [Fact]
    public void SprintAimFallAndSavedSensitivity()
    {
        Level();
        In.isTouch = false;
        // Sprint forbids shooting only while moving forward; with Vertical at 0, shooting stays
        // allowed.
        Do("key Sprint down", F);
        Assert.False(GunShootingBase.forbidShoot);
        Do("key Sprint up", F, "axis Vertical 1", "key Sprint down", F);
        Assert.True(GunShootingBase.forbidShoot);
        Do("key Sprint up", "axis Vertical 0", F);
        Assert.False(GunShootingBase.forbidShoot);
        In.isTouch = true;
        // Two taps in a row on the right pad lead, a second later, to aiming effects: a vignette
        // above 0.15 intensity and a field of view under 44.
        Tap(2, 1620, 250);
        Tap(2, 1620, 250);
        Do("wait 1");
        var vignette = Camera.main.GetComponent<PostProcessingBehaviour>().profile.vignette;
        Assert.True(vignette.enabled);
        Assert.True(vignette.settings.intensity > 0.15f);
        Assert.True(Camera.main.fieldOfView < 44f);
        Assert.False(Anim.GetBool("IsFalling"));
        // Lifting the body 5 units sets IsFalling and logs falling within one frame.
        Pm.animatorObj.position = new Vector3(0f, 5f, 0f);
        Do(F);
        Assert.True(Anim.GetBool("IsFalling"));
        Assert.Contains("falling", Log);
        // The settings messages save SensX as 3 and InvertY as 1. With rotations zeroed, a 16 by
        // 16 px drag then turns the view 15 in rotationX and 10 in rotationY.
        Do("send " + P + " SensitivityXChanged 3", "send " + P + " InvertYChanged True");
        Assert.Equal(3f, PlayerPrefs.GetFloat("SensX"));
        Assert.Equal(1f, PlayerPrefs.GetFloat("InvertY"));
        Pm.rotationX = Pm.rotationY = 0;
        Do("touch 2 began 1620 250", F, "touch 2 moved 1636 266", F, "touch 2 ended 1636 266", F);
        Assert.Equal(15f, Pm.rotationX, 3);
        Assert.Equal(10f, Pm.rotationY, 3);
    }

    [Fact]
    public void GrenadeIsThrownAndBlastsTheZombiesAroundAfterFourSeconds()
    {
        Level();
        // One throw leaves 2 grenades and the HUD text follows. The grenade's velocity has a
        // positive component toward the aim target.
        Do("click GrenadeButton", "wait 1");
        Assert.Equal(2, Pm.grenadeCount);
        Assert.Equal("2", Find<Text>("GrenadesText").text);
        GrenadeExplosion g = UnityEngine.Object.FindObjectOfType<GrenadeExplosion>();
        Vector3 aim = Pm.aimTarget.position - Pm.grenadeSpawnPoint.position;
        Assert.True(Vector3.Dot(g.GetComponent<Rigidbody>().velocity, aim) > 0f);
        ZombieManager[] zombies = UnityEngine.Object.FindObjectsOfType<ZombieManager>();
        // Four seconds after the throw the grenade is still visible and no zombie is dead. By five
        // seconds it has blown, its renderer is hidden, and every zombie within 9 units of it is
        // dead.
        Do("wait 3");
        Assert.True(g.GetComponent<Renderer>().enabled);
        Assert.DoesNotContain(zombies, z => z.isDead);
        Do("wait 1");
        Assert.False(g.GetComponent<Renderer>().enabled);
        Assert.Contains(zombies, z => z.isDead);
        Assert.All(zombies.Where(z => (z.transform.position - g.transform.position).magnitude < 9f), z => Assert.True(z.isDead));
    }

    [Fact]
    public void NoGrenadesLeftThrowsNothingAndABlastHurtsThePlayerOnce()
    {
        Level();
        // With a count of 0, pressing the button spawns no grenade.
        Pm.grenadeCount = 0;
        Do("click GrenadeButton", "wait 1");
        Assert.Null(UnityEngine.Object.FindObjectOfType<GrenadeExplosion>());
        AttackHandler attack = Player.GetComponent<AttackHandler>();
        HUDProcessing hud = Player.GetComponentInChildren<HUDProcessing>();
        Vector3 near = Pm.animatorObj.position + 2f * Vector3.forward;
        // Two blasts hit the same point 2 units in front of the player. The first lowers health
        // below 100; the second leaves it unchanged.
        Player.SendMessage("GrenadeExplosion", near);
        float hurt = hud.f_health;
        Assert.True(hurt < 100f);
        Player.SendMessage("GrenadeExplosion", near);
        Assert.Equal(hurt, hud.f_health);
    }

    [Fact]
    public void AirstrikeScattersContactBombletsAndSweepsTheCamera()
    {
        // allPerks makes the airstrike available. Five seconds into the level it is bought from
        // the perks menu and starts a camera effect.
        PlayerPrefs.SetInt("allPerks", 1);
        Level();
        Do("wait 5", "click PerksButton", "wait 0.5", "click AirstrikeButton", "wait 0.5");
        Assert.True(Pm.sfxInProgress);
        Transform cam = Camera.main.transform;
        Do("wait 1.5");
        // 1.5 s later the camera looks within 15 degrees of redeemerPos, and six bomblets exist,
        // each with its own ignitor delay between 0 and 1 s.
        Assert.True(Vector3.Angle(cam.forward, PerksProcessor.redeemerPos - cam.position) < 15f);
        GrenadeExplosion[] bombs = UnityEngine.Object.FindObjectsOfType<GrenadeExplosion>();
        Assert.Equal(6, bombs.Length);
        Assert.All(bombs, b => Assert.InRange(b.ignitorDelay, 0f, 1f));
        Assert.Equal(6, bombs.Select(b => b.ignitorDelay).Distinct().Count());
        Assert.All(bombs, b => Assert.True(b.GetComponent<Renderer>().enabled));
        // All six have burst within 2 s, spread over more than 6 units in x. Three seconds later
        // the effect is over and the camera is back at the side offset.
        Do("wait 2");
        Assert.All(bombs, b => Assert.False(b.GetComponent<Renderer>().enabled));
        Assert.True(bombs.Max(b => b.transform.position.x) - bombs.Min(b => b.transform.position.x) > 6f);
        Do("wait 3");
        Assert.False(Pm.sfxInProgress);
        Assert.Equal(Pm.animatorObj.position + new Vector3(1.5f, 2.4f, -7f), cam.position);
    }

    [Fact]
    public void CutsceneAndGodCamera()
    {
        // Sector 2 reaches the cutscene animator as its location parameter, and F5 starts the
        // Cutscene state.
        Level("map1", 2);
        Transform cam = Camera.main.transform;
        Animator cut = cam.GetComponent<Animator>();
        Assert.False(cut.enabled);
        Do("key F5 down", F, "key F5 up");
        Assert.True(cut.enabled);
        Assert.True(cut.GetCurrentAnimatorStateInfo(0).IsName("Cutscene"));
        Assert.Equal(2f, cut.GetFloat("location"));
        // sfxTrig stays set while the cutscene animator runs. The animator stops within 1.1 s, and
        // sfxTrig is cleared within two frames after that.
        CameraSFXProcessor.sfxTrig = true;
        Do("wait 0.5");
        Assert.True(CameraSFXProcessor.sfxTrig);
        Do("wait 0.6");
        Assert.False(cut.enabled);
        Do(F, F);
        Assert.False(CameraSFXProcessor.sfxTrig);
        // F9 toggles a god camera that moves more than 8 units away and looks at cameraHolder; a
        // second F9 restores the exact side position.
        Do("wait 8");
        Assert.False(Pm.sfxInProgress);
        Vector3 side = cam.position;
        Do("key F9 down", F, "key F9 up", "wait 2");
        Assert.True(Pm.sfxInProgress);
        Assert.True((cam.position - side).magnitude > 8f);
        Assert.True(Vector3.Angle(cam.forward, Pm.cameraHolder.position - cam.position) < 1f);
        Do("key F9 down", F, "key F9 up", F);
        Assert.False(Pm.sfxInProgress);
        Assert.Equal(side, cam.position);
    }
}
