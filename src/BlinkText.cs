using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BlinkText : MonoBehaviour {
	Text txt;
	Color c;
	public float period = 0.5f;
	private void OnEnable() {
		txt = GetComponent<Text>();
		c = txt.color;
		StartCoroutine(blinkObject());
	}
	private void OnDisable() {
		// Stops the running loop, so an enable after a disable runs only one.
		StopAllCoroutines();
	}

	/// <summary>
	/// Toggles alpha between 0.92 and 0.3 each period, keeping the text's own colour channels.
	/// </summary>
	IEnumerator blinkObject() {
		while (true) {
			yield return new WaitForSeconds(period);
			if (c.a < 0.9f)
				c.a = 0.92f;
			else
				c.a = 0.3f;
			txt.color = c;
		}
	}

}
