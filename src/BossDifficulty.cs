/// <summary>
/// How hard a level boss is, from the likes it needs against what the player makes in a fight.
/// </summary>
public enum BossDifficulty
{
    veryEasy, easy, normal, hard, impossible
}
