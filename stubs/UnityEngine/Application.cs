// Stand-in for Unity's Application and Screen: the data folder comes from GAME_DATA_DIR; opened URLs
// are recorded and printed; Quit ends the player loop.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum RuntimePlatform { Android = 11, IPhonePlayer = 8 }

    public static class Application
    {
        public static readonly List<string> OpenedUrls = new List<string>();

        public static string persistentDataPath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".unity-game-data");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.example.game";
        /// <summary>
        /// Always Android here, whatever the host runs on; Unity reports the actual platform.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool genuineCheckAvailable => true;
        public static bool genuine => true;

        /// <summary>
        /// Records and prints the URL instead of opening it in the system browser as Unity does.
        /// </summary>
        public static void OpenURL(string url)
        {
            OpenedUrls.Add(url);
            Console.Error.WriteLine("[OpenURL] " + url);
        }

        public static void Quit() => PlayerLoop.Quit();
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
}
