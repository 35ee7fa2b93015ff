// Stand-in for Unity's Animator (with AnimatorStateInfo) and ParticleSystem: plain timed state, no
// curves and no particles. Both advance on StandIn.FrameTick by scaled time (Time.deltaTime).
// An Animator's state machine is what the host tells it (Unity keeps it in an editor-made controller):
//   animator.defaultState = "Idle";                          // the state it starts in
//   animator.SetTransition("Rotate", true, "EnvelopeRotate", 1.5f);   // SetBool("Rotate", true) goes there
//   animator.SetStateLength("up", 0.8f);                     // seconds for one play (default 1)
// normalizedTime is the time spent in the current state over its length (1 = one play finished).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private readonly string m_Name;

        internal AnimatorStateInfo(string name, float normalizedTime, float length)
        {
            m_Name = name ?? "";
            this.normalizedTime = normalizedTime;
            this.length = length;
        }

        public float normalizedTime { get; }
        public float length { get; }
        public int shortNameHash { get { return Animator.StringToHash(m_Name); } }

        // The state's name, or its full path ("Base Layer.Rotate").
        public bool IsName(string name)
        {
            if (name == null) return false;
            return name == m_Name || name.EndsWith("." + m_Name, StringComparison.Ordinal);
        }
    }

    public class Animator : Behaviour
    {
        // The set-up is carried into clones (Instantiate); parameters and the current state are not.
        [Serializable]
        private sealed class Transition
        {
            public string Parameter;
            public object Value; // null: a trigger
            public string State;
        }

        [Serializable]
        private sealed class StateSeconds
        {
            public string State;
            public float Seconds;
        }

        private readonly List<Transition> m_Transitions = new List<Transition>();
        private readonly List<StateSeconds> m_StateLengths = new List<StateSeconds>();
        private string m_DefaultState = "";
        [NonSerialized] private readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
        [NonSerialized] private string m_State; // null: the default state
        [NonSerialized] private float m_StateTime;

        public float speed = 1f;

        static Animator()
        {
            StandIn.FrameTick += TickAll;
        }

        // ---- host set-up (stand-in only) ----

        // The state the animator starts in (and returns to when switched off and on).
        public string defaultState
        {
            get { return m_DefaultState; }
            set { m_DefaultState = value ?? ""; }
        }

        // Setting the parameter to this value (a bool, int or float; null or true for a trigger) moves
        // the animator to the state, which then plays for length seconds.
        public void SetTransition(string parameter, object value, string stateName, float length = 1f)
        {
            if (parameter == null || stateName == null) throw new ArgumentNullException(parameter == null ? "parameter" : "stateName");
            m_Transitions.Add(new Transition { Parameter = parameter, Value = value, State = stateName });
            SetStateLength(stateName, length);
        }

        public void SetStateLength(string state, float seconds)
        {
            if (seconds <= 0f) throw new ArgumentException("a state length must be positive");
            m_StateLengths.RemoveAll(e => e.State == (state ?? ""));
            m_StateLengths.Add(new StateSeconds { State = state ?? "", Seconds = seconds });
        }

        // ---- Unity API ----

        public void SetBool(string name, bool value) { SetParameter(name, value); }
        public void SetInteger(string name, int value) { SetParameter(name, value); }
        public void SetFloat(string name, float value) { SetParameter(name, value); }

        public bool GetBool(string name) { object v; return m_Parameters.TryGetValue(name, out v) && v is bool && (bool)v; }
        public int GetInteger(string name) { object v; return m_Parameters.TryGetValue(name, out v) && v is int ? (int)v : 0; }
        public float GetFloat(string name) { object v; return m_Parameters.TryGetValue(name, out v) && v is float ? (float)v : 0f; }

        public void SetTrigger(string name)
        {
            foreach (Transition t in m_Transitions)
            {
                if (t.Parameter == name && (t.Value == null || true.Equals(t.Value))) { Play(t.State); return; }
            }
        }

        public void ResetTrigger(string name) { }

        public void Play(string stateName)
        {
            m_State = stateName ?? "";
            m_StateTime = 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            string state = m_State ?? m_DefaultState;
            float length = StateLength(state);
            return new AnimatorStateInfo(state, m_StateTime / length, length);
        }

        public static int StringToHash(string name) { return (name ?? "").GetHashCode(); }

        private void SetParameter(string name, object value)
        {
            object old;
            bool changed = !m_Parameters.TryGetValue(name, out old) || !old.Equals(value);
            m_Parameters[name] = value;
            if (!changed) return;
            foreach (Transition t in m_Transitions)
            {
                if (t.Parameter == name && t.Value != null && SameValue(t.Value, value)) { Play(t.State); return; }
            }
        }

        private static bool SameValue(object wanted, object value)
        {
            if (wanted is bool || value is bool) return wanted.Equals(value);
            return Convert.ToDouble(wanted) == Convert.ToDouble(value);
        }

        private float StateLength(string state)
        {
            StateSeconds entry = m_StateLengths.Find(e => e.State == (state ?? ""));
            return entry != null ? entry.Seconds : 1f;
        }

        // Engine message: like Unity, switching the animator off resets its state and parameters.
        private void OnDisable()
        {
            m_Parameters.Clear();
            m_State = null;
            m_StateTime = 0f;
        }

        private static void TickAll()
        {
            float dt = Time.deltaTime;
            foreach (Animator a in Object.FindObjectsOfType<Animator>())
            {
                if (a.isActiveAndEnabled) a.m_StateTime += dt * a.speed;
            }
        }
    }

    // Plays on awake by default (an instantiated particle prefab plays by itself); a non-looping
    // system stops after duration seconds. isStopped is true once it has stopped or never played.
    public class ParticleSystem : Component
    {
        public float duration = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public bool enableEmission = true;

        [NonSerialized] private bool m_Playing;
        [NonSerialized] private bool m_Paused;
        [NonSerialized] private float m_Time;

        static ParticleSystem()
        {
            StandIn.FrameTick += TickAll;
        }

        public bool isPlaying { get { return m_Playing && !m_Paused; } }
        public bool isStopped { get { return !m_Playing; } }
        public bool isPaused { get { return m_Playing && m_Paused; } }
        public float time { get { return m_Time; } }

        // Like Unity, Play and Stop also act on the child systems by default.
        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
                ps.PlaySelf();
        }

        public void Stop() { Stop(true); }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
            {
                ps.m_Playing = false;
                ps.m_Paused = false;
                ps.m_Time = 0f;
            }
        }

        // A playing system keeps going; a paused one resumes where it was.
        private void PlaySelf()
        {
            if (!m_Paused) { if (m_Playing) return; m_Time = 0f; }
            m_Playing = true;
            m_Paused = false;
        }

        public void Pause() { if (m_Playing) m_Paused = true; }

        // Engine messages: play on awake when the object becomes active; stop when it is switched off.
        private void OnEnable() { if (playOnAwake) PlaySelf(); }
        private void OnDisable() { Stop(false); }

        private static void TickAll()
        {
            float dt = Time.deltaTime;
            foreach (ParticleSystem ps in Object.FindObjectsOfType<ParticleSystem>())
            {
                if (!ps.m_Playing || ps.m_Paused) continue;
                ps.m_Time += dt;
                if (!ps.loop && ps.m_Time >= ps.duration) ps.Stop(false);
            }
        }
    }
}
