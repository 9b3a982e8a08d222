/*
 * Gives the main camera per-layer cull distances from this array, replacing each zero with the
 * camera's far clip distance.
 */
using UnityEngine;

public class CamClippingDistances : MonoBehaviour {

    public float[] layerDistances;

 void Start () {
       for (int i = 0; i < layerDistances.Length; i++){
          if (layerDistances[i] == 0f){
              layerDistances[i] = Camera.main.farClipPlane;
          }
       }
        Camera.main.layerCullDistances = layerDistances;
 }
}
