/*
 * Hits a player-layer collider that enters this trigger, but only while the parent Animator's
 * Attack bool is true; any exception from the handler lookup is ignored.
 */
using UnityEngine;

public class ZAttackTrigger : MonoBehaviour {
	
	Animator animObj;
	// Use this for initialization
	void Start () {
		animObj = transform.GetComponentInParent<Animator>();
	}
	
	void OnTriggerEnter(Collider c){
		if(c.gameObject.layer == LayerMask.NameToLayer("Player")){
			if(animObj.GetBool("Attack")){
				try{
					c.gameObject.GetComponentInParent <AttackHandler>().toGetHit(animObj.transform);
				}catch(System.Exception){
				}
			}
		}
	}

}
