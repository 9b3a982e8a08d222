// Stand-in for Fast Shadows' FS_ShadowSimple: a blob shadow that keeps its light direction and draws nothing.
using UnityEngine;

public class FS_ShadowSimple : MonoBehaviour
{
    public Vector3 lightDirection = Vector3.down;
}
