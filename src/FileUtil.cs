using UnityEngine;


/// <summary>
/// The StreamingAssets folder path with a trailing slash; loaders append relative file paths to it.
/// </summary>
public class FileUtil
{
    public static string streamingAssetPath = Application.streamingAssetsPath + "/";
}
