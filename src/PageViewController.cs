/*
 * Helpers for a page's Spine character: hiding or showing named slots, and playing a random
 * one-shot animation that then returns to a looping one.
 */
using System;
using UnityEngine;
using Spine.Unity;
using Spine;

public class PageViewController : MonoBehaviour
{

    protected void ShowSlot(SkeletonAnimation skeletonAnimation, string[] slotNames, bool visible)
    {
        foreach (string slotName in slotNames)
        {
            Slot slot = skeletonAnimation.skeleton.FindSlot(slotName);
            if (slot != null)
            {
                slot.Visible = visible;
            }
        }
    }

    string[] animationName = new string[] { "buttefly", "expect", "look up", "surprise", "unhappy" };
    private int m_preId;
    public void ChangeAnimation(SkeletonAnimation skeletonAnimation)
    {

        int index = 0;
        // Repeats until the index differs from the last one. m_preId starts at 0, so the first
        // pick is never index 0.
        while (true)
        {
            System.Random r = new System.Random();
            index = r.Next(0, animationName.Length);
            if (m_preId != index)
            {
                m_preId = index;
                break;
            }
        }

        skeletonAnimation.state.SetAnimation(0, animationName[index], false);
        // Each call attaches this handler to the new track entry, which switches back to looping
        // cute when it finishes.
        skeletonAnimation.state.GetCurrent(0).Complete += delegate (TrackEntry track)
        {
            skeletonAnimation.state.SetAnimation(0, "cute", true);

        };
    }
}
