using UniRx;

/// <summary>
/// Where the player stands on the timeline: the level, the stage within it, and whether the
/// level's boss fight is open. Saved under "Level" in the Base data.
/// </summary>
public class Level
{
    public LongReactiveProperty LevelNumber = new LongReactiveProperty(1);
    public IntReactiveProperty StageNumber = new IntReactiveProperty(1);
    public BoolReactiveProperty BossLevelAvailable = new BoolReactiveProperty(false);

    public static Level JSONToLevel(JSONObject json)
    {
        var level = new Level();
        level.LevelNumber.Value = json.asLong("LevelNumber", () => 1);
        level.StageNumber.Value = json.asInt("StageNumber", () => 1);
        level.BossLevelAvailable.Value = json.asBool("BossLevelAvailable", () => false);
        return level;
    }

    public JSONObject ToJSON()
    {
        JSONObject json = JSONObject.Create();
        json.AddField("LevelNumber", LevelNumber.Value);
        json.AddField("StageNumber", StageNumber.Value);
        json.AddField("BossLevelAvailable", BossLevelAvailable.Value);
        return json;
    }
}
