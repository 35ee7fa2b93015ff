/*
 * Places a pointer sprite beside a world point and keeps it bobbing there. The one-argument form
 * picks a facing from where the point lies relative to the screen center, nudges the position 0.1
 * units outward and passes it to the explicit form. The explicit form sets the rotation in 45°
 * steps and builds the looping move kept in m_sequence, so that a later call can stop it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ToolTips : MonoBehaviour
{
    /// <summary>
    /// The running bob tween, killed and replaced on each call to the explicit showIndicator.
    /// </summary>
    private Sequence m_sequence;

    // Start is called before the first frame update
    void Start()
    {

    }

    /// <summary>
    /// The explicit showIndicator turns FACE_BOTTOM to 0° around z, then adds 45° for each of
    /// BOTTOM_RIGHT, RIGHT, TOP_RIGHT, TOP, TOP_LEFT, LEFT and BOTTOM_LEFT, ending at 315°.
    /// FACE_DEFAULT sets no rotation.
    /// </summary>
    public enum Direction
    {
        FACE_DEFAULT = 0,   // 面向屏幕中心
        FACE_TOP = 1,
        FACE_BOTTOM = 2,
        FACE_LEFT = 3,
        FACE_RIGHT = 4,
        FACE_TOP_RIGHT = 5, // 右上
        FACE_BOTTOM_RIGHT = 6,      // 右下角
        FACE_BOTTOM_LEFT = 7, // 左下
        FACE_TOP_LEFT = 8, // 左上
    }

    /// <summary>
    /// A point left of center gets a right-leaning pointer placed 0.1 further left, and a point
    /// right of center gets a left-leaning one placed 0.1 further right. Only LEFT, RIGHT and the
    /// four diagonals come out of here; TOP, BOTTOM and DEFAULT need the explicit overload.
    /// </summary>
    public void showIndicator(Vector3 pos, string name)
    {
        Vector3 centerPos = Native2dScreenUtil.GetScreenCenter();

        Direction dire = Direction.FACE_DEFAULT;
        Vector3 finalPos = pos;
        float offsetGap = 0.1f;
        // A point exactly on the center x falls to the else branch and is treated as right of
        // center.
        if (pos.x < centerPos.x)
        {
            // A band of ±0.01 around center y counts as level; above it the pointer also shifts
            // up, below it down. Example: pos (−1, 2) with center (0, 0) gives FACE_BOTTOM_RIGHT
            // and finalPos (−1.1, 2.1).
            if (pos.y > centerPos.y - 0.01f && pos.y < centerPos.y + 0.01f)
            { // 在屏幕眼面
                dire = Direction.FACE_RIGHT;
                finalPos.x -= offsetGap;
            }
            else if (pos.y > centerPos.y)
            { // 在左上角
                dire = Direction.FACE_BOTTOM_RIGHT;
                finalPos.x -= offsetGap;
                finalPos.y += offsetGap;
            }
            else
            { // 在左下角
                dire = Direction.FACE_TOP_RIGHT;
                finalPos.x -= offsetGap;
                finalPos.y -= offsetGap;
            }
        }
        else
        {
            if (pos.y > centerPos.y - 0.01f && pos.y < centerPos.y + 0.01f)
            { // 在屏幕眼面
                dire = Direction.FACE_LEFT;
                finalPos.x += offsetGap;
            }
            else if (pos.y > centerPos.y)
            { // 右上角
                dire = Direction.FACE_BOTTOM_LEFT;
                finalPos.x += offsetGap;
                finalPos.y += offsetGap;
            }
            else
            { // 右下角
                dire = Direction.FACE_TOP_LEFT;
                finalPos.x += offsetGap;
                finalPos.y -= offsetGap;
            }
        }

        // The pointer keeps its own depth rather than the depth passed in with pos.
        finalPos.z = transform.position.z;
        this.showIndicator(finalPos, dire, name);
    }

    /// <summary>
    /// Moves to pos, turns to the direction, and loops a bob that takes 0.25 s out to tarPos, 0.1
    /// units off pos along the chosen axis, and 0.25 s back. The name argument becomes the game
    /// object's name.
    /// </summary>
    public void showIndicator(Vector3 pos, Direction dire, string name)
    {
        gameObject.name = name;
        transform.position = pos;
        Vector3 tarPos = pos;
        Vector3 rotationTar = transform.rotation.eulerAngles;
        float offsetGap = 0.1f;
        float during = 0.25f;
        // Under FACE_DEFAULT no branch matches, so tarPos stays equal to pos and the loop runs
        // with no visible motion.
        if (dire == Direction.FACE_BOTTOM)
        {
            rotationTar = new Vector3(0, 0, 0);
            tarPos = new Vector3(pos.x, pos.y + offsetGap, pos.z);
        }
        else if (dire == Direction.FACE_BOTTOM_RIGHT)
        {
            rotationTar = new Vector3(0, 0, 45);
            tarPos = new Vector3(pos.x - offsetGap, pos.y + offsetGap, pos.z);
        }
        else if (dire == Direction.FACE_RIGHT)
        {
            rotationTar = new Vector3(0, 0, 90);
            tarPos = new Vector3(pos.x - offsetGap, pos.y, pos.z);
        }
        else if (dire == Direction.FACE_TOP_RIGHT)
        {
            rotationTar = new Vector3(0, 0, 135);
            tarPos = new Vector3(pos.x - offsetGap, pos.y - offsetGap, pos.z);
        }
        else if (dire == Direction.FACE_TOP)
        {
            rotationTar = new Vector3(0, 0, 180);
            tarPos = new Vector3(pos.x, pos.y - offsetGap, pos.z);
        }
        else if (dire == Direction.FACE_TOP_LEFT)
        {
            rotationTar = new Vector3(0, 0, 225);
            tarPos = new Vector3(pos.x + offsetGap, pos.y - offsetGap, pos.z);
        }
        else if (dire == Direction.FACE_LEFT)
        {
            rotationTar = new Vector3(0, 0, 270);
            tarPos = new Vector3(pos.x + offsetGap, pos.y, pos.z);
        }
        else if (dire == Direction.FACE_BOTTOM_LEFT)
        {
            rotationTar = new Vector3(0, 0, 315);
            tarPos = new Vector3(pos.x + offsetGap, pos.y + offsetGap, pos.z);
        }
        // The facing replaces the current rotation; FACE_DEFAULT keeps it.
        transform.eulerAngles = rotationTar;

        // A repeated call replaces the running bob instead of fighting it.
        if (m_sequence != null)
            m_sequence.Kill();
        Sequence sequence = m_sequence = DOTween.Sequence();
        sequence.Append(transform.DOMove(tarPos, during));
        sequence.Append(transform.DOMove(pos, during));
        // 10000 round trips of 0.5 s each run for about 83 minutes.
        sequence.Play().SetLoops(10000);
    }
}
