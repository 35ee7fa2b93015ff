/*
 * Starts the app. It enters the launch module and copies the trimmed purchase ids into
 * UnlockManager before calling its Init. It then waits for the network check callback, whatever
 * its result, and loads the home scene 5 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LaunchPageController : MonoBehaviour
{
    // Use this for initialization
    private void Start()
    {
        ModuleManager.Instance.EnterModule(EventHelper.ScreenName_Launch, false);
        UnlockManager.full_version = AppConfigs.Iapid_unlockall.Trim();
        UnlockManager.all_content = AppConfigs.Iapid_decoration.Trim();
        UnlockManager.all_level = AppConfigs.Iapid_level.Trim();
        UnlockManager.no_ads = AppConfigs.Iapid_ads.Trim();
        UnlockManager.instance.Init();
        
        PluginManager.Instance.AddNetworkCheckCallBack(obj => { StartCoroutine(Launch()); });
    }


    private IEnumerator Launch()
    {
        yield return new WaitForSeconds(5f);
        SceneManager.LoadSceneAsync(MyScenesConfigs.HomeScene);
    }
}
