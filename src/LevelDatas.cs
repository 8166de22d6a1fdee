using Big;

/// <summary>
/// The levels of the timeline, worked out from the settings: every BOSS_LEVEL_INTERVAL-th level
/// is a boss level, the rest are normal levels. A normal level needs
/// LikeGradient * LikeExponent^level + LikeIntersect likes per stage, and never less than the
/// level number in coins' worth (level / CoinsPerLike); a boss level needs
/// BossLevelLikeReqMultiplier times what a normal level of its number would.
/// </summary>
public class LevelDatas
{
    private readonly GameSettings settings;

    public LevelDatas(GameSettings settings)
    {
        this.settings = settings;
    }

    public LevelData Data(long level)
    {
        bool boss = IsBossLevel(level);
        var likes = LikesForLevel(level);
        return new LevelData
        {
            Level = level,
            Type = boss ? LevelType.boss : LevelType.normal,
            LikesToCompleteStage = boss ? (likes * settings.BossLevelLikeReqMultiplier).Floor(2) : likes
        };
    }

    public LevelData next(long level)
    {
        return Data(level + 1);
    }

    public static bool IsBossLevel(long level)
    {
        return level > 0 && level % GameSettings.BOSS_LEVEL_INTERVAL == 0;
    }

    /// <summary>
    /// The likes a stage of a normal level with this number needs.
    /// </summary>
    public BigDouble LikesForLevel(long level)
    {
        var curve = settings.LikeGradient * BigDouble.Pow(settings.LikeExponent, level) + settings.LikeIntersect;
        var floor = (BigDouble)level * (1f / settings.CoinsPerLike);
        return BigDouble.Max(floor, curve).Floor(2);
    }
}
