// Stand-in for the AppsFlyer attribution SDK (AppsFlyer): nothing leaves the device; the launches it is
// told of are printed to standard error with the app id.
using System;

public static class AppsFlyer
{
    static string appId;

    public static void setAppID(string appID)
    {
        appId = appID;
    }

    public static void trackAppLaunch()
    {
        Console.Error.WriteLine("[AppsFlyer] app launch of " + appId);
    }
}
