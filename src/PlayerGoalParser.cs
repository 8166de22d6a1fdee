/*
 * Builds the player goal table, keyed by id, from the "playerGoals" TSV resource. Each row's
 * second column is a goal spec split on X into three parts: a goal type, a BigDouble amount and an
 * optional segment of |-separated key=value options. ParseGoal chooses a per-type helper that
 * reads those options into a typed PlayerGoal subclass. The helpers share one pattern. Each keeps
 * the first option whose text contains its key and falls back to a default when there is none. For
 * target ranges, each forces MaxTarget above MinTarget.
 */
using Big;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class PlayerGoalParser
{
    public static Dictionary<int, PlayerGoalData> ParseGoals()
    {
        // The first row is dropped before mapping, and ToDictionary throws if two rows share an
        // id. Column 1 is parsed by ParseGoal, and asCustom is also given a lambda that returns
        // PlayerGoal.NOT_IMPLEMENTED as its alternative.
        return TSVParser.parser.parseResource("playerGoals")
            .Skip(1)
            .Select(line => new PlayerGoalData
            {
                id = line.asInt(0),
                Goal = line.asCustom(1, ParseGoal, _ => { return PlayerGoal.NOT_IMPLEMENTED; }),
                DescLocKey = line.asString(2),
                CommentLocKey = line.asString(3),
                Weight = line.asInt(4)
            })
            .ToList()
            .ToDictionary(t => t.id, t => t);
    }

    private static PlayerGoal ParseGoal(string raw)
    {
        // Only the first three X-separated segments are read, so the options segment cannot itself
        // contain an X. Example: "upgradeX5Xmax=8" gives type upgrade, amount 5 and options
        // "max=8".
        string[] split = raw.Split("X".ToCharArray());
        PlayerGoalType type = split.asEnum<PlayerGoalType>(0);
        BigDouble amount = split.asBigDouble(1);

        switch (type)
        {
            case PlayerGoalType.currency:
                return ParseCurrencyGoal(amount, split.nonEmpty(2) ? split[2] : string.Empty);
            case PlayerGoalType.watchAd:
                return ParseWatchAdGoal(amount, split.nonEmpty(2) ? split[2] : string.Empty);
            case PlayerGoalType.upgrade:
                return ParseUpgradeGoal(amount, split.nonEmpty(2) ? split[2] : string.Empty);
            case PlayerGoalType.objectClick:
                return ParseObjectClickGoal(amount, split.nonEmpty(2) ? split[2] : string.Empty);
            case PlayerGoalType.invest:
            case PlayerGoalType.bossfight:
            case PlayerGoalType.appointment:
                // With no options segment, the amount plus one is passed as text. For amount 3
                // that is "4", which holds no max entry, so the clamp in ParseRandomTargetGoal
                // sets MaxTarget to 4.
                return ParseRandomTargetGoal(type, amount, split.nonEmpty(2) ? split[2] : (amount + new BigDouble(1)).ToInt().ToString());
            case PlayerGoalType.prestige:
            case PlayerGoalType.unlockAgent:
            case PlayerGoalType.reachAgents:
            case PlayerGoalType.reachBossfights:
            case PlayerGoalType.unlockTier:
            case PlayerGoalType.cloth:
                // These types carry only a type and an amount, so any options segment is ignored.
                return new PlayerGoal() { Type = type, Amount = amount };
            case PlayerGoalType.visit:
                return ParseVisitGoal(amount, split.nonEmpty(2) ? split[2] : string.Empty);
            case PlayerGoalType.uistate:
                return ParseUIStateGoal(amount, split.nonEmpty(2) ? split[2] : string.Empty);
            default:
                return PlayerGoal.NOT_IMPLEMENTED;
        }
    }

    private static CurrencyGoal ParseCurrencyGoal(BigDouble amount, string raw)
    {
        string[] split = raw.Split("|".ToCharArray());

        CurrencyGoal goal = new CurrencyGoal()
        {
            Type = PlayerGoalType.currency,
            Amount = amount
        };

        // Keys are matched with Contains, so an option whose text includes the key anywhere
        // qualifies, and the first match wins. When nothing matches, FirstOrDefault leaves the
        // enum at its zero value. Currency and Source below follow the same rule.
        goal.Action = split
            .Where(s => s.Contains("action"))
            .Select(s => s.Split('='))
            .Select(split2 => split2.asEnum<CurrencyActionType>(1)).FirstOrDefault();

        goal.Currency = split
            .Where(s => s.Contains("type"))
            .Select(s => s.Split('='))
            .Select(split2 => split2.asEnum<CurrencyType>(1)).FirstOrDefault();

        goal.Source = split
            .Where(s => s.Contains("source"))
            .Select(s => s.Split('='))
            .Select(split2 => split2.asEnum<IncomeType>(1)).FirstOrDefault();
        return goal;
    }

    private static UpgradeGoal ParseUpgradeGoal(BigDouble amount, string raw)
    {
        string[] split = raw.Split("|".ToCharArray());

        UpgradeGoal goal = new UpgradeGoal()
        {
            Type = PlayerGoalType.upgrade,
            Amount = amount
        };

        goal.UpgradeCurrency = split
            .Where(s => s.Contains("type"))
            .Select(s => s.Split('='))
            .Select(split2 => split2.asEnum<CurrencyType>(1)).FirstOrDefault();

        // The goal amount is the lower bound, and the max option sets the upper bound, which is 0
        // when the option is absent.
        goal.MinTarget = goal.Amount.ToInt();
        goal.MaxTarget = split
            .Where(s => s.Contains("max"))
            .Select(s => s.Split('='))
            .Select(split2 => split2.asInt(1)).FirstOrDefault();

        // Keeps the range non-empty: amount 5 with no max option gives MaxTarget 0, which is
        // raised to 6.
        if (goal.MaxTarget <= goal.MinTarget)
            goal.MaxTarget = goal.MinTarget + 1;
        
        return goal;
    }

    private static ObjectClickGoal ParseObjectClickGoal(BigDouble amount, string raw)
    {
        string[] split = raw.Split("|".ToCharArray());

        ObjectClickGoal goal = new ObjectClickGoal()
        {
            Type = PlayerGoalType.objectClick,
            Amount = amount
        };

        goal.ClickTarget = split
            .Where(s => s.Contains("type"))
            .Select(s => s.Split('='))
            .Select(split2 => split2.asEnum<ClickTarget>(1)).FirstOrDefault();

        goal.MinTarget = goal.Amount.ToInt();
        goal.MaxTarget = split
            .Where(s => s.Contains("max"))
            .Select(s => s.Split('='))
            .Select(split2 => split2.asInt(1)).FirstOrDefault();

        if (goal.MaxTarget <= goal.MinTarget)
            goal.MaxTarget = goal.MinTarget + 1;

        return goal;
    }

    private static WatchAdGoal ParseWatchAdGoal(BigDouble amount, string raw)
    {
        string[] split = raw.Split("|".ToCharArray());

        WatchAdGoal goal = new WatchAdGoal()
        {
            Type = PlayerGoalType.watchAd,
            Amount = amount
        };

        // Unlike the other keys, every placement entry is collected, so one goal can list several
        // placements. An empty list is replaced by AdPlacement.any.
        goal.Placements = split
            .Where(s => s.Contains("placement"))
            .Select(s => s.Split('='))
            .Select(split2 => split2.asEnum<AdPlacement>(1)).ToList();

        if (goal.Placements.Count == 0)
            goal.Placements.Add(AdPlacement.any);

        return goal;
    }

    private static RandomTargetGoal ParseRandomTargetGoal(PlayerGoalType pgt, BigDouble amount, string raw)
    {
        string[] split = raw.Split("|".ToCharArray());

        RandomTargetGoal goal = new RandomTargetGoal()
        {
            Type = pgt,
            Amount = amount
        };

        goal.MinTarget = goal.Amount.ToInt();
        goal.MaxTarget = split
            .Where(s => s.Contains("max"))
            .Select(s => s.Split('='))
            .Select(split2 => split2.asInt(1)).FirstOrDefault();

        // This is the same clamp as for upgrade goals, so after it MaxTarget is at least MinTarget
        // + 1.
        if (goal.MaxTarget <= goal.MinTarget)
            goal.MaxTarget = goal.MinTarget + 1;

        return goal;
    }

    private static VisitGoal ParseVisitGoal(BigDouble amount, string raw)
    {
        string[] split = raw.Split("|".ToCharArray());

        VisitGoal goal = new VisitGoal()
        {
            Type = PlayerGoalType.visit,
            Amount = amount
        };

        goal.Location = split
            .Where(s => s.Contains("location"))
            .Select(s => s.Split('='))
            .Select(split2 => split2.asString(1)).FirstOrDefault();

        // When no location entry is found (FirstOrDefault gives null) or its value is empty, the
        // location becomes "Gym".
        if (string.IsNullOrEmpty(goal.Location))
            goal.Location = "Gym";

        return goal;
    }

    private static UIStateGoal ParseUIStateGoal(BigDouble amount, string raw)
    {
        string[] split = raw.Split("|".ToCharArray());

        UIStateGoal goal = new UIStateGoal()
        {
            Type = PlayerGoalType.uistate,
            Amount = amount
        };

        // Menu comes from the first option containing "menu", or is the enum's zero value when no
        // option does.
        goal.Menu = split
            .Where(s => s.Contains("menu"))
            .Select(s => s.Split('='))
            .Select(split2 => split2.asEnum<Menu>(1)).FirstOrDefault();

        return goal;
    }
}
