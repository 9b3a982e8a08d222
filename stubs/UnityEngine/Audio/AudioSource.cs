// Stand-in for Unity's AudioSource: plays nothing aloud, but is playing for its clip's length
// (scaled time) after Play, for as long as a one-shot lasts, and while looping until stopped.
using System;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float volume = 1f;
        public float pitch = 1f;
        public float spatialBlend;
        [NonSerialized] bool started;
        [NonSerialized] float endAt, oneShotEnd;

        public bool isPlaying
        {
            get
            {
                float now = Time.time;
                return oneShotEnd > now || (started && (loop || now < endAt));
            }
        }

        public void Play() { PlayDelayed(0f); }
        public void PlayDelayed(float delay)
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            started = clip != null;
            // pitch is not applied, so the source stays playing for the clip's full length at any
            // pitch, whereas in Unity a higher pitch ends the clip sooner.
            endAt = Time.time + delay + (clip != null ? clip.length : 0f);
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            oneShotEnd = Mathf.Max(oneShotEnd, Time.time + clip.length);
        }

        public void Stop() { started = false; oneShotEnd = 0f; }

        // The stand-in outputs silence.
        public void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length);
        }

        internal override void EngineActivation(bool active)
        {
            if (!active) Stop();
            else if (enabled && playOnAwake && clip != null) Play();
        }
    }
}
