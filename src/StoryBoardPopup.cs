/*
 * Timed story popup. ShowStoyBoard creates it and then sets the background, caption image, music
 * and duration, which Start and OnStart read. Start appends both image paths to the base class's
 * preload list, and OnStart assigns the loaded textures. When shown, it plays the music and closes
 * itself after soundTime seconds unless closed earlier.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StoryBoardPopup : BasePopUp
{
    public RawImage bg;

    public RawImage txtInfo;

    [HideInInspector]
    public string bgUrl;
    [HideInInspector]
    public string txtInfoUrl;
    [HideInInspector]
    public string sound;
    [HideInInspector]
    public float soundTime;
    public bool isClosed;

    private StoryBoardPopup m_instance;

    /// <summary>
    /// Starts this instance.
    /// </summary>
    protected override IEnumerator Start()
    {
        List<BasePageManager.Asset> preLoads = new List<BasePageManager.Asset>();
        preLoads.AddRange(preLoadTextures);
        BasePageManager.Asset asset = new BasePageManager.Asset() { path = bgUrl, type = BasePageManager.AssetType.Texture2D };
        preLoads.Add(asset);
        asset = new BasePageManager.Asset() { path = txtInfoUrl, type = BasePageManager.AssetType.Texture2D };
        preLoads.Add(asset);
        // The paths are added to the existing preLoadTextures rather than replacing it, so assets
        // already listed there still load.
        preLoadTextures = preLoads.ToArray();
        return base.Start();
    }

    protected override void OnStart()
    {
        if (loadedTexture2D.ContainsKey(bgUrl))
        {
            bg.texture = loadedTexture2D[bgUrl];
        }

        // An empty caption path assigns no texture and instead makes the caption fully
        // transparent.
        if (txtInfoUrl != string.Empty)
        {
            txtInfo.texture = loadedTexture2D[txtInfoUrl];
            txtInfo.SetNativeSize();
        }
        else
        {
            txtInfo.color = new Color(1, 1, 1, 0);
        }

        //do parent's OnStart
        base.OnStart();
    }

    protected override void OnShow()
    {
        base.OnShow();
        AudioManager.Instance.PlayMusic(sound);
        Invoke("Close", soundTime);
    }

    public static StoryBoardPopup ShowStoyBoard(string bgurl, string txtInfoUrl, string sounds, float soundTime)
    {
        var popUp = StoryBoardPopup.Show<StoryBoardPopup>("StoryBoardPopup");

        popUp.bgUrl = bgurl;
        popUp.txtInfoUrl = txtInfoUrl;
        popUp.sound = sounds;
        popUp.soundTime = soundTime;
        return popUp;
    }

    public void ChangeTxt(string txtInfoUrl)
    {
        StartCoroutine(LoadSpriteAndReplace(txtInfoUrl, txtInfo));
    }

    public override void Close()
    {
        isClosed = true;
        // Cancelling keeps the scheduled Close from running again after a manual or earlier close.
        CancelInvoke("Close");
        base.Close();
        AudioManager.Instance.StopMusicByPath(sound);
    }
}
