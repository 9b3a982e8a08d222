/*
 * Spawns networked zombie prefabs at its position, and only on the master client. It spawns while
 * the tagged Player is within activationRadius, or always when alwaysVisible is set. Static
 * counters shared by every spawner cap the totals: Awake resets them and Start adds each spawner's
 * spawnLimit to zombiesGoal. After each spawn, the loop waits until the new zombie's agent has
 * walked clear. A side-scroller spawner reports to its barrier when it reaches its limit. With
 * spawnHumanBot set, it creates a single AI-driven player instead.
 */
using UnityEngine;
using System.Collections;
using System;

public class ZSpawner : MonoBehaviour {

	public Transform[] zombies;
	public int spawnLimit;
	public bool debugDraw;
	/// <summary>
	/// These statics belong to all spawners together, so one spawner's spawns count against the
	/// caps of every other spawner.
	/// </summary>
	public static int zombiesTotalOnScene;
	public static int zombiesTotalInViewport;

	public static int zombiesGoal;
	public static int zExplosives;
	static int zSpawned;

	int lastSpawned;
	float lastSpawnedTime;
	public static bool spawningGranted = false;
	bool spawnerBusy;

	static int zombieAmount;

	public float periodOfSpawn = 5f;
	public float activationRadius = 30f;
	string[] zNames = new string[4];

	public bool overrideHealth;
	public float healthTorso = 20f;
	public float healthPuzo = 50f;
	public float healthHips = 10f;

	public bool spawnOnce;
	int spawnedByThis;
	public bool SideScroller;
	public ZSpawnerBarrier barrier;

	bool spawnerVisible;
	public bool alwaysVisible;

	public bool spawnHumanBot;
	GameObject mainPlayer;
	Vector3 thisPos;
	Transform mainLight;

	void Awake () {

		zombiesGoal = 0;
		thisPos = transform.position;

		zNames[0] = "ZMan_mult";
		zNames[1] = "ZFat_mult";
		zNames[2] = "ZSoldier_mult";
		zNames[3] = "ZWoman_mult";

		zExplosives = 0;
		zombieAmount = 0;

		if (SideScroller) {
			spawnerVisible = false;
		} else {
			spawnerVisible = true;
		}

		lastSpawnedTime = Time.realtimeSinceStartup;
		zSpawned = 0;
		zombiesTotalOnScene = 0;

		mainLight = GameObject.FindGameObjectWithTag("MainLight").transform;
	}
	
	void Start () {
		zombiesGoal += spawnLimit;

		// The limit is added to zombiesGoal before zero is swapped for int.MaxValue. An unlimited
		// spawner therefore adds nothing to the goal.
		if(spawnLimit == 0) spawnLimit = int.MaxValue;
		 
		lastSpawned = -1;

		spawningGranted = true;
		spawnerBusy = false;

		StartCoroutine(SpawnMonster());
	}

	int getRndZombie() {
		int tNum = UnityEngine.Random.Range(0, zombies.Length);
		// Re-rolls, through recursion, until the index differs from the previous one. With fewer
		// than two prefabs, the first roll is accepted.
		if(tNum != lastSpawned || zombies.Length < 2) {
			lastSpawned = tNum;
			return tNum;
		}
		
		return getRndZombie();
	}

	void OnDrawGizmos() {
		if(debugDraw == false) return;

		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(transform.position, activationRadius);
	}

