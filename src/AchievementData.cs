/*
 * Holds an achievement's type and numeric threshold, parsed from raw text made of a type name, the
 * letter X, and a number.
 */
using System;
using Big;

public class AchievementData
{
    public AchievementData(AchievementType t, BigDouble d)
    {
        AchiType = t;
        Criteria = d;
    }

    public AchievementType AchiType;
    public BigDouble Criteria;

    // Parse Achievement Raw Data
    public static AchievementData parseAchievement(string raw)
    {
        // Example: "levelX50" splits into "level" and "50", giving type level with criteria 50;
        // Enum.Parse throws on a name the enum does not define.
        var array = raw.Split("X".ToCharArray());
        AchievementType achiType = toAchievementType(array[0]);
        BigDouble criteria = BigDouble.Parse(array[1]);

        return new AchievementData(achiType, criteria);
    }

    public static AchievementType toAchievementType(string raw)
    {
        return (AchievementType)Enum.Parse(typeof(AchievementType), raw);
	}
}
