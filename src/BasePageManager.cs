using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every scene's page manager. Preloads the scene's listed art into the static sprite
/// cache that the scene's views read by path, then calls PreLoadComplete once. Declares no Start,
/// Awake, OnEnable or OnDisable, so subclasses keep their own private ones.
/// </summary>
public class BasePageManager : MonoBehaviour
{
    /// <summary>
    /// StreamingAssets comes first so an Asset built in code without a folder loads from there.
    /// </summary>
    public enum AssetPath
    {
        StreamingAssets,
        Resources
    }

    public enum AssetType
    {
        Sprite,
        UISprite,
        Sprites,
        Texture2D
    }

    public enum WarpMode
    {
        Clamp,
        Repeat
    }

    [Serializable]
    public class Asset
    {
        public string path;
        public AssetType type;
        public AssetPath folder = AssetPath.StreamingAssets;
        public bool readable;
        public WarpMode warpMode = WarpMode.Clamp;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public SpriteMeshType meshType = SpriteMeshType.FullRect;
    }

    /// <summary>
    /// Sprites of the current scene keyed by asset path ("BackGround/home.png"); sheet sprites
    /// from Resources are keyed "path/spriteName".
    /// </summary>
    public static Dictionary<string, Sprite> loadedSprite = new Dictionary<string, Sprite>();

    /// <summary>
    /// Values handed from one scene to the next; static, so it survives scene loads, and never
    /// cleared here.
    /// </summary>
    public static Dictionary<string, object> sharedData = new Dictionary<string, object>();

    [Header("预加载的资源")]
    public Asset[] preLoadTextures;

    protected Dictionary<string, Texture2D> loadedTexture2D = new Dictionary<string, Texture2D>();

    // Entries this manager put into the static cache, released again in OnDestroy.
    private Dictionary<string, Sprite> m_ownSprites = new Dictionary<string, Sprite>();
    private int m_loadIndex;
    private int m_loadTotal;

    /// <summary>
    /// Each asset loads in its own coroutine and is counted once, loaded or not; the coroutine
    /// that counts the last one calls PreLoadComplete 0.1 s later. An empty list completes at once.
    /// </summary>
    public void StartPreLoad()
    {
        m_loadIndex = 0;
        m_loadTotal = preLoadTextures != null ? preLoadTextures.Length : 0;
        if (m_loadTotal == 0)
        {
            PreLoadComplete();
            return;
        }
        foreach (var asset in preLoadTextures)
        {
            StartCoroutine(LoadAsset(asset));
        }
    }

    private IEnumerator LoadAsset(Asset asset)
    {
        if (asset == null || string.IsNullOrEmpty(asset.path))
        {
            // Nothing to load, but it still counts.
        }
        else if (asset.folder == AssetPath.Resources)
        {
            switch (asset.type)
            {
                case AssetType.Sprite:
                case AssetType.UISprite:
                    if (!HasSprite(asset.path))
                    {
                        var rr = Resources.LoadAsync<Sprite>(asset.path);
                        yield return rr;
                        var sprite = rr.asset as Sprite;
                        if (sprite != null)
                            AddSprite(asset.path, sprite);
                    }
                    break;
                case AssetType.Texture2D:
                    if (!loadedTexture2D.ContainsKey(asset.path))
                    {
                        var rr = Resources.LoadAsync<Texture2D>(asset.path);
                        yield return rr;
                        var tex = rr.asset as Texture2D;
                        if (tex != null)
                            loadedTexture2D[asset.path] = tex;
                    }
                    break;
                case AssetType.Sprites:
                    if (!loadedTexture2D.ContainsKey(asset.path))
                    {
                        var sprites = Resources.LoadAll<Sprite>(asset.path);
                        foreach (var s in sprites)
                            AddSprite(asset.path + "/" + s.name, s);
                        if (sprites.Length > 0)
                            loadedTexture2D[asset.path] = sprites[0].texture;
                    }
                    break;
            }
        }
        else
        {
            bool isSprite = asset.type == AssetType.Sprite || asset.type == AssetType.UISprite;
            bool cached = isSprite ? HasSprite(asset.path) : loadedTexture2D.ContainsKey(asset.path);
            if (!cached && (isSprite || asset.type == AssetType.Texture2D))
            {
                var www = new WWW(FileUtil.streamingAssetPath + asset.path);
                yield return www;

                Texture2D tex = null;
                if (string.IsNullOrEmpty(www.error))
                    tex = asset.readable ? www.texture : www.textureNonReadable;
                if (tex != null)
                {
                    tex.wrapMode = asset.warpMode == WarpMode.Repeat ? TextureWrapMode.Repeat : TextureWrapMode.Clamp;
                    tex.filterMode = FilterMode.Bilinear;
                    tex.name = asset.path;
                    loadedTexture2D[asset.path] = tex;
                    if (isSprite)
                    {
                        // 100 pixels per unit, the whole texture, as BasePopUp does.
                        var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), asset.pivot, 100, 0, asset.meshType);
                        sprite.name = asset.path;
                        AddSprite(asset.path, sprite);
                    }
                }
                else
                {
                    print(www.error);
                }
                www.Dispose();
            }
        }

        m_loadIndex++;
        if (m_loadIndex == m_loadTotal)
        {
            yield return new WaitForSeconds(0.1f);
            PreLoadComplete();
        }
    }

    private static bool HasSprite(string path)
    {
        Sprite s;
        return loadedSprite.TryGetValue(path, out s) && s != null;
    }

    private void AddSprite(string key, Sprite sprite)
    {
        loadedSprite[key] = sprite;
        m_ownSprites[key] = sprite;
    }

    /// <summary>
    /// Called once when every listed asset has been tried.
    /// </summary>
    protected virtual void PreLoadComplete()
    {
    }

    /// <summary>
    /// Drops only the cache entries this manager added and that still hold its sprite, so the
    /// next scene's entries stay. The sprites themselves are not destroyed: objects carried into
    /// the next scene (the Level3 character) may still show them, and a single scene load frees
    /// what nothing uses.
    /// </summary>
    protected virtual void OnDestroy()
    {
        foreach (var pair in m_ownSprites)
        {
            Sprite s;
            if (loadedSprite.TryGetValue(pair.Key, out s) && s == pair.Value)
                loadedSprite.Remove(pair.Key);
        }
        m_ownSprites.Clear();
        loadedTexture2D.Clear();
    }
}
