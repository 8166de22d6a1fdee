/*
 * Pairs a platform achievement id with its parsed type and threshold.
 */
using UnityEngine.SocialPlatforms;

public class GameAchievement
{
    public GameAchievement(string s, AchievementData d)
    {
        id = s;
        Data = d;
    }
    public string id;
    public AchievementData Data;
}
