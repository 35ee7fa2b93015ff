// Stand-in for DOTween (Demigiant): the DOTween entry class, the settings chain (SetEase, SetDelay,
// SetLoops, OnComplete, Play, Append, AppendInterval), Kill and WaitForCompletion. Every tween
// plays by itself, advanced once per engine frame (StandIn.FrameTick) by the scaled Time.deltaTime.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> roots = new List<Tween>();
        private static int tick;

        static DOTween()
        {
            StandIn.FrameTick += Update;
            StandIn.Resetting += Clear;
        }

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        // Tweens running on their own (not inside a Sequence), waiting ones included.
        public static int TotalPlayingTweens()
        {
            int n = 0;
            foreach (Tween t in roots) if (t.Active && t.parent == null) n++;
            return n;
        }

        // A tween created now starts advancing on the next frame tick.
        internal static T Add<T>(T t) where T : Tween
        {
            t.birthTick = tick;
            roots.Add(t);
            return t;
        }

        // Kills the root tweens whose target is exactly this component; no OnComplete.
        internal static int Kill(Component target, bool complete)
        {
            int n = 0;
            foreach (Tween t in roots.ToArray())
            {
                if (!ReferenceEquals(t.target, target) || !t.Active || t.parent != null) continue;
                Finish(t, complete);
                n++;
            }
            return n;
        }

        internal static void Finish(Tween t, bool complete)
        {
            if (!t.Active || t.parent != null) return;
            if (complete && t.LoopCount >= 0)
            {
                t.Goto(t.FullLength);
                t.completed = true;
                if (t.onComplete != null) t.onComplete();
                return;
            }
            t.killed = true;
        }

        private static void Update()
        {
            tick++;
            float dt = Time.deltaTime;
            if (dt > 0f)
            {
                foreach (Tween t in roots.ToArray())
                {
                    if (!t.Active || t.parent != null || t.birthTick == tick) continue;
                    if (t.Gone)
                    {
                        t.killed = true;
                        continue;
                    }
                    if (t.Advance(dt))
                    {
                        t.completed = true;
                        if (t.onComplete != null) t.onComplete();
                    }
                }
            }
            roots.RemoveAll(t => !t.Active || t.parent != null);
        }

        private static void Clear()
        {
            foreach (Tween t in roots) t.killed = true;
            roots.Clear();
        }
    }

    public static class TweenSettingsExtensions
    {
        // Ease.Unset evaluates as OutQuad.
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null) t.ease = ease;
            return t;
        }

        // The delay runs once, before the first loop.
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null) t.delay = Math.Max(delay, 0f);
            return t;
        }

        // -1 (any negative) loops forever; 0 plays once like 1.
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t != null) t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null) t.loopType = loopType;
            return SetLoops(t, loops);
        }

        // Called once, after the last loop; never for endless or killed tweens.
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onComplete = action;
            return t;
        }

        // Tweens play by themselves; Play only keeps the chain going.
        public static T Play<T>(this T t) where T : Tween
        {
            return t;
        }

        // The tween leaves the root list and plays when the sequence reaches it.
        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s == null || t == null || t.parent != null) return s;
            t.parent = s;
            s.Add(t, t.FullLength);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s != null) s.Add(null, Math.Max(interval, 0f));
            return s;
        }
    }

    public static class TweenExtensions
    {
        // Safe on null and on tweens already killed or complete.
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null) DOTween.Finish(t, complete);
        }

        // Yielded from a coroutine: waits until the tween completes or is killed.
        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            return new TweenWait(t);
        }

        private sealed class TweenWait : CustomYieldInstruction
        {
            private readonly Tween tween;

            internal TweenWait(Tween tween)
            {
                this.tween = tween;
            }

            public override bool keepWaiting
            {
                get { return tween != null && tween.Active && !tween.doneInParent; }
            }
        }
    }
}
