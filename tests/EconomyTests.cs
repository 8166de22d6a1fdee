/*
 * Checks what coins buy. Each purchase is made by tapping its UI button and is then checked three
 * ways: the player's coins, the service or runner value it changes, and the text or state the game
 * reports. Play sets the coins and then waits briefly. UnlockFirstAgent discovers the first slot's
 * agent and unlocks it with those coins. Show cuts each report down to its value. One test feeds
 * agent costs beyond double's range in through a remote-config file at boot, then boots again from
 * the saved data and buys with them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Big;
using Xunit;

/// <summary>What coins buy: tap levels, agents, agent levels and coin upgrades, each for its price.</summary>
public class EconomyTests
{
    /// <summary>A player past the tutorial with these coins.</summary>
    static PlayerData Play(BigDouble coins)
    {
        TestGame.Boot();
        TestGame.Do("tap HudManager.CloseMenus done"); // character creation closed, as a new player does
        TestGame.SkipTutorial();
        // The coins are set after the tutorial and followed by a short wait, so each test starts
        // after the game has run a frame with these coins.
        TestGame.Player.Coins.Value = coins;
        TestGame.Wait(0.1f);
        return TestGame.Player;
    }

    /// <summary>The first slot's runner, its agent discovered (as its story does) and unlocked from its panel.</summary>
    static SlotEconomyRunner UnlockFirstAgent()
    {
        var runner = TestGame.Get<GameService>().EconomyRunners[1];
        // Discovery comes first because the panel ignores the tap for an undiscovered agent. The
        // unlock is paid from the coins Play set.
        runner.AgentState.Value.Discovered.Value = true;
        TestGame.Do("tap UnlockManager.gameObject");
        return runner;
    }

    /// <summary>
    /// Keeps only the part after " = " in the report, such as "interactable", "active" or a quoted
    /// text like "\"2\"".
    /// </summary>
    static string Show(string member) => TestGame.Do("show " + member).Split(" = ")[1];

    [Fact]
    public void InvestingInTappingBuysALevelThatRaisesTheLikesPerTap()
    {
        var player = Play(0);
        var tapping = TestGame.Get<TappingService>();
        var price = tapping.InvestPrice.Value;
        var perTap = tapping.CurrentLikesPerTap.Value;
        // With 0 coins the add button is not interactable.
        Assert.Equal("not interactable", Show("TapInvestManager.AddButton"));

        // Ten coins cover the first price, and a successful tap reports "clicked ...". The level
        // goes from 1 to 2, per tap doubles, the coins drop by the price, and the next price is
        // the old one × TapBoostPriceMultiplier: for example, 5 × 1.5 = 7.5.
        player.Coins.Value = 10;
        Assert.Equal("clicked TapInvestManager.AddButton", TestGame.Do("tap TapInvestManager.AddButton"));

        Assert.Equal(2, player.TapInvestmentLevel.Value);
        Assert.Equal((10 - price).ToDouble(), player.Coins.Value.ToDouble(), 6);
        Assert.Equal((perTap * 2).ToDouble(), tapping.CurrentLikesPerTap.Value.ToDouble(), 6);
        Assert.Equal("\"2\"", Show("TapInvestManager.CurrentLevelText"));
        Assert.Equal("\"" + BigString.ToString(tapping.InvestPrice.Value, 2) + "\"", Show("TapInvestManager.CurrentPriceText"));
        Assert.Equal(price * TestGame.Get<GameSettings>().TapBoostPriceMultiplier, tapping.InvestPrice.Value);
    }

    [Fact]
    public void AnAgentUnlocksOnlyOnceDiscoveredAndPaidFor()
    {
        var player = Play(5);
        var runner = TestGame.Get<GameService>().EconomyRunners[1];
        var cost = runner.Economy.unlockCost;

        // There are enough coins but the agent is still undiscovered, so the tap does nothing, the
        // coins stay, and the inactive node is shown.
        player.Coins.Value = cost;
        TestGame.Do("tap UnlockManager.gameObject");
        Assert.Equal(0, runner.myState.InvestmentLevel.Value);
        Assert.Equal(cost, player.Coins.Value);
        Assert.Equal("active", Show("UnlockManager.InActiveNode"));

        // The agent is discovered but one coin short, so the active node shows with its
        // cannot-afford marker and the tap leaves the agent inactive.
        player.Coins.Value = cost - 1;
        runner.AgentState.Value.Discovered.Value = true;
        Assert.Equal("active", Show("UnlockManager.ActiveNode"));
        Assert.Equal("active", Show("UnlockManager.CannotAfford"));
        TestGame.Do("tap UnlockManager.gameObject");
        Assert.False(runner.myState.Active.Value);

        // One coin over the cost: the agent activates at investment level 1, counts as a lifetime
        // unlock, leaves exactly 1 coin, and shows its invest panel.
        player.Coins.Value = cost + 1;
        TestGame.Do("tap UnlockManager.gameObject");

        Assert.True(runner.myState.Active.Value);
        Assert.Equal(1, runner.myState.InvestmentLevel.Value);
        Assert.Equal(1, player.LifetimeAgentsUnlocked.Value);
        Assert.Equal(BigDouble.One, player.Coins.Value);
        Assert.Equal("active", Show("InvestManager.gameObject"));
    }

    [Fact]
    public void LevellingUpAnAgentRaisesItsEarningsForItsPrice()
    {
        var player = Play(100);
        var runner = UnlockFirstAgent();
        var coins = player.Coins.Value;
        // The price and earnings are read before the purchase. The price text uses
        // BigString.ToString without a decimals argument.
        var price = runner.CurrentInvestPrice.Value;
        var earnings = runner.EarningsPerSecond.Value;
        Assert.Equal("\"" + BigString.ToString(price) + "\"", Show("InvestManager.CurrentPriceText"));

        TestGame.Do("tap InvestManager.AddButton");

        // Level 2 doubles the earnings, so earnings grow linearly with the level. The new price is
        // investInitialCost × investCostMultiplier raised to the new level: for example, 10 ×
        // 1.07² = 11.449.
        Assert.Equal(2, runner.myState.InvestmentLevel.Value);
        Assert.Equal((coins - price).ToDouble(), player.Coins.Value.ToDouble(), 6);
        Assert.Equal(earnings * 2, runner.EarningsPerSecond.Value);
        Assert.Equal(runner.Economy.investInitialCost * BigDouble.Pow(runner.Economy.investCostMultiplier, 2), runner.CurrentInvestPrice.Value);
        Assert.Equal("\"2\"", Show("InvestManager.CurrentLevelText"));
        Assert.Equal("\"" + BigString.ToString(runner.EarningsPerSecond.Value) + "/s\"", Show("InvestManager.EarningsPerSecondText"));
    }

    [Fact]
    public void ACoinUpgradeCostsItsPriceAndItsBoosterReachesTheAgentsEarnings()
    {
        var player = Play(100);
        var runner = UnlockFirstAgent();
        var upgrades = TestGame.Get<PlayerUpgrades>();
        // NextCoinItem is the first upgrade on the track, slot 1's profit booster. With the coins
        // left here, its button is not interactable.
        var item = upgrades.NextCoinItem.Value;
        var earnings = runner.EarningsPerSecond.Value;
        Assert.Equal(1, item.slot);
        Assert.Equal(BoosterType.profit, item.booster.Type);
        Assert.Equal("not interactable", Show("CoinUpgradeManager.BuyButton"));

        // With five coins over its price, the buy button and the upgrade notification light up,
        // and the purchase leaves exactly 5 coins.
        player.Coins.Value = item.price + 5;
        Assert.Equal("interactable", Show("CoinUpgradeManager.BuyButton"));
        Assert.Equal("active", Show("UpgradeViewManager.UpgradeNotification"));
        TestGame.Do("tap CoinUpgradeManager.BuyButton");

        Assert.Equal(1, player.CoinUpgrades.Value);
        Assert.Equal(new BigDouble(5), player.Coins.Value);
        // The booster multiplies the agent's earnings. With only one agent, the total equals them.
        // Afterwards the 5 coins left do not make the button interactable.
        Assert.Equal(earnings * item.booster.Multiplier, runner.EarningsPerSecond.Value);
        Assert.Equal(earnings * item.booster.Multiplier, TestGame.Get<GameService>().TotalEarningsPerSecond.Value);
        Assert.Equal("not interactable", Show("CoinUpgradeManager.BuyButton"));
    }

    [Fact]
    public void AnAgentUpgradeWaitsForItsAgentAndAFollowersUpgradeRaisesTheFollowersBonus()
    {
        var player = Play(0);
        var upgrades = TestGame.Get<PlayerUpgrades>();
        var settings = TestGame.Get<GameSettings>();

        // The first upgrade on the track is the first agent's: affordable, but not while that agent is locked.
        player.Coins.Value = upgrades.NextCoinItem.Value.price;
        // A locked agent's upgrade refuses the tap outright, even though it is affordable, and no
        // upgrade is counted.
        Assert.Equal("CoinUpgradeManager.BuyButton is not interactable", TestGame.Do("tap CoinUpgradeManager.BuyButton"));
        Assert.Equal(0, player.CoinUpgrades.Value);

        // Each follower adds its percentage to every profit; a bought followers booster multiplies that bonus.
        var tapping = TestGame.Get<TappingService>();
        var perTap = tapping.CurrentLikesPerTap.Value;
        player.Followers.Value = 100;
        // Each follower adds PrestigeProfitMultiplierBasePercentage percent, so 100 followers give
        // a bonus equal to that base as a fraction: for example, 0.5 % each makes 50 %, which is
        // per tap × 1.5. The comparison uses four decimals because the bonus is computed in float.
        var bonus = 100 * settings.PrestigeProfitMultiplierBasePercentage / 100f;
        Assert.Equal((perTap * (1 + bonus)).ToDouble(), tapping.CurrentLikesPerTap.Value.ToDouble(), 4);

        // Only the first 40 upgrades are searched. Setting CoinUpgrades to the booster's index + 1
        // counts every upgrade up to and including it as bought. Its multiplier then scales the
        // followers bonus: for example, 0.5 × 2 = 1, which is per tap × 2.
        var track = TestGame.Get<Economies>().CoinUpgrades.upgradeItems().Take(40).ToList();
        var followersUpgrade = track.First(i => i.booster.Type == BoosterType.followers);
        player.CoinUpgrades.Value = track.IndexOf(followersUpgrade) + 1; // bought up to and with it
        Assert.Equal((perTap * (1 + bonus * followersUpgrade.booster.Multiplier)).ToDouble(), tapping.CurrentLikesPerTap.Value.ToDouble(), 4);
    }

    [Fact]
    public void AgentCostsFromRemoteConfigBeyondDoubleRangeStillCompareAndPay()
    {
        // Remote config's agent_economies table, with costs past 1e308 (the largest double).
        var table = "Slot\tUnlockCost\tInvestInitialCost\tInvestCostMultiplier\tInitialProfit\tInitialTimeSeconds\n"
                    + "1\t1.5E+400\t2.0E+400\t1.07\t1\t1\n";
        // Slots 2 to SlotAmount get unlock costs of 1E+(400 + 50 × slot): 1E+500 for slot 2, then
        // 50 more orders of magnitude per slot, all above slot 1's 1.5E+400.
        for (int slot = 2; slot <= Economies.SlotAmount; slot++) table += slot + "\t1.0E+" + (400 + 50 * slot) + "\t1.0E+450\t1.15\t60\t3\n";
        var remote = Path.GetTempFileName();
        // The economy entry is itself a JSON string whose Config.agent_economies holds the
        // tab-separated table, so the table is serialized twice.
        File.WriteAllText(remote, JsonSerializer.Serialize(new { economy = "{\"Config\":{\"agent_economies\":" + JsonSerializer.Serialize(table) + "}}" }));
        string dir;
        // The variable is set only for the first boot, and the finally block clears it and deletes
        // the file even if that boot throws. The second boot reuses the directory Boot returned,
        // so the costs it sees must be the ones the first boot kept.
        Environment.SetEnvironmentVariable("REMOTE_CONFIG_FILE", remote);
        try
        {
            dir = TestGame.Boot();
            TestGame.Quit();
        }
        finally
        {
            Environment.SetEnvironmentVariable("REMOTE_CONFIG_FILE", null);
            File.Delete(remote);
        }

        TestGame.Boot(dir);
        TestGame.Do("tap HudManager.CloseMenus done"); // character creation closed, as a new player does
        TestGame.SkipTutorial();
        var player = TestGame.Player;
        var runner = TestGame.Get<GameService>().EconomyRunners[1];
        var cost = runner.Economy.unlockCost;
        // Parsed through BigDouble, the cost keeps its exponent beyond double.MaxValue and still
        // compares correctly: 1.5E+400 > 1.4E+400.
        Assert.Equal(BigDouble.Parse("1.5E+400"), cost);
        Assert.True(cost > BigDouble.Parse("1.4E+400") && cost > double.MaxValue);
        // AgentEconomies[1] is larger than slot 1's cost, which fits only a later slot, since each
        // of those costs at least 1E+500.
        Assert.True(TestGame.Get<Economies>().AgentEconomies[1].unlockCost > cost);

        runner.AgentState.Value.Discovered.Value = true;
        // 1.4E+400 falls short of 1.5E+400, so the unlock fails and the cannot-afford marker
        // shows. Then 4.0E+400 pays it and leaves 4.0 − 1.5 = 2.5E+400.
        player.Coins.Value = BigDouble.Parse("1.4E+400");
        TestGame.Do("tap UnlockManager.gameObject");
        Assert.False(runner.myState.Active.Value);
        Assert.Equal("active", Show("UnlockManager.CannotAfford"));

        player.Coins.Value = BigDouble.Parse("4.0E+400");
        TestGame.Do("tap UnlockManager.gameObject");
        Assert.True(runner.myState.Active.Value);
        Assert.Equal(BigDouble.Parse("2.5E+400"), player.Coins.Value);

        // The invest price climbs the curve past double's range; 2.5E+400 buys one level of 2.14E+400.
        Assert.Equal(1.07, (runner.CurrentInvestPrice.Value / BigDouble.Parse("2.0E+400")).ToDouble(), 6);
        Assert.Equal("interactable", Show("InvestManager.AddButton"));
        // After buying level 2, the coins left (2.5 − 2.14 = 0.36E+400) are below the next price
        // of 2.0E+400 × 1.07² ≈ 2.29E+400, so the button becomes non-interactable.
        TestGame.Do("tap InvestManager.AddButton");
        Assert.Equal(2, runner.myState.InvestmentLevel.Value);
        Assert.True(runner.CurrentInvestPrice.Value > BigDouble.Parse("2.14E+400"));
        Assert.Equal("not interactable", Show("InvestManager.AddButton"));
    }

    [Fact]
    public void TheCoStarsBoostOnTapsAndAgentsEndsWithTheirTimer()
    {
        var player = Play(100);
        UnlockFirstAgent();
        // The texts are recorded after a second of play with the agent, as the values without a
        // co-star.
        TestGame.Wait(1f);
        var perTap = Show("TapInvestManager.EarningsPerSecondText");
        var perSecond = Show("HudManager.PlayerLikesPerSecondText");
        // Choosing a co-star from its popup changes the likes-per-second text.
        TestGame.Do("tap HudManager.OpenMenu InfluencerSelectPopup");
        TestGame.Do("tap CoStarPopupManager.ChooseCoStar");
        Assert.NotEqual(perSecond, Show("HudManager.PlayerLikesPerSecondText"));

        // "away" lets 60 s more than the co-star's activation time pass. Two seconds later the
        // timer is 0, both texts match the recorded values, and the co-star node is empty.
        TestGame.Do("away " + (TestGame.Get<GameSettings>().CoStarActivationSeconds + 60));
        TestGame.Wait(2f);

        Assert.Equal(0f, player.CoStarTimer.Value);
        Assert.Equal(perTap, Show("TapInvestManager.EarningsPerSecondText"));
        Assert.Equal(perSecond, Show("HudManager.PlayerLikesPerSecondText"));
        Assert.Equal("null", Show("LocationAgentManager.costarNode"));
    }
}
