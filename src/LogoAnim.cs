/*
 * Waits one second, then grows the logo along curve, then loops the menu music. Once the music
 * plays, the logo pulses each frame with the average of two output samples.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class logoAnim : MonoBehaviour {

	RectTransform logoRect;
	Image logoImg;
	AudioSource musicSource;
	public AudioClip menuMusic;

	float[] musicSamples = new float[2];
	float step;

	Vector3 scal = Vector3.zero; 
	public AnimationCurve curve, loopCurve;

	void Start () {

		musicSource = transform.root.gameObject.AddComponent<AudioSource>();

		logoRect = GetComponent<RectTransform>();
		logoImg = GetComponent<Image>();

		StartCoroutine(AnimProcessing());
	}

	IEnumerator AnimProcessing() {
		//start logo zoom 
		yield return new WaitForSeconds(1f);
		logoImg.enabled = true;

		while(step < 1f) {
			// With a 0.01 step per frame, the zoom takes about 100 frames; float rounding can add
			// one more.
			step += 0.01f;
			scal = Vector3.one * curve.Evaluate(step);
			logoRect.localScale = scal;

			yield return new WaitForEndOfFrame();
		}
		
		musicSource.clip = menuMusic;
		musicSource.loop = true;
		musicSource.Play();

		step = 0f;

		while (true) {
			
			musicSource.GetOutputData(musicSamples, 0);
			scal = (1f + ComputeAverage()) * Vector3.one;

			// Lerping 20% toward the target each frame smooths the beat-driven scaling.
			logoRect.localScale = Vector3.Lerp(logoRect.localScale, scal, 0.2f);
			yield return new WaitForEndOfFrame();
		}
		
	}

	float ComputeAverage() {
		
		float ave = 0f;
		
		for (int i = 0; i < musicSamples.Length; i++) {
			ave += musicSamples[i];
		}
		
		// The sum is clamped to 0–1 and then scaled by 0.1, so the target scale stays between 1
		// and 1.1; a negative average gives 1.
		return 0.1f * Mathf.Clamp01(ave / musicSamples.Length);
		
	}
}
