using System;
using UniRx;
using UnityEngine;

/// <summary>
/// The link the game was opened with (the data of the Android activity's intent), when the game
/// starts and each time it comes back to the foreground; each link once.
/// </summary>
public class DeeplinkWatcher
{
    public IObservable<string> LaunchUrls;

    public DeeplinkWatcher()
    {
        LaunchUrls = Observable.EveryApplicationPause()
            .StartWith(false)
            .Where(paused => !paused)
            .Select(_ => LaunchUrl())
            .Where(url => !string.IsNullOrEmpty(url))
            .DistinctUntilChanged();
    }

    private static string LaunchUrl()
    {
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject intent = activity.Call<AndroidJavaObject>("getIntent");
        return intent.Call<string>("getDataString");
    }
}
