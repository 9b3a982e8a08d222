// Stand-in for UI Extensions' TextPic: a Text whose links raise onHrefClick with the link's name.
// The host clicks a link of its text with ClickHref(name).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    public class TextPic : Text
    {
        [Serializable] public class HrefClickEvent : UnityEvent<string> { }

        HrefClickEvent onHrefClickField = new HrefClickEvent();
        public HrefClickEvent onHrefClick { get { return onHrefClickField; } set { onHrefClickField = value; } }

        /// Host call: a tap on the text's link <a href=name>; an inactive or disabled text gets no taps.
        public void ClickHref(string name)
        {
            if (isActiveAndEnabled && text.Contains("<a href=" + name + ">")) onHrefClick.Invoke(name);
        }
    }
}
