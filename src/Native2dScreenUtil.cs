using UnityEngine;

/// <summary>
/// Size and anchor points of the main camera's view in world units. The anchors keep the z the
/// camera gives them; callers replace it.
/// </summary>
public static class Native2dScreenUtil
{
    public static float GetScreenWidth()
    {
        return ScreenPoint(1, 0).x - ScreenPoint(0, 0).x;
    }

    public static float GetScreenHeight()
    {
        return ScreenPoint(0, 1).y - ScreenPoint(0, 0).y;
    }

    public static Vector3 GetScreenCenter() { return ScreenPoint(0.5f, 0.5f); }
    public static Vector3 GetScreenTopCenter() { return ScreenPoint(0.5f, 1); }
    public static Vector3 GetScreenBottomCenter() { return ScreenPoint(0.5f, 0); }
    public static Vector3 GetScreenMiddleLeft() { return ScreenPoint(0, 0.5f); }
    public static Vector3 GetScreenMiddleRight() { return ScreenPoint(1, 0.5f); }
    public static Vector3 GetScreenTopLeft() { return ScreenPoint(0, 1); }
    public static Vector3 GetScreenTopRight() { return ScreenPoint(1, 1); }
    public static Vector3 GetScreenBottomLeft() { return ScreenPoint(0, 0); }
    public static Vector3 GetScreenBottomRight() { return ScreenPoint(1, 0); }

    // (0,0) is the bottom-left of the screen, (1,1) the top-right.
    private static Vector3 ScreenPoint(float x, float y)
    {
        var screen = new Vector3(Screen.width * x, Screen.height * y, 0);
        var cam = Camera.main;
        return cam != null ? cam.ScreenToWorldPoint(screen) : screen;
    }
}
