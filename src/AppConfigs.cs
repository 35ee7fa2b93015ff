/// <summary>
/// Gives the in-app purchase product ID for the store the app runs under, and holds shared message
/// strings. Each Iapid_ property calls getPlatformCode on every read and switches its result onto
/// one of three per-store constants of its kind, falling back to an empty string. getPlatformCode
/// answers Unity_GOOGLEPLAY in the Windows or macOS editor. On other platforms it reads an int
/// named platformCode from the object AndroidHelper returns and maps it to a PlatFormType, so the
/// store is chosen at run time.
/// </summary>
public class AppConfigs
{

	/// <summary>
	/// Five product kinds (decoration, level, character, ads, unlock all) each have one constant
	/// per store. Only the suffix-free property of the same kind picks among them, so renaming a
	/// constant means updating its switch too.
	/// </summary>
	public const string Iapid_decoration_IOS = "com.pelmeren.longhairprincesscurse.decorations";

	public const string Iapid_level_IOS = "com.pelmeren.longhairprincesscurse.levels";

	public const string Iapid_character_IOS = "com.ellanix.celebrityshave.characters";

	public const string Iapid_ads_IOS = "com.pelmeren.longhairprincesscurse.noads";

	public const string Iapid_unlockall_IOS = "com.pelmeren.longhairprincesscurse.unlockall";


	public const string Iapid_decoration_GOOGLEPLAY = "com.pelmeren.long_hair_princess_curse.decorations";

	public const string Iapid_level_GOOGLEPLAY = "com.pelmeren.long_hair_princess_curse.levels ";

	public const string Iapid_character_GOOGLEPLAY = "com.ellanix.celebrityshavemakeover.characters";

	public const string Iapid_ads_GOOGLEPLAY = "com.pelmeren.long_hair_princess_curse.noads";

	public const string Iapid_unlockall_GOOGLEPLAY = "com.pelmeren.long_hair_princess_curse.unlockall";


	public const string Iapid_decoration_AMAZON = "com.pelmeren.long_hair_princesscurse.decorations";

	public const string Iapid_level_AMAZON = "com.pelmeren.long_hair_princesscurse.levels";

	public const string Iapid_character_AMAZON = "com.ellanix.celebrityshavemakeoversalon.characters";

	public const string Iapid_ads_AMAZON = "com.pelmeren.long_hair_princesscurse.noads";

	public const string Iapid_unlockall_AMAZON = "com.pelmeren.long_hair_princesscurse.unlockall";

	/// <summary>
	/// Nothing is cached: outside the editor each read goes through getPlatformCode, which fetches
	/// the Android static field and writes a log line.
	/// </summary>
	public static string Iapid_decoration
	{
		get
		{
			var PlatFormType = getPlatformCode();
			switch (PlatFormType)
			{
				case PlatFormType.Unity_IOS:
					return Iapid_decoration_IOS;
				case PlatFormType.Unity_GOOGLEPLAY:
					return Iapid_decoration_GOOGLEPLAY;

				case PlatFormType.Unity_AMAZON:
					return Iapid_decoration_AMAZON;
			}
			// Reached only for a value outside the three PlatFormType members; callers then get an
			// empty string, not an exception.
			return string.Empty;
		}

	}

	public static string Iapid_level
	{
		get
		{
			var PlatFormType = getPlatformCode();
			switch (PlatFormType)
			{
				case PlatFormType.Unity_IOS:
					return Iapid_level_IOS;
				case PlatFormType.Unity_GOOGLEPLAY:
					return Iapid_level_GOOGLEPLAY;

				case PlatFormType.Unity_AMAZON:
					return Iapid_level_AMAZON;
			}
			return string.Empty;
		}

	}

	public static string Iapid_character
	{
		get
		{
			var PlatFormType = getPlatformCode();
			switch (PlatFormType)
			{
				case PlatFormType.Unity_IOS:
					return Iapid_character_IOS;
				case PlatFormType.Unity_GOOGLEPLAY:
					return Iapid_character_GOOGLEPLAY;

				case PlatFormType.Unity_AMAZON:
					return Iapid_character_AMAZON;
			}
			return string.Empty;
		}

	}

	public static string Iapid_ads
	{
		get
		{
			var PlatFormType = getPlatformCode();
			switch (PlatFormType)
			{
				case PlatFormType.Unity_IOS:
					return Iapid_ads_IOS;
				case PlatFormType.Unity_GOOGLEPLAY:
					return Iapid_ads_GOOGLEPLAY;

				case PlatFormType.Unity_AMAZON:
					return Iapid_ads_AMAZON;
			}
			return string.Empty;
		}

	}

	public static string Iapid_unlockall
	{
		get
		{
			var PlatFormType = getPlatformCode();
			switch (PlatFormType)
			{
				case PlatFormType.Unity_IOS:
					return Iapid_unlockall_IOS;
				case PlatFormType.Unity_GOOGLEPLAY:
					return Iapid_unlockall_GOOGLEPLAY;

				case PlatFormType.Unity_AMAZON:
					return Iapid_unlockall_AMAZON;
			}
			return string.Empty;
		}

	}

	/// <summary>
	/// Editor runs return at the first check and never touch AndroidHelper.
	/// </summary>
	public static PlatFormType getPlatformCode()
	{


		if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXEditor || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor)
		{
			return PlatFormType.Unity_GOOGLEPLAY;
		}

		// The int comes from the static field platformCode of the object
		// AndroidHelper.getIapManagerAndroidObject returns.
		int platformCode = AndroidHelper.getIapManagerAndroidObject().GetStatic<int>("platformCode");
		UnityEngine.Debug.Log("platformCode---------->" + platformCode);

		// This default holds for every code except 33: for example 32 or 0 give Unity_GOOGLEPLAY,
		// while 33 gives Unity_AMAZON.
		PlatFormType type = PlatFormType.Unity_GOOGLEPLAY;
		switch (platformCode)
		{

			case 32:
				type = PlatFormType.Unity_GOOGLEPLAY;
				break;
			case 33:
				type = PlatFormType.Unity_AMAZON;
				break;
		}
		return type;
	}





	/// <summary>
	/// The three store kinds the Iapid_ switches handle.
	/// </summary>
	public enum PlatFormType
	{
		Unity_IOS,
		Unity_GOOGLEPLAY,
		Unity_AMAZON
	}
	public const string Privacy_Url = "https://www.pelmeren.com/privacy/";

	public const string Video_NotAvailable = " Sorry! There is no video clip available.";
	public const string Net_NotAvailable = "Sorry! There is problem with internet connection, please try it later.";
	public const string Coins_NotEnough = "Sorry, you don't have enough coins!Keep playing to earn more coins.";
	public const string GoMap_tips = "Are you sure you want to return to the map?";

	public const string GoHome_tips = "Are you sure you want to return to the home?";


	public const string SkipLevel_tips = "You have not used all of the tools! Are you sure you want to skip current level? ";

	public const string UnlockDayByVideo = "You didn't finish the previous level.Do you want to watch the video to unlock this level?";

}
