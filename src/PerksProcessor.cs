/*
 * Runs a charge-and-spend ability system for one networked player. A coroutine fills a UI circle
 * to 100 percent and marks a single shared charge as armed. Each Initiate method spends that
 * charge, hides its own button, restarts charging, runs its effect locally and sends an RPC so
 * other clients run the same effect. ChangeState opens or closes the panel, blocks shooting and
 * eases Time.timeScale down or up in real-time steps. The timed effects set static flags on other
 * classes for about 20 seconds while pulsing a material's emission colour, and the redeemer and
 * airstrike spawn prefabs after a 1.5 second delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class PerksProcessor : MonoBehaviour {
    public Transform aimObject, player, airStrikePrefab, redeemerRocketPrefab, redeemerExplosionPrefab;
    public AudioClip redeemerSound;
    /// <summary>
    /// Static, so every instance writes the same position; airstrike and redemption set it to the
    /// strike point just before raising CameraSFXProcessor.sfxTrig.
    /// </summary>
    public static Vector3 redeemerPos;
    public Transform perksPanel, perkReady;
    public Renderer ggRenderer;
    public AudioClip redeemerPre, undeadClip, fearClip, allAmmoClip, fireAmmoClip;
    
    private AudioSource sfxSource;
    private ZPlayerInput zInput;
    private PhotonView m_PhotonView;
    public UICircle perkCircle;
    public Button[] perkButtons;
    public MeshRenderer crosshair;
    /// <summary>
    /// True only between PerkCharger finishing and an Initiate method spending it; every Initiate
    /// returns early while false, so one full charge buys exactly one perk.
    /// </summary>
    private bool perkArmed;
    private Coroutine timeRoutine;

    void Start() {
        zInput = transform.root.GetComponentInChildren<ZPlayerInput>();
        m_PhotonView = GetComponent<PhotonView>();
        // These static flags outlive this object, so Start clears them in case a previous instance
        // was destroyed while an effect coroutine was still running.
        ZombiePlayMakerAction.isFear = false;
        ZombieManager.fireBullets = false;
        ZombieManager.redeemed = false;
        AttackHandler.undead = false;
        ImpactHandler.fireBullets = false;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        // Changes to sharedMaterial reach every renderer using that material, so the emission glow
        // is reset to black before any effect starts.
        ggRenderer.sharedMaterial.SetColor("_EmissionColor", Color.black);
        // The AudioSource is added at runtime; a spatialBlend of 0 makes it play as flat 2D sound
        // for perk cues.
        sfxSource = transform.gameObject.AddComponent<AudioSource>();
        sfxSource.spatialBlend = 0.0f;
        sfxSource.loop = false;
        sfxSource.playOnAwake = false;
        var perks_set = "";
        // The chosen entry must be a semicolon-separated string with at least six integers. The
        // key is built from location name and number, so name "x" with number 2 looks up "x_2".
        if (PlayerPrefs.GetInt("allPerks",0) == 1) {
            perks_set = Constants.perksAvail["all_perks"];
       } else {
            perks_set = Constants.perksAvail[PlayerPrefs.GetString("locationName","null")+"_"+PlayerPrefs.GetInt("locationNum",0)];
        }
        var singlePerks = perks_set.Split(';');
        // Index order matches the Initiate methods: 0 redeemer, 1 all ammo, 2 fear, 3 airstrike, 4
        // fire bullets, 5 undead. For example, "1;0;1;1;0;1" shows buttons 0, 2, 3 and 5.
        for (int i = 0; i < 6; ++i) {
            if (int.Parse(singlePerks[i]) > 0)
                perkButtons[i].transform.gameObject.SetActive(true);
            else
                perkButtons[i].transform.gameObject.SetActive(false);
        }
        perkReady.gameObject.SetActive(false);
        perkCircle.fillPercent = 0;
        perkCircle.GetComponentInChildren<Text>().text = "0%";
        perkArmed = false;
        StartCoroutine(PerkCharger());
    }

    /// <summary>
    /// Adds 2 percent every 0.1 seconds of scaled time, so 50 steps take 5 seconds at normal speed
    /// but far longer while the panel holds timeScale at 0.05. The label reads "2%" through "100%"
    /// and is then replaced by READY.
    /// </summary>
    IEnumerator PerkCharger() {
        perkArmed = false;
        var increment = 2;
        perkCircle.fillPercent = 0;
        perkReady.gameObject.SetActive(false);
        while (perkCircle.fillPercent < 100) {
            perkCircle.fillPercent += increment;
            perkCircle.GetComponentInChildren<Text>().text = string.Empty + perkCircle.fillPercent + "%";
            yield return new WaitForSeconds(0.1f);
        }
        perkCircle.fillPercent = 100;
        perkCircle.GetComponentInChildren<Text>().text = "READY";
        perkArmed = true;
        perkReady.gameObject.SetActive(true);
    }

    IEnumerator PerkReadyBlinker() {
        perkReady.gameObject.SetActive(true);
        while (perkArmed) {
            yield return new WaitForSeconds(0.6f);
        }
        perkReady.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // Only the owning client reacts to input; remote copies learn of perks through the RPCs.
        if (zInput.GetButtonDown("Perks")) {
            if (m_PhotonView.isMine)
            ChangeState();
        }
    }

    public void PerkButtonPress() {
        if (m_PhotonView.isMine)
        ChangeState();
    }

    /// <summary>
    /// True while the perk panel is open.
    /// </summary>
    bool state;
    /// <summary>
    /// Opening starts from timeScale 1 and eases down, while closing starts from 0.05 and eases up.
    /// Any running easing routine is stopped first so two loops never fight over timeScale.
    /// </summary>
    void ChangeState() {
        state = !state;
        GunShootingBase.forbidShoot = state;
        if (state) {
            crosshair.enabled = false;
            Time.timeScale = 1f;
            if (timeRoutine != null) StopCoroutine(timeRoutine);
            timeRoutine = StartCoroutine(StopTime());
        }
        else {
            crosshair.enabled = true;
            Time.timeScale = 0.05f;
            if (timeRoutine != null) StopCoroutine(timeRoutine);
            timeRoutine = StartCoroutine(StartTime());
        }
    }

    /// <summary>
    /// Uses real-time waits because scaled waits would stretch out as time slows. Each step keeps
    /// 90 percent of the current scale, so from 1 it drops below 0.05 after 29 steps, because
    /// 0.9^29 is about 0.047. It is then pinned at 0.05 so time never fully stops.
    /// </summary>
    IEnumerator StopTime() {
        perksPanel.gameObject.SetActive(true);
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        while (Time.timeScale > 0.05f) {
            yield return new WaitForSecondsRealtime(0.01f);
            Time.timeScale = Mathf.Lerp(Time.timeScale, 0f, 0.1f);
        }
        Time.timeScale = 0.05f;
    }

    /// <summary>
    /// Lerps toward 1.1 rather than 1 so the loop is sure to cross 1. From 0.05 the gap of 1.05
    /// shrinks by a factor of 0.8 per step and falls under 0.1 after 11 steps. Shooting is
    /// re-enabled only after full speed returns.
    /// </summary>
    IEnumerator StartTime() {
        perksPanel.gameObject.SetActive(false);
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        while (Time.timeScale < 1f) {
            yield return new WaitForSecondsRealtime(0.01f);
            Time.timeScale = Mathf.Lerp(Time.timeScale, 1.1f, 0.2f);
        }
        Time.timeScale = 1f;
        GunShootingBase.forbidShoot = false;
    }

    /// <summary>
    /// Every Initiate method toggles state through ChangeState, which closes the panel when it is
    /// triggered from its button, and then restarts charging from zero.
    /// </summary>
    public void InitiateAirstrike() {
        if (!perkArmed)
            return;
        perkArmed = false;
        HUDProcessing.UpdateStat("airstrikes");
        ChangeState();
        perkButtons[3].gameObject.SetActive(false);
        StartCoroutine(PerkCharger());
        // The strike point is 10 units above the local player; remote clients receive this
        // absolute position.
        var t1 = player.position + Vector3.up*10f;
        StartCoroutine(airstrike(t1));
        m_PhotonView.RPC("RPC_InitiateAirstrike", PhotonTargets.Others, t1);
    }

    [PunRPC]
    public void RPC_InitiateAirstrike(Vector3 pos) {
        StartCoroutine(airstrike(pos));
    }

    IEnumerator airstrike(Vector3 pos) {
        redeemerPos = player.position;
        if (m_PhotonView.isMine)
            CameraSFXProcessor.sfxTrig = true;
        // This is a scaled-time delay; StartTime is already ramping back to full speed. Shooting
        // is re-enabled here as well.
        yield return new WaitForSeconds(1.5f);
        GunShootingBase.forbidShoot = false;
        var t = Instantiate(airStrikePrefab, pos, Quaternion.identity);
        yield return new WaitForEndOfFrame();
    }

    public void InitiateRedeemer() {
        if (!perkArmed)
            return;
        perkArmed = false;
        HUDProcessing.UpdateStat("redeemer");
        sfxSource.clip = redeemerPre;
        sfxSource.Play();
        ChangeState();
        perkButtons[0].gameObject.SetActive(false);
        StartCoroutine(PerkCharger());
        // A random point in the unit circle is mapped onto the XZ plane and scaled by 40. An
        // offset of (0.5, -0.25) puts the rocket at (20, 30, -10) from the aim point, facing it,
        // and the rocket is removed after 3 seconds.
        var nearbyPos = Random.insideUnitCircle;
        var ttz = Vector3.zero;
        ttz.x += nearbyPos.x;
        ttz.z += nearbyPos.y;
        var t1 = aimObject.position + Vector3.up*30f + ttz*40;
        var t = Instantiate(redeemerRocketPrefab, t1, Quaternion.LookRotation(aimObject.position-t1));
        Destroy(t.gameObject, 3f);
        StartCoroutine(redemption());
        m_PhotonView.RPC("RPC_InitiateRedeemer", PhotonTargets.Others, t1);
    }

    [PunRPC]
    public void RPC_InitiateRedeemer(Vector3 pos) {
        sfxSource.clip = redeemerPre;
        sfxSource.Play();
        // The rocket starts at the received position but is turned toward this instance's own
        // aimObject.
        var t = Instantiate(redeemerRocketPrefab, pos, Quaternion.LookRotation(aimObject.position-pos));
        Destroy(t.gameObject, 3f);
        StartCoroutine(redemption());
    }

    public void InitiateFear() {
        if (!perkArmed)
            return;
        perkArmed = false;
        sfxSource.clip = fearClip;
        sfxSource.Play();
        ChangeState();
        perkButtons[2].gameObject.SetActive(false);
        StartCoroutine(PerkCharger());
        StartCoroutine(fear());
        m_PhotonView.RPC("RPC_InitiateFear", PhotonTargets.Others);
    }

    [PunRPC]
    public void RPC_InitiateFear() {
        sfxSource.clip = fearClip;
        sfxSource.Play();
        StartCoroutine(fear());
    }

    public void InitiateFireBullets() {
        if (!perkArmed)
            return;
        perkArmed = false;
        sfxSource.clip = fireAmmoClip;
        sfxSource.Play();
        ChangeState();
        perkButtons[4].gameObject.SetActive(false);
        StartCoroutine(PerkCharger());
        StartCoroutine(fireBullets());
    m_PhotonView.RPC("RPC_InitiateFireBullets", PhotonTargets.Others);
    }

    [PunRPC]
    public void RPC_InitiateFireBullets() {
        sfxSource.clip = fireAmmoClip;
        sfxSource.Play();
        StartCoroutine(fireBullets());
    }

    public void InitiateUndead() {
        if (!perkArmed)
            return;
        perkArmed = false;
        sfxSource.clip = undeadClip;
        sfxSource.Play();
        ChangeState();
        perkButtons[5].gameObject.SetActive(false);
        StartCoroutine(PerkCharger());
        StartCoroutine(undead());
        m_PhotonView.RPC("RPC_InitiateUndead", PhotonTargets.Others);
    }

    [PunRPC]
    public void RPC_InitiateUndead() {
        sfxSource.clip = undeadClip;
        sfxSource.Play();
        StartCoroutine(undead());
    }

    public void InitiateAllAmmo() {
        if (!perkArmed)
            return;
        perkArmed = false;
        sfxSource.clip = allAmmoClip;
        sfxSource.Play();
        // Passing true includes inactive weapons, so every carried gun is refilled. The untargeted
        // lookups below skip inactive objects and can return null, which is why the HUD refresh
        // calls are wrapped to swallow exceptions.
        var weaponsSet = transform.root.GetComponentsInChildren<GunShootingBase>(true);
        foreach (var w in weaponsSet)
            w.cartridges = w.defaultCartdidges;
        transform.root.GetComponentInChildren<FirethrowerShooting>(true).cartridges = transform.root.GetComponentInChildren<FirethrowerShooting>(true).defaultCartdidges;
        try{
        transform.root.GetComponentInChildren<GunShootingBase>().MSG_RefreshHUD();
        }catch(System.Exception){}
        try{
        transform.root.GetComponentInChildren<FirethrowerShooting>().MSG_RefreshHUD();
        }catch(System.Exception){}
        // Integer division gives one extra grenade per 500 total frags. For example, 1249 frags
        // gives 3 + 2 = 5.
        transform.root.GetComponentInChildren<PlayerMovement>().grenadeCount = 3 + PlayerPrefs.GetInt("totalFrags",0)/500;
        try{
        transform.root.GetComponentInChildren<HUDProcessing>().i_currentGrenades = transform.root.GetComponentInChildren<PlayerMovement>().grenadeCount;
        }catch(System.Exception){}
        ChangeState();
        perkButtons[1].gameObject.SetActive(false);
        StartCoroutine(PerkCharger());
        m_PhotonView.RPC("RPC_InitiateAllAmmo", PhotonTargets.Others);
    }

    [PunRPC]
    public void RPC_InitiateAllAmmo() {
        sfxSource.clip = allAmmoClip;
        sfxSource.Play();
        var weaponsSet = transform.root.GetComponentsInChildren<GunShootingBase>(true);
        foreach (var w in weaponsSet)
            w.cartridges = w.defaultCartdidges;
        transform.root.GetComponentInChildren<FirethrowerShooting>(true).cartridges = transform.root.GetComponentInChildren<FirethrowerShooting>(true).defaultCartdidges;
        try{
        transform.root.GetComponentInChildren<GunShootingBase>().MSG_RefreshHUD();
        }catch(System.Exception){}
        try{
        transform.root.GetComponentInChildren<FirethrowerShooting>().MSG_RefreshHUD();
        }catch(System.Exception){}
        transform.root.GetComponentInChildren<PlayerMovement>().grenadeCount = 3 + PlayerPrefs.GetInt("totalFrags",0)/500;
        try{
        transform.root.GetComponentInChildren<HUDProcessing>().i_currentGrenades = transform.root.GetComponentInChildren<PlayerMovement>().grenadeCount;
        }catch(System.Exception){}
    }

    /// <summary>
    /// Runs in three phases. The red channel rises by 10 percent of the remaining gap per frame
    /// until it passes 4.9, which takes 38 frames from black. It then settles toward the normal
    /// colour, holds for 20 scaled seconds and fades to black. Each loop threshold lies just inside
    /// its target, so every loop ends.
    /// </summary>
    IEnumerator fear() {
        ZombiePlayMakerAction.isFear = true;
        var temp = Color.black;
        var max = new Color(5,2.5f,2.5f);
        var normal = new Color(3,1.5f,1.5f);
        while (temp.r < 4.9f) {
            temp = Color.Lerp(temp, max, 0.1f);
            ggRenderer.sharedMaterial.SetColor("_EmissionColor", temp);
            yield return new WaitForEndOfFrame();
        }
        // Shooting is unblocked once the flash peaks, not when the whole effect ends.
        GunShootingBase.forbidShoot = false;
        while (temp.r > 3.1f) {
            temp = Color.Lerp(temp, normal, 0.05f);
            ggRenderer.sharedMaterial.SetColor("_EmissionColor", temp);
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(20f);
        while (temp.r > 0.1f) {
            temp = Color.Lerp(temp, Color.black, 0.2f);
            ggRenderer.sharedMaterial.SetColor("_EmissionColor", temp);
            yield return new WaitForEndOfFrame();
        }
        ggRenderer.sharedMaterial.SetColor("_EmissionColor", Color.black);
        ZombiePlayMakerAction.isFear = false;
    }

    /// <summary>
    /// Follows the same glow pattern as fear but holds two static flags, one on ZombieManager and
    /// one on ImpactHandler, for the duration.
    /// </summary>
    IEnumerator fireBullets() {
        ZombieManager.fireBullets = true;
        ImpactHandler.fireBullets = true;
        var temp = Color.black;
        var max = new Color(5,3.7f,2.6f);
        var normal = new Color(2,1.5f,1);
        while (temp.r < 4.9f) {
            temp = Color.Lerp(temp, max, 0.1f);
            ggRenderer.sharedMaterial.SetColor("_EmissionColor", temp);
            yield return new WaitForEndOfFrame();
        }
        GunShootingBase.forbidShoot = false;
        while (temp.r > 2.1f) {
            temp = Color.Lerp(temp, normal, 0.05f);
            ggRenderer.sharedMaterial.SetColor("_EmissionColor", temp);
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(20f);
        while (temp.r > 0.1f) {
            temp = Color.Lerp(temp, Color.black, 0.2f);
            ggRenderer.sharedMaterial.SetColor("_EmissionColor", temp);
            yield return new WaitForEndOfFrame();
        }
        ggRenderer.sharedMaterial.SetColor("_EmissionColor", Color.black);
        ZombieManager.fireBullets = false;
        ImpactHandler.fireBullets = false;
    }

    /// <summary>
    /// Tracks the blue channel because blue is the dominant component of both the peak and settle
    /// colours.
    /// </summary>
    IEnumerator undead() {
        AttackHandler.undead = true;
        var temp = Color.black;
        var max = new Color(1,1.5f,5);
        var normal = new Color(0,0.6f,2.5f);
        while (temp.b < 4.9f) {
            temp = Color.Lerp(temp, max, 0.1f);
            ggRenderer.sharedMaterial.SetColor("_EmissionColor", temp);
            yield return new WaitForEndOfFrame();
        }
        GunShootingBase.forbidShoot = false;
        while (temp.b > 2.6f) {
            temp = Color.Lerp(temp, normal, 0.05f);
            ggRenderer.sharedMaterial.SetColor("_EmissionColor", temp);
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(20f);
        while (temp.b > 0.1f) {
            temp = Color.Lerp(temp, Color.black, 0.2f);
            ggRenderer.sharedMaterial.SetColor("_EmissionColor", temp);
            yield return new WaitForEndOfFrame();
        }
        ggRenderer.sharedMaterial.SetColor("_EmissionColor", Color.black);
        AttackHandler.undead = false;
    }

    /// <summary>
    /// The explosion point is captured before the delay, so it lands where the aim was at
    /// activation even if aimObject moves.
    /// </summary>
    IEnumerator redemption() {
        var fixPos = aimObject.position+Vector3.up;
        redeemerPos = fixPos;
        if (m_PhotonView.isMine)
            CameraSFXProcessor.sfxTrig = true;       
        yield return new WaitForSeconds(1.5f);
        GunShootingBase.forbidShoot = false;
        var t2 = Instantiate(redeemerExplosionPrefab, fixPos, Quaternion.identity);
        var expl = t2.gameObject.AddComponent<AudioSource>();
        expl.spatialBlend = 0.0f;
        expl.clip = redeemerSound;
        expl.Play();
        Destroy(t2.gameObject, 6);
        // The flag stays up across one end of frame, one fixed update and another end of frame, so
        // code that polls it sees a brief pulse rather than a lasting state.
        ZombieManager.redeemed = true;
        yield return new WaitForEndOfFrame();
        yield return new WaitForFixedUpdate();
        yield return new WaitForEndOfFrame();
        ZombieManager.redeemed = false;
    }
}
