// The game's ad placements: where in the game a rewarded ad is offered.

/// <summary>
/// Goals name placements by these names in the playerGoals table ("placement=cat"); any stands for
/// every placement there and is never shown itself.
/// </summary>
public enum AdPlacement
{
    any, cat, dailydouble, map
}
