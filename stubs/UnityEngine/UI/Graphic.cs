// Stand-in for Unity UI's Graphic, Text and Image: the colour, text and sprite they show.
using System;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        Color colorField = Color.white;
        public virtual Color color { get { return colorField; } set { colorField = value; } }
    }

    public class Text : Graphic
    {
        string textField = "";
        public virtual string text { get { return textField; } set { textField = value ?? ""; } }
    }

    public class Image : Graphic
    {
        Sprite spriteField;
        public Sprite sprite { get { return spriteField; } set { spriteField = value; } }
    }
}
