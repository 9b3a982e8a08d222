// Stand-in for Unity's Animator and its companions (AnimatorStateInfo, controllers,
// StateMachineBehaviour, AvatarIKGoal): parameters, per-layer current state set by Play/CrossFade
// with a notional 1 s length (or the host's), layer weights, IK targets, state behaviours and
// OnAnimatorIK. The host names layers through layerNames, attaches behaviours with
// AddStateBehaviour and lets a trigger lead into a state of its own length with AddTransition.
// What the clips would move, the host gives as data: the root motion's velocity (rootVelocity) and
// bones that swing out and back (AddSwing).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    public class RuntimeAnimatorController : Object { }
    public class AnimatorOverrideController : RuntimeAnimatorController { }

    public class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public struct AnimatorStateInfo
    {
        int fullPath, shortName;
        float time, len;

        internal AnimatorStateInfo(string layerName, string stateName, float time, float length)
        {
            fullPath = Animator.StringToHash(layerName + "." + stateName);
            shortName = Animator.StringToHash(stateName);
            this.time = time;
            len = length;
        }

        public int shortNameHash { get { return shortName; } }
        public float length { get { return len; } }
        public float normalizedTime { get { return time / len; } }
        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == fullPath || h == shortName;
        }
    }

    public class Animator : Behaviour
    {
        internal const float StateLength = 1f;

        class LayerState { public string state = ""; public float time; }

        [Serializable]
        class Swing
        {
            public string parameter;
            public Transform bone;
            public Vector3 rest, reach;
            public float period;
            [NonSerialized] public float time;
        }

        public float speed = 1f;
        public bool applyRootMotion = true;
        // Host: the clips' root motion, a velocity in the body's axes for the current parameters.
        public Func<Animator, Vector3> rootVelocity;
        List<Swing> swings = new List<Swing>();
        public RuntimeAnimatorController runtimeAnimatorController;
        // Host: the controller's layer names, in order (GetLayerIndex looks them up).
        public string[] layerNames = { "Base Layer" };
        List<KeyValuePair<string, StateMachineBehaviour>> stateBehaviours = new List<KeyValuePair<string, StateMachineBehaviour>>();
        Dictionary<string, string> transitions = new Dictionary<string, string>();
        Dictionary<string, float> stateLengths = new Dictionary<string, float>();

        [NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [NonSerialized] readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized] readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        [NonSerialized] readonly Dictionary<int, LayerState> layers = new Dictionary<int, LayerState>();
        [NonSerialized] readonly Vector3[] ikPositions = new Vector3[4];
        [NonSerialized] readonly Quaternion[] ikRotations = { Quaternion.identity, Quaternion.identity, Quaternion.identity, Quaternion.identity };
        [NonSerialized] readonly float[] ikPositionWeights = new float[4];
        [NonSerialized] readonly float[] ikRotationWeights = new float[4];

        // Host: attaches a behaviour to the state of that name (on every layer).
        public void AddStateBehaviour(string state, StateMachineBehaviour b)
        {
            stateBehaviours.Add(new KeyValuePair<string, StateMachineBehaviour>(state, b));
        }

        // Host: setting the trigger moves the base layer into the state (a transition from Any State,
        // which uses the trigger up); the state's clip lasts length seconds.
        public void AddTransition(string trigger, string state, float length)
        {
            transitions[trigger] = state;
            stateLengths[state] = length;
        }

        // Host: a bone the clips move from where it is out by reach (in its parent's axes) and back:
        // once while the state a trigger leads into (AddTransition) plays, or every period seconds
        // while a bool is set.
        public void AddSwing(string parameter, Transform bone, Vector3 reach, float period)
        {
            swings.Add(new Swing { parameter = parameter, bone = bone, rest = bone.localPosition, reach = reach, period = period });
        }

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { bool v; return bools.TryGetValue(name, out v) && v; }
        public void SetTrigger(string name)
        {
            string state;
            if (isActiveAndEnabled && transitions.TryGetValue(name, out state)) Enter(0, state, 0f);
            else bools[name] = true;
        }
        public void ResetTrigger(string name) { bools[name] = false; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        // Damped form: the value is set at once.
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { floats[name] = value; }
        public float GetFloat(string name) { float v; return floats.TryGetValue(name, out v) ? v : 0f; }

        public int GetLayerIndex(string layerName) { return Array.IndexOf(layerNames, layerName); }
        public void SetLayerWeight(int layerIndex, float weight) { weights[layerIndex] = weight; }

        public void Play(string stateName) { Enter(-1, stateName, 0f); }
        public void Play(string stateName, int layer) { Enter(layer, stateName, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { Enter(layer, stateName, normalizedTime); }
        public void CrossFade(string stateName, float normalizedTransitionDuration) { Enter(-1, stateName, 0f); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Enter(layer, stateName, 0f); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) { Enter(-1, stateName, 0f); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer) { Enter(layer, stateName, 0f); }
        // Leaves recorder playback mode; the stand-in has no recorder, so there is nothing to leave.
        public void StopPlayback() { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            LayerState ls = Layer(layerIndex);
            return new AnimatorStateInfo(LayerName(layerIndex), ls.state, ls.time, Length(ls.state));
        }

        // The body's centre: with no avatar, the mean position of the animated hierarchy.
        public Vector3 bodyPosition
        {
            get
            {
                Vector3 sum = Vector3.zero;
                int n = 0;
                foreach (Transform t in GetComponentsInChildren<Transform>()) { sum += t.position; n++; }
                return n > 0 ? sum / n : transform.position;
            }
        }

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { ikPositions[(int)goal] = goalPosition; }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { ikRotations[(int)goal] = goalRotation; }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { ikPositionWeights[(int)goal] = Mathf.Clamp01(value); }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { ikRotationWeights[(int)goal] = Mathf.Clamp01(value); }
        public Vector3 GetIKPosition(AvatarIKGoal goal) { return ikPositions[(int)goal]; }
        public float GetIKPositionWeight(AvatarIKGoal goal) { return ikPositionWeights[(int)goal]; }
        public float GetIKRotationWeight(AvatarIKGoal goal) { return ikRotationWeights[(int)goal]; }

        float Length(string state) { float l; return stateLengths.TryGetValue(state, out l) ? l : StateLength; }

        string LayerName(int layer) { return layer >= 0 && layer < layerNames.Length ? layerNames[layer] : "Layer " + layer; }

        LayerState Layer(int layer)
        {
            LayerState ls;
            if (!layers.TryGetValue(layer, out ls)) layers[layer] = ls = new LayerState();
            return ls;
        }

        // Leaves the layer's current state (OnStateExit) and enters the named one (OnStateEnter).
        void Enter(int layer, string stateName, float normalizedTime)
        {
            if (layer < 0) layer = 0;
            LayerState ls = Layer(layer);
            if (ls.state != "") Notify(layer, (b, info) => b.OnStateExit(this, info, layer));
            ls.state = stateName;
            ls.time = normalizedTime * Length(stateName);
            Notify(layer, (b, info) => b.OnStateEnter(this, info, layer));
        }

        // Calls the behaviours attached to the layer's current state.
        void Notify(int layer, Action<StateMachineBehaviour, AnimatorStateInfo> call)
        {
            string state = Layer(layer).state;
            foreach (var entry in stateBehaviours.ToArray())
                if (entry.Key == state && entry.Value != null) call(entry.Value, GetCurrentAnimatorStateInfo(layer));
        }

        internal override void EngineFrame()
        {
            var current = new List<KeyValuePair<int, LayerState>>(layers);
            foreach (var l in current) l.Value.time += Time.deltaTime * speed;
            foreach (var l in current)
            {
                int layer = l.Key;
                if (l.Value.state != "") Notify(layer, (b, info) => b.OnStateUpdate(this, info, layer));
            }
            if (!enabled || destroyed) return;
            if (applyRootMotion && rootVelocity != null)
            {
                // Through the CharacterController when one is on and enabled, as Unity moves it.
                Vector3 step = transform.rotation * rootVelocity(this) * (Time.deltaTime * speed);
                CharacterController cc = GetComponent<CharacterController>();
                if (cc != null && cc.enabled) cc.Move(step);
                else transform.position += step;
            }
            foreach (Swing s in swings)
            {
                if (s.bone == null) continue;
                string state;
                float phase;
                if (transitions.TryGetValue(s.parameter, out state))
                    phase = Layer(0).state == state ? Mathf.Min(Layer(0).time / Length(state), 1f) : 0f;
                else
                {
                    s.time = GetBool(s.parameter) ? s.time + Time.deltaTime * speed : 0f;
                    phase = s.time / s.period % 1f;
                }
                s.bone.localPosition = s.rest + s.reach * Mathf.Sin(Mathf.PI * phase);
            }
            foreach (Component c in gameObject.components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb != null && mb.enabled && !mb.destroyed) Engine.Call(mb, "OnAnimatorIK", 0, true);
            }
        }
    }
}
