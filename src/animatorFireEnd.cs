using UnityEngine;

/// <summary>
/// After 98% of a state's normalized time, stops playback and disables the Animator, freezing its
/// last pose.
/// </summary>
public class animatorFireEnd : StateMachineBehaviour
{
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (stateInfo.normalizedTime > .98f)
        {
            animator.StopPlayback();
            animator.enabled = false;
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }
}
