using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Taps on world sprites. A press and release on the same enabled 2D collider (on layerMask, not
/// over UI) reports the collider's GameObject to the onClick handlers the scene wires
/// (MapPageViewController.OnClick for the map markers).
/// </summary>
public class SpriteLayerInputManager : MonoBehaviour
{
    public class TouchEvent
    {
        public GameObject pointerOnObject;
    }

    [Serializable]
    public class TouchUnityEvent : UnityEvent<TouchEvent>
    {
    }

    public Camera rayCastCamera;
    public int layerMask = -1;
    public TouchUnityEvent onClick = new TouchUnityEvent();

    private GameObject m_pressed;

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            m_pressed = OverUI() ? null : ObjectUnderPointer();
        }
        // Not "else": a quick tap can press and release within one frame.
        if (Input.GetMouseButtonUp(0))
        {
            var pressed = m_pressed;
            m_pressed = null;
            if (pressed != null && !OverUI() && ObjectUnderPointer() == pressed)
            {
                var evt = new TouchEvent { pointerOnObject = pressed };
                onClick.Invoke(evt);
            }
        }
    }

    private static bool OverUI()
    {
        return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
    }

    // The collider nearest the camera (smallest z) wins; ties go to the first one found.
    private GameObject ObjectUnderPointer()
    {
        var hits = Physics2D.OverlapPointAll(PointerWorld(), layerMask);
        Collider2D top = null;
        if (hits != null)
        {
            foreach (var col in hits)
            {
                if (col != null && col.enabled && (top == null || col.transform.position.z < top.transform.position.z))
                    top = col;
            }
        }
        return top != null ? top.gameObject : null;
    }

    private Vector3 PointerWorld()
    {
        var cam = rayCastCamera != null ? rayCastCamera : Camera.main;
        Vector3 p = Input.mousePosition;
        if (cam != null)
            p = cam.ScreenToWorldPoint(p);
        p.z = 0;
        return p;
    }
}
