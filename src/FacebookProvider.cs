// The game's Facebook Audience Network ad provider.

public class FacebookProvider : AdProvider
{
    public FacebookProvider(GameSettings settings) : base("FacebookAudienceNetwork", settings.FBAudienceNetworkID)
    {
    }
}
