/*
 * Asks an Android Java plugin class whether Google Play Services are available, handing it Unity's
 * current activity and returning its boolean answer.
 */
using UnityEngine;

public static class GooglePlayServicesChecker
{
    public static bool GooglePlayServicesEnabled()
    {
        return CheckForGooglePlayServices();
    }
    private static bool CheckForGooglePlayServices()
    {
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        // The running activity is read from UnityPlayer so the plugin's static check can receive
        // it.
        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaClass gpsChecker = new AndroidJavaClass("gpsplugin.selnevan.com.gpscheck.GPSChecker");
        return gpsChecker.CallStatic<bool>("checkPlayServices", currentActivity);
    }
}
