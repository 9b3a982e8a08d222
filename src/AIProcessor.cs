/*
 * Drives a bot: when its ZPlayerInput is marked as AI, Start swaps the body's collider setup for a
 * NavMeshAgent, attaches a 20-unit radar trigger and launches two coroutines. The radar handlers
 * add and remove Player-tagged transforms in a shared target list, and GetClosestTarget picks the
 * nearest live one. ChooseTarget decides where to look (a target or the path's steering point) and
 * wanders when alone. MovementBehaviour feeds axis and Fire1 input through ZPlayerInput. Update
 * turns lookAtPos into a signed yaw angle that PlayerMovement applies; both coroutines stop once
 * AttackHandler reports death.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

public class AIProcessor : MonoBehaviour
{
    private Vector3 destinationPos = Vector3.zero;
    private Vector3 lookAtPos = Vector3.zero;
    private float angularSpd = 360f;
    private NavMeshAgent nvm;
    private ZPlayerInput zInput;
    public Transform animatorObj;
    private bool firstTimeEnter = true;
    private Transform currentTarget;
    private List<Transform> targets= new List<Transform>();
    private PlayerMovement pm;
    private AttackHandler ac;
    /// <summary>
    /// Squared distance to the chosen target, reset to float.MaxValue on every GetClosestTarget
    /// call; MovementBehaviour reads it right after.
    /// </summary>
    private float distanceToTargetSqr = float.MaxValue;
    private float alpha1;
    private float asin2;
    private float alpha2;
    private float peleng;
    private int iteratorMax;
    private int iterator;
    

    // Use this for initialization
    void Start ()
    {
        zInput = GetComponent<ZPlayerInput>();
        pm = GetComponent<PlayerMovement>();
        ac = GetComponent<AttackHandler>();
        // Only bots get the agent and radar; for a human player this component does nothing
        // further.
        if (zInput.isAI)
        {
            // Clean the gameobject
            Destroy(animatorObj.GetComponent<NavMeshObstacle>());
            animatorObj.GetComponent<CharacterController>().enabled = false;
            
            // Main AI behavioral system
            animatorObj.gameObject.AddComponent<NavMeshAgent>();                      
            
            // Easier setup for AI with added component
            GameObject a = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            a.layer = LayerMask.NameToLayer("radarTrigger");
            a.transform.parent = animatorObj;
            a.transform.localPosition = Vector3.zero;
            a.transform.localRotation = Quaternion.identity;
            Destroy(a.GetComponent<MeshRenderer>());
            // Trigger radius 20 is the range at which other players are noticed.
            a.GetComponent<SphereCollider>().radius = 20f;
            a.GetComponent<SphereCollider>().isTrigger = true;
            a.AddComponent<RadarTrigger>();
            // The radar's enter and exit callbacks are pointed at this component's handlers.
            a.GetComponent<RadarTrigger>().triggerEnter = triggerEnterProc;
            a.GetComponent<RadarTrigger>().triggerExit = triggerExitProc;
            
            // Setting up NavMeshAgent variables
            nvm = animatorObj.GetComponent<NavMeshAgent>();            
            // With speed zero the agent does not push the body along its path by itself; the path
            // supplies steeringTarget, which the loops use as a look point.
            nvm.speed = 0;
            nvm.angularSpeed = 270f;
            nvm.updatePosition = true;
            nvm.updateRotation = true;
            nvm.autoBraking = false;
            nvm.autoRepath = true;
            
            // Launching AI system
            StartCoroutine(ChooseTarget());
            StartCoroutine(MovementBehaviour());
        }
    }

    private void Update()
    {
        if (zInput.isAI)
        {            
            // Cosine of the angle between the body's forward and the direction to lookAtPos;
            // MovementBehaviour fires only above 0.7, roughly within 45 degrees.
            alpha1 = Vector3.Dot(animatorObj.forward, (lookAtPos-animatorObj.position).normalized);
            
            asin2 = Mathf.Asin(Vector3.Dot(transform.right, (lookAtPos-animatorObj.position).normalized));
            alpha2 = Mathf.Acos(Vector3.Dot(transform.forward, (lookAtPos-animatorObj.position).normalized))*Mathf.Rad2Deg;
            // Acos gives 0 to 180 degrees, and the sign of the right-vector dot picks the side: a
            // point straight to the right gives +90, straight to the left gives -90.
            if (asin2 < 0) alpha2 *= -1;

            if (!ac.isDead)
            {
                pm.rotationX = alpha2;
                pm.rotationY = 0;
            }
        }
    }
    
    private IEnumerator ChooseTarget()
    {
        // Go to center
        nvm.SetDestination(GameObject.FindGameObjectWithTag("LocationCenter").transform.position);
        yield return new WaitForSeconds(5f);
        
        while (!ac.isDead)
        {
            // Chase a target?
            if (GetClosestTarget())
            {
                lookAtPos = currentTarget.position;
                // Adds up to 0.3 units of random offset to the aim point each pass, so aim jitters
                // around the target.
                pm.cameraHolder.LookAt(lookAtPos + 0.3f*Random.onUnitSphere);
            }
            // Just to move around
            else
            {                
                lookAtPos = nvm.steeringTarget;
                
                // Fix camera tilt
                pm.cameraHolder.localRotation = Quaternion.identity;
                
                // Within 30 units (squared 900) of destinationPos, a new wander point is picked;
                // destinationPos starts at zero, so the first check is against the world origin.
                if ((animatorObj.position - destinationPos).sqrMagnitude < 30f*30f)
                {
                    zInput.updateAxis("Vertical", 0.2f);
                    
                    destinationPos = Random.onUnitSphere;
                    destinationPos.y = 0;
                    destinationPos.Normalize();
                    // The new point is 23 units from the world origin along a random horizontal
                    // direction; the loop then holds it for 10 seconds.
                    nvm.SetDestination(23f*destinationPos);
                    yield return new WaitForSeconds(10f);
                }
            }
            
            yield return new WaitForEndOfFrame();
        }
    }
    
    private IEnumerator MovementBehaviour()
    {        
        int fireRounds = 0;
        yield return new WaitForSeconds(5f);
        var layerPlayer = LayerMask.NameToLayer("Player");
        
        while (!ac.isDead)        
        {
            // Distance validation
            if (GetClosestTarget())
            {
                // Distance driving
                if (distanceToTargetSqr > 10f*10f)
                {
                    zInput.updateAxis("Vertical", 0.2f);
                }
                else if (distanceToTargetSqr < 80f)
                {
                    zInput.updateAxis("Vertical", -1f);
                }

                // Strafes left or right at 0.2 with even odds, then holds that input for 0.3 to
                // 0.5 seconds.
                zInput.updateAxis("Horizontal", Random.Range(-1f,1f) > 0 ? 0.2f : -0.2f);
                yield return new WaitForSeconds(0.3f + Random.Range(0f,0.2f));
                RaycastHit rhit;

                // Firing behaviour
                if ((alpha1 > .7f) && Physics.Raycast(pm.cameraHolder.position, pm.cameraHolder.forward, out rhit, 50f) && rhit.collider.gameObject.layer == layerPlayer)
                {
                    zInput.updateButton("Fire1", true);
                    fireRounds++;
                    
                    // Weapon type 0 gets a three-frame tap; any other type holds the trigger 1 to
                    // 1.5 seconds.
                    if (pm.weaponType != 0)
                    {
                        yield return new WaitForSeconds(1f + Random.Range(0f,0.5f));
                    }
                    else
                    {
                        yield return new WaitForEndOfFrame();
                        yield return new WaitForEndOfFrame();
                        yield return new WaitForEndOfFrame();
                    }


                    zInput.updateButton("Fire1", false);

                    // Integer Random.Range excludes its top, so the threshold is 3, 4 or 5, drawn
                    // anew each shot; e.g. after the 4th shot a draw of 3 triggers a 2.5 to 4
                    // second pause and resets the count.
                    if (fireRounds > Random.Range(3, 6))
                    {
                        fireRounds = 0;
                        yield return new WaitForSeconds(Random.Range(2.5f, 4f));
                    }
                }    
            }            
            else
            {                
                // With no target it runs straight ahead.
                zInput.updateAxis("Horizontal", 0);
                zInput.updateAxis("Vertical", 1f);
            }
            
            yield return new WaitForEndOfFrame();
        }
    }
    
    public void KilledReport()
    {	    
        Debug.Log("Was killed");
	    // Drops whatever currentTarget last pointed to; the frag counter rises only for a human
	    // player.
	    RemoveTarget(currentTarget);

	    if (!zInput.isAI)
	    {
		    HUDProcessing.i_frags_players += 1;
	    }
    }

    public void triggerEnterProc(Collider other)
    {
	    if(other.tag == "Player")
	    {
		    // Until this bot's own Player-tagged collider has entered its radar, other players are
		    // not added; that first sighting of its own root clears the flag.
		    if (firstTimeEnter)
		    {
			    if (other.transform.root.GetHashCode() == transform.root.GetHashCode())
			    {
				    firstTimeEnter = false;
			    }
		    }
		    else
		    {
			    // Players already dead on entry are not listed.
			    if (!other.transform.root.GetComponent<AttackHandler>().isDead)
			    {
				    AddTarget(other.transform);
			    }
		    }
	    }

	    if (other.CompareTag("weaponLut"))
	    {
		    Debug.Log("Lut picked by BOT");
	    }
    }        
    
    public void triggerExitProc(Collider other)
    {
	    if(other.tag == "Player")
	    {
		    RemoveTarget(other.transform);		
	    }	
    }    

    void AddTarget(Transform tgt)
    {
        // The list does not check for duplicates; a transform that enters twice is listed twice,
        // and RemoveTarget drops one copy per call.
        targets.Add(tgt);
        iteratorMax = targets.Count;        
    }

	private void RemoveTarget(Transform tgt)
	{
        targets.Remove(tgt);
        iteratorMax = targets.Count;
	}

	private bool GetClosestTarget()
	{
        // Returns false when no live target is listed. currentTarget then keeps its previous value.
        // A target that died by another hand stays listed and is passed over.
        bool tgtFound = false;
        distanceToTargetSqr = float.MaxValue;

        foreach (Transform tgt in targets)
        {
	        // Strict less-than keeps the earlier entry on a tie.
	        if ((tgt.position - animatorObj.position).sqrMagnitude < distanceToTargetSqr && !tgt.root.GetComponent<AttackHandler>().isDead)
	        {
		        currentTarget = tgt;
				tgtFound = true;
		        distanceToTargetSqr = (tgt.position - animatorObj.position).sqrMagnitude;
	        }
        }

		return tgtFound;
	}
}
