/// <summary>
/// What an achievement counts; parsed by name from the "achievements" table ("levelX100", ...).
/// </summary>
public enum AchievementType
{
    level, unlockAgent, goalsCompleted, prestige, starChallenges
}
