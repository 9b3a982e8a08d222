/*
 * Reports only the first particle hit to this object and its parents as MSG_AttackedByFire,
 * ignoring later hits.
 */
using UnityEngine;

public class FirethrowerAttackTrigger : MonoBehaviour {

    bool runOnce;


    // Use this for initialization
    void Start () {
        runOnce = false;
        
    }

    void OnParticleCollision()
    {
        if (!runOnce)
        {
            SendMessageUpwards("MSG_AttackedByFire", SendMessageOptions.RequireReceiver);
            runOnce = true;
        }
    }
}
