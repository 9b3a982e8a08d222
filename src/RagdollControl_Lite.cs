/*
 * Switches a networked zombie from animation to a physics ragdoll when its public flags are set,
 * then removes it. Start makes every child Rigidbody kinematic so the Animator drives the bones.
 * FixedUpdate consumes the kicked and shotInHead flags and calls SwitchToRagdoll. That method
 * stops the Animator and NavMeshAgent, hands the bones to physics and, unless kicked, starts one
 * of two cleanup coroutines. Both cleanups end with PhotonNetwork.Destroy on the root PhotonView
 * and decrement ZSpawner.zombiesTotalOnScene. VisibilityReport refreshes the timestamp that the
 * older cleanup uses to judge whether remote players still see the body.
 */
using UnityEngine;
using System.Collections;

public class RagdollControl_Lite : MonoBehaviour {
	
	
	//Public
	public Renderer ragdollRendererHips;	
	public bool monsterIdleState;
	public bool shotByBullet;
	public bool shotInHead;
	public bool kicked;
    public Animator animController;
	
	//Private
	Rigidbody[] rgs;
	UnityEngine.AI.NavMeshAgent nm;
	bool	dead;
	UnityEngine.AI.NavMeshAgent		_agent;
	PhotonView		pView;

    public float lastVisibilityReport;
    /// <summary>
    /// Starts true, so the older cleanup keeps the body at least until a 5-second report window
    /// lapses.
    /// </summary>
    private bool remoteVisible = true;
    private static int rigsDeleted = 0;

    // Use this for initialization
    void Start () {

		_agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
		pView = GetComponentInParent<PhotonView>();
		//
		_agent.updatePosition = true;
		_agent.updateRotation= true;
		
		
		monsterIdleState = true;
		shotByBullet = false;
		shotInHead = false;
		kicked = false;
		dead = false;
		
		animController = GetComponent<Animator> ();
		// Kinematic bodies follow the animated bones; SwitchToRagdoll later clears isKinematic so
		// physics takes over.
		rgs = GetComponentsInChildren<Rigidbody> ();
		for (int i = 0; i < rgs.Length; i++) {
			rgs[i].isKinematic = true;
			rgs[i].useGravity = true;
		}
		nm = GetComponent<UnityEngine.AI.NavMeshAgent> ();
	}
	
	//ANIMATION
	void FixedUpdate () {
		
		if(kicked) {
			kicked = false;
			SwitchToRagdoll(true,true);
		}
		
		if(shotByBullet) {
			shotByBullet = false;
		}
		
		// The dead flag limits the head-shot ragdoll switch to a single time, even though
		// shotInHead stays set.
		if(shotInHead && !dead) {
			//Should Swith And Change Material
			SwitchToRagdoll(true,false);
			shotInHead = true;
			dead=true;
		}
	}
	
	void SwitchToRagdoll ( bool state = true, bool kicked = false ) {
        
		//ON
		if(state){
			animController.enabled = false;		//turn off animations
			nm.isStopped = true;				//remove moves
			nm.enabled = false;					//turn off Monster AI
			
			for(int i=0;i<rgs.Length;i++){
				rgs[i].isKinematic = false;
				rgs[i].useGravity = true;
			}
			
			// A kicked body stays a ragdoll, and no cleanup is started from here.
			if(!kicked){
				nm.enabled = false;
				if(Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android){
					StartCoroutine(DestroyGarbage());
				}else if(PhotonNetwork.offlineMode){
					StartCoroutine(DestroyGarbage_Old());
				}else{
					StartCoroutine(DestroyGarbage());
				}
				
			}
		}
	}

    IEnumerator CheckVisibility() {
        bool state = true;
        SkinnedMeshRenderer[] hipses = ragdollRendererHips.GetComponentsInChildren<SkinnedMeshRenderer>();
        while (true) {
            // Needs at least three SkinnedMeshRenderers under ragdollRendererHips; if any of them
            // is visible, a report goes to the master client each second.
            state = hipses[0].isVisible || hipses[1].isVisible || hipses[2].isVisible;
            if (state) {
                pView.RPC("RPC_CheckVisibility", PhotonTargets.MasterClient);
            }
            yield return new WaitForSeconds(1f);
        }
    }
	
