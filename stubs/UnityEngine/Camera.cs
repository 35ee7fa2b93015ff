// Stand-in for Unity's Camera, Graphics, GL and RenderTexture: an orthographic camera centred on its
// transform that maps screen pixels to world units (orthographicSize is half the screen height in
// world units), and render textures that are plain colour buffers. Rendering itself is not rebuilt:
// Camera.Render draws nothing, GL.Clear fills the active RenderTexture.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public int cullingMask = -1;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;

        // The enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera cam in Object.FindObjectsOfType<Camera>())
                    if (cam.isActiveAndEnabled && cam.gameObject.CompareTag("MainCamera")) return cam;
                return null;
            }
        }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public float aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } }

        // World units per screen pixel.
        private float UnitsPerPixel { get { return pixelHeight == 0 ? 0f : orthographicSize * 2f / pixelHeight; } }

        // Screen pixels (0,0 bottom-left) to world; z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float k = UnitsPerPixel;
            return new Vector3(c.x + (position.x - pixelWidth / 2f) * k, c.y + (position.y - pixelHeight / 2f) * k, c.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float k = UnitsPerPixel;
            if (k == 0f) return new Vector3(0f, 0f, position.z - c.z);
            return new Vector3(pixelWidth / 2f + (position.x - c.x) / k, pixelHeight / 2f + (position.y - c.y) / k, position.z - c.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return ScreenToWorldPoint(new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z));
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 s = WorldToScreenPoint(position);
            return new Vector3(pixelWidth == 0 ? 0f : s.x / pixelWidth, pixelHeight == 0 ? 0f : s.y / pixelHeight, s.z);
        }

        // The renderer is not rebuilt: nothing is drawn into targetTexture.
        public void Render() { }
    }

    public static class Graphics
    {
        public static void SetRenderTarget(RenderTexture rt)
        {
            RenderTexture.active = rt;
        }
    }

    public static class GL
    {
        // Fills the active RenderTexture with the colour when clearColor is set.
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            Clear(clearDepth, clearColor, backgroundColor, 1f);
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            if (clearColor && RenderTexture.active != null)
                RenderTexture.active.Fill(backgroundColor);
        }
    }

    public class RenderTexture : Texture
    {
        private Color[] m_Pixels;

        public RenderTexture(int width, int height, int depth)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("RenderTexture size must be positive");
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            m_Pixels = new Color[width * height];
        }

        static RenderTexture()
        {
            StandIn.Resetting += () => active = null;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }

        public override int width { get { return m_Width; } set { m_Width = value; m_Pixels = new Color[m_Width * m_Height]; } }
        public override int height { get { return m_Height; } set { m_Height = value; m_Pixels = new Color[m_Width * m_Height]; } }

        public bool Create() { return true; }
        public void Release() { }

        // Transparent black outside the texture.
        internal Color GetPixel(int x, int y)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return new Color(0, 0, 0, 0);
            return m_Pixels[y * m_Width + x];
        }

        internal void Fill(Color color)
        {
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = color;
        }
    }
}
