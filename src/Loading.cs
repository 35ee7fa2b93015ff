using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Scene change behind a loading screen. Create waits the delay with the current scene still
/// showing, covers the screen and loads the scene; the "Loading" object survives the load and
/// stays current until the new scene's page manager calls Remove after its preload.
/// </summary>
public class Loading : MonoBehaviour
{
    private static Loading s_current;
    private static string s_prevSceneName = "";

    /// <summary>
    /// The loading screen under way, from Create until its OnRemoved handlers have run.
    /// </summary>
    public static Loading current
    {
        get { return s_current; }
    }

    /// <summary>
    /// The scene the last loading screen left ("" before the first one).
    /// </summary>
    public static string prevSceneName
    {
        get { return s_prevSceneName; }
    }

    public event Action<Loading> OnRemoved;

    private string m_nextScene;
    public string nextScene
    {
        get { return m_nextScene; }
    }

    private Image m_cover;
    private bool m_removed;

    /// <summary>
    /// A second Create while one is under way (a double tap) returns the running one.
    /// </summary>
    public static Loading Create(string sceneName, float delay = 0)
    {
        if (s_current)
            return s_current;

        var go = new GameObject("Loading");
        DontDestroyOnLoad(go);
        var loading = go.AddComponent<Loading>();
        loading.m_nextScene = sceneName;
        s_current = loading;
        loading.StartCoroutine(loading.LoadAfter(delay));
        return loading;
    }

    private IEnumerator LoadAfter(float delay)
    {
        if (delay > 0)
            yield return new WaitForSeconds(delay);

        Cover();
        s_prevSceneName = SceneManager.GetActiveScene().name;
        SceneManager.LoadScene(m_nextScene);
    }

    /// <summary>
    /// A full-screen raycast target, so taps and drags are blocked while loading.
    /// </summary>
    private void Cover()
    {
        var go = new GameObject("LoadingCover");
        go.transform.SetParent(transform);
        m_cover = go.AddComponent<Image>();
        m_cover.color = new Color(0, 0, 0, 1);
        m_cover.raycastTarget = true;
        m_cover.rectTransform.sizeDelta = new Vector2(Native2dScreenUtil.GetScreenWidth(), Native2dScreenUtil.GetScreenHeight());
        Vector3 center = Native2dScreenUtil.GetScreenCenter();
        m_cover.rectTransform.position = new Vector3(center.x, center.y, 0);
    }

    /// <summary>
    /// Takes the screen away and raises OnRemoved once; current still points here while the
    /// handlers run, and is cleared after them.
    /// </summary>
    public void Remove()
    {
        if (m_removed)
            return;
        m_removed = true;

        if (m_cover)
            m_cover.gameObject.SetActive(false);

        if (OnRemoved != null)
            OnRemoved(this);
        OnRemoved = null;

        if (s_current == this)
            s_current = null;
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        if (s_current == this)
            s_current = null;
    }
}
