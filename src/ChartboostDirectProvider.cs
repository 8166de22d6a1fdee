// The game's Chartboost direct-deal ad provider.

public class ChartboostDirectProvider : AdProvider
{
    public ChartboostDirectProvider() : base("ChartboostDirect", string.Empty)
    {
    }
}
