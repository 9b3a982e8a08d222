// Stand-in for Unity UI's Toggle and ToggleGroup: isOn fires onValueChanged when it changes; an
// active toggle in an active group switches the group's other toggles off when turned on, and
// cannot turn off the group's last one unless allowSwitchOff.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        bool isOnField;
        ToggleGroup groupField;
        ToggleEvent onValueChangedField = new ToggleEvent();

        public ToggleEvent onValueChanged { get { return onValueChangedField; } set { onValueChangedField = value; } }

        public ToggleGroup group
        {
            get { return groupField; }
            set
            {
                if (groupField != null) groupField.Unregister(this);
                groupField = value;
                if (groupField != null && isActiveAndEnabled) groupField.Register(this);
            }
        }

        public bool isOn
        {
            get { return isOnField; }
            set
            {
                if (value == isOnField) return;
                bool inGroup = groupField != null && groupField.isActiveAndEnabled && isActiveAndEnabled;
                if (!value && inGroup && !groupField.allowSwitchOff && !groupField.ActiveToggles().Any(t => t != this)) return;
                isOnField = value;
                if (value && inGroup) groupField.SwitchOffAllBut(this);
                onValueChanged.Invoke(value);
            }
        }

        /// Host call: a tap on the toggle flips it (its group keeps one of its toggles on).
        public void Click()
        {
            if (interactable && isActiveAndEnabled) isOn = !isOn;
        }

        internal override void EngineActivation(bool active)
        {
            if (groupField == null) return;
            if (active && isActiveAndEnabled) groupField.Register(this);
            else if (!active) groupField.Unregister(this);
        }
    }

    public class ToggleGroup : Behaviour
    {
        [NonSerialized] readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff;

        public IEnumerable<Toggle> ActiveToggles() { return toggles.Where(t => t.isOn).ToArray(); }

        internal void Register(Toggle t) { if (!toggles.Contains(t)) toggles.Add(t); }
        internal void Unregister(Toggle t) { toggles.Remove(t); }
        internal void SwitchOffAllBut(Toggle on)
        {
            foreach (Toggle t in toggles.ToArray()) if (t != on) t.isOn = false;
        }
    }
}
