// Stand-in for the render-texture painter plug-in: it keeps the texture it paints from; no
// painting or drawing is done.
using UnityEngine;

public class RenderTexturePainter : MonoBehaviour
{
    /// <summary>The texture painted from (the game assigns a captured Texture2D).</summary>
    public Texture sourceTexture;
}
