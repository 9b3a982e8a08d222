// Stand-in for Unity's Gizmos: editor drawing, which has no editor here to draw in.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
