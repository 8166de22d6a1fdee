// The game's Vungle ad provider.

public class VungleAdProvider : AdProvider
{
    public VungleAdProvider(GameSettings settings) : base("Vungle", settings.VungleAndroidAppId)
    {
    }
}
