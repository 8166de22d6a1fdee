// The game's Chartboost cross-promotion ad provider.

public class ChartboostXPromoProvider : AdProvider
{
    public ChartboostXPromoProvider() : base("ChartboostXPromo", string.Empty)
    {
    }
}
