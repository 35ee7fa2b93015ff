// Stand-in for Unity's texture assets (Texture, Texture2D, Sprite and their enums, Material) and WWW for
// local files: textures are plain Color buffers (row 0 at the bottom, as in Unity), PNG bytes are
// decoded and encoded with the BigGustave package. Nothing is uploaded to a GPU.
using System;
using System.Collections;
using System.IO;
using System.Text;
using BigGustave;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    // A rendering asset the game only stores and assigns (Image.material); no shader behind it.
    public class Material : Object
    {
        public Material() { }
        public Material(Material source) { if (source != null) { name = source.name; mainTexture = source.mainTexture; } }
        public Texture mainTexture { get; set; }
    }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        // Row-major from the bottom row up, as Unity's GetPixels returns them.
        private Color[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 0 || height < 0) throw new ArgumentException("texture size must not be negative");
            format = textureFormat;
            Reallocate(width, height);
        }

        public TextureFormat format { get; private set; }

        // False for WWW.textureNonReadable (kept for callers to read; pixel access is not refused).
        public bool isReadable { get; internal set; } = true;

        public override int width { get { return m_Width; } set { throw new InvalidOperationException("use LoadImage or a new Texture2D to resize"); } }
        public override int height { get { return m_Height; } set { throw new InvalidOperationException("use LoadImage or a new Texture2D to resize"); } }

        private void Reallocate(int w, int h)
        {
            m_Width = w;
            m_Height = h;
            m_Pixels = new Color[w * h];
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return new Color(0, 0, 0, 0);
            x = Math.Max(0, Math.Min(m_Width - 1, x));
            y = Math.Max(0, Math.Min(m_Height - 1, y));
            return m_Pixels[y * m_Width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }

        public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != m_Pixels.Length)
                throw new ArgumentException("SetPixels needs width * height colours");
            Array.Copy(colors, m_Pixels, colors.Length);
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) isReadable = false; }
        public void Compress(bool highQuality) { }

        // Copies the source rect (screen pixels, y up) of the active RenderTexture to (destX, destY);
        // with no active RenderTexture the screen is read, which nothing draws on: transparent black.
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture rt = RenderTexture.active;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int dx = destX + x, dy = destY + y;
                    if (dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height) continue;
                    m_Pixels[dy * m_Width + dx] = rt != null ? rt.GetPixel(sx + x, sy + y) : new Color(0, 0, 0, 0);
                }
            }
        }

        // Decodes PNG bytes and takes the image's size; false (texture unchanged) when not a PNG.
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            Png png = TryDecode(data);
            if (png == null) return false;
            Reallocate(png.Width, png.Height);
            for (int y = 0; y < png.Height; y++)
            {
                int row = (png.Height - 1 - y) * m_Width; // PNG row 0 is the top
                for (int x = 0; x < png.Width; x++)
                {
                    Pixel p = png.GetPixel(x, y);
                    m_Pixels[row + x] = new Color(p.R / 255f, p.G / 255f, p.B / 255f, p.A / 255f);
                }
            }
            isReadable = !markNonReadable;
            return true;
        }

        public byte[] EncodeToPNG()
        {
            PngBuilder builder = PngBuilder.Create(m_Width, m_Height, true);
            for (int y = 0; y < m_Height; y++)
            {
                for (int x = 0; x < m_Width; x++)
                {
                    Color c = m_Pixels[y * m_Width + x];
                    builder.SetPixel(new Pixel(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a), false), x, m_Height - 1 - y);
                }
            }
            return builder.Save(new PngBuilder.SaveOptions());
        }

        private static byte ToByte(float v)
        {
            return (byte)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255f);
        }

        private static Png TryDecode(byte[] data)
        {
            if (data == null || data.Length < 8 || data[0] != 0x89 || data[1] != (byte)'P') return null;
            try { return Png.Open(data, (IChunkVisitor)null); }
            catch (Exception) { return null; }
        }

        // What Unity hands out for bytes that are not an image: a small 8x8 question-mark texture.
        internal static Texture2D QuestionMark()
        {
            Texture2D tex = new Texture2D(8, 8);
            Color red = new Color(1, 0, 0, 1), white = new Color(1, 1, 1, 1);
            string[] rows = { "  ####  ", " ##  ## ", "     ## ", "    ##  ", "   ##   ", "   ##   ", "        ", "   ##   " };
            for (int y = 0; y < 8; y++)
                for (int x = 0; x < 8; x++)
                    tex.m_Pixels[(7 - y) * 8 + x] = rows[y][x] == '#' ? red : white;
            return tex;
        }
    }

    public class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        public Vector2 pivot { get; private set; } // in pixels from the rect's bottom-left, as in Unity
        public float pixelsPerUnit { get; private set; }
        public bool packed { get { return false; } }
        public SpriteMeshType meshType { get; private set; }

        // Local-space bounds in world units around the pivot.
        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                Vector3 center = new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight);
        }

        // pivot is normalized (0..1 of the rect), pixelsPerUnit defaults to 100.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            if (texture == null) throw new ArgumentNullException("texture");
            if (pixelsPerUnit <= 0) throw new ArgumentException("pixelsPerUnit must be positive");
            Sprite s = new Sprite();
            s.texture = texture;
            s.rect = rect;
            s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.pixelsPerUnit = pixelsPerUnit;
            s.meshType = meshType;
            return s;
        }
    }

    // Reads a local file: a path, a file:// URL, or a path relative to Application.streamingAssetsPath.
    // The read happens at once, so isDone is true after the constructor; a missing file sets error.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly string m_Url;
        private byte[] m_Bytes = new byte[0];
        private string m_Error;

        public WWW(string url)
        {
            m_Url = url;
            if (string.IsNullOrEmpty(url)) { m_Error = "empty URL"; return; }
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                m_Error = "Cannot connect to destination host";
                return;
            }
            string path = LocalPath(url);
            if (!File.Exists(path)) { m_Error = "Couldn't open file " + path; return; }
            m_Bytes = File.ReadAllBytes(path);
        }

        private static string LocalPath(string url)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                return Uri.UnescapeDataString(url.Substring("file://".Length));
            if (Path.IsPathRooted(url)) return url;
            return Path.Combine(Application.streamingAssetsPath, url);
        }

        public string url { get { return m_Url; } }
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public string error { get { return m_Error; } }
        public byte[] bytes { get { return m_Bytes; } }
        public int bytesDownloaded { get { return m_Bytes.Length; } }
        public override bool keepWaiting { get { return false; } }

        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(m_Bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        // A new texture on every read; bytes that are not a PNG give the 8x8 question mark.
        public Texture2D texture { get { return MakeTexture(false); } }
        public Texture2D textureNonReadable { get { return MakeTexture(true); } }

        private Texture2D MakeTexture(bool nonReadable)
        {
            Texture2D tex = new Texture2D(2, 2);
            if (!tex.LoadImage(m_Bytes, nonReadable))
            {
                tex = Texture2D.QuestionMark();
                tex.isReadable = !nonReadable;
            }
            return tex;
        }

        public void Dispose() { }
    }
}
