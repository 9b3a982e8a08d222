/*
 * Each frame moves the object 1% of the way toward a random point exactly pulseGain away from its
 * start position, making it jitter.
 */
using UnityEngine;

public class LightPulsation : MonoBehaviour {

	Light fireLight;
	float intensity;
	Vector3 pos;

	public float pulseGain = 0.1f;

	void Start () {

		fireLight = transform.GetComponent<Light>();
		intensity = fireLight.intensity;
		pos = transform.position;
	}

	void Update () {

		transform.position = Vector3.Lerp(transform.position, pos + pulseGain * UnityEngine.Random.onUnitSphere, 0.01f);
	}
}
