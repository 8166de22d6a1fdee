using Big;

/// <summary>
/// One level of the timeline: its number, whether it is a normal or a boss level, and the likes
/// that complete one of its stages.
/// </summary>
public class LevelData
{
    public long Level;
    public LevelType Type;
    public BigDouble LikesToCompleteStage;
}
