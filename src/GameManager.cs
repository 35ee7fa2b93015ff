using UnityEngine;
/// <summary>
/// A lazily created singleton that holds Messenger event-name constants; the first Instance read
/// creates it, and GamePageManager listens on the two unlock names.
/// </summary>
public class GameManager
{

    private static GameManager m_Instance;
    public static GameManager Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new GameManager();
            }
            return m_Instance;
        }
    }

    public const string EVENT_UNLOCK_CONTENT = "event_unlock_content";
    public const string EVENT_UNLOCK_LEVEL = "event_unlock_level";
    public const string EVENT_POPUP = "event_popup";

    public const string EVENT_UIEVENT_SET_PROGRESS = "EVENT_UIEVENT_SET_PROGRESS";



}
