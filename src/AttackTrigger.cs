/*
 * Holds a single public ZombieManager reference and has no behaviour of its own.
 */
using UnityEngine;

public class AttackTrigger : MonoBehaviour {
	public ZombieManager zm;
}
