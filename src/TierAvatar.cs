/// <summary>
/// Pairs an avatar with its leaderboard tier.
/// </summary>
public class TierAvatar
{
	public Avatar avatar;
	public TierID leaderboardTier;

	public TierAvatar(Avatar avatar, TierID leaderboardTier)
	{
		this.avatar = avatar;
		this.leaderboardTier = leaderboardTier;
	}
}
