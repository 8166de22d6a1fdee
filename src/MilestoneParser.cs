/*
 * Builds milestone sequences from TSV resources: one tap track and one track for each slot from 1
 * through Economies.SlotAmount. Each track starts with its initial table. It then continues with
 * the shared "milestonecycle" boosters from the last initial level, every
 * settings.MilestoneCycleInterval levels. The extension methods query such a sequence by booster
 * type and by current level.
 */
using System.Collections.Generic;
using System.Linq;
using Zenject;

public class MilestoneParser
{
    [Inject]
    private GameSettings settings;
    public CycledMilestone parseTapMilestones()
    {
        var ms = parseInitialTapMilestones("initial_milestones_tap");
        // Last() needs at least one initial row, or it throws. The first cycled milestone then
        // repeats that last level with the first cycle booster.
        var cs = parseCycledMilestone("milestonecycle", ms.Last().level, settings.MilestoneCycleInterval);
        cs.initialMilestones = ms;
        return cs;
    }
    public Dictionary<int,CycledMilestone> parseMilestones()
    {
        var result = new Dictionary<int,CycledMilestone>();
        for (int i = 1; i <= Economies.SlotAmount; i++)
        {
            var ms = parseInitialMilestones("initial_milestones",i);
            var cs = parseCycledMilestone("milestonecycle", ms.Last().level, settings.MilestoneCycleInterval);
            cs.initialMilestones = ms;
            result[i] = cs;
        }
        return result;
    }

    private IEnumerable<MilestoneLevel> parseInitialTapMilestones(string res)
    {
        var rawData = TSVParser.parser.parseResource(res);

        var result = from line in rawData
                     select new MilestoneLevel()
                     {
                         // The query is lazy, so every enumeration of the result builds new
                         // MilestoneLevel objects from the rows.
                         level = line.asLong(0, line.toError<long>()),
                         booster = line.asCustom(1, Booster.parseBooster, line.toError<Booster>())
                     };
        return result;
    }

    private IEnumerable<MilestoneLevel> parseInitialMilestones(string res, int slot)
    {
        // This table has a header row. Column 0 holds the level, and column slot holds that slot's
        // booster, so slot 1 reads column 1.
        var skipheader = TSVParser.parser.parseResource(res).Skip(1);

        var result = from line in skipheader
                     select new MilestoneLevel()
                     {
                         level = line.asLong(0, line.toError<long>()),
                         booster = line.asCustom(slot, Booster.parseBooster, line.toError<Booster>())
                     };


        return result;
    }

    private CycledMilestone parseCycledMilestone(string res, long initialLevel, long mileStoneInterval)
    {
        var rawData = TSVParser.parser.parseResource(res).Skip(1);

        // Only column 0 is read, one booster per row, and ToArray fixes the cycle order.
        var cycle = from r in rawData
                    select r.asCustom(0, Booster.parseBooster, r.toError<Booster>());

        return new CycledMilestone()
        {
            initialLevel = initialLevel,
            mileStoneInterval = mileStoneInterval,
            boosters = cycle.ToArray()
        };
    }


}


public static class MilestonesExt
{
    public static IEnumerable<MilestoneLevel> ofType(this IEnumerable<MilestoneLevel> levels, BoosterType type)
    {
        return levels.Where(l => l.booster.Type == type);
    }

    public static IEnumerable<MilestoneLevel> owned(this IEnumerable<MilestoneLevel> levels, long currentLevel)
    {
        // TakeWhile assumes ascending levels and stops at the first level above currentLevel, so
        // it also ends on an endless sequence.
        return levels.TakeWhile(l => l.level <= currentLevel);
    }

    public static MilestoneLevel next(this IEnumerable<MilestoneLevel> levels, long currentLevel)
    {
        // Skips the owned milestones and returns the next one. With levels 10, 20, 30 and current
        // level 20, two are owned, so the result is 30.
        return levels.Skip(levels.owned(currentLevel).Count()).First();
    }

    public static MilestoneLevel previous(this IEnumerable<MilestoneLevel> levels, long currentLevel)
    {
        // Returns the last owned milestone: with levels 10, 20, 30 and current level 20 it returns
        // 20. If none are owned, Skip(-1) skips nothing and the first milestone comes back.
        return levels.Skip(levels.owned(currentLevel).Count() - 1).First();
    }
}
