// Stand-in for Unity's Renderer, MeshRenderer and SkinnedMeshRenderer: materials, shadow settings and
// visibility to the main camera, with OnBecameVisible/OnBecameInvisible sent when it changes.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        [NonSerialized] bool ownsMaterial;
        [NonSerialized] bool visible;

        // As in Unity, reading material gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!ownsMaterial)
                {
                    sharedMaterial = sharedMaterial == null ? new Material() : new Material(sharedMaterial);
                    ownsMaterial = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; ownsMaterial = true; }
        }

        public bool isVisible { get { return visible; } }

        internal override void EngineFrame() { SetVisible(enabled && Camera.InView(Camera.main, transform.position, gameObject.layer)); }
        internal override void EngineActivation(bool active) { if (!active) SetVisible(false); }

        void SetVisible(bool now)
        {
            if (now == visible) return;
            visible = now;
            foreach (Component c in gameObject.components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb != null && !mb.destroyed) Engine.Call(mb, now ? "OnBecameVisible" : "OnBecameInvisible", null, false);
            }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
