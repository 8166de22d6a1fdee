/*
 * Builds the coin upgrade set from TSV resources. parseCoinUpgrades reads coin_priced_upgrades
 * into the cycled boosters and multipliers. It then replaces the initial list with items from
 * slot_upgrades and initial_coin_upgrades, sorted by price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Big;
using Zenject;

public class UpgradeParser {

    [Inject]
    GameSettings gameSettings;

    CycledUpgrade parseCycledUpgrades(string name, BigDouble initialCost, float costUpgradeMultiplier){

        // The first two rows are headers. Boosters come from column 0 of every row, but
        // multipliers only from rows with column 1 filled, so the two arrays can differ in length.
        var raw_content = TSVParser.parser.parseResource(name).Skip(2);
        var boosters = raw_content.Select(r => TSVExtracting.asCustom(r, 0, Booster.parseBooster, TSVExtracting.toError<Booster>(r))).ToArray();
        var multipliers = raw_content.Where(r => TSVExtracting.nonEmpty(r, 1)).Select(r => TSVExtracting.asFloat(r, 1, _ => 1.0F)).ToArray();

        return new CycledUpgrade
        {
            initialCost = initialCost, masterMultiplier = costUpgradeMultiplier, boosters = boosters, multipliers = multipliers
        };
    }

    List<UpgradeItem> parseInitialCoinUpgrades()
    {
        var content = TSVParser.parser.parseResource("slot_upgrades");
        // Non-blank header cells after the first are agent indices and must parse as integers.
        var agentIDs =
            content.First()
                .Skip(1)
                .Where(n => n.Trim() != string.Empty)
                .ToArray();

        var raw_content = content.Skip(2);

        var upgrades = new List<UpgradeItem>();
        foreach (var agentID in agentIDs)
        {
            // Example: index 3 keeps rows with column 6 filled, then calls toUpgradeItem(line, 2),
            // which reads the price from column 5 and the booster from column 6 and sets slot 3.
            int index = int.Parse(agentID);

            //a list of upgrades to a certain agent, corresponding to the highest index in the spreadsheet (highest multiplier is last)
            var lst = raw_content.Where(line => line[index * 2] != string.Empty)
                    .Select(line => toUpgradeItem(line, index - 1))
                    .ToList();

            upgrades.AddRange(lst);
        }

        //add skill items to sort them out below
        content = TSVParser.parser.parseResource("initial_coin_upgrades").Skip(2);
        upgrades.AddRange(
            content.Select(line => new UpgradeItem
            {
                slot = 0,
                price = TSVExtracting.asBigDouble(line, 1, TSVExtracting.toError<BigDouble>(line)),
                booster = TSVExtracting.asCustom(line, 2, Booster.parseBooster, TSVExtracting.toError<Booster>(line))
            })
            .ToList()
            );

        // Sorts the combined agent and skill items by ascending price; List.Sort is not stable, so
        // items with equal prices may change order.
        upgrades.Sort((s1, s2) => s1.price.CompareTo(s2.price));

        return upgrades;
    }

    /// <summary>
    /// i is the zero-based agent index: the price is in column 2i+1, the booster in column 2i+2,
    /// and the slot is i+1.
    /// </summary>
    UpgradeItem toUpgradeItem(string[] line, int i)
    {

        return new UpgradeItem
        {
            slot = i+1,
            price = TSVExtracting.asBigDouble(line, i * 2 + 1, TSVExtracting.toError<BigDouble>(line)),
            booster = TSVExtracting.asCustom(line,i*2+2,Booster.parseBooster ,TSVExtracting.toError<Booster>(line))
        };
    }

    public CycledUpgrade parseCoinUpgrades()
    {
        var toReturn = parseCycledUpgrades("coin_priced_upgrades", gameSettings.CoinUpgradeInitialCost, gameSettings.CoinUpgradeCostMultiplier);
        toReturn.initialUpgrades = parseInitialCoinUpgrades();

        return toReturn;
    }
}
