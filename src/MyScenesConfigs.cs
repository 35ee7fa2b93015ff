/*
 * Scene names that EventHelper matches to pick screen events; the LevelScenes order must match
 * LevelScreenNames.
 */
using UnityEngine;

public class MyScenesConfigs
{
    public static string[] LevelScenes = { "Level1", "Level2", "Level3", "Level4", "Level5", "Level6", "Level7" };

    public const string HomeScene = "HomeScene";

    public const string StoryScene = "StoryScene";

    public const string MapScene = "MapScene";

    public const string EndingScene = "EndingStoryScene";

}
