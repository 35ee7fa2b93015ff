// Stand-in for DOTween (Demigiant): the tween types (Tween, Tweener, Sequence), the enums the game
// names (Ease, LoopType, RotateMode) and the ease curves. Plain timed behaviour, driven by
// DOTween.cs once per engine frame on scaled time.
using System;
using System.Collections.Generic;
using UnityEngine;

// Declared in the global namespace: BaseTool imports both DG.Tweening and Spine, and Spine already has
// its own RotateMode (src/Spine/Access.cs), so a DG.Tweening.RotateMode would be ambiguous there.
public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType { Restart, Yoyo, Incremental }

    // Unset (the default of an unset inspector field) evaluates as OutQuad.
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
    }

    // A tween's clock: an optional delay, then `loops` runs of one loop each (-1 = forever).
    // Start values are read when the tween first renders after its delay.
    public abstract class Tween
    {
        internal Component target;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease;
        internal TweenCallback onComplete;
        internal Sequence parent;
        internal bool killed, completed, begun, doneInParent;
        internal int birthTick;
        internal float elapsed;

        internal abstract float LoopDuration { get; }
        internal abstract void Render(int loop, float local);

        // Inside a Sequence an endless tween plays once.
        internal int LoopCount { get { return loops < 0 && parent != null ? 1 : loops; } }
        internal float FullLength { get { return delay + LoopDuration * Math.Max(LoopCount, 1); } }
        internal bool Active { get { return !killed && !completed; } }

        // True when the tween's target was destroyed: the tween is dropped silently.
        internal virtual bool Gone { get { return (object)target != null && !target; } }

        // Moves the tween to time t, counted from its creation (delay included).
        internal void Goto(float t)
        {
            if (t < delay)
            {
                if (begun) Render(0, 0f);
                return;
            }
            begun = true;
            float d = LoopDuration, p = t - delay;
            int n = LoopCount;
            if (n >= 0 && p >= d * n) Render(n - 1, d);
            else if (d <= 0f) Render(0, d);
            else
            {
                int i = (int)(p / d);
                Render(i, p - i * d);
            }
        }

        // Root tweens: advance by dt; true once the last loop has ended.
        internal bool Advance(float dt)
        {
            elapsed += dt;
            // A small tolerance so frame times summed in float still end on the frame they should.
            if (LoopCount >= 0 && elapsed + 1e-4f >= FullLength)
            {
                Goto(FullLength);
                return true;
            }
            Goto(elapsed);
            return false;
        }

        // Eased progress 0..1 through one loop, running backwards on odd Yoyo loops.
        internal float Phase(int loop, float local)
        {
            float d = LoopDuration;
            float f = d <= 0f ? 1f : Mathf.Clamp01(local / d);
            if (loopType == LoopType.Yoyo && loop % 2 == 1) f = 1f - f;
            return Easing.Evaluate(ease, f);
        }
    }

    // A tween of one property: `begin` reads the start value and returns the setter of eased progress.
    public sealed class Tweener : Tween
    {
        private readonly float duration;
        private readonly Func<Action<float>> begin;
        private Action<float> apply;

        internal Tweener(Component target, float duration, Func<Action<float>> begin)
        {
            this.target = target;
            this.duration = Math.Max(duration, 0f);
            this.begin = begin;
            ease = Ease.OutQuad;
        }

        internal override float LoopDuration { get { return duration; } }

        internal override void Render(int loop, float local)
        {
            if (Gone) return;
            if (apply == null) apply = begin();
            apply(Phase(loop, local));
        }
    }

    // Parts play one after another; a part reads its start values when the sequence reaches it.
    public sealed class Sequence : Tween
    {
        private readonly List<Tween> parts = new List<Tween>();   // null = an interval
        private readonly List<float> starts = new List<float>();
        private readonly List<float> lengths = new List<float>();
        private float length, pos;
        private int lastLoop;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal override float LoopDuration { get { return length; } }

        internal override bool Gone
        {
            get
            {
                foreach (Tween t in parts) if (t != null && t.Gone) return true;
                return false;
            }
        }

        internal void Add(Tween t, float len)
        {
            parts.Add(t);
            starts.Add(length);
            lengths.Add(len);
            length += len;
        }

        internal override void Render(int loop, float local)
        {
            float to = length <= 0f ? 0f : Mathf.Clamp(Phase(loop, local) * length, 0f, length);
            if (loop != lastLoop)
            {
                bool wasForward = loopType != LoopType.Yoyo || lastLoop % 2 == 0;
                float edge = wasForward ? length : 0f;
                Sweep(pos, edge);
                pos = edge;
                if (loopType != LoopType.Yoyo)
                {
                    for (int i = parts.Count - 1; i >= 0; i--)
                    {
                        if (parts[i] == null) continue;
                        if (parts[i].begun) parts[i].Goto(0f);
                        parts[i].doneInParent = false;
                    }
                    pos = 0f;
                }
                lastLoop = loop;
            }
            Sweep(pos, to);
            pos = to;
        }

        // Renders every part touched between timeline positions a and b, in playing order.
        private void Sweep(float a, float b)
        {
            if (b >= a)
            {
                for (int i = 0; i < parts.Count; i++)
                {
                    Tween t = parts[i];
                    float s = starts[i], e = s + lengths[i];
                    if (t == null || s > b || (e < a && t.doneInParent)) continue;
                    t.Goto(Math.Min(b - s, lengths[i]));
                    if (b >= e && !t.doneInParent)
                    {
                        t.doneInParent = true;
                        if (t.onComplete != null) t.onComplete();
                    }
                }
            }
            else
            {
                for (int i = parts.Count - 1; i >= 0; i--)
                {
                    Tween t = parts[i];
                    float s = starts[i], e = s + lengths[i];
                    if (t == null || !t.begun || s > a || e < b) continue;
                    t.Goto(Mathf.Clamp(b - s, 0f, lengths[i]));
                    if (b < e) t.doneInParent = false;
                }
            }
        }
    }

    // Ease curves: each family is given by its "In" curve; Out and InOut are derived from it.
    internal static class Easing
    {
        internal static float Evaluate(Ease ease, float t)
        {
            if (ease == Ease.Unset) ease = Ease.OutQuad;
            int i = (int)ease - (int)Ease.InSine;
            if (i < 0 || ease > Ease.InOutBounce) return t;   // Linear, Flash family, internal values
            int family = i / 3;
            switch (i % 3)
            {
                case 0: return In(family, t);
                case 1: return 1f - In(family, 1f - t);
                default: return t < 0.5f ? In(family, 2f * t) / 2f : 1f - In(family, 2f - 2f * t) / 2f;
            }
        }

        private static float In(int family, float t)
        {
            const float back = 1.70158f;
            switch (family)
            {
                case 0: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case 1: return t * t;
                case 2: return t * t * t;
                case 3: return t * t * t * t;
                case 4: return t * t * t * t * t;
                case 5: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * t - 10);
                case 6: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
                case 7:
                    if (t <= 0f || t >= 1f) return t;
                    return -(float)(Math.Pow(2, 10 * t - 10) * Math.Sin((t * 10 - 10.75) * (2 * Math.PI / 3)));
                case 8: return (back + 1f) * t * t * t - back * t * t;
                default: return 1f - BounceOut(1f - t);
            }
        }

        private static float BounceOut(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
