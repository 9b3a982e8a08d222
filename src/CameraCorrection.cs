/*
 * Turns the object about its up axis by an amount scaled to the screen's aspect ratio, then each
 * frame eases it toward either that rest rotation or a second one turned back, as isRotate
 * selects.
 */
using UnityEngine;

public class CameraCorrection : MonoBehaviour {

    private Quaternion defRotation;
    private Vector3 eulerRotated;
    public bool isRotate;
    private float ratio = 1;
   
	void Start () {
        ratio = ((float)Screen.width) / ((float)Screen.height);
        Debug.Log("Ratio: " + ratio);
        // The ratio is long side over short, so it is at least 1; 1920x1080 gives 1.778, a 24.9
        // degree turn and a rotated target 30.2 degrees back.
        if (ratio < 1.0f)
        {
            ratio = ((float)Screen.height) / ((float)Screen.width);
        }
            transform.Rotate(Vector3.up, 14 * ratio);
        defRotation = transform.rotation;
        eulerRotated = defRotation.eulerAngles - 17 * ratio * Vector3.up;
	}
	void Update () {
        if (isRotate)
        {
            // A factor of 7 * deltaTime closes part of the gap each frame, so the motion slows as
            // it nears the target.
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(eulerRotated), 7 * Time.deltaTime);
        }
        else
        {
            transform.rotation = Quaternion.Lerp(transform.rotation, defRotation, 7 * Time.deltaTime);
        }
	}
}
