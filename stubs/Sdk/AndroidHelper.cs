// Stand-in for the phone SDK's Android bridge helper: hands out the IAP manager's Java object,
// whose static "platformCode" names the store (32 = Google Play, the default; 33 = Amazon).
using System.Collections.Generic;
using UnityEngine;

public static class AndroidHelper
{
    /// <summary>The store code the IAP manager answers with; the host may set it (default 32).</summary>
    public static int platformCode = GooglePlayCode;

    public const int GooglePlayCode = 32;
    public const int AmazonCode = 33;

    static AndroidHelper()
    {
        StandIn.Resetting += () => platformCode = GooglePlayCode;
    }

    public static AndroidJavaObject getIapManagerAndroidObject()
    {
        return new AndroidJavaObject(new Dictionary<string, object> { { "platformCode", platformCode } });
    }
}
