/*
 * Renders a camera into a screen-sized render texture and copies one rectangle of it into a
 * Texture2D. For the shot, the whole hierarchy of every capture target is moved onto the
 * screenshot layer, and each object's own layer is restored afterwards. The rectangle comes from a
 * zone's two marker children, from a box around this object, or from the full screen. The result
 * goes to sprite renderers, USprites and painters, and their transforms are scaled only on the
 * first shot after start or after ClearAllCaptureTarget. CaculateTransparentPercent compares the
 * current count of visible pixels against a baseline stored per key.
 */
using UnityEngine;
using System.IO;
using System.Linq;
using System.Collections.Generic;

[ExecuteInEditMode]
public class ScreenCaptureRect : MonoBehaviour
{
    /// <summary>
    /// When true, each shot is PNG-encoded and written by SaveToLocal.
    /// </summary>
    public bool isSaveToFile = false;
    
    /// <summary>
    /// This is read only when the zone is missing or inactive; true keeps the full-screen rect.
    /// </summary>
    public bool isScreenSize = false;

    /// <summary>
    /// Screen-pixel shift added to the box centred on this object.
    /// </summary>
    public Vector2 captureOffset = Vector2.zero;

    /// <summary>
    /// Multiplied by 100 to get pixels, so the default gives a 50×50 pixel box.
    /// </summary>
    public Vector2 captureSize = new Vector2(0.5f, 0.5f);

    public Camera renderCamera;

    /// <summary>
    /// Child 0 marks the top-left corner and child 1 the bottom-right corner, both in world space.
    /// </summary>
    public GameObject m_camereZone;

    public RenderTexturePainter outPutPainter;

    public SpriteRenderer outPutSprite;

    public RenderTexturePainter[] outPutPainters;

    public SpriteRenderer[] outPutSprites;

    public USprite uSprite;

    public USprite[] uSprites;

    protected SpriteRenderer defaultRender;

    public string screenShotLayer = "ScreenShot";



    public Transform[] captureList;

    protected List<Transform> _captureList = new List<Transform>();

    protected List<int> _captureListLayer = new List<int>();



    /// <summary>
    /// Set after the first CaptureToOutputs; while it is false, output scales are multiplied by the
    /// screen factor on top of their current values.
    /// </summary>
    private bool scaleOnce = false;

    /// <summary>
    /// The texture and sprites of the last shot, destroyed when the next one replaces them.
    /// </summary>
    private List<Object> m_lastShot = new List<Object>();


    /// <summary>
    /// Baseline counts of visible pixels, keyed by the caller's string.
    /// </summary>
    protected Dictionary<string, int> _alphaDic = new Dictionary<string, int>();



    /// <summary>
    /// Start replaces the list, so targets added by AddCaptureTarget before Start are dropped when
    /// captureList is set.
    /// </summary>
    void Start()
    {
        if(captureList != null)
        {
            _captureList = captureList.ToList();
        }
    }

    /// <summary>
    /// Duplicates are kept; Capture records layers before any change, so a repeated target still
    /// gets its layers restored correctly.
    /// </summary>
    public void AddCaptureTarget(Transform target)
    {
        _captureList.Add(target);
    }

    /// <summary>
    /// Resetting scaleOnce makes the next shot scale the outputs again.
    /// </summary>
    public void ClearAllCaptureTarget()
    {
        scaleOnce = false;
        _captureList.Clear();
    }


    /// <summary>
    /// Returns null when there are no targets and skips rendering.
    /// </summary>
    public Texture2D Capture()
    {
        if (_captureList.Count == 0)
        {
            return null;
        }
        // Every object under the targets keeps its own layer, stored in hierarchy order before
        // the move and written back after the shot.
        _captureListLayer.Clear();
        // The list includes inactive children, in the same order used to fill _captureListLayer,
        // so index i restores the layer of object i.
        var all = _captureList.SelectMany(t => t.GetComponentsInChildren<Transform>(true)).ToList();
        all.ForEach(t => _captureListLayer.Add(t.gameObject.layer));
        for (int i = 0; i < _captureList.Count; i++)
        {
            var trans = _captureList[i];
            setLayer(trans, LayerMask.NameToLayer(screenShotLayer));
        }
        Texture2D tex = CaptureToOutputs();
        for (int i = 0; i < all.Count; i++)
        {
            all[i].gameObject.layer = _captureListLayer[i];
        }
        return tex;
    }

    /// <summary>
    /// The first call for a key stores the count and returns 1; later calls return the ratio, e.g.
    /// 250 now against a baseline of 1000 gives 0.25. A baseline of 0 gives infinity or NaN under
    /// float division.
    /// </summary>
    public float CaculateTransparentPercent(string key)
    {
        Texture2D tex = Capture();
        Color[] colors = tex.GetPixels();
        int opaqueCount = 0;
        for (int i = 0; i < colors.Length; i++)
        {
            Color color = colors[i];
            // Any alpha above 0.001 counts as visible; the capture clears to alpha 0, so undrawn
            // pixels are not counted.
            if (color.a > 0.001f)
            {
                opaqueCount++;
            }
        }

        if (!_alphaDic.ContainsKey(key))
        {
            _alphaDic[key] = opaqueCount;
            Debug.Log("alphaCount: " + opaqueCount);
            return 1;
        }
        else
        {
            Debug.Log("alphaCount: " + opaqueCount);
            return (float)opaqueCount / _alphaDic[key];
        }
    }

