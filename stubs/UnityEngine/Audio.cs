// Stand-in for Unity's audio (AudioClip, AudioSource): no sound is made. A clip knows its length;
// an AudioSource keeps plain timed state: isPlaying turns false once the clip's length has passed
// in scaled game time (Time.deltaTime, advanced on StandIn.FrameTick) unless it loops.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples < 0 || channels <= 0 || frequency <= 0)
                throw new ArgumentException("AudioClip.Create needs lengthSamples >= 0, channels > 0 and frequency > 0");
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.channels = channels;
            clip.frequency = frequency;
            return clip;
        }

        // A clip from the bytes of a RIFF/WAVE file (length from its fmt and data chunks), or null when
        // the bytes are not a WAV file.
        internal static AudioClip FromWav(string name, byte[] data)
        {
            if (data == null || data.Length < 12 || Ascii(data, 0) != "RIFF" || Ascii(data, 8) != "WAVE") return null;
            int channels = 0, frequency = 0, blockAlign = 0, dataSize = -1;
            int pos = 12;
            while (pos + 8 <= data.Length)
            {
                string id = Ascii(data, pos);
                int size = BitConverter.ToInt32(data, pos + 4);
                int body = pos + 8;
                if (size < 0) return null;
                if (id == "fmt " && body + 16 <= data.Length)
                {
                    channels = BitConverter.ToInt16(data, body + 2);
                    frequency = BitConverter.ToInt32(data, body + 4);
                    blockAlign = BitConverter.ToInt16(data, body + 12);
                }
                else if (id == "data")
                {
                    dataSize = Math.Min(size, data.Length - body);
                    break;
                }
                pos = body + size + (size & 1);
            }
            if (channels <= 0 || frequency <= 0 || blockAlign <= 0 || dataSize < 0) return null;
            return Create(name, dataSize / blockAlign, channels, frequency, false);
        }

        private static string Ascii(byte[] data, int offset)
        {
            return offset + 4 <= data.Length ? Encoding.ASCII.GetString(data, offset, 4) : "";
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;

        // Run-time state (a clone starts silent, then plays on awake like the original would).
        [NonSerialized] private bool m_Playing;      // started (possibly still waiting out a delay)
        [NonSerialized] private bool m_Paused;
        [NonSerialized] private float m_Delay;       // seconds left before the clip starts
        [NonSerialized] private float m_Time;        // position in the clip, seconds
        [NonSerialized] private float m_OneShotLeft; // seconds left of the longest PlayOneShot

        static AudioSource()
        {
            StandIn.FrameTick += TickAll;
        }

        public bool isPlaying { get { return (m_Playing && !m_Paused) || m_OneShotLeft > 0f; } }

        public float time
        {
            get { return m_Time; }
            set { m_Time = Math.Max(0f, value); }
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        // Unity's Play restarts the clip from the start; the source counts as playing during the delay.
        public void PlayDelayed(float delay)
        {
            if (clip == null) return;
            m_Playing = true;
            m_Paused = false;
            m_Delay = Math.Max(0f, delay);
            m_Time = 0f;
        }

        public void PlayOneShot(AudioClip oneShot) { PlayOneShot(oneShot, 1f); }

        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            if (oneShot != null) m_OneShotLeft = Math.Max(m_OneShotLeft, oneShot.length);
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Delay = 0f;
            m_Time = 0f;
            m_OneShotLeft = 0f;
        }

        public void Pause() { if (m_Playing) m_Paused = true; }
        public void UnPause() { m_Paused = false; }

        // Engine messages: a source plays its clip when it becomes active (playOnAwake) and stops when
        // its component or object is switched off.
        private void OnEnable() { if (playOnAwake) Play(); }
        private void OnDisable() { Stop(); }

        private static void TickAll()
        {
            float dt = Time.deltaTime;
            foreach (AudioSource source in Object.FindObjectsOfType<AudioSource>())
                if (source.isActiveAndEnabled) source.Tick(dt);
        }

        private void Tick(float dt)
        {
            if (m_OneShotLeft > 0f) m_OneShotLeft = Math.Max(0f, m_OneShotLeft - dt);
            if (!m_Playing || m_Paused) return;
            float step = dt * Math.Abs(pitch);
            if (m_Delay > 0f)
            {
                float used = Math.Min(m_Delay, step);
                m_Delay -= used;
                step -= used;
                if (m_Delay > 0f) return;
            }
            float length = clip != null ? clip.length : 0f;
            m_Time += step;
            if (m_Time < length) return;
            if (loop && length > 0f) m_Time %= length;
            else Stop();
        }
    }
}
