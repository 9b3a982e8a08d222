// Stand-in for Unity's Light: the settings the scripts read and write.
namespace UnityEngine
{
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public float bounceIntensity = 1f;
        public float range = 10f;
        public LightShadows shadows = LightShadows.None;
    }
}
