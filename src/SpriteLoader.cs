/*
 * Static helpers that build sprites from images in Resources or StreamingAssets. Every sprite
 * covers the whole texture, with a centered pivot at 100 pixels per unit. The LoadTexture
 * coroutines fill a SpriteRenderer or an Image. Before assigning the new sprite, they release the
 * target's old unpacked sprite and its texture. The optional callback runs under rules that differ
 * between the two overloads.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SpriteLoader : UnityEngine.Object
{
    /// <summary>
    /// Returns null when no Texture2D exists at url; otherwise each call makes a new Sprite.
    /// </summary>
    public static Sprite LoadSprite(string url)
    {
        Texture2D texture = Resources.Load<Texture2D>(url);
        if (texture)
        {
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f, 100, 0, SpriteMeshType.FullRect);
        }
        return null;
    }

	/// <summary>
	/// 资源路径分类
	/// </summary>
	public enum ResourceType
    {
        Resources,
        StreamingAssets,
    }

    public static IEnumerator LoadTexture(ResourceType type, string url, GameObject gameObject, Action callBack = null)
    {
        SpriteRenderer sr = gameObject.GetComponent<SpriteRenderer>();
        if (sr == null)
        {
            // Without a SpriteRenderer there is nothing to load into: wait one frame and stop.
            yield return 0;
            yield break;
        }
        // This branch finishes without yielding, and the callback runs even if nothing was found.
        if (type == ResourceType.Resources)
        {
            var texture = Resources.Load<Texture2D>(url);
            if (texture)
            {
                sr.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f, 100, 0, SpriteMeshType.FullRect);
            }
            if (callBack != null)
            {
                callBack();
            }
        }
        else if (type == ResourceType.StreamingAssets)
        {
            var www = new WWW(FileUtil.streamingAssetPath + url);
            yield return www;
            // On error the message is logged and callBack is not called, unlike the Image
            // overload.
            if (www.error == null || www.error.Length == 0)
            {
                if (www.isDone)
                {
                    // An unpacked sprite is destroyed together with its texture; a packed one is
                    // only detached.
                    if (sr.sprite && sr.sprite.packed == false && sr.sprite.texture)
                    {
                        DestroyImmediate(sr.sprite.texture, false);
                        DestroyImmediate(sr.sprite, false);
                    }
                    else
                    {
                        sr.sprite = null;
                    }
                    var texture = www.textureNonReadable;
                    sr.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f, 100, 0, SpriteMeshType.FullRect);
                    if (callBack != null)
                    {
                        callBack();
                    }
                }
            }
            else
            {
                Debug.Log(www.error);
            }
            www.Dispose();
        }
    }
    public static IEnumerator LoadTexture(ResourceType type, string url, Image image, Action callBack = null)
    {
        // This Resources branch sets no native size, while the StreamingAssets branch does.
        if (type == ResourceType.Resources)
        {
            var texture = Resources.Load<Texture2D>(url);
            if (texture)
            {
                image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f, 100, 0, SpriteMeshType.FullRect);
            }
            if (callBack != null)
            {
                callBack();
            }
        }
        else if (type == ResourceType.StreamingAssets)
        {
            var www = new WWW(FileUtil.streamingAssetPath + url);
            yield return www;
            // A failed request keeps the old sprite; the callback still runs.
            if (www.isDone && string.IsNullOrEmpty(www.error))
            {
                if (image.sprite && image.sprite.packed == false && image.sprite.texture)
                {
                    DestroyImmediate(image.sprite.texture, false);
                    DestroyImmediate(image.sprite, false);
                }
                else
                {
                    image.sprite = null;
                }
                var texture = www.textureNonReadable;
                image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f, 100, 0, SpriteMeshType.FullRect);
            }
            // Runs even after a failed request, resizing the Image to whatever sprite it still
            // has.
            image.SetNativeSize();
            if (callBack != null)
            {
                callBack();
            }
            www.Dispose();
        }
    }
}
