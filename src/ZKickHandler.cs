/*
 * When a Water-layer collider enters, reports one impact of strength 50 from the bone three
 * parents up to that collider's ZombieManager. runOnce blocks repeats until any trigger exit.
 */
using UnityEngine;

public class ZKickHandler : MonoBehaviour {

	Transform		rootBone;

	bool            runOnce;
	
	void Start () {
		rootBone = transform.parent.parent.parent;
	}
	
	void OnTriggerEnter(Collider c){
		if(runOnce) return;

		if(c.gameObject.layer == LayerMask.NameToLayer("Water")){
			try{	
				c.gameObject.GetComponentInParent <ZombieManager>().BulletImpact(rootBone.position, c.transform.position , c.gameObject, 50, Vector3.up);
				runOnce=true;
				}catch(System.Exception){
				}
		}

	}

	void OnTriggerExit(){
		runOnce = false;
	}
}
