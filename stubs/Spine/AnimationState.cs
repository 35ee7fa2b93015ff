// Stand-in for the Spine runtime (spine-csharp 3.5): AnimationState, TrackEntry and Animation with
// plain timed state. An animation has no timelines here, only a length the host sets per skeleton
// (Skeleton.SetAnimationLength) or for all skeletons (Skeleton.SetDefaultAnimationLength), else
// Skeleton.DefaultAnimationLength (1 s). Any animation name is accepted.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class Animation
    {
        // Lowercase field as the game reads it (TrackEntry.Animation.name).
        public readonly string name;

        public Animation(string name, float duration)
        {
            this.name = name;
            Duration = duration;
        }

        public string Name { get { return name; } }
        public float Duration { get; set; }

        public override string ToString()
        {
            return name;
        }
    }

    public class TrackEntry
    {
        // Lowercase field as the game reads it (TrackEntry.animation.name).
        public readonly Animation animation;
        internal readonly int birthTick;
        private bool ended;

        internal TrackEntry(int trackIndex, Animation animation, bool loop)
        {
            TrackIndex = trackIndex;
            this.animation = animation;
            Loop = loop;
            TimeScale = 1f;
            birthTick = SkeletonClock.Tick;
        }

        public event AnimationState.TrackEntryDelegate Complete;

        public Animation Animation { get { return animation; } }
        public int TrackIndex { get; private set; }
        public bool Loop { get; set; }
        public float TimeScale { get; set; }
        // Seconds still to wait before the animation starts; counts down with the clock.
        public float Delay { get; set; }
        // Seconds played since the start (after the delay).
        public float TrackTime { get; set; }

        // Advances by d seconds; returns how many times the animation reached its end.
        internal int Advance(float d)
        {
            d *= TimeScale;
            if (d <= 0f) return 0;
            if (Delay > 0f)
            {
                Delay -= d;
                if (Delay > 0f) return 0;
                d = -Delay;
                Delay = 0f;
            }
            // A small tolerance so frame times summed in float still end on the frame they should.
            const float eps = 1e-4f;
            float last = TrackTime, len = animation.Duration;
            TrackTime += d;
            if (!Loop)
            {
                if (ended || TrackTime + eps < len) return 0;
                ended = true;
                return 1;
            }
            if (len <= 0f) return 1;
            return (int)((TrackTime + eps) / len) - (int)((last + eps) / len);
        }

        internal void OnComplete()
        {
            if (Complete != null) Complete(this);
        }

        public override string ToString()
        {
            return animation.name;
        }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        private readonly Skeleton skeleton;
        private readonly List<TrackEntry> tracks = new List<TrackEntry>();

        internal AnimationState(Skeleton skeleton)
        {
            this.skeleton = skeleton;
            TimeScale = 1f;
        }

        // Raised for every entry's completion on any track, after the entry's own Complete.
        public event TrackEntryDelegate Complete;

        // 0 freezes every track, 1 plays at normal speed.
        public float TimeScale { get; set; }

        // The new entry is current at once and starts playing on the next frame; the entry it
        // replaces never completes.
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry(trackIndex, new Animation(animationName, skeleton.GetAnimationLength(animationName)), loop);
            while (tracks.Count <= trackIndex) tracks.Add(null);
            tracks[trackIndex] = entry;
            return entry;
        }

        // The entry stays current after a one-shot animation ends, until another replaces it.
        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex >= 0 && trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        // Handlers may set animations, here or on other skeletons: entries set meanwhile wait for
        // the next frame, and an entry replaced by its own handler fires no further completions.
        internal void Update(float delta)
        {
            delta *= TimeScale;
            if (delta <= 0f) return;
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry entry = tracks[i];
                if (entry == null || entry.birthTick == SkeletonClock.Tick) continue;
                int completions = entry.Advance(delta);
                for (int k = 0; k < completions; k++)
                {
                    if (k > 0 && GetCurrent(i) != entry) break;
                    entry.OnComplete();
                    if (Complete != null) Complete(entry);
                }
            }
        }
    }
}
