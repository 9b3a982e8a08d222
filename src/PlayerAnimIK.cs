/*
 * Forwards this object's animator IK callback to the parent PlayerMovement, retrying the lookup
 * whenever it is missing.
 */
using UnityEngine;

public class PlayerAnimIK : MonoBehaviour {

	PlayerMovement pm;

	void Start () 
	{
		pm = GetComponentInParent<PlayerMovement>();
	}

	void OnAnimatorIK( int layerIndex )
	{
		if( pm != null )
		{
			pm.OnAnimatorIK( layerIndex );
		}
		else
		{
			pm = GetComponentInParent<PlayerMovement>();
		}
	}

}
