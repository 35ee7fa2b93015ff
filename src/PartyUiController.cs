/*
 * Gives the party scene's map button a confirm dialog that loads the map scene only when
 * confirmed. ShowUI drops the map and more-games buttons into view.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class PartyUIController : MonoBehaviour
{
    public RectTransform btnMap;
    public RectTransform btnMoreGame;

    void Start()
    {
        InitBtns();
    }

    void InitBtns()
    {
        EventTriggerListener.Get(btnMap.gameObject).OnClick += ClickMap;
    }

    void ClickMap(GameObject go, PointerEventData eventData)
    {
        ConfirmPopUpController alert = ConfirmPopUpController.CreateAlert();
        alert.txtInfo.fontSize += 5;
        // The callback receives the dialog's answer; only a true answer starts loading the map
        // scene.
        alert.Show(string.Empty,(obj => { if(obj) Loading.Create(MyScenesConfigs.MapScene, 1f); }));
    }
    
    public void ShowUI()
    {
        // btnMap drops to y -75 at once and btnMoreGame to -180 after 0.2 s. Each drop has a
        // rope-swing sound delayed to match.
        btnMap.DOAnchorPosY(-75, 0.2f).SetEase(Ease.OutSine);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing",1,0.1f);
        btnMoreGame.DOAnchorPosY(-180, 0.2f).SetEase(Ease.OutSine).SetDelay(0.2f);
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1, 0.5f);
    }
}
