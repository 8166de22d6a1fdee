// The game's Chartboost ad provider.

public class ChartboostProvider : AdProvider
{
    public ChartboostProvider() : base("Chartboost", string.Empty)
    {
    }
}
