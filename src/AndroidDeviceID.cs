using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reads the device's Settings.Secure "android_id" value through JNI. AndroidJavaClass calls need
/// the Android player, so call this only on Android.
/// </summary>
public class AndroidDeviceID{
    public static string GetID()
    {
       AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        //getting Current activity
        AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
        //getting ContentResolver
        AndroidJavaObject cr = activity.Call<AndroidJavaObject>("getContentResolver");
        //getting secure instance
        AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
        //getting android id from android id
        string android_id = secure.CallStatic<string>("getString", cr, "android_id");
        return android_id;
    }
}
