using UnityEngine;

/// <summary>
/// Holds the lazerWall reference assigned in the Inspector; Start does nothing.
/// </summary>
public class ProximityTrigger : MonoBehaviour {

	public Transform lazerWall;

	// Use this for initialization
	void Start () 
	{
		
	}
}
