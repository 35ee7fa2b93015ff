/*
 * Plays the closing story as one timed coroutine. The story picture fades in, then two dialog
 * lines with voice clips show and hide on fixed waits. After that the picture fades out, and the
 * closing text, music and a load of the map scene start together. Init starts the sequence, and
 * because the coroutine runs on this component, deactivating or destroying its game object stops
 * the steps not yet run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class EndingStoryController : GamePageManager
{
    public Image story1;

    public Image                                     textIamge;
    public Text                                     text;
    public RectTransform btnNext;

    public System.Action                            onNext;

    int                                                                m_storyIndex;

    /** 
     * @brief 分界线
     * */

    public TalkUIController talkUIController;

    protected override void Init()
    {
        this.StartCoroutine(ShowStory());
        
    }

    protected override void OnLoadingRemoved()
    {
       
    }

    IEnumerator ShowStory()
    {
        story1.gameObject.SetActive(true);
        story1.DOFade(1, 1);
        // The picture is looked up by path in loadedSprite and is set after the fade has started,
        // so both begin in the same frame.
        story1.sprite = loadedSprite["Story/EndStory/end_story1.png"];
        yield return new WaitForSeconds(0.8f);
        
        talkUIController.gameObject.SetActive(true);
        talkUIController.ShowDialog(string.Empty, "OMG! What happen? What should I do to save my parents and my country?");

        AudioManager.Instance.PlaySoundEffect("Voice/Preview/princess");
        // The waits add up to 0.8 + 7 + 2.3 + 3.2 + 0.5 = 13.8 s before the fade-out begins, and
        // the ending starts about one second after that.
        yield return new WaitForSeconds(7f);

        talkUIController.Hide();
        AudioManager.Instance.PlaySoundEffect("Voice/Preview/eagle", 1, 0.5f);
        yield return new WaitForSeconds(2.3f);
        talkUIController.gameObject.SetActive(true);
        talkUIController.ShowDialog(string.Empty, "I think I can help you, my princess!");
        AudioManager.Instance.PlaySoundEffect("Voice/Preview/patron", 1, 0);
        yield return new WaitForSeconds(3.2f);
        talkUIController.Hide();
        yield return new WaitForSeconds(0.5f);

        // Everything after the fade-out waits on OnComplete, so the text, music and scene load
        // start only once the picture is fully transparent.
        story1.DOFade(0, 1).OnComplete(() =>
        {
            
            text.gameObject.SetActive(true);
            text.text = "See you on our next app";
            text.GetComponent<TypewriterEffect>().StartEffect();
            AudioManager.Instance.PlayMusic("Voice/Preview/ending", 1, false, false);
            Loading.Create(MyScenesConfigs.MapScene, 4.0f);

        });
    }
}
