/*
 * Clears the animator's hitFlag bool whenever this behaviour's state exits.
 */
using UnityEngine;

public class resetState : StateMachineBehaviour
{
	override public void OnStateExit( Animator animator,AnimatorStateInfo stateInfo,int layerIndex )
	{
		animator.SetBool( "hitFlag",false );
	}
}
