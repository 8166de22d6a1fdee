/*
 * Pairs a level with the booster granted there. ZERO_LEVEL is level 0 and has no booster set.
 */
using UnityEngine;

public class MilestoneLevel
{
    public Booster booster;
    public long level;

    public static readonly MilestoneLevel ZERO_LEVEL = new MilestoneLevel
                                                           {
                                                               level = 0
                                                           };
}
