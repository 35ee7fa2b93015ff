/*
 * Base class that gives views open, close and click sound paths, editable in the inspector, plus
 * helpers that play each one through AudioManager with arguments 1 and 0.
 */
using UnityEngine;

public class SoundView : MonoBehaviour
{
    [Header("sound")]
    public string openSoundPath = "UI/pop_up_open";
    public string closeSoundPath = "UI/pop_up_close";
    public string clickSoundPath = "UI/button_common";
    protected void OpenSound()
    {
		AudioManager.Instance.PlaySoundEffect(openSoundPath, 1f,0);
    }

    protected void CloseSound()
    {
		AudioManager.Instance.PlaySoundEffect(closeSoundPath, 1f,0);
    }

    protected void ClickSound()
    {
		 AudioManager.Instance.PlaySoundEffect(clickSoundPath,  1f,0);
    }
}
