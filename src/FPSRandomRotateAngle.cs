/*
 * Turns the object by a random whole-degree angle on each chosen axis when enabled, then repeats
 * that random turn every period seconds in a coroutine, using the transform cached in Awake.
 */
using UnityEngine;

public class FPSRandomRotateAngle : MonoBehaviour {
    public bool RotateX;
    public bool RotateY;
    public bool RotateZ = true;

    public float period;
    Transform t;

    void Awake () {
        t = transform;
	}

    void Start () {
	    
	}

    void OnEnable() {
        Vector3 rotate = Vector3.zero;
        if(RotateX) {
            // Integer arguments pick the int overload, so each angle is a whole number from 0 to
            // 359.
            rotate.x = Random.Range(0, 360);
        }
        if (RotateY) {
            rotate.y = Random.Range(0, 360);
        }
        if (RotateZ) {
            rotate.z = Random.Range(0, 360);
        }
        // Rotate adds to the current rotation rather than replacing it.
        t.Rotate(rotate);

        StartCoroutine(PeriodRandom());
    }


    System.Collections.IEnumerator PeriodRandom() {
        while (true) {
            yield return new WaitForSeconds (period);
            
            Vector3 rotateVector = Vector3.zero;
            if (RotateX) {
                rotateVector.x = Random.Range(0, 360);
            }
            if (RotateY) {
                rotateVector.y = Random.Range(0, 360);
            }
            if (RotateZ) {
                rotateVector.z = Random.Range(0, 360);
            }
            t.Rotate (rotateVector);
        }
    }
}
