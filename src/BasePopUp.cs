/*
 * Modal pop-up base that fades in a dark mask, preloads its listed textures and sprites, animates
 * a container into view, and later animates it out and destroys itself. Start hides the container
 * and fades the mask. It can wait for another view's isPreloaded, then calls StartPreLoad. Each
 * LoadAsset coroutine counts itself finished, and the last one to finish starts PreLoadComplete,
 * which animates the container in and then fires OnShow. Close reverses the animation under a
 * BlockLayer. OnDestroy frees cached assets and drops the unlock listeners. Show builds a pop-up
 * from a Resources prefab under the Canvas-tagged object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine.UI;

public class BasePopUp : SoundView
{
    /// <summary>
    /// TopToCenter slides the container down from anchored Y 1200 to 0; Scale grows it from zero to
    /// full size, optionally travelling out of scaleCenter.
    /// </summary>
    public enum AnimType
    {
        TopToCenter,
        Scale
    }

    /// <summary>
    /// When checkViewLoaded is set, Start polls its isPreloaded once per frame and only starts
    /// preloading after it turns true.
    /// </summary>
    [Header("预加载的资源")]
    public BaseView checkViewLoaded;
    /// <summary>
    /// Each entry gets its own LoadAsset coroutine; a null or empty array skips loading and goes
    /// straight to PreLoadComplete.
    /// </summary>
    public BasePageManager.Asset[] preLoadTextures;

    /// <summary>
    /// Caches keyed by asset path, with sheet sprites keyed by path plus "/" plus sprite name;
    /// OnDestroy destroys what was built here and clears both.
    /// </summary>
    public Dictionary<string, Sprite> loadedSprite = new Dictionary<string, Sprite>();
    public Dictionary<string, Texture2D> loadedTexture2D = new Dictionary<string, Texture2D>();
    /// <summary>
    /// m_loadIndex counts finished LoadAsset runs; when it reaches m_loadTotal, the run that
    /// finished last starts PreLoadComplete.
    /// </summary>
    private int m_loadIndex;
    private int m_loadTotal;

    public AnimType animType = AnimType.Scale;

    /// <summary>
    /// Backdrop faded from transparent to alpha 0.5 on open and back to 0 on close.
    /// </summary>
    public Graphic mask;
    public RectTransform container;
    /// <summary>
    /// These graphics ignore raycasts during the opening animation so they take no clicks until
    /// PreLoadComplete turns raycasts back on; null entries are skipped both times.
    /// </summary>
    public Graphic[] animDisables;

    public UnityEngine.Events.UnityEvent onStartEvent;
    public UnityEngine.Events.UnityEvent onShowEvent;
    public UnityEngine.Events.UnityEvent onCloseEvent;

    /// <summary>
    /// Set by Show before Start runs; in Scale mode the container moves out of this point while
    /// growing and back into it while shrinking.
    /// </summary>
    [HideInInspector]
    public Transform scaleCenter;

    /// <summary>
    /// World position of the container, saved in Start before any animation; it is the target of
    /// the move from scaleCenter.
    /// </summary>
    Vector3 m_ContainerPos;

    protected virtual IEnumerator Start()
    {
        m_ContainerPos = container.position;

        foreach (var graphic in animDisables)
        {
            if (graphic != null)
            {
                graphic.raycastTarget = false;
            }
        }

        // The mask starts fully transparent so the fade below goes from 0 to 0.5.
        mask.color = new Color(0, 0, 0, 0);

        // Hidden start pose: 1200 units up in anchored space for the slide, or zero scale for the
        // scale animation.
        if (animType == AnimType.TopToCenter)
            container.anchoredPosition = new Vector2(container.anchoredPosition.x, 1200);
        else
            container.localScale = Vector3.zero;

        // Waits for the 0.4s mask fade, then a further 0.1s for the slide or 0.4s for the scale
        // before loading begins.
        yield return mask.DOFade(0.5f, 0.4f).WaitForCompletion();
        if (animType == AnimType.TopToCenter)
        {
            yield return new WaitForSeconds(0.1f);
        }
        else
        {
            yield return new WaitForSeconds(0.4f);
        }

        if (checkViewLoaded)
            while (!checkViewLoaded.isPreloaded)
                yield return new WaitForEndOfFrame();
        StartPreLoad();

		// Listeners are added only after preloading has started; OnDestroy removes both.
		Messenger.AddListener (GameManager.EVENT_UNLOCK_CONTENT, OnUnlockContents);
		Messenger.AddListener (GameManager.EVENT_UNLOCK_LEVEL, OnUnlockLevels);
    }

	/// <summary>
	/// Empty hooks for subclasses, run when the unlock content or unlock level messages arrive.
	/// </summary>
	protected virtual void OnUnlockContents()
	{
	}

	protected virtual void OnUnlockLevels()
	{
	}

	/// <summary>
	/// Unlocks every ToolIconButton under icons, inactive ones included because of the true
	/// argument; a null transform does nothing.
	/// </summary>
	protected void UnlockToolIcons(Transform icons)
	{
		if(icons)
		{
			var toolIcons = icons.GetComponentsInChildren<ToolIconButton> (true);
			foreach(var toolIcon in toolIcons)
				toolIcon.Unlock(false);
		}
	}

    public virtual void StartPreLoad()
    {
        if (preLoadTextures != null && preLoadTextures.Length > 0)
        {
            // m_loadTotal is set before any coroutine starts. A LoadAsset that finishes without
            // yielding, such as a cached path or a sprite sheet, therefore still compares against
            // the full count. Each entry counts once even if its path is already cached.
            m_loadTotal = preLoadTextures.Length;
            foreach (var asset in preLoadTextures)
            {
                StartCoroutine(LoadAsset(asset));
            }
        }
        else
        {
            StartCoroutine(PreLoadComplete());
        }
    }

    /// <summary>
    /// Loads one asset into the caches unless its path is already cached, then bumps m_loadIndex.
    /// Resources assets use Resources.LoadAsync or LoadAll; all other assets are read with WWW from
    /// FileUtil.streamingAssetPath plus the path.
    /// </summary>
    IEnumerator LoadAsset(BasePageManager.Asset asset)
    {
        if (asset.folder == BasePageManager.AssetPath.Resources)
        {
            switch (asset.type)
            {
                case BasePageManager.AssetType.Texture2D:
                    {
                        if (!loadedTexture2D.ContainsKey(asset.path))
                        {
                            var rr = Resources.LoadAsync<Texture2D>(asset.path);

                            yield return rr;
                            // The request is done after the yield, so a path that Resources cannot
                            // find is stored as a null entry; the null checks in OnDestroy skip
                            // it.
                            if (rr.isDone)
                            {
                                loadedTexture2D[asset.path] = rr.asset as Texture2D;
                            }
                        }

                        break;
                    }
                case BasePageManager.AssetType.Sprite:
                    {
                        if (!loadedSprite.ContainsKey(asset.path))
                        {
                            var rr = Resources.LoadAsync<Sprite>(asset.path);

                            yield return rr;
                            if (rr.isDone)
                            {
                                loadedSprite[asset.path] = rr.asset as Sprite;
                            }
                        }

                        break;
                    }
                // A sprite sheet stores every sprite under "path/spriteName" and its shared
                // texture under the path itself; an empty folder caches nothing.
                case BasePageManager.AssetType.Sprites:
                    {
                        // A sheet counts as loaded through its texture entry, so a sheet that
                        // yields no sprites is loaded again each time it is listed.
                        if (!loadedTexture2D.ContainsKey(asset.path))
                        {
                            var ss = Resources.LoadAll<Sprite>(asset.path);
                            for (int i = 0; i < ss.Length; i++)
                            {
                                loadedSprite[asset.path + "/" + ss[i].name] = ss[i];
                            }
                            if (ss.Length > 0)
                                loadedTexture2D[asset.path] = ss[0].texture;
                        }
                        break;
                    }
            }
            m_loadIndex++;
        }
        else
        {
            // check stays true unless the path is already cached for its type: Texture2D is
            // checked in loadedTexture2D, Sprite in loadedSprite.
            bool check = true;
            if (asset.type == BasePageManager.AssetType.Texture2D)
            {
                if (loadedTexture2D.ContainsKey(asset.path))
                {
                check = false;
            }
            }
            else if (asset.type == BasePageManager.AssetType.Sprite)
            {
                // 当为 Sprite 时 loadedTexture2D 和 loadedSprite 都得加载
                if (loadedSprite.ContainsKey(asset.path))
                {
                    check = false;
                }
            }
            if (check)
            {
                {
                    var www = new WWW(FileUtil.streamingAssetPath + asset.path);

                    yield return www;

                    // A null or empty error means success. On failure the error is printed and
                    // nothing is cached, but the asset still counts as finished below.
                    if (www.error == null || www.error.Length == 0)
                    {
                        switch (asset.type)
                        {
                            case BasePageManager.AssetType.Texture2D:
                            case BasePageManager.AssetType.Sprite:
                                {
                                    Texture2D tex = null;

                                    if (asset.readable)
                                    {
                                        tex = www.texture;
                                    }
                                    else
                                    {
                                        tex = www.textureNonReadable;
                                    }

                                    tex.wrapMode = asset.warpMode == BasePageManager.WarpMode.Repeat ? TextureWrapMode.Repeat : TextureWrapMode.Clamp;
                                    tex.filterMode = FilterMode.Bilinear;
                                    loadedTexture2D[asset.path] = tex;
                                    if (asset.type == BasePageManager.AssetType.Sprite)
                                    {
                                        // The sprite spans the whole texture at 100 pixels per
                                        // unit with no extrude, using the entry's pivot and mesh
                                        // type. OnDestroy relies on this full-texture rect to pick
                                        // the sprites it must destroy.
                                        var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), asset.pivot, 100, 0, asset.meshType);
                                        loadedSprite[asset.path] = sprite;
                                    }
                                    break;
                                }
                        }

                    }
                    else
                    {
                        print(www.error);
                    }

                    // Dispose runs on success and on failure alike.
                    www.Dispose();

                }
            }
            m_loadIndex++;
        }
        // Only the run that brings the count up to the total starts PreLoadComplete, after another
        // 0.1s. Example: with three assets finishing in any order, the third to finish sees 3 ==
        // 3.
        if (m_loadIndex == m_loadTotal)
        {
            yield return new WaitForSeconds(0.1f);
            StartCoroutine(PreLoadComplete());

        }
        else
        {
            yield return new WaitForEndOfFrame();
        }
    }

    IEnumerator PreLoadComplete()
    {
        // OnStart fires before the container moves, and the open sound follows 0.05s later.
        OnStart();
		yield return new WaitForSeconds(0.05f);
        OpenSound();

        if (animType == AnimType.TopToCenter)
        {
            yield return container.DOAnchorPosY(0, 0.6f).SetEase(Ease.OutBack).WaitForCompletion();
        }
        else
        {
            // With a scaleCenter, the container jumps to that point and tweens back to its saved
            // position while scaling up, so it seems to grow out of it.
            if (scaleCenter)
            {
                container.position = scaleCenter.position;
                container.DOMove(m_ContainerPos, 0.8f).SetEase(Ease.OutQuart);
            }
            // Only the scale tween is awaited; the move runs alongside it with the same 0.8s
            // duration and ease.
            yield return container.DOScale(1, 0.8f).SetEase(Ease.OutQuart).WaitForCompletion();
        }

        // Raycasts come back only after the animation completes, and only then does OnShow fire.
        foreach (var graphic in animDisables)
        {
            if (graphic != null)
            {
                graphic.raycastTarget = true;
            }
        }
        OnShow();
    }

    #region ---------------------

    /// <summary>
    /// Loads an image from StreamingAssets and sets it on the renderer as a centred, full-texture
    /// sprite at 100 pixels per unit, then passes the texture to callBack, or null on a load error.
    /// An unpacked old sprite with a texture is destroyed along with that texture first; otherwise
    /// the old sprite is just cleared.
    /// </summary>
    protected IEnumerator LoadSpriteAndReplace(string url, SpriteRenderer sr, System.Action<Texture2D> callBack = null)
    {

        var www = new WWW(FileUtil.streamingAssetPath + url);

        yield return www;
        if (www.isDone)
        {
            if (sr)
            {
                if (sr.sprite && !sr.sprite.packed && sr.sprite.texture)
                {
                    DestroyImmediate(sr.sprite.texture, false);
                    DestroyImmediate(sr.sprite, false);
                }
                else
                    sr.sprite = null;
            }
            if (www.error == null || www.error.Length == 0)
            {
                Texture2D texture = www.textureNonReadable;
                texture.wrapMode = TextureWrapMode.Clamp;

                if (sr)
                    sr.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f, 100);

                // The texture is named after url whether or not a renderer was given.
                texture.name = url;
                if (callBack != null)
                    callBack(texture);
            }
            else
            {
                if (callBack != null)
                    callBack(null);
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Same flow as the SpriteRenderer overload, except that SetNativeSize then sizes the Image to
    /// the new sprite.
    /// </summary>
    protected IEnumerator LoadSpriteAndReplace(string url, Image sr, System.Action<Texture2D> callBack = null)
    {

        var www = new WWW(FileUtil.streamingAssetPath + url);

        yield return www;
        if (www.isDone)
        {
            if (sr)
            {
                if (sr.sprite && !sr.sprite.packed && sr.sprite.texture)
                {
                    DestroyImmediate(sr.sprite.texture, false);
                    DestroyImmediate(sr.sprite, false);
                }
                else
                    sr.sprite = null;
            }

            if (www.error == null || www.error.Length == 0)
            {
                Texture2D texture = www.textureNonReadable;
                texture.wrapMode = TextureWrapMode.Clamp;
                if (sr)
                {
                    sr.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f, 100);
                    sr.SetNativeSize();
                }

                texture.name = url;
                if (callBack != null)
                    callBack(texture);
            }
            else
            {
                if (callBack != null)
                    callBack(null);
            }
        }

        www.Dispose();
    }

    /// <summary>
    /// RawImage variant: the previous texture is destroyed, and the new texture is assigned
    /// directly with no sprite.
    /// </summary>
    protected IEnumerator LoadSpriteAndReplace(string url, RawImage sr, System.Action<Texture2D> callBack = null)
    {

        var www = new WWW(FileUtil.streamingAssetPath + url);

        yield return www;
        if (www.isDone)
        {
            if (sr && sr.texture)
            {
                DestroyImmediate(sr.texture, false);
            }

            if (www.error == null || www.error.Length == 0)
            {
                Texture2D texture = www.textureNonReadable;
                texture.wrapMode = TextureWrapMode.Clamp;
                if (sr)
                {
                    sr.texture = texture;
                }

                texture.name = url;
                if (callBack != null)
                    callBack(texture);
            }
            else
            {
                if (callBack != null)
                    callBack(null);
            }
        }

        www.Dispose();
    }

    /// <summary>
    /// Loads a clamped, non-readable texture named after url and passes it to callBack, or null on
    /// error; nothing here caches or destroys it.
    /// </summary>
    protected IEnumerator LoadTexture(string url, System.Action<Texture2D> callBack = null)
    {
        var www = new WWW(FileUtil.streamingAssetPath + url);

        yield return www;
        if (www.isDone)
        {
            if (www.error == null || www.error.Length == 0)
            {
                Texture2D texture = www.textureNonReadable;

                texture.wrapMode = TextureWrapMode.Clamp;
                texture.name = url;
                if (callBack != null)
                    callBack(texture);
            }
            else
            {
                if (callBack != null)
                    callBack(null);
            }
        }
        www.Dispose();
    }
    #endregion

    /// <summary>
    /// Runs from PreLoadComplete before the opening animation; an override that skips base leaves
    /// onStartEvent unfired.
    /// </summary>
    protected virtual void OnStart()
    {
        onStartEvent.Invoke();
    }

    /// <summary>
    /// Runs after the opening animation, once raycasts are back on.
    /// </summary>
    protected virtual void OnShow()
    {
        onShowEvent.Invoke();
    }

    /// <summary>
    /// m_closeClicked turns repeated Close calls into no-ops while a close is under way.
    /// </summary>
    bool m_closeClicked = false;
    public virtual void Close()
    {
        if (m_closeClicked)
            return;
        m_closeClicked = true;
        StartCoroutine(_Close());
    }

    /// <summary>
    /// Goes through Close after delay seconds, so the repeat guard still applies.
    /// </summary>
    public virtual void CloseDelay(float delay)
    {
        StartCoroutine(_CloseDelay(delay));
    }

    public IEnumerator _CloseDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        Close();
    }

    /// <summary>
    /// Blocks input with a BlockLayer and waits 0.5s, then plays the close sound and reverses the
    /// opening animation over 0.6s. It then fades the mask out, removes the newest BlockLayer,
    /// fires OnClose and destroys the pop-up.
    /// </summary>
    private IEnumerator _Close()
    {
        BlockLayer.Show("BlockLayer2");
        yield return new WaitForSeconds(0.5f);

        CloseSound();
        if (animType == AnimType.TopToCenter)
        {
            yield return container.DOAnchorPosY(1200, 0.6f).SetEase(Ease.InBack).WaitForCompletion();
        }
        else
        {
            // In Scale mode, the container travels back to scaleCenter while it shrinks.
            if (scaleCenter)
            {
                container.DOMove(scaleCenter.position, 0.6f).SetEase(Ease.OutQuart);
            }
            yield return container.DOScale(0, 0.6f).SetEase(Ease.OutQuart).WaitForCompletion();
        }

        yield return mask.DOFade(0, 0.35f).WaitForCompletion();

        BlockLayer.Remove();
        OnClose();
        Destroy(gameObject);

        m_closeClicked = false;
    }

    protected virtual void OnClose()
    {
        onCloseEvent.Invoke();
    }

    /// <summary>
    /// Only sprites covering their whole texture are destroyed here, since those were made by
    /// Sprite.Create; sheet sprites go away when their shared texture in loadedTexture2D is
    /// destroyed. Assets from Resources belong to the project and are only dropped from the caches.
    /// </summary>
    protected virtual void OnDestroy()
    {
        // A null preLoadTextures counts as empty. Resources entries leave the caches first, so the
        // destroy loops below never touch project assets.
        foreach (var asset in preLoadTextures ?? new BasePageManager.Asset[0])
        {
            if (asset.folder == BasePageManager.AssetPath.Resources)
            {
                loadedTexture2D.Remove(asset.path);
                // ToList copies the matching keys first, because the dictionary cannot change
                // while its keys are enumerated; this drops the path itself and every sheet entry
                // under path plus "/".
                loadedSprite.Keys.Where(k => k == asset.path || k.StartsWith(asset.path + "/")).ToList().ForEach(k => loadedSprite.Remove(k));
            }
        }

        foreach (var sprite in loadedSprite.Values)
        {
            if (sprite != null)
            {
                if (sprite.textureRect.width == sprite.texture.width && sprite.textureRect.height == sprite.texture.height)
                {
                    DestroyImmediate(sprite);
                }
            }
        }

        foreach (var texture in loadedTexture2D.Values)
        {
            if (texture != null)
            {
                DestroyImmediate(texture);
            }
        }

        loadedSprite.Clear();
        loadedTexture2D.Clear();

		// These calls pair with the AddListener calls at the end of Start.
		Messenger.RemoveListener (GameManager.EVENT_UNLOCK_CONTENT, OnUnlockContents);
		Messenger.RemoveListener (GameManager.EVENT_UNLOCK_LEVEL, OnUnlockLevels);
    }

    /// <summary>
    /// Instantiates the Resources prefab called name under the Canvas-tagged object and resets its
    /// local scale to one and its local position to zero. It passes scaleCenter to the prefab's
    /// BasePopUp, if it has one, and returns the prefab's component of type T.
    /// </summary>
    public static T Show<T>(string name, Transform scaleCenter = null)
    {
        Transform prefab = Resources.Load<Transform>(name);
        Transform pop = Instantiate(prefab);
		GameObject canvas = GameObject.FindGameObjectWithTag("Canvas");
		pop.SetParent(canvas.transform);
        pop.transform.localScale = Vector3.one;
        pop.transform.localPosition = Vector3.zero;
        var po = pop.GetComponent<BasePopUp>();
        if (po)
        {
            po.scaleCenter = scaleCenter;
        }
        return pop.GetComponent<T>();
    }
}
