// Stand-in for UI Extensions' TextPic: a Text whose links raise onHrefClick with the link's name.
// The host clicks a link with ClickHref(name).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    public class TextPic : Text
    {
        [Serializable] public class HrefClickEvent : UnityEvent<string> { }

        HrefClickEvent onHrefClickField = new HrefClickEvent();
        public HrefClickEvent onHrefClick { get { return onHrefClickField; } set { onHrefClickField = value; } }

        /// Host call: a tap on the link of that name; an inactive or disabled text gets no taps.
        public void ClickHref(string name)
        {
            if (isActiveAndEnabled) onHrefClick.Invoke(name);
        }
    }
}
