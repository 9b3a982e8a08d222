// Stand-in for Unity's Post Processing Stack v1 (UnityEngine.PostProcessing): the behaviour, its
// profile and the vignette model keep their values and draw nothing.
namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    // A profile is an asset: clones of a camera share the same profile, as in Unity.
    public class PostProcessingProfile : Object
    {
        public VignetteModel vignette = new VignetteModel();
    }

    public class VignetteModel
    {
        public struct Settings
        {
            public float intensity;
        }

        Settings settingsField = new Settings { intensity = 0.45f };

        public bool enabled { get; set; }
        // A copy of the struct: callers change it and assign it back.
        public Settings settings { get { return settingsField; } set { settingsField = value; } }
    }
}
