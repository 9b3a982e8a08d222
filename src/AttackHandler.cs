/*
 * Tracks a player's health and armor, turns zombie hits, bullets, grenades, pickups and a
 * dead-zone timer into damage or healing, and mirrors the result over Photon. Damage goes through
 * damageByZombie or damageByBullet, then refreshArmorHealth clamps both values, updates the HUD or
 * floating bars, and runs the one-time death sequence at zero health. Start must run first, as it
 * caches the components every hit uses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AttackHandler : MonoBehaviour {
	public Animator ac;
	public Collider hullTrigger;

	public AudioClip[] hurtSounds;
	public AudioClip[] deathSounds;
	public AudioSource hurtSource;

	private float hp = 100;
	private float armor = 0;
	public static bool undead = false;

	bool attackInProgress = false;
	float attackRelaxingTime = 2;
	public bool isDead = false;

	public Transform canvas2;
	public Slider healthBar;
	public Slider armorBar;

	public Transform[] Bloods;

	ZPlayerInput zInput;
	PhotonView pView;
	HUDProcessing hud;

	// Use this for initialization
	void Start () {
		zInput = GetComponent<ZPlayerInput> ();
		hud = GetComponentInChildren<HUDProcessing> ();
		// Floating bars are shown only for AI or remote players; the local human uses the HUD.
		if (zInput.isAI || !zInput.isLocal) {
			canvas2.gameObject.SetActive (true);
			healthBar.value = 0.01f * hp;
			armorBar.value = 0.01f * armor;
		}
		pView = GetComponent<PhotonView>();
		hullTrigger.enabled = false;
		if (zInput.isLocal && !zInput.isAI) {
			hud.f_armor = armor;
			hud.f_health = hp;
			BleedBehavior.minBloodAmount = 0;
			BleedBehavior.BloodAmount = 0;
		}
		PlayerSpawn.playersLive++;
	}
	
	// Update is called once per frame
	void Update () {
		if (isDead) {
			return;
		}
		// The hull trigger is live only while Sprint is held.
		if (zInput.GetButton ("Sprint")) {
			hullTrigger.enabled = true;
		} else {
			hullTrigger.enabled = false;
		}

		if (undead)
			return;
		//Updating health bar billboard
		healthBar.transform.LookAt (Camera.main.transform.position);
		armorBar.transform.LookAt (Camera.main.transform.position);
	}

	public void toGetHit(Transform source) {
		if (zInput.isLocal) {
			// prevent player from shooting
			GunShootingBase.forbidShoot = true;
		}

		// Hits arriving while the coroutine runs, including its relaxing wait, are dropped, so at
		// most one hit lands per 2.1 seconds.
		if (!attackInProgress) {
			StartCoroutine (AttackInProgressCo (source));
		}
	}

	//return whether it will kill you
	bool toGetHitByBullet(float damage) {
		if (isDead) return false;
		hurtSource.clip = hurtSounds[Random.Range(0, hurtSounds.Length)];
		hurtSource.Play();
		damageByBullet (damage);
		refreshArmorHealth ();
		// Other clients replay the same damage locally without sending it again.
		pView.RPC ("RPC_GetHitByBullet", PhotonTargets.Others, damage);
		//check to cause player die or not
		if (hp <= 0f){
			return true;
		}
		return false;
	}

	[PunRPC]
	void RPC_GetHitByBullet(float damage) {
		if (isDead) return;
		hurtSource.clip = hurtSounds[Random.Range(0, hurtSounds.Length)];
		hurtSource.Play();
		damageByBullet (damage);
		refreshArmorHealth ();
	}

	IEnumerator AttackInProgressCo(Transform source) {
		attackInProgress = true;

		// Only the owning client changes health from a zombie hit; other clients add bleed
		// instead.
		if (pView.isMine) {
			
			damageByZombie ();
			refreshArmorHealth ();
		} else {
			BleedBehavior.BloodAmount += 0.5f;
		}

		hurtSource.clip = hurtSounds[Random.Range(0, hurtSounds.Length)];
		hurtSource.Play();
		yield return new WaitForSeconds (0.1f);
		ac.SetFloat ("HitVariant", NRandom(4));
		transform.GetComponent<PlayerMovement>().toGetHit(source, hp);
		yield return new WaitForSeconds (attackRelaxingTime);

		// set to be able to shoot as attackRelaxingTime passes
		attackInProgress = false;

		GunShootingBase.forbidShoot = false;
	}

	int lastRnd = 0;
	/// <summary>
	/// Rerolls until the value differs from the previous one, so two hits in a row never play the
	/// same variant.
	/// </summary>
	int NRandom(int max) {
		int rnd = Random.Range (0, max);
		if (rnd == lastRnd) {
			return NRandom (max);
		}
		lastRnd = rnd;
		return lastRnd;
	}

	/// <summary>
	/// Armor 60 becomes 10 with no health loss; armor 30 becomes 15 and health drops 50; armor 10
	/// or less goes to 0 and health drops 50.
	/// </summary>
	void damageByZombie() {
		if (armor >= 50.0f) {
			armor -= 50.0f;
		} else if (armor < 50.0f && armor > 10.0f) {
			armor -= 15.0f;
			hp -= 50.0f;
		} else {
			armor = 0.0f;
			hp -= 50.0f;
		}
	}

	/// <summary>
	/// With damage 10, armor 40 becomes 35 and health drops 5; negative results are clamped later.
	/// </summary>
	void damageByBullet(float damage) {
		if (armor >= 50.0f) {
			armor -= damage;
		} else if (armor < 50.0f && armor > 10.0f) {
			armor -= 0.5f * damage;
			hp    -= 0.5f * damage;
		} else {
			armor  = 0.0f;
			hp    -= damage;
		}
	}

	void refreshArmorHealth() {
		hp    = Mathf.Clamp(hp,    0.0f, 100.0f);
		armor = Mathf.Clamp(armor, 0.0f, 100.0f);
		if (zInput.isLocal && !zInput.isAI) {
			// At hp 60 this adds 0.5 + 0.5 * 40 / 100 = 0.7 blood and sets the minimum to 0.3 * 40
			// / 100 = 0.12.
			BleedBehavior.BloodAmount += 0.5f + 0.5f * (100 - hp)/100;
			BleedBehavior.minBloodAmount = 0.3f * (100 - hp)/100;
			hud.f_armor  = armor;
			hud.f_health = hp;
		}
	
		// Exact comparison works because the clamp above turns any negative health into 0.
		if (hp == 0) {
			// Later refreshes still reach this branch, so this guard keeps the death sequence to
			// one run.
			if (isDead) return;
			PlayerSpawn.playersLive--;
			ac.SetBool("IsDead", true);
			ac.SetLayerWeight(1, 0);

			isDead = true;
			zInput.isDead = true;
			hurtSource.clip = deathSounds[Random.Range(0, deathSounds.Length)];
			hurtSource.Play();

			// Buffered so players who join later also receive the dead state.
			pView.RPC ("RPC_SetPlayerDead", PhotonTargets.OthersBuffered, null);
			GetComponent<WeaponManager> ().InstantiateActiveWeapon ();
			if (zInput.isLocal && !zInput.isAI) FindObjectOfType<AdmobReq> ().GetComponent<AdmobReq> ().ShowInterstitial ();
		}
		healthBar.value = 0.01f * hp;
		armorBar.value = 0.01f * armor;
	}


	[PunRPC]
	public void RPC_SetPlayerDead() {
		PlayerSpawn.playersLive--;
		ac.SetBool("IsDead", true);
		ac.SetLayerWeight(1, 0);
		isDead = true;
		zInput.isDead = true;
		hurtSource.clip = deathSounds[Random.Range(0, deathSounds.Length)];
		hurtSource.Play();
		GetComponent<WeaponManager> ().InstantiateActiveWeapon ();
	}


	void OnPhotonPlayerConnected() {
		Debug.Log ("AttackHandler OnPhotonPlayerConnected remote");
	}

	void OnPhotonPlayerDisconnected() {
		Debug.Log ("AttackHandler OnPhotonPlayerDisconnected remote");
	}

	//return whether it will kill you
	public bool BulletImpact(Vector3 hitSource, Vector3 hitPoint, GameObject hitTarget, int weaponType, Vector3 hitNormal) {
		float damage = 1.0f;
		switch (weaponType) {
		//Blaze -556
		case 556:
			damage = 2.0f;
			break;
		//AK-47
		case 38:
			damage = 5.0f;
			break;
		//Mac -380
		case 380:
			damage = 7.0f;
			break;
		//Deagle
		case 44:
			damage = 15.0f;
			break;
		// AWP
		case 440:
			damage = 10.0f;
			break;
		// Dual
		case 442:
			damage = 4.0f;
			break;
		// Ultron
		case 50:
			damage = 70.0f;
			break;
		// Top-40
		case 99:
			// At 5 units the squared distance is 25, giving 2 and damage 54; very close hits cap
			// at 150, far ones floor at 52.
			float time = Mathf.Clamp(50 / (hitSource - hitPoint).sqrMagnitude, 1, 50);
			damage = 50.0f + 2.0f * time;
			break;
		case 1000:
			damage = 999.0f;
			break;
		default:
			break;
		}

		BloodSpurt (hitTarget, hitPoint, hitNormal, weaponType);
		return toGetHitByBullet (damage);
	}

	void BloodSpurt(GameObject hitTarget, Vector3 hitPoint, Vector3 hitNormal, int weaponType) {
		// Integer Random.Range excludes its upper bound, so 0..2 yields 0 or 1; unlisted types use
		// entry 0.
		int type = 0;

		switch (weaponType) {
		//Blaze -556
		case 556:
			type = Random.Range (0, 2);
			break;
		//AK-47
		case 38:
			type = Random.Range (0, 2);
			break;
		//Mac -380
		case 380:
			type = Random.Range (0, 3);
			break;
		//Deagle
		case 44:
			type = Random.Range (1, 4);
			break;
		// AWP
		case 440:
			type = Random.Range (1, 4);
			break;
		// Dual
		case 442:
			type = Random.Range (1, 4);
			break;
		// Ultron
		case 50:
			type = Random.Range (2, 4);
			break;
		// Top-40
		case 99:
			type = Random.Range (1, 4);
			break;
		default:
			break;
		}
		Transform blood = Instantiate (Bloods[type], hitPoint, Quaternion.LookRotation (hitNormal));
		Destroy (blood.gameObject, 3.0f);
		// Bloods needs at least six entries: index 4 for type 50, index 5 for a killing hit.
		if (weaponType == 50) {
			Transform splatter = Instantiate (Bloods [4], hitPoint, Quaternion.LookRotation (hitNormal));
			Destroy (splatter.gameObject, 5.0f);
		}
		if (hp <= 0) {
			Transform splatter = Instantiate (Bloods [5], hitPoint, Quaternion.identity);
			Destroy (splatter.gameObject, 5.0f);
		}
	}

	bool grenadeOnce = false;
	public void GrenadeExplosion(Vector3 pos) {
		// The flag is never cleared here, so only the first explosion damages this player.
		if (grenadeOnce) return;
		grenadeOnce = true;
		// Treated as weapon type 99, so damage grows as the blast point nears the body position.
		BulletImpact (pos, ac.bodyPosition, ac.gameObject, 99, (ac.bodyPosition - pos).normalized);
	}

	public void LutMedical(float amount = 25.0f) {
		Debug.Log ("Medical picked");
		// The clamp in refreshArmorHealth caps the result: 90 plus 25 ends at 100.
		hp += amount;
		refreshArmorHealth();
	}

	public void LutArmor(float amount = 25.0f) {
		Debug.Log ("Armor picked");
		armor += amount;
		refreshArmorHealth();
	}

	public void EnterDeadzone() {
		if (!zInput.isAI) {
			Debug.Log ("Entering dead zone");
			inDeadzone = true;
			// A count still running from an earlier entry is stopped, so only one counts down.
			if (countdown != null) StopCoroutine (countdown);
			countdown = StartCoroutine (CountdownToDeath ());
		}
	}

	int seconds = 10;
	bool inDeadzone = false;
	Coroutine countdown;
	IEnumerator CountdownToDeath() {
		seconds = 10;
		// Ten one-second ticks; leaving the zone ends the loop with seconds above zero, so no
		// death follows.
		while (seconds > 0 && inDeadzone) {
			hud.SetDeadzoneAlarm (true, seconds);
			yield return new WaitForSeconds (1);
			seconds--;
		}

		if (seconds <= 0) {
			Debug.Log ("YOU ARE DEAD!");
			hud.SetDeadzoneAlarm (true,0);
			hp = 0;
			armor = 0;
			refreshArmorHealth ();
		}
	}

	public void LeftDeadzone() {
		if (!zInput.isAI) {
			// Resetting seconds and clearing the flag stops a running countdown at its next tick
			// without a kill.
			seconds = 10;
			inDeadzone = false;
			hud.SetDeadzoneAlarm (false, 10);
		}
	}
	public void EnterProximity() {
		hud.SetProximityAlarm (true);
	}

	public void LeftProximity() {
		hud.SetProximityAlarm (false);
	}
}
