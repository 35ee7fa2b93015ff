// Stand-in for the sprite view plug-in (USprite in the world, USpriteUGUI in UGUI): they hold
// the sprite they show; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

/// <summary>A world-space sprite view.</summary>
public class USprite : MonoBehaviour
{
    public Sprite sprite;
}

/// <summary>A UGUI graphic that shows a sprite, like Image.sprite.</summary>
public class USpriteUGUI : Graphic
{
    [SerializeField]
    Sprite m_sprite;

    public Sprite sprite
    {
        get { return m_sprite; }
        set { m_sprite = value; }
    }
}
