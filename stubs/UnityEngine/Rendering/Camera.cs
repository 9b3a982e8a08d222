// Stand-in for Unity's Camera: Camera.main, perspective settings, WorldToScreenPoint and
// ScreenPointToRay from the transform, the vertical field of view and the Screen size.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> active = new List<Camera>();

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        float[] cullDistances = new float[32];
        float fixedAspect;

        public static Camera main
        {
            get
            {
                foreach (Camera c in active) if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public float aspect
        {
            get { return fixedAspect > 0f ? fixedAspect : (float)Screen.width / Screen.height; }
            set { fixedAspect = value; }
        }

        public float[] layerCullDistances
        {
            get { return (float[])cullDistances.Clone(); }
            set
            {
                if (value == null || value.Length != 32) { Debug.LogError("Array needs to contain exactly 32 floats for layerCullDistances."); return; }
                cullDistances = (float[])value.Clone();
            }
        }

        internal override void EngineActivation(bool on)
        {
            active.Remove(this);
            if (on && enabled) active.Add(this);
        }

        float TanHalfFov { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        // Screen pixels from the bottom left; z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = transform.InverseTransformDirection(position - transform.position);
            float h = v.z * TanHalfFov, w = h * aspect;
            // This maps onto the full Screen size; Unity maps onto the camera's pixelRect, which
            // differs when its viewport rect is not the whole screen.
            return new Vector3((v.x / w + 1f) * 0.5f * Screen.width, (v.y / h + 1f) * 0.5f * Screen.height, v.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float t = TanHalfFov;
            var dir = new Vector3((2f * position.x / Screen.width - 1f) * t * aspect, (2f * position.y / Screen.height - 1f) * t, 1f);
            Vector3 world = transform.TransformDirection(dir);
            return new Ray(transform.position + world * nearClipPlane, world);
        }

        // Whether a point is inside the camera's view frustum and within its layer's cull distance.
        internal static bool InView(Camera cam, Vector3 point, int layer)
        {
            if (cam == null) return false;
            Vector3 v = cam.transform.InverseTransformDirection(point - cam.transform.position);
            if (v.z < cam.nearClipPlane || v.z > cam.farClipPlane) return false;
            float cull = layer >= 0 && layer < 32 ? cam.cullDistances[layer] : 0f;
            if (cull > 0f && v.z > cull) return false;
            float h = v.z * cam.TanHalfFov;
            return Mathf.Abs(v.y) <= h && Mathf.Abs(v.x) <= h * cam.aspect;
        }
    }
}
