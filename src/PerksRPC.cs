using UnityEngine;

/// <summary>
/// Holds no behaviour; perk RPCs are handled by PerksProcessor.
/// </summary>
public class PerksRPC : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
