/*
 * Passes this object's trigger enter and exit events on to handlers that another component
 * assigns.
 */
using UnityEngine;

public class RadarTrigger : MonoBehaviour {

    public delegate void TriggerEnterHandler(Collider col);
    public delegate void TriggerExitHandler(Collider col);

    public TriggerEnterHandler triggerEnter;
    public TriggerEnterHandler triggerExit;

	void Start () {
        
        
	}

	public void OnTriggerEnter(Collider other)
	{

        // Both handlers must be assigned before any trigger event.
        triggerEnter(other);
	}


    public void OnTriggerExit(Collider other)
    {
		triggerExit (other);
    }


}
