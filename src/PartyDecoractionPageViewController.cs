/*
 * Handles the scene side of the decoration level. Tools report hovers here: the rake clears five
 * spider webs, and curtain, column and floor each apply their first variant before sending the
 * tool home and opening that category's icon bar. The light tool opens LightPopup, which later
 * calls ChangeLight through the page manager. Each Change method loads a numbered sprite from
 * StreamingAssets into its renderers.
 */
using DG.Tweening;
using UnityEngine;

public class PartyDecoractionPageViewController : MonoBehaviour
{
    public SpriteRenderer leftCurtain;
    public SpriteRenderer rightCurtain;

    public SpriteRenderer leftColumn;
    public SpriteRenderer rightColumn;

    public SpriteRenderer lightImg;
    public SpriteRenderer floor;

    public SpriteRenderer darkMask;
    public SpriteRenderer bg;
    
    public ParticleSystem curtainParticle;
    public ParticleSystem columnParticle;
    public ParticleSystem floorParticle;

    /// <summary>
    /// Hover events counted on the current web, reset after each web is removed; the other field
    /// counts removed webs.
    /// </summary>
    private int m_rakeToolHoverCount;
    private int m_spiderWebCount;

    public void Init()
    {
        bg.sprite = BasePageManager.loadedSprite["BackGround/lv5.png"];
    }



    /// <summary>
    /// Each hover event adds one, so a web must be rubbed: at 20 it shrinks to half size, and at 40
    /// it is removed and the count restarts. The fifth removed web finishes the tool and ends the
    /// drag.
    /// </summary>
    public void OnRakeToolHover(CollisionTriggerTool tool)
    {
        m_rakeToolHoverCount++;
        if (m_rakeToolHoverCount == 20)
        {
            tool.currentCollider.transform.DOScale(0.5f, 0.2f);
        }

        if (m_rakeToolHoverCount == 40)
        {
            ParticleManager.ParticlePlay("SelectParticle", transform, tool.currentCollider.transform.position);
            tool.removeIndicator(tool.currentCollider.gameObject.name);
            Destroy(tool.currentCollider.gameObject);
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            m_spiderWebCount++;
            m_rakeToolHoverCount = 0;
            if (m_spiderWebCount==5)
            {
                tool.FinishTool();
                tool.drager.OnEndDrag(null);
            }
        }
    }

    /// <summary>
    /// Drag is disabled before the tool is sent back so the same hover cannot fire again during the
    /// return.
    /// </summary>
    public void OnCurtainToolHover(CollisionTriggerTool tool)
    {
        tool.SetDragEnable(false);
        tool.removeIndicator(tool.currentCollider.gameObject.name);
        ChangeCurtain(1);
        tool.drager.BackPosition();
        PartyDecorationPageManager.Instance.uiController.ShowSecondBar(PartyDecorationPageManager.Instance.uiController.curtainIconsBar);
    }

    public void ChangeCurtain(int index)
    {
        curtainParticle.Play();
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
        // For index 2 the path is "PartyDecoration/Curtain/curtain2.png"; the same image is loaded
        // into both curtains.
        string path = "PartyDecoration/Curtain/curtain"+index + ".png";
        StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets,path,leftCurtain.gameObject));
        StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, path, rightCurtain.gameObject));
    }

    public void OnColumnToolHover(CollisionTriggerTool tool)
    {
        tool.SetDragEnable(false);
        tool.removeIndicator(tool.currentCollider.gameObject.name);
        ChangeColumn(1);
        tool.drager.BackPosition();
        PartyDecorationPageManager.Instance.uiController.ShowSecondBar(PartyDecorationPageManager.Instance.uiController.columnIconsBar);
    }

    public void ChangeColumn(int index)
    {
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
        columnParticle.Play();
        // Builds the column path the same way as the curtain one and loads it into both columns.
        string path = "PartyDecoration/Column/column" + index + ".png";
        StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, path, leftColumn.gameObject));
        StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, path, rightColumn.gameObject));
    }

    public void OnFloorToolHover(CollisionTriggerTool tool)
    {
        tool.SetDragEnable(false);
        tool.removeIndicator(tool.currentCollider.gameObject.name);
        ChangeFloor(1);
        tool.drager.BackPosition();
        PartyDecorationPageManager.Instance.uiController.ShowSecondBar(PartyDecorationPageManager.Instance.uiController.floorIconsBar);
    }

    public void ChangeFloor(int index)
    {
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
        floorParticle.Play();
        // Unlike the curtain and column names, floor files use an underscore, for example
        // "floor_1.png".
        string path = "PartyDecoration/Floor/floor_" + index + ".png";
        StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, path, floor.gameObject));
    }

    public void OnLightToolHover(CollisionTriggerTool tool)
    {
        // Ends the drag before the popup opens, so the tool is not left mid-drag behind it.
        tool.drager.OnEndDrag(null);
        BasePopUp.Show<LightPopup>("LightPopup",tool.transform);
    }

    /// <summary>
    /// Called from LightPopup's close listener once all nine wicks are lit.
    /// </summary>
    public void ChangeLight()
    {
        string path = "PartyDecoration/light.png";
        StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, path, lightImg.gameObject));
    }
}
