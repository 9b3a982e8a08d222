using UnityEngine;

/// <summary>
/// Moves the object along its forward axis until it lies travelAmount from the local position it
/// started at.
/// </summary>
public class MapBorderMove : MonoBehaviour {

	public float travelAmount = 20.0f;
    public float travelSpeed = 0.1f;

    public Vector3 currentTravel = Vector3.zero;

	// Use this for initialization
	void Start () {
        currentTravel = transform.localPosition;
	}
	
	// Update is called once per frame
	void Update () {  
        if((currentTravel - transform.localPosition).magnitude < travelAmount)
            transform.localPosition += travelSpeed * transform.forward * Time.deltaTime;
    }
}
