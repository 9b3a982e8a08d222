/*
 * Logs the name of each link clicked in the TextPic on this object, subscribing while enabled and
 * unsubscribing when disabled.
 */
using UnityEngine;

public class testHref : MonoBehaviour {
	public UnityEngine.UI.Extensions.TextPic textPic;
		
	void Awake()
	{
		textPic = GetComponent<UnityEngine.UI.Extensions.TextPic> ();
	}
	void OnEnable()
	{
		textPic.onHrefClick.AddListener(OnHrefClick);
	}
	void OnDisable()
	{
		textPic.onHrefClick.RemoveListener(OnHrefClick);
	}

	void OnHrefClick(string hrefName)
	{
		Debug.Log("Click on the " + hrefName);
	}
}
