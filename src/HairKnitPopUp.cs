/*
 * Braid popup: each call to OnHoverHair counts one hover, and every 70th call advances the hair
 * image. Step 2 loads a shared image; steps 3 and 4 load style-specific ones, such as
 * "hair_up3_3.png" for step 3 with style 3. After step 4 it ends the drag, closes, and on close
 * reapplies the hair style and finishes the comb tool.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;


public class HairKnitPopUp : BasePopUp 
{
	public SpriteRenderer hair;
	public Transform tool;

	int m_hoverCount;
	int m_step=2;

	protected override void OnStart ()
	{
		base.OnStart ();
		hair.sprite = loadedSprite ["HairDecoration/HairUp/hair_up1.png"];
	}
	protected override void OnShow ()
	{
		base.OnShow ();
		// Input stays blocked until the tool has scaled in.
		BlockLayer.Show ("BlockLayer2");
      tool.localScale = Vector3.zero;
      tool.gameObject.SetActive(true);
      tool.DOScale(Vector3.one * 0.8f, 0.4f).SetEase(Ease.OutBack).OnComplete(() => {
           BlockLayer.Remove();
      });
      AudioManager.Instance.PlaySoundEffect("Voice/Level3/braid",1);
  }
	public void OnHoverHair(CollisionTriggerTool tool){
		m_hoverCount++;
		if (m_hoverCount == 70) {
			m_hoverCount = 0;
			ParticleManager.ParticlePlay ("ReplaceParticle", transform, transform.position);
			AudioManager.Instance.PlaySoundEffect ("UI/shiny");
			if (m_step==2) {
				StartCoroutine (SpriteLoader.LoadTexture (SpriteLoader.ResourceType.StreamingAssets, "HairDecoration/HairUp/hair_up" + m_step + ".png", hair.gameObject));
				m_step++;
			} else {
				string path = "HairDecoration/HairUp/hair_up" + m_step+"_"+HairDecorationPageManager.Instance.pageViewController.currentHairStyleIndex + ".png";
				StartCoroutine (SpriteLoader.LoadTexture (SpriteLoader.ResourceType.StreamingAssets,path, hair.gameObject));
				if (m_step == 4) {
					tool.drager.OnEndDrag (null);
					CloseDelay (1);
					ParticleManager.ParticlePlay ("PopupParticle", transform, transform.position);
					AudioManager.Instance.PlaySoundEffect ("Effect/theStarsFlash");
               onCloseEvent.AddListener(() => {
						HairDecorationPageManager.Instance.pageViewController.ChangeHairStyle(HairDecorationPageManager.Instance.pageViewController.currentHairStyleIndex);
                  HairDecorationPageManager.Instance.uicontroller.combTool.FinishTool();
					});
				}
				m_step++;
			}
		}
	}
}
