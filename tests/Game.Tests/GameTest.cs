using System;
using System.Linq;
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

    // A block layer is up: the player's input would not reach the scene.
    protected static bool Blocked()
    {
        return UnityEngine.Object.FindObjectsOfType<BlockLayer>().Length > 0;
    }

    // How many of the AudioManager's sources of this sound path are playing.
    protected static int Sounds(string path)
    {
        var am = GameObject.Find("AudioManager");
        return am == null ? 0 : am.GetComponentsInChildren<AudioSource>().Count(s => s.name == path && s.isPlaying);
    }

    protected static bool Playing(string path)
    {
        return Sounds(path) > 0;
    }

    public void Dispose()
    {
        StandIn.Reset();
    }
}
