using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sounds. Clips are Resources paths without extension ("UI/shiny"). Every play
/// gets its own AudioSource on a child of the "AudioManager" object, which survives scene loads;
/// the child is named after the path (or clip) while it plays. Background music has its own
/// "BgMusic" child.
/// </summary>
public class AudioManager : MonoBehaviour
{
    private static AudioManager s_instance;

    public static AudioManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                var go = new GameObject("AudioManager");
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<AudioManager>();
            }
            return s_instance;
        }
    }

    private class Voice
    {
        public string id;
        public string path;
        public bool music;
        public bool waiting;
        public AudioSource source;
    }

    private readonly List<Voice> m_voices = new List<Voice>();
    private readonly Stack<AudioSource> m_idle = new Stack<AudioSource>();
    private readonly Dictionary<string, AudioClip> m_clips = new Dictionary<string, AudioClip>();
    private AudioSource m_bgMusic;

    void Awake()
    {
        if (s_instance != null && s_instance != this)
        {
            Destroy(gameObject);
            return;
        }
        s_instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        if (s_instance == this)
            s_instance = null;
    }

    /// <summary>
    /// One-shot effect. Despite its name, duration is a delay in seconds before it starts.
    /// </summary>
    public void PlaySoundEffect(string path, float volume = 1f, float duration = 0f)
    {
        Play(LoadClip(path), path, volume, false, duration, false);
    }

    public void PlaySoundEffect(AudioClip clip, float volume = 1f, float duration = 0f)
    {
        Play(clip, null, volume, false, duration, false);
    }

    /// <summary>
    /// Stops every effect started from this path, including ones still waiting for their delay.
    /// </summary>
    public void StopSoundEffect(string path)
    {
        StopWhere(v => !v.music && v.path == path);
    }

    /// <summary>
    /// Starts a separate instance and returns its id for StopMusicByGUID; string.Empty (never
    /// null) when the clip is missing. With exclusive, other instances of the path stop first.
    /// </summary>
    public string PlayMusic(string path, float volume = 1f, bool loop = false, bool exclusive = false)
    {
        if (exclusive)
            StopMusicByPath(path);
        var voice = Play(LoadClip(path), path, volume, loop, 0, true);
        return voice != null ? voice.id : string.Empty;
    }

    public string PlayMusic(AudioClip clip, float volume = 1f, bool loop = false, bool exclusive = false)
    {
        if (exclusive && clip != null)
            StopWhere(v => v.music && v.source.clip == clip);
        var voice = Play(clip, null, volume, loop, 0, true);
        return voice != null ? voice.id : string.Empty;
    }

    public void StopMusicByGUID(string id)
    {
        if (string.IsNullOrEmpty(id))
            return;
        StopWhere(v => v.music && v.id == id);
    }

    public void StopMusicByPath(string path)
    {
        if (string.IsNullOrEmpty(path))
            return;
        StopWhere(v => v.music && v.path == path);
    }

    /// <summary>
    /// Replaces the single background track; the same clip already playing is left alone.
    /// </summary>
    public void PlayBgMusic(AudioClip clip, bool loop)
    {
        if (m_bgMusic == null)
            m_bgMusic = NewSource("BgMusic");
        if (m_bgMusic.clip == clip && m_bgMusic.isPlaying)
        {
            m_bgMusic.loop = loop;
            return;
        }
        m_bgMusic.Stop();
        m_bgMusic.clip = clip;
        m_bgMusic.loop = loop;
        m_bgMusic.volume = 1f;
        if (clip != null)
            m_bgMusic.Play();
    }

    private AudioClip LoadClip(string path)
    {
        if (string.IsNullOrEmpty(path))
            return null;
        AudioClip clip;
        if (!m_clips.TryGetValue(path, out clip) || clip == null)
        {
            clip = Resources.Load<AudioClip>(path);
            if (clip != null)
                m_clips[path] = clip;
        }
        return clip;
    }

    private Voice Play(AudioClip clip, string path, float volume, bool loop, float delay, bool music)
    {
        if (clip == null)
            return null;
        var voice = new Voice
        {
            id = Guid.NewGuid().ToString(),
            path = path,
            music = music,
            source = TakeSource(path ?? clip.name)
        };
        voice.source.clip = clip;
        voice.source.volume = volume;
        voice.source.loop = loop;
        m_voices.Add(voice);
        if (delay > 0)
        {
            voice.waiting = true;
            StartCoroutine(PlayLater(voice, delay));
        }
        else
        {
            voice.source.Play();
        }
        return voice;
    }

    private IEnumerator PlayLater(Voice voice, float delay)
    {
        yield return new WaitForSeconds(delay);
        // A stop during the delay took the voice out of the list.
        if (voice.waiting && m_voices.Contains(voice))
        {
            voice.waiting = false;
            voice.source.Play();
        }
    }

    private void StopWhere(Predicate<Voice> match)
    {
        for (int i = m_voices.Count - 1; i >= 0; i--)
        {
            var voice = m_voices[i];
            if (match(voice))
            {
                m_voices.RemoveAt(i);
                Release(voice);
            }
        }
    }

    // Finished voices hand their source back for reuse.
    void Update()
    {
        for (int i = m_voices.Count - 1; i >= 0; i--)
        {
            var voice = m_voices[i];
            if (!voice.waiting && (voice.source == null || !voice.source.isPlaying))
            {
                m_voices.RemoveAt(i);
                Release(voice);
            }
        }
    }

    private AudioSource TakeSource(string name)
    {
        AudioSource source = null;
        while (m_idle.Count > 0 && source == null)
            source = m_idle.Pop();
        if (source == null)
            source = NewSource(name);
        source.gameObject.name = name;
        return source;
    }

    private AudioSource NewSource(string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(transform);
        return go.AddComponent<AudioSource>();
    }

    private void Release(Voice voice)
    {
        voice.waiting = false;
        if (voice.source == null)
            return;
        voice.source.Stop();
        voice.source.clip = null;
        voice.source.loop = false;
        voice.source.gameObject.name = "Idle";
        m_idle.Push(voice.source);
    }
}
