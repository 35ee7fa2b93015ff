/*
 * Preloads the assets listed in preLoadTextures into two path-keyed caches, then signals
 * readiness. StartPreLoad runs one LoadAsset coroutine per entry. Each coroutine loads its asset
 * from Resources, or through WWW from StreamingAssets, fills loadedSprite or loadedTexture2D, and
 * bumps a shared counter. Whichever coroutine brings the counter to the entry count calls
 * PreLoadComplete, which sets isPreloaded and raises OnPreloaded. Subclasses override StartPreLoad
 * or PreLoadComplete to hook in, OnDestroy releases what the caches hold, and two helper
 * coroutines load a StreamingAssets image on demand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BaseView : MonoBehaviour
{

	/// <summary>
	/// 资源加载索引
	/// </summary>
	 int m_loadIndex;
	/// <summary>
	/// 资源数量
	/// </summary>
	int m_loadTotal;

	/// <summary>
	///  预加载的资源  (非图集)
	/// </summary>
	[Header("预加载的资源")]
	public BasePageManager.Asset[] preLoadTextures;

	/// <summary>
	/// 预加载的资源
	/// </summary>
	public Dictionary<string, Sprite> loadedSprite = new Dictionary<string, Sprite>();
	public Dictionary<string, Texture2D> loadedTexture2D = new Dictionary<string, Texture2D>();
	/// <summary>
	/// Raised from PreLoadComplete. With an empty preLoadTextures it fires inside StartPreLoad
	/// itself, so subscribe before calling it.
	/// </summary>
	public event Action OnPreloaded;

	/// <summary>
	///  是否资源预加载完成
	/// </summary>
	private bool m_IsPreLoaded;

	/// <summary>
	///  是否完成预加载
	/// </summary>
	public bool isPreloaded { get { return m_IsPreLoaded; } }

	/// <summary>
	/// 开始预加载
	/// </summary>
	public virtual void StartPreLoad()
	{
		if (preLoadTextures != null && preLoadTextures.Length > 0)
		{
			// The total is fixed before any coroutine starts. Example: three entries start three
			// coroutines, and the one finishing third sees m_loadIndex == 3 == m_loadTotal and
			// completes after 0.1 s; the other two just end.
			m_loadTotal = preLoadTextures.Length;
			foreach (var asset in preLoadTextures)
				StartCoroutine(LoadAsset(asset));

		}
		else
			PreLoadComplete();
	}


	private IEnumerator LoadAsset(BasePageManager.Asset asset)
	{
		if (asset.folder == BasePageManager.AssetPath.Resources)     //本地资源
		{
			switch (asset.type)
			{
				case BasePageManager.AssetType.UISprite:    //图集或 Sprite
					// A path that is already cached is not reloaded, but it still counts toward
					// the total.
					if (loadedSprite.ContainsKey(asset.path) == false)
					{
						var rr = Resources.LoadAsync<Sprite>(asset.path);
						yield return rr;

						// A path with no asset stores null here, and ContainsKey then treats that
						// path as loaded.
						if (rr.isDone)
						{
							loadedSprite[asset.path] = rr.asset as Sprite;
						}
					}

					break;
				case BasePageManager.AssetType.Texture2D:   //Texture
					if (loadedTexture2D.ContainsKey(asset.path) == false)
					{
						var rr = Resources.LoadAsync<Texture2D>(asset.path);
						yield return rr;

						if (rr.isDone)
							loadedTexture2D[asset.path] = rr.asset as Texture2D;
					}
					break;
				case BasePageManager.AssetType.Sprites: //图集                   
					if (loadedTexture2D.ContainsKey(asset.path) == false)
					{
						// Loaded synchronously. Each sprite is keyed as the folder path plus its
						// name: folder UI/Icons with a sprite named star gives UI/Icons/star.
						var sprites = Resources.LoadAll<Sprite>(asset.path);            //设计图片资源始终一个文件夹内
						for (int i = 0; i < sprites.Length; i++)
							loadedSprite[asset.path + "/" + sprites[i].name] = sprites[i];
						// The sheet's texture is cached under the folder path itself, which is
						// what the ContainsKey check above tests. An empty folder caches nothing.
						if (sprites.Length > 0)
							loadedTexture2D[asset.path] = sprites[0].texture;
					}
					break;
			}
			// Counted whether or not the load found anything, so a missing asset never blocks
			// completion.
			m_loadIndex++;
		}
		else
		{
			// Only Texture2D and UISprite are checked against the caches; other types always issue
			// a request.
			bool check = true;

			if (asset.type == BasePageManager.AssetType.Texture2D) //先看是否已经加载过
			{
				if (loadedTexture2D.ContainsKey(asset.path))
					check = false;
			}
			else if (asset.type == BasePageManager.AssetType.UISprite)
			{
				if (loadedSprite.ContainsKey(asset.path))
					check = false;
			}


			if (check)
			{
				var www = new WWW(FileUtil.streamingAssetPath + asset.path);
				yield return www;

				// A null or empty error means success. A type not listed below, such as Sprites,
				// is downloaded but caches nothing.
				if (www.error == null || www.error.Length == 0)
					switch (asset.type)
					{
						case BasePageManager.AssetType.Texture2D:
						case BasePageManager.AssetType.Sprite:
						case BasePageManager.AssetType.UISprite:
							Texture2D texture = null;
							// readable selects the texture that keeps a CPU-side copy; otherwise
							// the non-readable one is used.
							if (asset.readable)
								texture = www.texture;
							else texture = www.textureNonReadable;

							texture.wrapMode = asset.warpMode == BasePageManager.WarpMode.Clamp ? TextureWrapMode.Clamp : TextureWrapMode.Repeat;
							texture.filterMode = FilterMode.Bilinear;

							loadedTexture2D[asset.path] = texture;

							// Only a UISprite also gets a Sprite over the whole texture.
							if (asset.type == BasePageManager.AssetType.UISprite)       //创建 Sprite
							{
								// Pivot and mesh type come from the asset entry, at 100 pixels per
								// unit.
								var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), asset.pivot, 100, 0, asset.meshType);
								loadedSprite[asset.path] = sprite;
							}

							break;
					}
				else
					print(www.error);

				// Disposed on both the success and the failure path.
				www.Dispose();

			}
			m_loadIndex++;
		}
		if (m_loadIndex == m_loadTotal)
		{
			yield return new WaitForSeconds(0.1f);
			PreLoadComplete();
		}
		else
			yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// 预加载完成
	/// </summary>
	protected virtual void PreLoadComplete()
	{
		// Set before the event is raised, so handlers already see isPreloaded as true.
		m_IsPreLoaded = true;

		if (OnPreloaded != null)
			OnPreloaded();
	}


	/// <summary>
	/// 释放 资源
	/// </summary>
	protected virtual void OnDestroy()
	{
		// Assets from Resources belong to the project and may be shown elsewhere: they are
		// dropped from the caches, not destroyed.
		foreach (var asset in preLoadTextures ?? new BasePageManager.Asset[0])
		{
			if (asset.folder == BasePageManager.AssetPath.Resources)
			{
				loadedTexture2D.Remove(asset.path);
				loadedSprite.Keys.Where(k => k == asset.path || k.StartsWith(asset.path + "/")).ToList().ForEach(k => loadedSprite.Remove(k));
			}
		}

		// A sprite is destroyed only when its rect spans its whole texture; sprites cut from a
		// larger sheet are left alone.
		foreach (var sprite in loadedSprite.Values)
		{
			if (sprite == null) continue;

			//精灵集 要使用 AtlasUtil.UnloadAtlas、不然引擎自动会删除这个图片集、再引用时会是空的！
			if (sprite.textureRect.width == sprite.texture.width && sprite.textureRect.height == sprite.texture.height)
				DestroyImmediate(sprite);
		}

		// The textures this view loaded are destroyed as well.
		foreach (var texture in loadedTexture2D.Values)
		{
			if (texture != null)
				DestroyImmediate(texture);
		}


		loadedSprite.Clear();
		loadedTexture2D.Clear();
	}

	//===================动态加载 ==============
	/// <summary>
	/// 动态加载图片资源
	/// </summary>
	/// <param name="url">StreamingAssets Url</param>
	protected IEnumerator LoadSpriteAndReplace(string url, SpriteRenderer sr, Action<Texture2D> callBack = null)
	{
		var www = new WWW(FileUtil.streamingAssetPath + url);
		yield return www;

		if (www.isDone)
		{
			//先释放上张图片
			if (sr)
			{
				// The old sprite is released before the error check, so a failed download leaves
				// the renderer without its previous image. A packed sprite is only detached, not
				// destroyed.
				if (sr.sprite && sr.sprite.packed == false && sr.sprite.texture)
				{
					DestroyImmediate(sr.sprite.texture, false);
					DestroyImmediate(sr.sprite, false);

				}
				else
				{
					sr.sprite = null;
				}
			}

			//再加载新图片
			if (www.error == null || www.error.Length == 0)
			{
				var texture = www.textureNonReadable;
				texture.wrapMode = TextureWrapMode.Clamp;
				if (sr)
				{
					sr.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f, 100, 0, SpriteMeshType.FullRect);
				}
				// The texture is named after its url. The caller gets it through callBack, or gets
				// null when the download failed.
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
	/// 动态加载图片资源
	/// </summary>
	/// <param name="url">StreamingAssets Url</param>
	protected IEnumerator LoadTexture(string url, Action<Texture2D> callBack = null)
	{
		// Unlike LoadSpriteAndReplace, this assigns and releases nothing; the texture goes only to
		// callBack, which receives null on failure.
		var www = new WWW(FileUtil.streamingAssetPath + url);
		yield return www;

		if (www.isDone)
		{

			if (www.error == null || www.error.Length == 0)
			{
				var texture = www.textureNonReadable;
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


}
