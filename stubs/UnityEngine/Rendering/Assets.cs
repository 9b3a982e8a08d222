// Stand-in for Unity's rendering assets: Material (named colour properties), Mesh, Texture2D,
// Sprite, and AssetBundle (declared by the menu, never loaded).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        // Host: a blank material, its main colour white as in Unity's standard shader.
        public Material() { colors["_Color"] = Color.white; }
        public Material(Material source)
        {
            name = source.name;
            foreach (var p in source.colors) colors[p.Key] = p.Value;
        }

        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name)
        {
            Color c;
            return colors.TryGetValue(name, out c) ? c : new Color(0f, 0f, 0f, 0f);
        }
    }

    public class Mesh : Object { }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot };
        }
    }

    public class AssetBundle : Object { }
}
