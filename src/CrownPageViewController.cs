/*
 * Runs the crown-crafting page, where each public handler reacts to a CollisionTriggerTool
 * touching a target and counts finished targets until that tool's fixed total is reached. The
 * stone handler tints and re-skins the rough stone in stages. On the last stage it sends the tool
 * back, and ToolComplete then reveals the cushion, the new crown and the UI. The hammer, welding
 * and drill handlers lock dragging, play a DOTween sequence with input blocked by BlockLayer, then
 * release the tool and bump their counter. Gems dropped from the chest popup fill slots until five
 * are placed.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;

public class CrownPageViewController : BaseView {
    public Transform crown;
    public Transform cushion;
    public Transform newCrown;
    public SpriteRenderer stone;
    public Transform smallGem;
    public SpriteRenderer bg;

    /// <summary>
    /// Counts hover calls since the last stone stage; it is reset to zero each time a stage
    /// advances.
    /// </summary>
    private float m_stoneToolTick;
    /// <summary>
    /// Starts at 1 to match the yuan_shi1 sprite set in PreLoadComplete.
    /// </summary>
    private int m_stoneToolStep = 1;
    /// <summary>
    /// Per-tool completion counters; the thresholds checked below are 5 for towel, hammer, welding
    /// and gems, and 9 for the drill.
    /// </summary>
    private int m_dirtyCount;
    private int m_hammerToolCount;
    private int m_weldingCount;
    private int m_drillToolCount;
    private int m_gemCount;




    public void Init()
    {
        // Reads from BasePageManager's shared sprite cache, not this view's own loadedSprite.
        bg.sprite = BasePageManager.loadedSprite["BackGround/lv2.png"];
    }

    protected override void PreLoadComplete()
    {
        stone.sprite = loadedSprite["Crown/Rough/yuan_shi1.png"];
    }
    public void Show()
    {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", duration: 0f);
        crown.DOLocalMoveX(0.4f, 0.4f).SetEase(Ease.OutBack);
    }

    public void OnStoneToolHover(CollisionTriggerTool tool)
    {
        // Each hover call lowers green and blue by 0.01, clamped at 0.7, and leaves red alone, so
        // the stone drifts toward red; StoneColorout tweens it back to white.
        var tempColor = stone.color;
        tempColor.g -= 0.01f;
        tempColor.b -= 0.01f;
        if (tempColor.g < 0.7f)
            tempColor.g = 0.7f;
        if (tempColor.b < 0.7f)
            tempColor.b = 0.7f;
        stone.color = tempColor;
        m_stoneToolTick++;
        // The stage advances on the 81st call after a reset, so reaching stage 5 from stage 1
        // takes 4 × 81 = 324 hover calls.
        if (m_stoneToolTick > 80)
        {
            m_stoneToolStep++;
            m_stoneToolTick = 0;
            if (m_stoneToolStep < 6)
            {
                // Progress is the stage over 6, for example stage 2 gives 0.33 and stage 5 gives
                // 0.83; the slider is then forced to 1 once stage 5 completes.
                var np = (float)m_stoneToolStep / 6;
                CrownPageManager.Instance.uiController.progressSlider.value = np;
                var path = "Crown/Rough/yuan_shi" + m_stoneToolStep + ".png";
                StartCoroutine(LoadSpriteAndReplace(path, stone, null));
                ParticleManager.ParticlePlay("SelectParticle", transform, stone.transform.position);
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
                if (m_stoneToolStep == 5)
                {
                    tool.SetDragEnable(false);
                    // The handler is attached before BackPosition starts the return tween, so
                    // ToolComplete runs once the tool has travelled back.
                    tool.drager.OnTweenOverAction += (obj) =>
                    {
                        StartCoroutine(ToolComplete(tool));
                    };
                    tool.drager.BackPosition();
                    tool.enabled = false;
                    CrownPageManager.Instance.uiController.progressSlider.value = 1;
                    CrownPageManager.Instance.uiController.HideProgressBar();
                }
            }
        }
    }

    public void StoneColorout()
    {
        stone.DOColor(Color.white, 1f);
    }

    /// <summary>
    /// Waits 0.2 s, finishes the tool, and waits again before the reveal. The stone then spins 720°
    /// over 0.4 s (two 0.2 s loops) and is swapped for newCrown before the UI coroutine starts.
    /// </summary>
    IEnumerator ToolComplete(CollisionTriggerTool tool)
    {
        yield return new WaitForSeconds(0.2f);
        CrownPageManager.Instance.uiController.HideFirstSmallBar();
        tool.FinishTool();
        yield return new WaitForSeconds(0.2f);
        cushion.gameObject.SetActive(true);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", duration: 0.2f);
        cushion.DOLocalMoveX(0.4f, 0.5f);
        stone.transform.DOLocalMoveY(0.29f, 0.4f);
        AudioManager.Instance.PlaySoundEffect(path: "UI/shiny", duration: 1);
        stone.transform.DOLocalRotate(new Vector3(0, 0, 360), 0.2f, RotateMode.FastBeyond360).SetLoops(2).OnComplete(() =>
        {
            stone.gameObject.SetActive(false);
            newCrown.gameObject.SetActive(true);
            StartCoroutine(CrownPageManager.Instance.uiController.ShowUI());
        });

    }

    public void OnTowelToolHover(CollisionTriggerTool tool)
    {
        // The touched dirt spot fades by 0.04 alpha per call. From full alpha it drops below 0.1
        // on the 23rd call (1 − 23 × 0.04 = 0.08) and is then destroyed.
        var sr = tool.currentCollider.GetComponent<SpriteRenderer>();
        Color cr = sr.color;
        cr.a -= 0.04f;
        sr.color = cr;
        if (cr.a < 0.1f)
        {
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            ParticleManager.ParticlePlay("StepParticle", transform, tool.currentCollider.transform.position);
            tool.removeIndicator(tool.currentCollider.gameObject.name);
            Destroy(sr.gameObject);
            m_dirtyCount++;
            // After five spots are removed the tool finishes and its drag-start voice path is
            // cleared.
            if (m_dirtyCount == 5)
            {
                tool.FinishTool();
                tool.startDragVoicePath = null;
            }
        }
    }

    public void OnHammerToolHover(CollisionTriggerTool tool)
    {
        // Adding the drag offset places the tool so its trigger point, rather than its origin,
        // lands on the target.
        var offset = tool.drager.orginToTriggerOffset;
        tool.SetDragEnable(false);
        var target = tool.drager.dragTarget;
        var seq = DOTween.Sequence();
        seq.Append(target.DOMove(tool.currentCollider.transform.position + offset, 0.2f));
        // Every rotation angle is computed from localEulerAngles.z when the sequence is built. The
        // swings therefore stay ±15° around the starting angle, and the last step returns to it.
        seq.Append(target.DOLocalRotate(new Vector3(0, 0, target.localEulerAngles.z + 15f), 0.15f));
        seq.Append(target.DOLocalRotate(new Vector3(0, 0, target.localEulerAngles.z - 15f), 0.15f).SetEase(Ease.OutBack));
        seq.Append(target.DOLocalRotate(new Vector3(0, 0, target.localEulerAngles.z + 15f), 0.15f));
        seq.Append(target.DOLocalRotate(new Vector3(0, 0, target.localEulerAngles.z - 15f), 0.15f).SetEase(Ease.OutBack));
        // The target shrinks to 0.8 between the two swing sets and to 0 at the end. The whole
        // sequence lasts 0.2 + 0.6 + 0.2 + 0.6 + 0.2 = 1.8 s.
        seq.Append(tool.currentCollider.transform.DOScale(0.8f, 0.2f));
        seq.Append(target.DOLocalRotate(new Vector3(0, 0, target.localEulerAngles.z + 15f), 0.15f));
        seq.Append(target.DOLocalRotate(new Vector3(0, 0, target.localEulerAngles.z - 15f), 0.15f).SetEase(Ease.OutBack));
        seq.Append(target.DOLocalRotate(new Vector3(0, 0, target.localEulerAngles.z + 15f), 0.15f));
        seq.Append(target.DOLocalRotate(new Vector3(0, 0, target.localEulerAngles.z), 0.15f));
        seq.Append(tool.currentCollider.transform.DOScale(0f, 0.2f));
        seq.Play();
        AudioManager.Instance.PlaySoundEffect("Tools/Level2/hit", 1f, 0.3f);
        AudioManager.Instance.PlaySoundEffect("Tools/Level2/hit", 1f, 0.5f);
        AudioManager.Instance.PlaySoundEffect("Tools/Level2/hit", 1f, 1);
        AudioManager.Instance.PlaySoundEffect("Tools/Level2/hit", 1f, 1.3f);

        tool.HideDraggingTip();

        // Input stays blocked for the whole sequence and is released as the last step of
        // OnComplete.
        BlockLayer.Show("BlockLayer2");
        seq.OnComplete(() =>
        {
            ParticleManager.ParticlePlay("StepParticle", transform, tool.currentCollider.transform.position);
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            Destroy(tool.currentCollider.gameObject);
            tool.enabled = false;
            tool.SetDragEnable(true);
            tool.enabled = true;
            tool.drager.BackPosition();
            m_hammerToolCount++;
            if (m_hammerToolCount == 5)
            {
                tool.FinishTool();
                tool.startDragVoicePath = null;
            }
            BlockLayer.Remove();
        });
    }
    public void OnWeldingGunTool(CollisionTriggerTool tool)
    {
        var offset = tool.drager.orginToTriggerOffset;
        // The target must have children named p1 and p2; Transform.Find returns null otherwise,
        // and reading position would throw.
        var p1 = tool.currentCollider.transform.Find("p1").position + offset;
        var p2 = tool.currentCollider.transform.Find("p2").position + offset;
        tool.SetDragEnable(false);
        var target = tool.drager.dragTarget;
        var seq = DOTween.Sequence();
        // The tool snaps to p1 in 0.2 s, then traces the seam to p2 over 1.5 s while the welding
        // loop plays, and that loop is stopped by path on completion.
        seq.Append(target.DOMove(p1, 0.2f));
        seq.Append(target.DOMove(p2, 1.5f));
        seq.Play();
        AudioManager.Instance.PlayMusic("Tools/Level2/Welding");
        BlockLayer.Show("BlockLayer2");
        seq.OnComplete(() =>
        {
            AudioManager.Instance.StopMusicByPath("Tools/Level2/Welding");
            ParticleManager.ParticlePlay("StepParticle", transform, tool.currentCollider.transform.position);
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            Destroy(tool.currentCollider.gameObject);
            tool.enabled = false;
            tool.SetDragEnable(true);
            tool.enabled = true;
            tool.drager.BackPosition();
            m_weldingCount++;
            if (m_weldingCount == 5)
            {
                tool.FinishTool();
                tool.startDragVoicePath = null;
            }
            BlockLayer.Remove();
        });
    }

    public void onDrillToolHover(CollisionTriggerTool tool)
    {
        var offset = tool.drager.orginToTriggerOffset;
        tool.SetDragEnable(false);
        var target = tool.drager.dragTarget;
        var seq = DOTween.Sequence();
        seq.Append(target.DOMove(tool.currentCollider.transform.position + offset, 0.2f));
        // The 1.1 s hold makes the sequence 1.3 s. The target's fade, with a 0.2 s delay and 0.8 s
        // length, ends at 1.0 s, inside that hold.
        seq.AppendInterval(1.1f);
        seq.Play();
        AudioManager.Instance.PlayMusic("Tools/Level2/Drill_01");
        tool.removeIndicators();
        tool.currentCollider.GetComponent<SpriteRenderer>().DOFade(0f, 0.8f).SetDelay(0.2f);
        BlockLayer.Show("BlockLayer2");
        seq.OnComplete(() =>
        {
            AudioManager.Instance.StopMusicByPath("Tools/Level2/Drill_01");
            ParticleManager.ParticlePlay("StepParticle", transform, tool.currentCollider.transform.position);
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            tool.enabled = false;
            tool.SetDragEnable(true);
            tool.enabled = true;
            tool.drager.BackPosition();
            m_drillToolCount++;
            // The drill needs nine holes, unlike the five targets of the other tools.
            if (m_drillToolCount == 9)
            {
                tool.FinishTool();
                tool.startDragVoicePath = null;
            }
            BlockLayer.Remove();
            // Only the collider component is destroyed here, so the faded sprite object stays in
            // the scene but no longer triggers.
            Destroy(tool.currentCollider);
        });
    }

    public void OnChestToolHover(CollisionTriggerTool tool)
    {
        // Ends the drag manually with no event data before opening the gem popup anchored at the
        // tool.
        tool.drager.OnEndDrag(null);
        BasePopUp.Show<GemPopUp>("GemPopup", tool.transform);
    }

    public void OnGemHover(CollisionTriggerTool tool)
    {
        // The slot's position is kept so the gem can drop back to it after being lifted 0.5 units
        // together with the slot.
        Vector3 desnationPos = tool.currentCollider.transform.position;
        tool.transform.position = new Vector3(desnationPos.x, desnationPos.y + 0.5f, desnationPos.z);
        tool.currentCollider.transform.position = new Vector3(desnationPos.x, desnationPos.y + 0.5f, desnationPos.z);
        var sr = tool.currentCollider.transform.GetComponent<SpriteRenderer>();
        // The dragged UI Image's sprite is copied onto the slot's world SpriteRenderer, so the UI
        // gem object can be destroyed.
        sr.sprite = tool.GetComponent<Image>().sprite;
        Destroy(tool.gameObject);
        sr.transform.DOLocalRotate(new Vector3(0, 0, 360), 0.13f, RotateMode.FastBeyond360).SetLoops(2).OnComplete(() =>
        {
            sr.transform.DOMove(desnationPos, 0.25f).OnComplete(() =>
            {
                // Kills any remaining tweens on the slot before zeroing its rotation, so the spin
                // cannot leave it at an odd angle.
                sr.transform.DOKill();
                sr.transform.eulerAngles = Vector3.zero;
                sr.transform.DOScale(Vector3.one * 1.8f, 0.25f).OnComplete(() =>
                {
                    sr.transform.DOScale(Vector3.one, 0.15f);
                    ParticleManager.ParticlePlay("StepParticle", sr.transform, sr.transform.position);
                    AudioManager.Instance.PlaySoundEffect("UI/shiny");
                    m_gemCount++;
                    // The fifth placed gem finishes the chest tool and slides the gem bar down to
                    // anchored y −237.
                    if (m_gemCount == 5)
                    {
                        CrownPageManager.Instance.uiController.chestTool.FinishTool();
                        CrownPageManager.Instance.uiController.gemBar.DOAnchorPosY(-237, 0.5f).SetEase(Ease.InBack);
                    }
                });
            });
        });
        // These calls still reach the tool because Unity defers Destroy until the end of the
        // current frame.
        tool.SetDragEnable(false);
        tool.drager.enabled = false;
    }
}
