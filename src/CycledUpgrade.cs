/*
 * Produces an endless sequence of upgrade items: first the fixed initial list, then one item per
 * booster taken from the InfiniteCycle enumerators, each priced from the previous one by a
 * multiplier.
 */
using System.Collections;
using System.Collections.Generic;
using Big;

public class CycledUpgrade {

    public BigDouble initialCost;
    public float masterMultiplier;
    public List<UpgradeItem> initialUpgrades = new List<UpgradeItem>();
    public float[] multipliers;
    public Booster[] boosters;
    /// <summary>
    /// This is lazy and never ends, so callers must stop after taking what they need. Example:
    /// initialCost 100, masterMultiplier 2 and first multiplier 1.5 give prices 100, then 300.
    /// </summary>
    public IEnumerable<UpgradeItem> upgradeItems()
    {
        foreach (var item in initialUpgrades)
        {
            yield return item;
        }

        var ms = multipliers.InfiniteCycle().GetEnumerator();
        var bs = boosters.InfiniteCycle().GetEnumerator();
        bs.MoveNext();
        yield return new UpgradeItem { booster = bs.Current, price = initialCost, slot = 0 };

        var currentPrice = initialCost * (BigDouble)masterMultiplier;
        while (true)
        {
            ms.MoveNext();
            bs.MoveNext();
            currentPrice *= (BigDouble)ms.Current;
            yield return new UpgradeItem { booster = bs.Current, price = currentPrice, slot = 0 };
        }

    }
}
