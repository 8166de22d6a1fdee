// Stand-in for the game's native cross-promotion bridge (XPromoPlugin): each URL or app it is asked to open
// or check is recorded in Requests and printed to standard error; no other app of the maker is installed
// here, and the native side reports no cross-promo actions.
using System;
using System.Collections.Generic;

public static class XPromoPlugin
{
    /// <summary>Every request so far, e.g. "openURL https://...".</summary>
    public static readonly List<string> Requests = new List<string>();

    /// <summary>The cross-promo actions the native side reports: none here.</summary>
    public static readonly IObservable<XPromoAction> XPromoActions = UniRx.Observable.Never<XPromoAction>();

    public static void openURL(string url) => Record("openURL " + url);

    public static bool checkForExternalApp(string app)
    {
        Record("checkForExternalApp " + app);
        return false;
    }

    public static void openAppOnDevice(string app) => Record("openAppOnDevice " + app);

    public static void openAttributedAppStore(string app) => Record("openAttributedAppStore " + app);

    /// <summary>The maker's apps installed on the device, comma separated: none.</summary>
    public static string installedApps() => "";

    public static bool iOSNativeReviewSupported() => false;

    static void Record(string request)
    {
        Requests.Add(request);
        Console.Error.WriteLine("[XPromo] " + request);
    }

    /// <summary>A cross-promo action the native side reports: none is, here.</summary>
    public sealed class XPromoAction
    {
        XPromoAction() { }

        public Dictionary<string, string> asDictionary() => new Dictionary<string, string>();
    }
}
