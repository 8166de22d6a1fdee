// The game's AdColony ad provider.

public class AdColonyProvider : AdProvider
{
    public AdColonyProvider(GameSettings settings) : base("AdColony", settings.AdColonyAppId)
    {
    }
}