	public void VisibilityReport(){
		remoteVisible = true;
        lastVisibilityReport=Time.realtimeSinceStartup;
	}
	
	IEnumerator DestroyGarbage(){
        SkinnedMeshRenderer[] hipses = ragdollRendererHips.GetComponentsInChildren<SkinnedMeshRenderer>();
        yield return new WaitForSeconds(1);
        
		lastVisibilityReport=Time.realtimeSinceStartup;
		float downShift = 0;
		bool isSleeping = false;
		Color bloodyColor = new Color(1.4f,0,0,1f);
		// Counts fixed steps across all passes, one per rigidbody checked, so the wait gives up
		// after 500 steps at most.
		int tout = 500; //cancel timeout
		yield return new  WaitForSeconds(12);
		//While not sleeping or we're rotten and invisible or timeout is running out
		while (!isSleeping && tout > 0){
			isSleeping = true;// Alright, lets assume we are
			for(int i = 0; i<rgs.Length; i++){//Gather the solid figgers
				yield return  new WaitForFixedUpdate();
				tout--;
				if(rgs[i]!=null && rgs[i].IsSleeping()){
					rgs[i].transform.GetComponent<Rigidbody>().isKinematic = true;
				}
				// A single awake, non-destroyed body keeps isSleeping false and forces another
				// pass over all bodies.
				isSleeping &= rgs[i]==null || rgs[i].IsSleeping();//if the next rigidbody awake, then we are awake.
			}
        }
		
			//Ugh, time for last solid things to go, our automate can't do HOW it do dat...
				foreach (var t in rgs) {
					t.transform.GetComponent<Rigidbody>().isKinematic = true;
				}
		

		//MATERIAL SHIFT AND DISSAPEAR
		SkinnedMeshRenderer[] mats = transform.root.GetComponentsInChildren<SkinnedMeshRenderer>();
		downShift = 0;
		downShift = 0;
		// Moves in steps of 0.005 per fixed update, so it takes about 200 steps and sinks the root
		// roughly one unit before the network destroy.
		while (downShift > -1) {
			downShift -= 0.005f;
			yield return new  WaitForFixedUpdate();
			transform.root.transform.position -= 0.005f * Vector3.up;
		}
	
		PhotonNetwork.Destroy ( transform.root.GetComponent<PhotonView>());

        ZSpawner.zombiesTotalOnScene--;
    }
	
	/// <summary>
	/// Blends the zombie from ragdoll back into its get-up animation.
	/// </summary>
	IEnumerator GetUp(float tout){
		yield return new  WaitForSeconds(tout);
		for (int i = 0; i<rgs.Length; i++)
		{
			rgs[i].isKinematic = true;
		}
		animController.speed = 0;

		animController.CrossFade("GetupFront",0);

		animController.enabled = true;
		// Speed ramps up from 0 by 0.01 per fixed step, so the get-up blend eases in over about
		// 100 steps before speed is set to 1.
		while(animController.speed <= 1){
			yield return  new WaitForFixedUpdate();
			animController.speed += 0.01f;
		}
		animController.speed = 1;
	} 
	
	IEnumerator DestroyGarbage_Old(){
        SkinnedMeshRenderer[] hipses = ragdollRendererHips.GetComponentsInChildren<SkinnedMeshRenderer>();
        while (!ragdollRendererHips.transform.gameObject.activeSelf) {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(1);

		lastVisibilityReport=Time.realtimeSinceStartup;
        // Keeps the body while any of the first three renderers is visible locally, or while a
        // remote report arrived within the last 5 seconds of real time.
        while (hipses[0].isVisible || hipses[1].isVisible || hipses[2].isVisible || remoteVisible) {
			if(Time.realtimeSinceStartup-lastVisibilityReport > 5){
				remoteVisible=false;
			}
            for (int i = 0; i < rgs.Length; i++) {
                yield return new WaitForFixedUpdate();
            }
            yield return new WaitForSeconds(2);
        }

        PhotonNetwork.Destroy(transform.root.GetComponent<PhotonView>());//offline
        ZSpawner.zombiesTotalOnScene--;
    }

}
