// The game's Unity Ads ad provider.

public class UnityAdProvider : AdProvider
{
    public UnityAdProvider(GameSettings settings) : base("UnityAds", settings.UnityAdsAppId)
    {
    }
}
