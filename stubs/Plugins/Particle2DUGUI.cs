// Stand-in for the UGUI 2D particle plug-in: no particles are drawn; Play starts a timed burst
// the host can observe (isPlaying, playCount).
using UnityEngine;

public class Particle2DUGUI : MonoBehaviour
{
    /// <summary>How long one burst lasts, in scaled seconds.</summary>
    public float duration = 1f;

    public bool isPlaying { get; private set; }

    /// <summary>Stand-in only: how many times Play was called.</summary>
    public int playCount { get; private set; }

    float m_elapsed;

    public void Play()
    {
        playCount++;
        isPlaying = true;
        m_elapsed = 0f;
    }

    public void Stop()
    {
        isPlaying = false;
    }

    void Update()
    {
        if (!isPlaying)
            return;
        m_elapsed += Time.deltaTime;
        if (m_elapsed >= duration)
            isPlaying = false;
    }
}
