// Stand-in for the game's native bridge that tells whether the Facebook app is installed
// (FBAppStatusPlugin.FBAppStatus): it is not, here.
public static class FBAppStatusPlugin
{
    public static class FBAppStatus
    {
        public static bool isFBAppInstalled() => false;
    }
}
