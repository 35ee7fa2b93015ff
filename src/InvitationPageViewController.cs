/*
 * Drives the invitation scene. Five tools (style, shading, color, character and seal) each apply
 * variant 1 when dropped on their target, then open that tool's icon bar, and the Change methods
 * load the chosen PNG from StreamingAssets. After the UI controller calls ChangeView, the envelope
 * tilts and the heal animator plays. Update polls it to the end, then shows the portrait, captures
 * the screen and slides four invitations in. Pigeons then appear one at a time in shuffled order.
 * Dropping an invitation on the shown one sends it up, and Update advances to the next pigeon,
 * ending the level after the fourth.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class InvitationPageViewController : MonoBehaviour
{
    public SpriteRenderer bg1;
    public SpriteRenderer bg2;

    public SpriteRenderer color;
    public SpriteRenderer shade;
    public SpriteRenderer style;
    public SpriteRenderer character;
    public SpriteRenderer seal;
    public Transform heal;
    public Transform view1;
    public Transform view2;
    public Transform portrait;
    public Transform invitation;
    public Transform invitation1;
    public Transform invitation2;
    public Transform invitation3;
    public Transform invitation4;
    public Animator[] pigeons;
    public SpriteRenderer shadow;
    public ScreenCaptureRect screenCaptureRect;
    
    public ParticleSystem styleReplaceParticle;
    public ParticleSystem sealReplaceParticle;
    public ParticleSystem characterReplaceParticle;
    
    /// <summary>
    /// Scratch array for the shuffle; m_pigeonOrder holds its result, a permutation of 0 to 3.
    /// </summary>
    private int[] m_shuffle = new int[4];
    private Animator healAnim;
    /// <summary>
    /// While true, Update waits for EnvelopeRotate to play through once.
    /// </summary>
    private bool m_healAnimStart;
    private Animator pigeonAnimator;
    private bool m_isDownFinish;
    /// <summary>
    /// Counts pigeons whose "up" clip has finished. While it is below 4 it is also the
    /// m_pigeonOrder index of the pigeon on screen.
    /// </summary>
    private int m_pigeonCount;
    /// <summary>
    /// Update reads pigeonAnimator only while this is true, since ShowPigeon is what assigns it.
    /// </summary>
    private bool m_pigeonShow;
    private int[] m_pigeonOrder = new int[4];
    /// <summary>
    /// Set by OnInvitationHover. Update destroys the object of its first collider once the "up"
    /// clip ends.
    /// </summary>
    private SpriteCollisionTriggerTool m_invitationTool;

    public void Init()
    {
        bg1.sprite = BasePageManager.loadedSprite["BackGround/lv1_1.png"];
        bg2.sprite = BasePageManager.loadedSprite["BackGround/lv1_2.png"];
    }

    /// <summary>
    /// Each hover handler follows the same pattern: it turns off dragging so the drop can't repeat,
    /// removes the indicator for the collider hit, applies variant 1 as the default, sends the tool
    /// back and opens its icon bar.
    /// </summary>
    public void OnStyleToolHover(CollisionTriggerTool tool)
    {
        tool.SetDragEnable(false);
        tool.removeIndicator(tool.currentCollider.gameObject.name);
        ChangeStyle(1);
        tool.drager.BackPosition();
        InvitationPageManager.Instance.uiController.ShowSecondBar(InvitationPageManager.Instance.uiController.styleIconsBar);
    }

    public void ChangeStyle(int index)
    {
        styleReplaceParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
        // For example, index 3 gives "Invitation/Style/style3.png", which is loaded onto the style
        // object.
        var url = "Invitation/Style/style" + index + ".png";
        StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, url, style.gameObject));
    }

    public void OnShadingToolHover(CollisionTriggerTool tool)
    {
        tool.SetDragEnable(false);
        tool.removeIndicator(tool.currentCollider.gameObject.name);
        ChangeShading(1);
        tool.drager.BackPosition();
        InvitationPageManager.Instance.uiController.ShowSecondBar(InvitationPageManager.Instance.uiController.shadeIconsBar);
    }

    public void ChangeShading(int index)
    {
        // Shading and color reuse the style particle system; only character and seal have their
        // own.
        styleReplaceParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
        var url = "Invitation/Shade/shade" + index + ".png";
        StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, url, shade.gameObject));
    }

    public void OnColorToolHover(CollisionTriggerTool tool)
    {
        tool.SetDragEnable(false);
        tool.removeIndicator(tool.currentCollider.gameObject.name);
        ChangeColor(1);
        tool.drager.BackPosition();
        InvitationPageManager.Instance.uiController.ShowSecondBar(InvitationPageManager.Instance.uiController.colorIconsBar);
    }

    public void ChangeColor(int index)
    {
        styleReplaceParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
        var url = "Invitation/Color/color" + index + ".png";
        StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, url, color.gameObject));
    }

    public void OnCharacterToolHover(CollisionTriggerTool tool)
    {
        tool.SetDragEnable(false);
        tool.removeIndicator(tool.currentCollider.gameObject.name);
        ChangeCharacter(1);
        tool.drager.BackPosition();
        InvitationPageManager.Instance.uiController.ShowSecondBar(InvitationPageManager.Instance.uiController.characterIconsBar);
    }

    public void ChangeCharacter(int index)
    {
        characterReplaceParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
        var url = "Invitation/Character/character" + index + ".png";
        StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, url, character.gameObject));
    }

    public void OnSealToolHover(CollisionTriggerTool tool)
    {
        tool.SetDragEnable(false);
        tool.removeIndicator(tool.currentCollider.gameObject.name);
        ChangeSeal(1);
        tool.drager.BackPosition();
        InvitationPageManager.Instance.uiController.ShowSecondBar(InvitationPageManager.Instance.uiController.sealIconsBar);
    }

    public void ChangeSeal(int index)
    {
        sealReplaceParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
        var url = "Invitation/Seal/seal" + index + ".png";
        StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, url, seal.gameObject));
    }

    public void ChangeView()
    {
        // The envelope tilts to -7.5° over 0.3 s before the heal animation is enabled and watched.
        invitation.DOLocalRotate(new Vector3(0, 0, -7.5f), 0.3f).OnComplete(() =>
        {
            heal.gameObject.SetActive(true);
            healAnim = heal.GetComponent<Animator>();
            healAnim.SetBool("Rotate", true);
            m_healAnimStart = true;
        });
    }

    private void Update()
    {
        if (m_healAnimStart)
        {
            var info = healAnim.GetCurrentAnimatorStateInfo(0);
            // Both tests are needed. The name check skips any state before EnvelopeRotate, and
            // normalizedTime >= 1 means one full playthrough is done.
            if (info.normalizedTime >= 1 && info.IsName("EnvelopeRotate"))
            {
                m_healAnimStart = false;
                portrait.gameObject.SetActive(true);
                ScreenShot();
            }
        }
        if (m_pigeonShow)
        {
            var info = pigeonAnimator.GetCurrentAnimatorStateInfo(0);

            if (info.normalizedTime >= 1 && info.IsName("up"))
            {
                Destroy(m_invitationTool.cols[0].gameObject);
                m_pigeonShow = false;
                m_pigeonCount++;
                // m_pigeonCount indexes m_pigeonOrder for counts 0 to 3; reaching 4 means all invitations
                // are delivered.
                if (m_pigeonCount < 4)
                    ShowPigeon(m_pigeonOrder[m_pigeonCount]);
                else
                    InvitationPageManager.Instance.uiController.DelayLevelDone(0.5f);
            }
        }
    }

    private void ScreenShot()
    {
        screenCaptureRect.Capture();
        // The portrait shrinks to 0.8 only after the capture call, then the invitations come in.
        portrait.DOScale(Vector3.one * 0.8f, 0.5f).OnComplete(() => { ShowInvitation(); });
    }

    private void ShowInvitation()
    {
        // The shuffle must fill m_pigeonOrder before the first ShowPigeon reads it.
        RandomNum();
        InvitationPageManager.Instance.uiController.btnProgress.DOAnchorPosX(140, 0.5f);
        view1.DOMoveX(-10, 1);
        view2.gameObject.SetActive(true);
        // The delays of 0.8, 1.0, 1.2 and 1.4 s make the four invitations land one after another
        // from left to right.
        invitation1.DOMoveX(-1.87f, 0.5f).SetDelay(0.8f).SetEase(Ease.OutBack);
        invitation2.DOMoveX(-0.6f, 0.5f).SetDelay(1f).SetEase(Ease.OutBack);
        invitation3.DOMoveX(0.64f, 0.5f).SetDelay(1.2f).SetEase(Ease.OutBack);
        invitation4.DOMoveX(2.05f, 0.5f).SetDelay(1.4f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            // m_pigeonCount is still 0 here, so the first pigeon is m_pigeonOrder[0].
            ShowPigeon(m_pigeonOrder[m_pigeonCount]);
            AudioManager.Instance.PlaySoundEffect("Voice/Level1/dove", 1f, 0.5f);
        });
        // The four ticking calls differ only in their third argument.
        AudioManager.Instance.PlaySoundEffect("UI/ticking", 1f, 0.9f);
        AudioManager.Instance.PlaySoundEffect("UI/ticking", 1f, 1.1f);
        AudioManager.Instance.PlaySoundEffect("UI/ticking", 1f, 1.2f);
        AudioManager.Instance.PlaySoundEffect("UI/ticking", 1f, 1.4f);
    }

    private void RandomNum()
    {
        // The scratch array is refilled with 0 to 3 on every call, so a second shuffle starts
        // clean.
        for (var i = 0; i < m_shuffle.Length; i++) m_shuffle[i] = i;

        // Partial Fisher-Yates: pick from the first n entries, move the last unused entry into the
        // picked slot, then shrink n. E.g. rindex 1 from [0,1,2,3] gives m_pigeonOrder[0]=1 and m_shuffle
        // [0,3,2,3] with n=3.
        var ran = new System.Random();
        var n = 4;
        for (var i = 0; i < 4; i++)
        {
            // Next excludes its upper bound, so rindex runs from 0 to n-1 among the entries not
            // yet used.
            int rindex = ran.Next(0, n);
            m_pigeonOrder[i] = m_shuffle[rindex];
            m_shuffle[rindex] = m_shuffle[n - 1];
            n--;
        }
    }

    /// <summary>
    /// Activates one pigeon and caches its animator for Update. The shadow fades in after a 0.8 s
    /// delay.
    /// </summary>
    private void ShowPigeon(int index)
    {
        AudioManager.Instance.PlaySoundEffect("Effect/Level1/FlyingWings", 1f, 0.2f);
        m_pigeonShow = true;
        pigeonAnimator = pigeons[index].GetComponent<Animator>();
        pigeons[index].gameObject.SetActive(true);
        shadow.DOFade(1, 0.5f).SetDelay(0.8f);
    }

    /// <summary>
    /// Runs when an invitation reaches a target. The tool is stored for Update, dragging stops and
    /// state 1 is set on the hit object's animator. The invitation shrinks to 0.5 and moves to the
    /// collider's center, then a zero added rotation over 0.2 s passes before it is destroyed. The
    /// shadow fades out after 1.5 s.
    /// </summary>
    public void OnInvitationHover(SpriteCollisionTriggerTool tool)
    {
        m_invitationTool = tool;
        tool.GetComponent<SpriteDrag>().canDrag = false;
        shadow.DOFade(0, 0.5f).SetDelay(1.5f);
        tool.cols[0].transform.GetComponent<Animator>().SetInteger("state", 1);
        AudioManager.Instance.PlaySoundEffect("Effect/Level1/FlyingWings", 1f, 1.5f);
        tool.transform.DOScale(0.5f, 0.3f);
        tool.transform.DOMove(tool.cols[0].bounds.center, 0.2f).OnComplete(() =>
        {
            tool.transform.DOLocalRotate(new Vector3(0, 0, 0), 0.2f, RotateMode.LocalAxisAdd).SetLoops(1).OnComplete(() =>
            {
                Destroy(tool.gameObject);
            });
        });
    }
}
