// The game's attribution: starts AppsFlyer with the game's app id, so installs and launches are
// attributed to the campaign that brought the player.
using Zenject;

public class AppsFlyerRunner : IInitializable
{
    [Inject] GameSettings settings;

    public void Initialize()
    {
        AppsFlyer.setAppID(settings.AppsFlyerAppId);
        AppsFlyer.trackAppLaunch();
    }
}
