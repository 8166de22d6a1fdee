using System.Collections.Generic;
using System.Linq;

public static class UpgradesExt
{
    /// <summary>
    /// The upgrades bought at this upgrade level: the first level items of the track.
    /// </summary>
    public static IEnumerable<UpgradeItem> owned(this IEnumerable<UpgradeItem> items, long level)
    {
        return items.Take((int)level);
    }
}
