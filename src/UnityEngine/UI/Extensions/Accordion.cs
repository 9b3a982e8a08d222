/*
 * Holds serialized settings for an accordion group: whether transitions are instant or tweened,
 * and their duration, defaulting to instant and 0.3 seconds, alongside the required layout, fitter
 * and toggle group.
 */
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    [RequireComponent(typeof(VerticalLayoutGroup), typeof(ContentSizeFitter), typeof(ToggleGroup))]
    [AddComponentMenu("UI/Extensions/Accordion/Accordion Group")]

    public class Accordion : MonoBehaviour {
        [SerializeField]
        private Transition m_Transition = Transition.Instant;

        [SerializeField]
        private float m_TransitionDuration = 0.30f;


        public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
        public float transitionDuration { get { return m_TransitionDuration; } set { m_TransitionDuration = value; } }

        public enum Transition { Instant, Tween };

    }
}
