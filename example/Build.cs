// Shortcuts the scene and prefab builders use to make objects with blank art.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Example
{
    public static class Build
    {
        /// <summary>
        /// Creates the object, then parents it, then adds the components in the order given.
        /// SetParent with false keeps the new object's default local position, rotation and scale
        /// relative to the parent. With a null parent the object stays at the scene root.
        /// </summary>
        public static GameObject Obj(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>
        /// Positions the object after it has been parented, so localPosition is relative to the
        /// parent, or the world position when parent is null.
        /// </summary>
        public static GameObject Obj(string name, Transform parent, Vector3 localPosition, params Type[] components)
        {
            GameObject go = Obj(name, parent, components);
            go.transform.localPosition = localPosition;
            return go;
        }

        public static GameObject Ui(string name, Transform parent, params Type[] components)
        {
            // The RectTransform is added first, before parenting and before any listed component,
            // so every UI object made here has one.
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        public static Text Text(string name, Transform parent, string text = "")
        {
            var t = Ui(name, parent).AddComponent<Text>();
            t.text = text;
            return t;
        }

        public static Image Image(string name, Transform parent)
        {
            return Ui(name, parent).AddComponent<Image>();
        }

        /// <summary>
        /// The Image is added before the Button, giving it a graphic on the same object. A caption
        /// becomes a child named "Text"; with no caption the button has no text child.
        /// </summary>
        public static Button Button(string name, Transform parent, UnityAction onClick = null, string caption = null)
        {
            var b = Ui(name, parent, typeof(Image)).AddComponent<Button>();
            if (onClick != null) b.onClick.AddListener(onClick);
            if (caption != null) Text("Text", b.transform, caption);
            return b;
        }

        public static Toggle Toggle(string name, Transform parent, ToggleGroup group = null)
        {
            var t = Ui(name, parent).AddComponent<Toggle>();
            // A null group leaves the toggle free of any group.
            t.group = group;
            return t;
        }

        public static Slider Slider(string name, Transform parent)
        {
            return Ui(name, parent).AddComponent<Slider>();
        }

        public static AudioClip Clip(string name, float seconds = 1f)
        {
            // The sample count is 44100 per second, truncated: 1.5 seconds gives 66150 samples,
            // and 0.3 seconds gives 13230. The clip is mono and not streamed.
            AudioClip c = AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
            return c;
        }

        public static AudioClip[] Clips(string name, int count)
        {
            // Names run name0 to name(count-1), each clip one second long; a count of 0 returns an
            // empty array.
            var clips = new AudioClip[count];
            for (int i = 0; i < count; i++) clips[i] = Clip(name + i);
            return clips;
        }

        public static Sprite Sprite(string name)
        {
            // A 1×1 texture, a rect covering all of it and a pivot at its bottom-left corner.
            UnityEngine.Sprite s = UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            s.name = name;
            return s;
        }

        public static Material Material(string name)
        {
            return new Material { name = name };
        }

        /// A prefab: built out of the scene, cloned by Instantiate.
        public static GameObject Prefab(string name, Action<GameObject> fill, params Type[] components)
        {
            // The builder is handed to Engine.Prefab. Each run of it makes a root-level object
            // with the listed components and then lets fill add the rest, so fill can rely on
            // those components being there.
            return Engine.Prefab(() =>
            {
                GameObject go = Obj(name, null, components);
                if (fill != null) fill(go);
                return go;
            });
        }

        public static T Get<T>(GameObject go) where T : Component
        {
            // Reuses the first component of type T if the object has one, and adds one otherwise.
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }
    }
}
