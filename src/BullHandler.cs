/*
 * When a collider on the Water layer enters this trigger, plays a frontal hit on the ragdoll
 * animator above it, ignoring any failure.
 */
using UnityEngine;

public class BullHandler : MonoBehaviour {
	Animator animator;
	// Use this for initialization
	void Start () {
		
	}

	void OnTriggerEnter(Collider c) {
		if (c.gameObject.layer == LayerMask.NameToLayer ("Water")) {
			try {
				c.gameObject.GetComponentInParent<RagdollControl_Lite>().animController.SetFloat ("hitRandom", Random.Range (-1, 1));
				c.gameObject.GetComponentInParent<RagdollControl_Lite>().animController.CrossFade ("HitFrontal", 0);
			} catch (System.Exception) {}
		}
	}
}
