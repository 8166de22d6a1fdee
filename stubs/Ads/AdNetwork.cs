// Stand-in for the ad network SDKs behind the game's ad providers (Unity Ads, AdColony, AppLovin,
// Chartboost, Vungle, Facebook Audience Network): one local ad service that they all share. Nothing is
// fetched and nothing is shown: a started network has a rewarded ad ready, and showing it finishes,
// watched to the end, on the next frame. Tests may take the ads away (AdsReady = false) or make shows
// fail (ShowsFail); both stay as set until set back.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

public static class AdNetwork
{
    /// <summary>Whether the started networks have an ad ready; true unless a test says not.</summary>
    public static bool AdsReady = true;

    /// <summary>For tests: every show fails instead of finishing.</summary>
    public static bool ShowsFail;

    static readonly HashSet<string> started = new HashSet<string>();

    /// <summary>Starts the network with the app's id for it (empty when it is set up elsewhere).</summary>
    public static void Start(string network, string appId)
    {
        if (started.Add(network))
            Console.Error.WriteLine("[Ads] " + network + " started" + (string.IsNullOrEmpty(appId) ? "" : " for " + appId));
    }

    public static bool IsReady(string network) => AdsReady && started.Contains(network);

    /// <summary>Shows the network's ad at that placement. On the next frame, onFinish gets true when it was
    /// watched to the end, false when it failed (no ad ready, or ShowsFail).</summary>
    public static void Show(string network, string placement, Action<bool> onFinish)
    {
        bool finished = IsReady(network) && !ShowsFail;
        Console.Error.WriteLine("[Ads] " + network + " shows an ad at " + placement + (finished ? ": watched" : ": failed"));
        UnityPurchasing.NextFrame(() => onFinish(finished));
    }
}
