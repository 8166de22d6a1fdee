// Stand-in for the AppsFlyer attribution SDK (AppsFlyer): nothing leaves the device; the app id and the
// launches it is told of are recorded and printed to standard error.
using System;

public static class AppsFlyer
{
    /// <summary>The app id the game set, null before.</summary>
    public static string AppId { get; private set; }

    /// <summary>How many launches the game reported.</summary>
    public static int Launches { get; private set; }

    public static void setAppID(string appID)
    {
        AppId = appID;
    }

    public static void trackAppLaunch()
    {
        Launches++;
        Console.Error.WriteLine("[AppsFlyer] app launch of " + AppId);
    }
}
