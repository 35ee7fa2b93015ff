// Stand-in for the phone SDK's module manager: screen tracking (analytics) and the per-screen
// popup ad. Records every screen entered; never shows an ad on its own.
using System.Collections.Generic;

public class ModuleManager
{
    static ModuleManager s_instance;

    static ModuleManager()
    {
        UnityEngine.StandIn.Resetting += () => s_instance = null;
    }

    public static ModuleManager Instance
    {
        get
        {
            if (s_instance == null)
                s_instance = new ModuleManager();
            return s_instance;
        }
    }

    /// <summary>Stand-in only: every EnterModule call in order (module name, popup-ad flag).</summary>
    public readonly List<(string Name, bool ShowPopup)> EnteredModules = new List<(string Name, bool ShowPopup)>();

    /// <summary>Stand-in only: the name of the last module entered, or null.</summary>
    public string LastModule
    {
        get { return EnteredModules.Count == 0 ? null : EnteredModules[EnteredModules.Count - 1].Name; }
    }

    /// <summary>
    /// Records the screen view. The flag asks for a popup ad; the stand-in shows none
    /// (a test may call PluginManager.Instance.ShowPopupAd()).
    /// </summary>
    public void EnterModule(string moduleName, bool isShowCBCP)
    {
        EnteredModules.Add((moduleName, isShowCBCP));
    }
}