    /// <summary>
    /// Removing a missing key does nothing, so the next call for that key records a fresh baseline.
    /// </summary>
    public void ClearTransparentPercent(string key)
    {
        _alphaDic.Remove(key);
    }

    public void ClearAllTransparentPercent()
    {
        _alphaDic.Clear();
        _alphaDic = new Dictionary<string, int>();
    }


	#region private 

    /// <summary>
    /// Walks child transforms directly, so inactive children are relabelled too.
    /// </summary>
    private void setLayer(Transform parent, int layer)
    {
        parent.gameObject.layer = layer;
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            child.gameObject.layer = layer;
            setLayer(child, layer);
        }
    }


    private Texture2D CaptureToOutputs()
    {
		// Converts captureSize to pixels at 100 per unit.
		Vector2 _size = captureSize * 100f;

        Rect rect = new Rect(0, 0, Screen.width, Screen.height);

        // Screen y grows upward, so the bottom edge comes from the bottom-right marker; top-left
        // (100,500) and bottom-right (300,200) give x 100, y 200, width 200, height 300.
        if (m_camereZone && m_camereZone.activeSelf)
        {
            Vector3 LeftTopPos = m_camereZone.transform.GetChild(0).position;
            Vector3 RightBottomPos = m_camereZone.transform.GetChild(1).position;

            LeftTopPos = renderCamera.WorldToScreenPoint(LeftTopPos);
            RightBottomPos = renderCamera.WorldToScreenPoint(RightBottomPos);

            rect.x = LeftTopPos.x;
            rect.y = RightBottomPos.y;
            rect.width = (RightBottomPos.x - LeftTopPos.x);
            rect.height = (LeftTopPos.y - RightBottomPos.y);
        }
        else if(!isScreenSize)
        { 
            // Centres the box on this object's screen position: at (400,300) with a 50×50 size and
            // no offset, the box starts at (375,275).
            Vector3 pos = renderCamera.WorldToScreenPoint(transform.position);
            rect.x = pos.x - (_size.x / 2f) + captureOffset.x;
            rect.y = pos.y - (_size.y / 2f) + captureOffset.y;
            rect.size = _size;
        }

		// Each output below receives this new texture, so the previous texture and sprites can be
		// destroyed here.
		Texture2D screenshotImage = CaptureCamera(renderCamera, rect);
        // Every output takes the new shot below, so the previous shot and its sprites go.
        m_lastShot.ForEach(o => DestroyImmediate(o));
        m_lastShot.Clear();
        m_lastShot.Add(screenshotImage);

        if (isSaveToFile)
        {
            byte[] bytes = screenshotImage.EncodeToPNG();
            string path = SaveToLocal(bytes);
            Debug.Log(path);
        }

        if (outPutSprites != null)
        {         
            // Each output group gets its own sprite with a centred pivot at 100 pixels per unit,
            // and each sprite is recorded so the next shot destroys it.
            Sprite toSprite = Sprite.Create(screenshotImage,
                  new Rect(0, 0, screenshotImage.width, screenshotImage.height),
                  Vector2.one * 0.5f, 100, 0, SpriteMeshType.FullRect);
            m_lastShot.Add(toSprite);
            foreach (var opSprite in outPutSprites)
                opSprite.sprite = toSprite;
            if (!scaleOnce)
            {
                foreach(var opSprite in outPutSprites)
                {
                    Vector3 ls = opSprite.transform.localScale;
                    // At 100 pixels per unit, a full-screen shot is Screen.width/100 units wide,
                    // and this factor turns that width into Native2dScreenUtil's screen width.
                    ls.x *=  (Native2dScreenUtil.GetScreenWidth() * 100) / Screen.width;
                    ls.y *= (Native2dScreenUtil.GetScreenHeight() * 100) / Screen.height;
                    opSprite.transform.localScale = ls;
                }
            }
        }

        if (outPutSprite != null)
        {
		    
            Sprite toSprite = Sprite.Create(screenshotImage,
                new Rect(0, 0, screenshotImage.width, screenshotImage.height),
                Vector2.one * 0.5f, 100, 0, SpriteMeshType.FullRect);
            m_lastShot.Add(toSprite);
            outPutSprite.sprite = toSprite;
            if (!scaleOnce)
            {          
                Vector3 ls = outPutSprite.transform.localScale;
                ls.x *= (Native2dScreenUtil.GetScreenWidth() * 100) / Screen.width;
                ls.y *= (Native2dScreenUtil.GetScreenHeight() * 100) / Screen.height;
                outPutSprite.transform.localScale = ls;
            }
        }

        if (uSprites != null)
        {
            Sprite toSprite = Sprite.Create(screenshotImage,
                 new Rect(0, 0, screenshotImage.width, screenshotImage.height),
                 Vector2.one * 0.5f, 100, 0, SpriteMeshType.FullRect);
            m_lastShot.Add(toSprite);
            foreach (var opSprite in uSprites)
                opSprite.sprite = toSprite;
            if (!scaleOnce)
            {
                foreach (var opSprite in uSprites)
                {
                    Vector3 ls = opSprite.transform.localScale;
                    ls.x *= (Native2dScreenUtil.GetScreenWidth() * 100) / Screen.width;
                    ls.y *= (Native2dScreenUtil.GetScreenHeight() * 100) / Screen.height;
                    opSprite.transform.localScale = ls;
                }
            }
        }

        if (uSprite != null)
        {
            Sprite toSprite = Sprite.Create(screenshotImage,
                 new Rect(0, 0, screenshotImage.width, screenshotImage.height),
                 Vector2.one * 0.5f, 100, 0, SpriteMeshType.FullRect);
            m_lastShot.Add(toSprite);
            uSprite.sprite = toSprite;
            if (!scaleOnce)
            {
                Vector3 ls = uSprite.transform.localScale;
                ls.x *= (Native2dScreenUtil.GetScreenWidth() * 100) / Screen.width;
                ls.y *= (Native2dScreenUtil.GetScreenHeight() * 100) / Screen.height;
                uSprite.transform.localScale = ls;
            }
        }

        // Painters take the texture itself, so no sprite is created or recorded for them.
        if (outPutPainters != null)
        {
            foreach (var opPainter in outPutPainters)
                opPainter.sourceTexture = screenshotImage;
            if (!scaleOnce)
            {
                foreach (var opPainter in outPutPainters)
                {
                    Vector3 ls = opPainter.transform.localScale;
                    ls.x *= (Native2dScreenUtil.GetScreenWidth() * 100) / Screen.width;
                    ls.y *= (Native2dScreenUtil.GetScreenHeight() * 100) / Screen.height;
                    opPainter.transform.localScale = ls;

                }
            }
        }

        if (outPutPainter != null)
        {
            outPutPainter.sourceTexture = screenshotImage;

            if (!scaleOnce)
            {
                Vector3 ls = outPutPainter.transform.localScale;
                ls.x *= (Native2dScreenUtil.GetScreenWidth() * 100) / Screen.width;
                ls.y *= (Native2dScreenUtil.GetScreenHeight() * 100) / Screen.height;
                outPutPainter.transform.localScale = ls;
            }
        }

        scaleOnce = true;

        return screenshotImage;
    }

    /// <summary>
    /// Returns null for null or empty bytes; each save writes to the same file name and replaces
    /// the previous file.
    /// </summary>
    private string SaveToLocal(byte[] bytes)
    {
        if (bytes != null && bytes.Length > 0)
        {
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
            {
                // Removes the last 7 characters of dataPath, the "/Assets" folder, to write into
                // the project folder.
                var path = Application.dataPath.Substring(0,
                Application.dataPath.Length - 7) + "/" + "lv6.png";
                File.WriteAllBytes(path, bytes);
                return path;
            }
            else
            {
                var path = Application.persistentDataPath + "/" + "lv6.png";
                File.WriteAllBytes(path, bytes);
                return path;
            }
        }
        return null;
    }


    private Texture2D CaptureCamera(Camera camera, Rect rect)
    {

        // The render texture is the size of the full screen, so the screen-pixel rect from
        // CaptureToOutputs can be read from it directly.
        Rect clearRect = new Rect();
        // A full-screen render target lets the screen-pixel rect from CaptureToOutputs be read
        // from it directly.
        clearRect.size = new Vector2(Screen.width, Screen.height);
        // 创建一个RenderTexture对象
        RenderTexture rt = new RenderTexture((int)clearRect.width, (int)clearRect.height, 0);

        Graphics.SetRenderTarget(rt);
        // Clears to alpha 0 so that pixels the camera does not draw stay transparent for the pixel
        // count.
        GL.Clear(true, true, new Color(1, 1, 1, 0));

        RenderTexture.active = null;

        // 临时设置相关相机的targetTexture为rt, 并手动渲染相关相机
        camera.targetTexture = rt;
        camera.Render();

        // ReadPixels reads from the active render texture, so it must be rt at this point.
        RenderTexture.active = rt;

        // The texture has the rect's size, so a zone or box smaller than the screen gives a
        // smaller image.
        Texture2D screenShot = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGBA32, false);

        screenShot.ReadPixels(rect, 0, 0, false);
        screenShot.Compress(false);
        screenShot.Apply();

        // 重置相关参数, 不重置元素摄像机无法正常显示画面
        camera.targetTexture = null;
        RenderTexture.active = null;
        // The render texture is only needed for the read, so it is destroyed before returning.
        GameObject.DestroyImmediate(rt);
        return screenShot;
    }

    /// <summary>
    /// Reads from whatever render target is active at call time and does not render anything.
    /// </summary>
    private Texture2D Capture(Rect rect)
    {
        Texture2D screenShot = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGBA32, false);
        screenShot.ReadPixels(rect, 0, 0, false);
        screenShot.Apply();
        return screenShot;
    }

	#endregion
}
