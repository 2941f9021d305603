// Stand-in for Unity audio (AudioSource, AudioClip): nothing is heard; a source plays for its clip's length of simulated time (a placeholder clip lasts 1 s).
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        [SerializeField] float m_Length;
        public AudioClip() { }
        // A blank clip of that name and length (seconds), as the asset stand-ins make them.
        internal AudioClip(string name, float length) { this.name = name; m_Length = length; }
        public float length => m_Length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        [NonSerialized] bool playing;
        [NonSerialized] float startedAt, pausedPosition = -1f;

        public bool isPlaying
        {
            get
            {
                if (!playing || clip == null) return false;
                if (loop || Time.time - startedAt < clip.length) return true;
                playing = false;
                return false;
            }
        }

        public void Play()
        {
            if (clip == null) return;
            // After Pause, Play resumes where the clip stopped.
            startedAt = Time.time - (pausedPosition >= 0f ? pausedPosition : 0f);
            pausedPosition = -1f;
            playing = true;
        }

        public void Pause()
        {
            if (!isPlaying) return;
            pausedPosition = Time.time - startedAt;
            playing = false;
        }

        public void Stop() { playing = false; pausedPosition = -1f; }

        // A one-shot mixes over the source without changing its clip or isPlaying.
        public void PlayOneShot(AudioClip clip) { }
    }
}
