// The start: does the host's part of what Unity would do on launch. It builds the launch scene as the
// editor holds it (one object with LaunchPageController), runs the player loop for about 6 s of game
// time on the engine stand-in and prints what happened.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        StandIn.Reset();
        StandIn.SetScreen(1024, 768);
        StandIn.PersistentDataPath = Path.Combine(Path.GetTempPath(), "princess-game-example");
        Directory.CreateDirectory(StandIn.PersistentDataPath);
        StandIn.RegisterScene("Launch", () => new GameObject("LaunchPage").AddComponent<LaunchPageController>());
        // HomeScene is in the build list so the launch can load it; its objects are not built here.
        StandIn.RegisterScene(MyScenesConfigs.HomeScene, () => { });

        StandIn.LoadScene("Launch");
        StandIn.Run(6f);

        foreach (var module in ModuleManager.Instance.EnteredModules)
            Console.WriteLine("screen entered:   " + module.Name);
        var codeLine = StandIn.Logs.Find(line => line.StartsWith("platformCode"));
        Console.WriteLine("platform code:    " + codeLine.Substring(codeLine.LastIndexOf('>') + 1));
        Console.WriteLine("full version id:  " + UnlockManager.full_version);
        Console.WriteLine("decorations id:   " + UnlockManager.all_content);
        Console.WriteLine("levels id:        " + UnlockManager.all_level);
        Console.WriteLine("no-ads id:        " + UnlockManager.no_ads);
        Console.WriteLine("saved level:      " + UnlockManager.currentLv);
        Console.WriteLine("scene loaded:     " + StandIn.SceneName);
    }
}
