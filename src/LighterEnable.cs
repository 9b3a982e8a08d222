/*
 * Sets this object's Light on or off from the static isEnabled on start and whenever it is
 * enabled, with no bounce light. OnEnable also fixes its range and intensity.
 */
using UnityEngine;


public class LighterEnable : MonoBehaviour {

	private Light lightSource;
	public static bool isEnabled = false;

	// Use this for initialization
	void Start () {
		lightSource = transform.GetComponent<Light> ();
		lightSource.enabled = isEnabled;
		lightSource.bounceIntensity = 0.0f;
	}

	void OnEnable()
	{
		lightSource = transform.GetComponent<Light> ();
		lightSource.enabled = isEnabled;
		lightSource.bounceIntensity = 0.0f;
		lightSource.range = 100.0f;
		lightSource.intensity = 0.8f;

	}
}
