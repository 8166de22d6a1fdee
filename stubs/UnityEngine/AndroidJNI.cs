// Stand-in for Unity's Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJNIHelper) and the
// Android device behind it: it answers what the game asks: the current activity, its content resolver,
// Settings.Secure "android_id" (a stable id kept in persistentDataPath, made once at random) and the Play
// Services check plugin (Play Services are present). Anything else is not on this device.
using System;
using System.IO;

namespace UnityEngine
{
    public static class AndroidJNIHelper
    {
        public static bool debug { get; set; }
    }

    public class AndroidJavaObject
    {
        readonly string className;

        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public T Call<T>(string methodName, params object[] args)
        {
            if (className == "com.unity3d.player.UnityPlayerActivity" && methodName == "getContentResolver")
                return Answer<T>(new AndroidJavaObject("android.content.ContentResolver"));
            if (className == "com.unity3d.player.UnityPlayerActivity" && methodName == "getIntent")
                return Answer<T>(new AndroidJavaObject("android.content.Intent"));
            // Started from the launcher: the intent carries no link.
            if (className == "android.content.Intent" && methodName == "getDataString")
                return default;
            throw Missing(methodName);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (className == "android.provider.Settings$Secure" && methodName == "getString" && args != null && args.Length == 2 && "android_id".Equals(args[1]))
                return Answer<T>(AndroidId());
            if (className == "gpsplugin.selnevan.com.gpscheck.GPSChecker" && methodName == "checkPlayServices")
                return Answer<T>(true);
            throw Missing(methodName);
        }

        public T GetStatic<T>(string fieldName)
        {
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
                return Answer<T>(new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity"));
            throw Missing(fieldName);
        }

        static T Answer<T>(object value) => (T)value;

        Exception Missing(string member) => new InvalidOperationException("java.lang.NoSuchMethodError: " + className + "." + member);

        static string AndroidId()
        {
            var file = Path.Combine(Application.persistentDataPath, "android_id");
            if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
            return File.ReadAllText(file).Trim();
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
