/// <summary>
/// What a booster (coin upgrade or milestone) multiplies; parsed by name from the upgrade and
/// milestone tables ("profitX2", "cutTimeX0.5", ...).
/// </summary>
public enum BoosterType
{
    none, profit, cutTime, automator, followers
}
