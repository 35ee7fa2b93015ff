/// <summary>
/// Path constants for the home page logo and play voice clips.
/// </summary>
public class SoundConfigs
{
    public const string Voice_Logo = "Voice/HomePage/logo";
    public const string Voice_Play = "Voice/HomePage/play";

}
