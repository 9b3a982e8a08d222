// Stand-in for Unity's AnimationCurve and Keyframe: keys evaluated by linear interpolation,
// held flat before the first key and after the last.
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] keyFrames;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return (Keyframe[])keyFrames.Clone(); }
            set
            {
                keyFrames = (Keyframe[])(value ?? new Keyframe[0]).Clone();
                Array.Sort(keyFrames, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public float Evaluate(float time)
        {
            if (keyFrames.Length == 0) return 0f;
            if (time <= keyFrames[0].time) return keyFrames[0].value;
            for (int i = 1; i < keyFrames.Length; i++)
            {
                Keyframe a = keyFrames[i - 1], b = keyFrames[i];
                if (time > b.time) continue;
                float span = b.time - a.time;
                return span <= 0f ? b.value : a.value + (b.value - a.value) * (time - a.time) / span;
            }
            return keyFrames[keyFrames.Length - 1].value;
        }
    }
}
