using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sits on a Text and types out whatever the Text holds when StartEffect is called, a few
/// characters per second. Calling StartEffect again restarts with the Text's new content.
/// </summary>
public class TypewriterEffect : MonoBehaviour
{
    public float charsPerSecond = 20f;

    private Text m_text;
    private int m_run;

    public void StartEffect()
    {
        if (m_text == null)
            m_text = GetComponent<Text>();
        if (m_text == null)
            return;

        m_run++;
        string full = m_text.text ?? string.Empty;
        m_text.text = string.Empty;
        StartCoroutine(Type(m_run, full));
    }

    private IEnumerator Type(int run, string full)
    {
        float shown = 0;
        while (run == m_run && (int)shown < full.Length)
        {
            yield return null;
            if (run != m_run)
                yield break;
            shown += Time.deltaTime * charsPerSecond;
            int count = (int)shown < full.Length ? (int)shown : full.Length;
            m_text.text = full.Substring(0, count);
        }
    }

    // Deactivation stops the coroutine; the text is left as the caller set it.
    void OnDisable()
    {
        m_run++;
    }
}
