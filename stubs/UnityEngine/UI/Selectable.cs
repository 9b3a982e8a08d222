// Stand-in for Unity UI's Selectable, ColorBlock, Button and Slider. The host clicks a Button
// with Click(), which does nothing while the button is not interactable or not active and enabled.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = Color.white,
                    highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
                    pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
                    disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f
                };
            }
        }
    }

    public class Selectable : Behaviour
    {
        bool interactableField = true;
        ColorBlock colorsField = ColorBlock.defaultColorBlock;

        public bool interactable { get { return interactableField; } set { interactableField = value; } }
        public ColorBlock colors { get { return colorsField; } set { colorsField = value; } }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent onClickField = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return onClickField; } set { onClickField = value; } }

        /// Host call: a tap on the button.
        public void Click()
        {
            if (interactable && isActiveAndEnabled) onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        float valueField;

        /// <summary>
        /// Clamped to 0..1 and raising no event in this stub, unlike Unity's Slider, which clamps
        /// to its minValue..maxValue range and invokes onValueChanged when the value changes.
        /// </summary>
        public float value { get { return valueField; } set { valueField = Mathf.Clamp01(value); } }
    }
}
