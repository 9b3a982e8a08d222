/*
 * Steers a zombie's NavMeshAgent. Every 3 s it picks the nearest tagged Player. Every 0.5 s it
 * chooses a destination: away from the player when isFear is set, and straight at the player
 * within 50 units. Up to 100 units, it also chases when roughly facing the player with an
 * unblocked raycast. Otherwise it walks to the last shot position, if that shot is newer than this
 * zombie's bornTime. Update turns the body toward navCompass and reports distance to
 * ZombieManager.
 */
using UnityEngine;
using System.Collections;
using System;

public class ZombiePlayMakerAction : MonoBehaviour {

	public Transform forwardSource;
	public Transform ragdoll_root;

	UnityEngine.AI.NavMeshAgent navAgent;
	public Transform navCompass;

	Animator anim;
	Transform player;
	GameObject[] allPlayers;

	ZombieManager zm;

	float distanceToPlayer;
	float visionAngle;
	float angleToTarget;
	float angleToNav;
	int lmask;
	Vector3 dirToPlayer;
	/// <summary>
	/// Shared by all zombies. lastShootPlace is overwritten whenever any zombie chases a player; a
	/// zombie heads there only while lastShootTime is later than its own bornTime.
	/// </summary>
	public static Vector3 lastShootPlace;
	public static float lastShootTime;
	float bornTime;
	bool pathToShootTriggered;
	RaycastHit hitInfo;
	Vector3 lookVector = Vector3.zero;
	Vector3 euler;
	Quaternion q;
	bool raycastResult;

	int playerLayer;
	public static bool isFear;

	void Start () {

		pathToShootTriggered = false;
		bornTime = Time.realtimeSinceStartup;

		zm = GetComponent<ZombieManager>();

		anim = ragdoll_root.GetComponent<Animator>();
		navAgent = ragdoll_root.GetComponent<UnityEngine.AI.NavMeshAgent>();

		// Stays disabled until CheckSight's one-second delay has passed.
		navAgent.enabled = false;

		lmask = 1 << UnityEngine.LayerMask.NameToLayer("Water") | 1 << UnityEngine.LayerMask.NameToLayer("Ignore Raycast");
		// XOR with int.MaxValue flips bits 0–30, so the mask keeps every layer except Water and
		// Ignore Raycast; bit 31 stays clear.
		lmask ^= int.MaxValue;

		playerLayer = LayerMask.NameToLayer("Player");
		// 999 stands for "no player measured yet".
		distanceToPlayer = 999f;

		StartCoroutine(CheckSight());
		StartCoroutine(CheckPlayers());
	}

	void Update () {

		if(zm.isDead) {
			return;
		}

		navCompass.position = ragdoll_root.position;
		zm.SetDistance(distanceToPlayer, player);

		// Rotation eases toward the compass at 2 × deltaTime per frame instead of snapping.
		ragdoll_root.rotation = Quaternion.Lerp(ragdoll_root.rotation, navCompass.rotation, 2 * Time.deltaTime);
	}


	IEnumerator CheckPlayers() {

		int pIndex = 0;
		float pDistance = 999f;

		while(!zm.isDead) {

			// Rescans every 3 s. If no players are found, player keeps its previous value.
			yield return new WaitForSeconds(3);

			allPlayers = GameObject.FindGameObjectsWithTag("Player");
			pDistance = 999f;

			for (int i = 0; i < allPlayers.Length; i++) {
				float distToThis = (ragdoll_root.position - allPlayers[i].transform.position).magnitude;
				if(distToThis < pDistance) {
					pDistance = distToThis;
					pIndex = i;
					player = allPlayers[i].transform;
				}
			}
		}
	}

	IEnumerator CheckSight() {

		yield return new WaitForSeconds(1f);
		navAgent.enabled = true;

		while(!zm.isDead) {

			if(player == null) {
				yield return new WaitForSeconds(0.5f);
			} else {
				
				dirToPlayer = (player.position - forwardSource.position).normalized;
				// The dot product with a unit direction is the cosine of the angle, so > -0.2
				// accepts players up to about 101.5° off forward.
				visionAngle = Vector3.Dot (forwardSource.forward, dirToPlayer);
				distanceToPlayer = (ragdoll_root.position - player.position).magnitude;

				if(isFear) {

					// Flee target: 5 units from forwardSource, directly away from the player.
					navToPoint(forwardSource.position - 5 * dirToPlayer);
					lastShootPlace = player.position;
					Debug.DrawLine(forwardSource.position, forwardSource.position - 5 * dirToPlayer, Color.magenta);
				}

				else if(distanceToPlayer < 50) {
					
					navToPoint(player.position);
					lastShootPlace = player.position;
				}

				else {
					
					if(distanceToPlayer < 100 && visionAngle > -0.2f ) {
						
						if(Physics.Raycast(forwardSource.position, dirToPlayer, out hitInfo, 100, lmask)) {

							Debug.DrawLine(forwardSource.position, player.position, Color.yellow);
							
							if(hitInfo.collider.gameObject.layer == playerLayer) {
								navToPoint(player.position);
								lastShootPlace = player.position;
							} else {
								// A shot newer than bornTime sends the zombie to lastShootPlace.
								// Setting the flag makes checkStopCondition wait for arrival.
								if(bornTime < lastShootTime) {
									navToPoint(lastShootPlace);
									pathToShootTriggered = true;
									checkStopCondition();
								} else {
									checkStopCondition();
								}
							}
						} else {
							if(bornTime < lastShootTime) {
								navToPoint(lastShootPlace);
								pathToShootTriggered = true;
								checkStopCondition();
							} else {
								checkStopCondition();
							}
						}
					} else {
						
						if(bornTime < lastShootTime) {
							navToPoint(lastShootPlace);
							pathToShootTriggered = true;
							checkStopCondition();
						} else {
							checkStopCondition();
						}
					}
				}

				yield return new WaitForSeconds(0.5f);
			}
		}
	}

	void navToPoint(Vector3 pos, bool bypass = false) {

		if(bypass) return;

		// Faces the agent's current steering target, from the previous destination, with yaw only,
		// before the new destination is set. A zero vector keeps the last rotation in q.
		lookVector = navAgent.steeringTarget - ragdoll_root.position;
		lookVector.Normalize();
		
		if(lookVector.magnitude != 0) {
			q.SetLookRotation(lookVector, Vector3.up);
		}
			
		euler = q.eulerAngles;

		euler.x = 0;
		euler.z = 0;
		
		q.eulerAngles = euler;

		navCompass.rotation = q;

		navAgent.SetDestination(pos);
		anim.SetFloat("Speed", 1f);
	}

	void checkStopCondition() {
		if(pathToShootTriggered) {

			// Within 4 units (squared 16) of the destination, it stops. Copying lastShootTime into
			// bornTime marks that shot as handled, so it is not followed again.
			if((navAgent.destination - ragdoll_root.position).sqrMagnitude < 16) {
				pathToShootTriggered = false;
				bornTime = lastShootTime;
				
				anim.SetFloat("Speed", 0);
			}

		} else {
	
			// With no shot path pending, awareness and speed are cleared. Any shot up to now also
			// counts as handled.
			bornTime = lastShootTime;
			anim.SetBool("IsAware", false);
			anim.SetFloat("Speed", 0);
		}
	}

}
