/*
 * Measures frames per second from real time and draws the figure at the top centre of the screen,
 * only when the saved showFPS option is on.
 */
using UnityEngine;

public class fpsCounter : MonoBehaviour {

	public static float co1_fps = 0;
	public static float co2_fps = 0;
	public static float co3_fps = 0;

	int frames= 0;
	float fps = 0;
	float updateInterval = 0.5F;
	
	// Value of lastInterval at last update.
	float lastInterval = 0;
	
	void Start()
	{
		bool isFpsR = PlayerPrefs.GetInt("showFPS", 0) > 0 ? true : false;
		// Disabling the component stops Update and OnGUI, so nothing is counted or drawn.
		if (!isFpsR)
			enabled=false;

		frames= 0;
		lastInterval = Time.realtimeSinceStartup;
	}
	
	void Update (){
		++frames;
		float timeNow = Time.realtimeSinceStartup;
		
		if(timeNow > lastInterval + updateInterval)
		{

			// Averages over the real elapsed span; 31 frames in 0.52 seconds gives 59.6.
			fps = frames / (timeNow - lastInterval); 
			frames= 0;
			
			lastInterval = timeNow;
		}
	}
	
	void OnGUI(){
		GUI.Label(new Rect(Screen.width/2,10,100,20),"FPS: "+fps.ToString("F1"));
	}
	
}//fpsCounter
