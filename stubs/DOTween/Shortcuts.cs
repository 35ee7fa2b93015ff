// Stand-in for DOTween's shortcut extensions (DOMove, DOScale, DOLocalRotate, DOAnchorPos, DOFade,
// DOColor, DO*NormalizedPos, DOKill) on the Unity components the game tweens. Each one makes a
// Tweener that reads its start value when it starts and writes the property every frame.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Each shortcut hands Make a begin delegate. It reads the start value on the tween's first
    /// render and returns a setter that interpolates linearly by the eased progress. Curves that
    /// overshoot, such as OutBack, therefore carry the property past its end value. Rotations go
    /// through Rot, and DOKill passes straight to DOTween.Kill.
    /// </summary>
    public static class ShortcutExtensions
    {
        // ---- Transform ----
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration)
        {
            // In DOTween the move and anchor-position shortcuts also take an optional snapping
            // argument that rounds values to whole numbers. These stub overloads have no such
            // parameter, so they always tween smoothly.
            return Vec(t, duration, () => t.position, v => t.position = v, endValue);
        }

        public static Tweener DOMoveX(this Transform t, float endValue, float duration)
        {
            return Num(t, duration, () => t.position.x, x => { Vector3 p = t.position; p.x = x; t.position = p; }, endValue);
        }

        public static Tweener DOMoveY(this Transform t, float endValue, float duration)
        {
            return Num(t, duration, () => t.position.y, y => { Vector3 p = t.position; p.y = y; t.position = p; }, endValue);
        }

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration)
        {
            return Vec(t, duration, () => t.localPosition, v => t.localPosition = v, endValue);
        }

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration)
        {
            return Num(t, duration, () => t.localPosition.x, x => { Vector3 p = t.localPosition; p.x = x; t.localPosition = p; }, endValue);
        }

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration)
        {
            return Num(t, duration, () => t.localPosition.y, y => { Vector3 p = t.localPosition; p.y = y; t.localPosition = p; }, endValue);
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
        {
            return Vec(t, duration, () => t.localScale, v => t.localScale = v, endValue);
        }

        // Uniform on all three axes.
        public static Tweener DOScale(this Transform t, float endValue, float duration)
        {
            return DOScale(t, new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rot(t, duration, () => t.eulerAngles, v => t.eulerAngles = v, endValue, mode);
        }

        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rot(t, duration, () => t.localEulerAngles, v => t.localEulerAngles = v, endValue, mode);
        }

        // ---- RectTransform ----
        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration)
        {
            return Make(t, duration, () =>
            {
                Vector2 s = t.anchoredPosition;
                return k => t.anchoredPosition = new Vector2(L(s.x, endValue.x, k), L(s.y, endValue.y, k));
            });
        }

        public static Tweener DOAnchorPosX(this RectTransform t, float endValue, float duration)
        {
            return Num(t, duration, () => t.anchoredPosition.x, x => { Vector2 p = t.anchoredPosition; p.x = x; t.anchoredPosition = p; }, endValue);
        }

        public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration)
        {
            return Num(t, duration, () => t.anchoredPosition.y, y => { Vector2 p = t.anchoredPosition; p.y = y; t.anchoredPosition = p; }, endValue);
        }

        // ---- colours and alpha ----
        public static Tweener DOFade(this Graphic g, float endValue, float duration)
        {
            return Num(g, duration, () => g.color.a, a => { Color c = g.color; c.a = a; g.color = c; }, endValue);
        }

        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration)
        {
            return Num(r, duration, () => r.color.a, a => { Color c = r.color; c.a = a; r.color = c; }, endValue);
        }

        public static Tweener DOColor(this SpriteRenderer r, Color endValue, float duration)
        {
            return Make(r, duration, () =>
            {
                Color s = r.color;
                return k => r.color = new Color(L(s.r, endValue.r, k), L(s.g, endValue.g, k), L(s.b, endValue.b, k), L(s.a, endValue.a, k));
            });
        }

        public static Tweener DOFade(this CanvasGroup g, float endValue, float duration)
        {
            return Num(g, duration, () => g.alpha, a => g.alpha = a, endValue);
        }

        // ---- ScrollRect (values are not clamped) ----
        public static Tweener DOHorizontalNormalizedPos(this ScrollRect s, float endValue, float duration)
        {
            return Num(s, duration, () => s.horizontalNormalizedPosition, v => s.horizontalNormalizedPosition = v, endValue);
        }

        public static Tweener DOVerticalNormalizedPos(this ScrollRect s, float endValue, float duration)
        {
            return Num(s, duration, () => s.verticalNormalizedPosition, v => s.verticalNormalizedPosition = v, endValue);
        }

        // ---- killing ----
        // Kills the tweens started on exactly this component (not those nested in a Sequence);
        // their OnComplete is not called unless complete is true. Returns how many were killed.
        public static int DOKill(this Component target, bool complete = false)
        {
            if ((object)target == null) return 0;
            return DOTween.Kill(target, complete);
        }

        // ---- helpers ----
        private static Tweener Make(Component target, float duration, Func<Action<float>> begin)
        {
            return DOTween.Add(new Tweener(target, duration, begin));
        }

        private static Tweener Num(Component target, float duration, Func<float> get, Action<float> set, float endValue)
        {
            return Make(target, duration, () =>
            {
                float s = get();
                return k => set(L(s, endValue, k));
            });
        }

        private static Tweener Vec(Component target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 endValue)
        {
            return Make(target, duration, () =>
            {
                Vector3 s = get();
                return k => set(new Vector3(L(s.x, endValue.x, k), L(s.y, endValue.y, k), L(s.z, endValue.z, k)));
            });
        }

        // Fast: shortest way to the end angle (mod 360); FastBeyond360: the plain difference, so 360
        // is a full turn; the AxisAdd modes add the value to the rotation read at the start
        // (rotation is about z in this 2D engine, so local and world axes agree).
        private static Tweener Rot(Component target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 endValue, RotateMode mode)
        {
            return Make(target, duration, () =>
            {
                Vector3 s = get();
                Vector3 d;
                if (mode == RotateMode.Fast) d = new Vector3(Shortest(s.x, endValue.x), Shortest(s.y, endValue.y), Shortest(s.z, endValue.z));
                else if (mode == RotateMode.FastBeyond360) d = new Vector3(endValue.x - s.x, endValue.y - s.y, endValue.z - s.z);
                else d = endValue;
                return k => set(new Vector3(Wrap(s.x + d.x * k), Wrap(s.y + d.y * k), Wrap(s.z + d.z * k)));
            });
        }

        private static float Shortest(float from, float to)
        {
            return ((to - from) % 360f + 540f) % 360f - 180f;
        }

        // Angles are written in 0..360, as Unity reports them.
        private static float Wrap(float a)
        {
            a %= 360f;
            return a < 0f ? a + 360f : a;
        }

        private static float L(float a, float b, float k)
        {
            return a + (b - a) * k;
        }
    }
}
