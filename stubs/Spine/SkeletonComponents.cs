// Stand-in for spine-unity 3.5: the SkeletonAnimation (world) and SkeletonGraphic (UI) components.
// Each holds a Skeleton and one AnimationState (the same object behind `state` and AnimationState),
// made on first use or in Awake, and advanced once per engine frame (StandIn.FrameTick) by
// Time.deltaTime * timeScale while the component is active and enabled. Nothing is drawn.
// Host: SetAnimationLength(name, seconds) and AddSlot(name) before animations are set; the starting
// animation is AnimationName + loop (SkeletonAnimation) or startingAnimation + startingLoop
// (SkeletonGraphic), put on track 0 in Awake or when the state is first read.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        public float timeScale = 1f;
        // Loop flag for AnimationName (the inspector's starting animation).
        public bool loop;
        private string animationName;
        private SkeletonRig rig;

        public Spine.AnimationState state { get { return State; } }
        public Spine.AnimationState AnimationState { get { return State; } }
        public Skeleton skeleton { get { return Rig.skeleton; } }
        public Skeleton Skeleton { get { return Rig.skeleton; } }

        // The animation on track 0. Set before the component starts (a scene builder), it is the
        // starting animation; set later, it plays at once with `loop`.
        public string AnimationName
        {
            get
            {
                TrackEntry e = rig == null ? null : rig.state.GetCurrent(0);
                return e == null ? animationName : e.animation.name;
            }
            set
            {
                animationName = value;
                if (rig != null && !string.IsNullOrEmpty(value)) rig.state.SetAnimation(0, value, loop);
            }
        }

        // Host: shortcuts to Skeleton.SetAnimationLength / Skeleton.AddSlot.
        public void SetAnimationLength(string name, float seconds)
        {
            Skeleton.SetAnimationLength(name, seconds);
        }

        public Slot AddSlot(string slotName)
        {
            return Skeleton.AddSlot(slotName);
        }

        private SkeletonRig Rig
        {
            get { return rig ?? (rig = new SkeletonRig(this, () => timeScale)); }
        }

        // The state, with the starting animation on track 0 once it is known.
        private Spine.AnimationState State
        {
            get
            {
                Rig.StartWith(animationName, loop);
                return rig.state;
            }
        }

        private void Awake()
        {
            Rig.StartWith(animationName, loop);
        }
    }

    public class SkeletonGraphic : UnityEngine.UI.MaskableGraphic
    {
        public float timeScale = 1f;
        // Set on track 0 when the component starts (a scene builder fills these).
        public string startingAnimation;
        public bool startingLoop;
        private SkeletonRig rig;

        public Spine.AnimationState AnimationState { get { return State; } }
        public Skeleton Skeleton { get { return Rig.skeleton; } }

        public void SetAnimationLength(string name, float seconds)
        {
            Skeleton.SetAnimationLength(name, seconds);
        }

        public Slot AddSlot(string slotName)
        {
            return Skeleton.AddSlot(slotName);
        }

        private SkeletonRig Rig
        {
            get { return rig ?? (rig = new SkeletonRig(this, () => timeScale)); }
        }

        // The state, with the starting animation on track 0 once it is known.
        private Spine.AnimationState State
        {
            get
            {
                Rig.StartWith(startingAnimation, startingLoop);
                return rig.state;
            }
        }

        private void Awake()
        {
            Rig.StartWith(startingAnimation, startingLoop);
        }
    }

    // One animated skeleton and the component that drives it.
    internal sealed class SkeletonRig
    {
        internal readonly Behaviour owner;
        internal readonly Skeleton skeleton;
        internal readonly Spine.AnimationState state;
        internal readonly Func<float> timeScale;

        private bool started;

        internal SkeletonRig(Behaviour owner, Func<float> timeScale)
        {
            this.owner = owner;
            skeleton = new Skeleton();
            this.timeScale = timeScale;
            state = new Spine.AnimationState(skeleton);
            SkeletonClock.Add(this);
        }

        // The starting animation goes on track 0 once, when first known and the track is empty.
        internal void StartWith(string startingAnimation, bool startingLoop)
        {
            if (started || string.IsNullOrEmpty(startingAnimation)) return;
            started = true;
            if (state.GetCurrent(0) == null) state.SetAnimation(0, startingAnimation, startingLoop);
        }
    }
}

namespace Spine
{
    // Advances every live skeleton once per frame; forgets them all on StandIn.Reset.
    internal static class SkeletonClock
    {
        internal static int Tick;
        internal static float DefaultLength = 1f;
        internal static readonly Dictionary<string, float> DefaultLengths = new Dictionary<string, float>();
        private static readonly List<Spine.Unity.SkeletonRig> rigs = new List<Spine.Unity.SkeletonRig>();

        static SkeletonClock()
        {
            StandIn.FrameTick += Step;
            StandIn.Resetting += Clear;
        }

        internal static void Add(Spine.Unity.SkeletonRig rig)
        {
            rigs.Add(rig);
        }

        private static void Step()
        {
            Tick++;
            float dt = Time.deltaTime;
            foreach (Spine.Unity.SkeletonRig rig in rigs.ToArray())
            {
                if (!rig.owner)
                {
                    rigs.Remove(rig);
                    continue;
                }
                if (dt > 0f && rig.owner.isActiveAndEnabled) rig.state.Update(dt * rig.timeScale());
            }
        }

        private static void Clear()
        {
            rigs.Clear();
            DefaultLength = 1f;
            DefaultLengths.Clear();
        }
    }
}
