/*
 * Hair style picker: icons pop in one after another with 0.2 s of delay between them. A click
 * reads the style number from the icon name's last character, for example "Hair3" gives 3. Picking
 * the style already shown just closes the popup; otherwise the style index is set and the braid
 * popup opens when this one closes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

public class HairStylePopup : BasePopUp
{
	[Header("hair style icon")]
	public Image[] hairs;
	public Transform hair;

	protected override void OnUnlockContents(){
		UnlockToolIcons (hair);
	}

	protected override void OnShow ()
	{
		base.OnShow ();
		float time = 0.25f;
		for (int i = 0; i < hairs.Length; i++) {
			hairs [i].transform.DOScale (1, time).SetEase (Ease.OutBack).SetDelay (i * 0.2f);
		}
	}
	public void OnClickHairIcon(Transform hair){
		BlockLayer.Show ("BlockLayer2");
		string name = hair.gameObject.name;
		int HairStyleIndex = int.Parse (name.Substring (name.Length - 1));
		if (HairStyleIndex == HairDecorationPageManager.Instance.pageViewController.currentHairStyleIndex && HairDecorationPageManager.Instance.pageViewController.isHairStyleShow) {
			BlockLayer.Remove ();
			Close ();
			return;
		}
      // Only the names "Hair1" to "Hair4" change the style index; any other name leaves it as it
      // was.
      switch (name) {
         case "Hair1":
            HairDecorationPageManager.Instance.pageViewController.currentHairStyleIndex = 1;
            break;
			case "Hair2":
            HairDecorationPageManager.Instance.pageViewController.currentHairStyleIndex = 2;
            break;
			case "Hair3":
            HairDecorationPageManager.Instance.pageViewController.currentHairStyleIndex = 3;
            break;
			case "Hair4":
            HairDecorationPageManager.Instance.pageViewController.currentHairStyleIndex = 4;
            break;
		}
     CloseDelay (1);
		ParticleManager.ParticlePlay ("SelectParticle", hair, hair.position);
		AudioManager.Instance.PlaySoundEffect ("Effect/theStarsFlash");

      onCloseEvent.AddListener(() => {
			Show<HairKnitPopUp>("HairKnitPopup",hair);
			BlockLayer.Remove ();
		});
	}
}
