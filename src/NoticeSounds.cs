using UnityEngine;

public class NoticeSounds : MonoBehaviour {

    public AudioClip headShotClip;
    public static bool headshotTrigger;
    private AudioSource audioNoticer;

    public Transform effects;

	// Use this for initialization
	void Start () {
        // Static, so every instance's Start clears the flag for all instances.
        headshotTrigger = false;
        audioNoticer = GetComponent<AudioSource>();
    }
	
	// Update is called once per frame
	void Update () {
        if(Input.GetKeyDown(KeyCode.F8))
        {
            // F8 toggles the effects object; effects must be assigned in the Inspector.
            effects.gameObject.SetActive(!effects.gameObject.activeSelf);
        }
    }
}
