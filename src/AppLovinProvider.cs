// The game's AppLovin ad provider.

public class AppLovinProvider : AdProvider
{
    public AppLovinProvider() : base("AppLovin", string.Empty)
    {
    }
}
