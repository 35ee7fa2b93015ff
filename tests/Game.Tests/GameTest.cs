using System;
using UnityEngine;

// Base of every test: a fresh engine stand-in (world, time, prefs, SDK) with a phone-sized screen.
public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        StandIn.Reset();
        StandIn.SetScreen(1024, 768);
        // The game reads its art folder once; a test may point it elsewhere (Prefabs.MarkArt).
        FileUtil.streamingAssetPath = Application.streamingAssetsPath + "/";
    }

    public void Dispose()
    {
        StandIn.Reset();
    }
}