	IEnumerator SpawnMonster() {

		if(PhotonNetwork.isMasterClient == false) {
			Debug.Log("Not master, no zombie spawning");
			yield break;
		}

		if(spawnHumanBot) {
			CreateAIObject();
			yield break;
		}

		yield return new WaitForSeconds(1f);
		Transform z = null;
		string nprefix = "_mob";

		if(SideScroller) {
			nprefix = "_mob";
		}

		mainPlayer = GameObject.FindGameObjectWithTag("Player");

		while(spawningGranted) {

			if(mainPlayer == null) {
				mainPlayer = GameObject.FindGameObjectWithTag("Player");
				yield return new WaitForSeconds(0.2f);
				continue;
			}


			// Squared distances are compared, so a radius of 30 tests against 900.
			if ((mainPlayer.transform.position - thisPos).sqrMagnitude < activationRadius * activationRadius)
				spawnerVisible = true;
			else
				spawnerVisible = false;

			spawnerVisible |= alwaysVisible;

			// A spawn needs all of these: the player in range, fewer than 10 zombies counted on
			// the scene, total spawns below zombiesGoal + 4, more than one real second since this
			// spawner's last spawn, and this spawner still under its own limit.
			if (spawnerVisible && zombiesTotalOnScene < 10 && zSpawned < zombiesGoal + 4 && Time.realtimeSinceStartup - lastSpawnedTime > 1 && spawnedByThis < spawnLimit) {
				
				lastSpawnedTime = Time.realtimeSinceStartup;

				zombiesTotalOnScene++;
				spawnedByThis++;

				if(spawnedByThis >= spawnLimit && SideScroller && barrier != null) {
					barrier.SpawnerEmptiedReport();
				}

				zSpawned++;

				// The zombie faces the main camera, keeping yaw only so it stays upright.
				Vector3 zLookEuler = Quaternion.LookRotation(Camera.main.transform.position - transform.position).eulerAngles;
				zLookEuler.x = 0;
				zLookEuler.z = 0;
				Quaternion zLook = Quaternion.Euler(zLookEuler);

				z = PhotonNetwork.Instantiate(zNames[getRndZombie()] + nprefix, transform.position, zLook, 0).transform;

				if(overrideHealth) {
					z.GetComponent<ZombieManager>().health_Body = healthPuzo;
					z.GetComponent<ZombieManager>().health_upBody = healthTorso;
					z.GetComponent<ZombieManager>().health_hips = healthHips;
				}


				z.GetComponent<ZombieManager>().sunDirection = mainLight.forward;

				float prob = UnityEngine.Random.Range(0f, 1.001f);
				// The fast-zombie chance is looked up by the key locationName + "_" + locationNum,
				// both taken from what LevelStart saved.
				if(prob < Constants.fastZombies[PlayerPrefs.GetString("locationName", "null") + "_" + PlayerPrefs.GetInt("locationNum", 0)]) {
					z.GetComponent<ZombieManager>().isFastZombie = true;
				}

				UnityEngine.AI.NavMeshAgent nm = z.GetComponentInChildren<UnityEngine.AI.NavMeshAgent>();
				
				// Waits periodOfSpawn, then polls every 0.5 s until the agent is at least 3 units
				// away (squared 9), so the next zombie does not spawn on top. With no agent, the
				// spawn point counts as clear.
				yield return new WaitForSeconds(periodOfSpawn);
				float dist = 0;

				while(dist < 9) {

					if(nm != null) {
						dist = (nm.transform.position - transform.position).sqrMagnitude;
					} else {
						dist = 10f;
					}
					
					yield return new WaitForSeconds(0.5f);
				}

				if(spawnOnce) {
					// A spawnOnce spawner removes itself one second after its first zombie has
					// cleared the spawn point.
					Destroy(transform.gameObject, 1f);
					yield break;
				}

			} else {
				yield return new WaitForSeconds(0.2f);
			}
		}
	}

	void OnBecameVisible() {
	}

	void OnBecameInvisible() {
	}

	void CreateAIObject() {

		string bs = "M";
		// Values 0–4 pick the "M" prefab and 5–9 pick "F", an even chance.
		int bRDM = UnityEngine.Random.Range(0, 10);

		if(bRDM > 4) {
			bs = "F";
			bRDM -= 5;
		}

		GameObject go = PhotonNetwork.Instantiate("Mult_MainPlayerLocal_" + bs, transform.position, Quaternion.identity, 0);
		go.GetComponent<ZPlayerInput>().isAI = true;
		go.SetActive(true);
	}
}
