/*
 * Yields an endless milestone sequence. It first gives the initial milestones, then milestones
 * from initialLevel upward every mileStoneInterval levels, each paired with the next booster from
 * boosters.InfiniteCycle().
 */
using System.Collections.Generic;

public class CycledMilestone
{

    public long initialLevel;

    public long mileStoneInterval;

    public Booster[] boosters;

    public IEnumerable<MilestoneLevel> initialMilestones;

    public IEnumerable<MilestoneLevel> milestoneLevels()
    {
        var initialMs = initialMilestones.GetEnumerator();
        while (initialMs.MoveNext())
        {
            yield return initialMs.Current;
        }

        // The first MoveNext pairs the first cycled booster with initialLevel itself. For example,
        // initialLevel 100 and interval 25 give levels 100, 125, 150 and so on.
        var bs = boosters.InfiniteCycle().GetEnumerator();
        bs.MoveNext();
        yield return new MilestoneLevel()
        {
            booster = bs.Current,
            level = initialLevel
        };
        var currentlevel = initialLevel;
        // The loop never ends, so callers must stop enumerating on their own, for example with
        // TakeWhile, First or Take.
        while (true)
        {
            bs.MoveNext();

            currentlevel += mileStoneInterval;
            yield return new MilestoneLevel()
            {
                booster = bs.Current,
                level = currentlevel
            };
        }
    }
}
