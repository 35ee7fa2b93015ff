/*
 * Turns a scene name into a screen name and passes it, with the isShowCBCP flag, to
 * ModuleManager.EnterModule. sendEventByScene compares the scene name against MyScenesConfigs, and
 * sendScreenEvent logs and forwards the result. GamePageManager calls sendEventByScene when the
 * loading screen goes away.
 */
using System;
using UnityEngine;

public class EventHelper
{
    //=================screenName==================================
    public const string ScreenName_Launch = "comb1.0_studio";
    public const string ScreenName_Home = "comb1.0_home";
    public const string ScreenName_Story = "comb1.0_story";
    public const string ScreenName_Map = "comb1.0_map";
    public const string ScreenName_EndingStory = "comb1.0_story";
    /// <summary>
    /// Paired by index with MyScenesConfigs.LevelScenes. That array has seven entries and this one
    /// six, so Level7 finds no name and sends nothing.
    /// </summary>
    public static string[] LevelScreenNames = { "comb1.0_core_design_invitation", "comb1.0_core_design_crown", "comb1.0_core_hairstyle", "comb1.0_core_dressup", "comb1.0_core_cleanup_palace", "comb1.0_core_animation" };

    /// <summary>
    /// 设置 进入 场景
    /// </summary>
    /// <param name="_eventName"></param>
    /// <param name="isShowCBCP">是否展示弹框</param>
    public static void sendScreenEvent(string _eventName, bool isShowCBCP = false)
    {

        Debug.Log("ScreenEvent-------->" + _eventName);
        ModuleManager.Instance.EnterModule(_eventName, isShowCBCP);

    }

    /// <summary>
    /// 通过场景发送
    /// </summary>
    /// <param name="_sceneName"></param>
    public static void sendEventByScene(string _sceneName)
    {

        if (_sceneName.Equals(MyScenesConfigs.HomeScene))
        {
            // Home shows the popup only while ads have not been removed by purchase.
            sendScreenEvent(ScreenName_Home, !PluginManager.Instance.IsAdRemovedByIAP);
        }
        else if (_sceneName.Equals(MyScenesConfigs.StoryScene))
        {
            sendScreenEvent(ScreenName_Story);
        }
        else if (_sceneName.Equals(MyScenesConfigs.MapScene))
        {
            //情节场景跳入地图场景 无广告
            if (Loading.prevSceneName.Equals(MyScenesConfigs.StoryScene))
                sendScreenEvent(ScreenName_Map, false);
            else
                sendScreenEvent(ScreenName_Map, !PluginManager.Instance.IsAdRemovedByIAP);
        }
        else if (_sceneName.Equals(MyScenesConfigs.EndingScene))
        {
            // The ending scene reports the same screen name as the story scene.
            sendScreenEvent(ScreenName_EndingStory);
        }
        else
        {
            // The loop stops at the first matching level name that also has a screen name.
            for (int i = 0; i < MyScenesConfigs.LevelScenes.Length; i++)
            {
                if (_sceneName.Equals(MyScenesConfigs.LevelScenes[i]))
                    if (i < EventHelper.LevelScreenNames.Length)
                    {
                        sendScreenEvent(EventHelper.LevelScreenNames[i]);
                        break;
                    }
            }
        }
    }

}
