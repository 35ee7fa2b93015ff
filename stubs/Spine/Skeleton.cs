// Stand-in for the Spine runtime (spine-csharp 3.5): Skeleton and Slot, holding what the host
// declares (slots, animation lengths), plus bare declarations of the Spine types that the interface
// files in src/Spine name and do not declare themselves.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class Skeleton
    {
        // Host: the length (seconds) of an animation that neither the skeleton nor the defaults name;
        // 1 s after StandIn.Reset.
        public static float DefaultAnimationLength
        {
            get { return SkeletonClock.DefaultLength; }
            set { SkeletonClock.DefaultLength = value; }
        }

        private readonly Dictionary<string, Slot> slots = new Dictionary<string, Slot>();
        private readonly Dictionary<string, float> lengths = new Dictionary<string, float>();

        // Host: the length of an animation on every skeleton (cleared by StandIn.Reset).
        public static void SetDefaultAnimationLength(string animationName, float seconds)
        {
            SkeletonClock.DefaultLengths[animationName] = seconds;
        }

        // Host: the length of an animation on this skeleton.
        public void SetAnimationLength(string animationName, float seconds)
        {
            lengths[animationName] = seconds;
        }

        public float GetAnimationLength(string animationName)
        {
            float s;
            if (animationName != null && (lengths.TryGetValue(animationName, out s) || SkeletonClock.DefaultLengths.TryGetValue(animationName, out s))) return s;
            return DefaultAnimationLength;
        }

        // Host: declares a slot (visible); returns the existing one if the name is known.
        public Slot AddSlot(string slotName)
        {
            Slot slot;
            if (!slots.TryGetValue(slotName, out slot)) slots[slotName] = slot = new Slot(slotName);
            return slot;
        }

        // Null for a name the host has not declared.
        public Slot FindSlot(string slotName)
        {
            Slot slot;
            return slotName != null && slots.TryGetValue(slotName, out slot) ? slot : null;
        }
    }

    public class Slot
    {
        internal Slot(string name)
        {
            Name = name;
            Visible = true;
        }

        public string Name { get; private set; }
        // False hides the slot's attachment (a member of the game's modified runtime).
        public bool Visible { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    // Named by src/Spine/Access.cs only.
    public class Skin { }
    public class RegionAttachment { }
    public class MeshAttachment { }
    public class BoundingBoxAttachment { }
    public class PathAttachment { }
    public class AtlasPage { }
    public class Event { }
    public class ExposedList<T> { }
}

namespace Spine.Unity
{
    // Named by src/Spine/Unity only.
    public class SkeletonDataAsset { }
    public class SubmeshInstruction { }
}

namespace Spine.Unity.MeshGeneration
{
    // Named by src/Spine/Unity/MeshGeneration only.
    public class MeshAndMaterials { }
    public class SubmeshedMeshInstruction { }
}
