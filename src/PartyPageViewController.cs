/*
 * Plays the party cutscene. Init shows a saved lv6.png as one background and a preloaded map
 * sprite as the other. ShowAnim then runs timed dialogue and Spine animations: the witch's curse,
 * the darkness, and either the guards collapsing or a static guard. It ends by loading the ending
 * scene.
 */
using System.Collections; 
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class PartyPageViewController : MonoBehaviour
{
    public SkeletonAnimation couple;
    public SkeletonAnimation witch;
    public SkeletonAnimation dark;
    public Transform guardAnim;

    public Transform guard;

    public TalkUIController talkUIController;

    public AudioClip replaceClip;
    
    public void Init()
    {
        string path;
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            // Application.dataPath ends in "/Assets" (7 characters), so ".../MyGame/Assets"
            // becomes ".../MyGame/lv6.png" in the project folder.
            path = Application.dataPath.Substring(0, Application.dataPath.Length - 7) + "/lv6.png";
        }
        else
        {
            path = Application.persistentDataPath + "/lv6.png";
            Debug.Log("ios----" + Application.persistentDataPath);
        }
        // If no file exists at the path, ReadAllBytes throws and neither background is set.
        byte[] bytes = File.ReadAllBytes(path);
        Texture2D texture = LoadImage(bytes);

        bg1.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f);

        bg2.sprite = BasePageManager.loadedSprite["BackGround/map_2.png"];
    }

    Texture2D LoadImage(byte[] bytes)

    {

        // The 32x32 size is only a placeholder; LoadImage resizes the texture to the decoded
        // image.
        Texture2D texture = new Texture2D(32, 32);

        texture.LoadImage(bytes);

        return texture;
    }
    public Transform view1;
    public Transform view2;
    public Image bg1;
    public SpriteRenderer bg2;
    public SpriteRenderer black;
    /// <summary>
    /// The waits add up to 37.3 s (1+1+2.5+1.8+1.5+1+2.5+15+8+3) before the ending scene loads. The
    /// animation callbacks fire inside that window.
    /// </summary>
    public IEnumerator ShowAnim()
    {
        yield return new WaitForSeconds(1);
        couple.AnimationState.SetAnimation(0, "talk", false);
        // When the one-shot "talk" entry completes, the couple switches to looping "stand by".
        couple.AnimationState.GetCurrent(0).Complete += track =>
        {
            couple.state.SetAnimation(0, "stand by", true);
        };
        yield return new WaitForSeconds(1);
        talkUIController.gameObject.SetActive(true);

        talkUIController.ShowDialog(string.Empty, "You are so beautiful today!");
        AudioManager.Instance.PlaySoundEffect("Voice/Level6/you're so beautiful",1, 0.1f);
        yield return new WaitForSeconds(2.5f);
        talkUIController.Hide();
        yield return new WaitForSeconds(1.8f);
        talkUIController.gameObject.SetActive(true);

        talkUIController.ShowDialog(string.Empty, "Thank you.");
        AudioManager.Instance.PlaySoundEffect("Voice/Level6/thank you");
        yield return new WaitForSeconds(1.5f);
        talkUIController.Hide();
        yield return new WaitForSeconds(1f);
        // The witch walks in over 2 s. On arrival the music is replaced and the couple plays
        // "terrified", then loops "terrified2".
        witch.transform.DOLocalMoveX(2.38f, 2).OnComplete(() =>
        {
            AudioManager.Instance.PlayBgMusic(replaceClip,true);
            couple.state.SetAnimation(0, "terrified", false);
            couple.AnimationState.GetCurrent(0).Complete += track =>
            {
                couple.state.SetAnimation(0, "terrified2", true);
            };
        });
        yield return new WaitForSeconds(2.5f);
        // The 0.5 s Delay on the track entry holds back the witch's talk animation relative to the
        // dialog.
        witch.state.SetAnimation(0, "talk", false).Delay = 0.5f;
        talkUIController.gameObject.SetActive(true);

        talkUIController.ShowDialog(string.Empty, "Long Hair Princess, how dare you cheat on me? You never lost your long hair. I will punish all of them because of your lie. I’ll make you all sleep forever.");
        AudioManager.Instance.PlaySoundEffect("Voice/Level6/evil witch");
        yield return new WaitForSeconds(15f);
        talkUIController.Hide();
        AudioManager.Instance.PlaySoundEffect("Effect/Level6/evil cast", 1, 1);
        witch.state.SetAnimation(0, "conjure", false);
        // Chained completions: the end of the conjure starts the thunder, shows the darkness and
        // plays "separate". Its end plays "dark in" and fades the black overlay to 0.8.
        witch.state.GetCurrent(0).Complete += track =>
        {
            AudioManager.Instance.PlaySoundEffect("Effect/Level6/thunderstorm", 1, 0.2f);
            dark.gameObject.SetActive(true);
            couple.state.SetAnimation(0, "separate", false);
            couple.state.GetCurrent(0).Complete += track1 =>
            {
                dark.state.SetAnimation(0, "dark in", false);
                black.DOFade(0.8f, 0.5f);
            };
        };
        yield return new WaitForSeconds(8f);
        // After the darkness the map buttons are hidden, the second view replaces the first, and
        // the darkness and overlay clear.
        PartyPageManager.Instance.uiController.btnMap.gameObject.SetActive(false);
        PartyPageManager.Instance.uiController.btnMoreGame.gameObject.SetActive(false);
        view1.gameObject.SetActive(false);
        view2.gameObject.SetActive(true);
        dark.state.SetAnimation(0, "dark out", false);
        black.DOFade(0, 0.8f).SetDelay(0.3f);
        // The guard collapse plays only when GetAllLevelFinished returns 0. SaveAllLevelFinished
        // then records it, so other returns show the static guard instead.
        if (UnlockManager.instance.GetAllLevelFinished() == 0)
        {
            guardAnim.gameObject.SetActive(true);
            dark.state.GetCurrent(0).Complete += track =>
            {
                for (int i = 0; i < guardAnim.childCount; i++)
                {
                    SkeletonAnimation guardCollapseAnim = guardAnim.GetChild(i).GetComponent<SkeletonAnimation>();
                    guardCollapseAnim.AnimationState.SetAnimation(0, "animation", false);
                    guardCollapseAnim.AnimationState.GetCurrent(0).Complete += track1 =>
                    {
                        // The name check makes each guard move on to "animation2" only while
                        // "animation" is its current track entry.
                        if (guardCollapseAnim.state.GetCurrent(0).animation.name == "animation")
                        {
                            guardCollapseAnim.AnimationState.SetAnimation(0, "animation2", false);
                        }
                    };
                }
            };
            UnlockManager.instance.SaveAllLevelFinished();
        }
        else
        {
            guard.gameObject.SetActive(true);
        }

        yield return new WaitForSeconds(3f);
        Loading.Create(MyScenesConfigs.EndingScene, 3f);
    }

}
