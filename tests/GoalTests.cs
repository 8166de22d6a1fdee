/*
 * Follows goals through the UI. Goal cards are read from the GoalMenuItem objects' private texts
 * and buttons, and claims and skips go through their buttons. Progress comes from granting
 * rewards, opening menus or setting a tracker to its target. Goal state lives in the player data
 * and survives a quit: ReturningPlayerWithGoalsClaimed writes the claim counters, clears the drawn
 * goals, quits, and boots again from the same directory so the next set is drawn at load. Banners
 * are collected through a small observer, and fixed settings reach the game during Boot through a
 * title-data file named by an environment variable.
 */
using System.Collections.Generic;
using System.Linq;
using Big;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Goals: the three active goals, claiming and skipping them, the mini rewards on the way and the mega
/// reward's gift box.</summary>
public class GoalTests
{
    /// <summary>
    /// Adapts a lambda to IObserver so that Subscribe can collect notification banners. Errors and
    /// completion are ignored.
    /// </summary>
    sealed class Collect : System.IObserver<NotificationBanner>
    {
        readonly System.Action<NotificationBanner> add;
        public Collect(System.Action<NotificationBanner> add) { this.add = add; }
        public void OnNext(NotificationBanner value) => add(value);
        public void OnError(System.Exception error) { }
        public void OnCompleted() { }
    }

    static PlayerData PlayerPastTheTutorial(string dir = null)
    {
        // The tutorial is skipped only for a fresh player at step 0, so a boot from a saved
        // directory keeps its own progress.
        TestGame.Boot(dir);
        if (TestGame.Player.TutorialStep.Value == 0)
        {
            TestGame.Do("tap HudManager.CloseMenus done");
            TestGame.SkipTutorial();
        }
        return TestGame.Player;
    }

    /// <summary>The goal cards on screen, by slot, with what they show.</summary>
    static Dictionary<string, string> Cards() =>
        UnityEngine.Object.FindObjectsOfType<GoalMenuItem>().ToDictionary(c => c.name, c => TestGame.Field<Text>(c, "DescText").text);

    /// <summary>Claims every completed goal card on screen, one tap each, as the user does.</summary>
    static int ClaimAll()
    {
        int claimed = 0;
        // The cards are copied to a list first because a claim can replace them. Cards whose
        // button is hidden or not interactable hold unfinished goals and are passed over.
        foreach (var card in UnityEngine.Object.FindObjectsOfType<GoalMenuItem>().ToList())
        {
            var button = TestGame.Field<Button>(card, "CompleteGoalButton");
            if (!button.gameObject.activeInHierarchy || !button.interactable) continue;
            button.onClick.Invoke();
            // Each claim is followed by a short wait before the next. The final second lets
            // rewards and new cards arrive before the count is returned.
            TestGame.Wait(0.1f);
            claimed++;
        }
        TestGame.Wait(1f);
        return claimed;
    }

    /// <summary>The active goals' trackers reach their targets.</summary>
    static void CompleteActiveGoals(PlayerGoals goals)
    {
        // Only active goals are set to their targets, and the half-second wait lets them be marked
        // complete.
        foreach (var g in goals.CurrentActiveGoals.Where(g => g.State.Active.Value).ToList()) g.State.CurrentAmount.Value = g.State.TargetAmount;
        TestGame.Wait(0.5f);
    }

    [Fact]
    public void ClaimingGoalsPaysMiniRewardsAndTheNinthClaimOpensTheGiftBox()
    {
        var p = PlayerPastTheTutorial();
        var goals = TestGame.Get<PlayerGoals>();
        var rewards = TestGame.Get<RewardService>();
        var banners = new List<string>();
        // Every banner text is recorded, so completions and rewards can be counted.
        TestGame.Get<UIState>().Notifications.Subscribe(new Collect(b => banners.Add(b.NotificationText)));

        TestGame.Do("tap HudManager.OpenMenu Goals");
        // This is the first set after the tutorial, with the mega-reward bar at 0 of 9. The HUD
        // banner names the slot-1 goal.
        Assert.Equal(new Dictionary<string, string> { ["Slot_1"] = "Get 100 likes", ["Slot_2"] = "Open the wardrobe", ["Slot_3"] = "Earn 5 coins" }, Cards());
        Assert.Equal("0/9", TestGame.Shown("GoalUIManager.MegaRewardProgressText"));
        Assert.Equal("Get 100 likes", TestGame.Shown("GoalBannerItem.BannerText"));

        // Opening the wardrobe completes slot 2 and 5 coins complete slot 3, but 60 likes leave
        // slot 1 at 60 of 100. That gives two completion banners, and the HUD banner still names
        // slot 1.
        TestGame.Do("tap HudManager.OpenMenu Wardrobe");
        rewards.GiveReward(new Reward { Type = RewardType.addToLikes, Amount = 60 }, IncomeType.Tap);
        rewards.GiveReward(new Reward { Type = RewardType.addToCoins, Amount = 5 }, IncomeType.StageCompleted);
        TestGame.Wait(0.5f);
        Assert.Equal(2, banners.Count(b => b == "Goal complete!"));
        Assert.Equal("Get 100 likes", TestGame.Shown("GoalBannerItem.BannerText"));
        TestGame.Do("tap HudManager.OpenMenu Goals");
        // The claimed count includes earlier goals: two claims bring it to 5, so three were
        // claimed before.
        Assert.Equal(2, ClaimAll());
        Assert.Equal(5, p.PlayerGoalsClaimed.Value);
        // Forty more likes make 60 + 40 = 100, which completes slot 1. The coins are read before
        // that claim so the mini reward can be measured.
        rewards.GiveReward(new Reward { Type = RewardType.addToLikes, Amount = 40 }, IncomeType.Agents);
        TestGame.Wait(0.5f);
        var coins = p.Coins.Value;
        Assert.Equal(1, ClaimAll());

        // Three claims: the first mini reward, coins (at least GoalMinCoins), and the next three goals
        Assert.Equal(3, p.PlayerGoalsMegaRewardStep.Value);
        Assert.Equal("3/9", TestGame.Shown("GoalUIManager.MegaRewardProgressText"));
        // The third claim of the round pays the first mini reward of 1000 coins, announces it with
        // a banner, and draws the next three goals.
        Assert.Equal(coins + 1000, p.Coins.Value);
        Assert.Contains("Reward: 1000 Coins", banners);
        Assert.Equal(new Dictionary<string, string> { ["Slot_1"] = "Visit the cat", ["Slot_2"] = "Beat 1 boss", ["Slot_3"] = "Level up Luna 5 times" }, Cards());

        // Trackers are set directly for goals that would take longer to play. Claims 4 to 6 reach
        // step 6.
        CompleteActiveGoals(goals);
        Assert.Equal(3, ClaimAll());
        Assert.Equal(6, p.PlayerGoalsMegaRewardStep.Value);
        Assert.Equal(2, p.Gems.Value); // the second mini reward
        CompleteActiveGoals(goals);
        Assert.Equal(3, ClaimAll());
        Assert.Equal("9/9", TestGame.Shown("GoalUIManager.MegaRewardProgressText"));
        // At 9 of 9 the bar turns green, and no goals are drawn until the mega reward is taken.
        Assert.Equal("active", TestGame.Shown("GoalUIManager.MegaRewardGreenBg"));
        Assert.Empty(Cards()); // no new goals until the mega reward is taken

        // Items and coins are read before the mega reward so it can be measured. With r from 1 to
        // 3, coins of 2000 become 12000, 22000 or 32000; gems go from 2 to 22; and exactly one new
        // clothing item is owned.
        var owned = p.OwnedItems.ToList();
        coins = p.Coins.Value;
        TestGame.Do("tap GoalUIManager.MegaRewardButton");
        Assert.Equal(Menu.GoalsGiftBoxPopup, TestGame.Get<UIState>().MenuOpen.Value);
        // max(GoalMinCoins, coins × 1..3 × MegaGoalCoinMultiplierAmount) more coins
        Assert.Contains(p.Coins.Value, new[] { 1, 2, 3 }.Select(r => coins + coins * r * 5));
        Assert.Equal(22, p.Gems.Value);
        var cloth = Assert.Single(p.OwnedItems.Except(owned));
        // The gift box shows its rewards one tap at a time, then the continue button
        var node = TestGame.Field<Transform>(TestGame.Find<GoalsGiftboxManager>(), "RewardContentNode");
        // One reward shows at first, and two taps add the others to make 3. The continue button
        // only becomes interactable after a 1.5 s wait. Continuing closes the popup and clears the
        // node.
        Assert.Equal(1, node.childCount);
        Assert.Equal("inactive", TestGame.Shown("GoalsGiftboxManager.ContinueButton"));
        TestGame.Do("tap GoalsGiftboxManager.GiftBoxButton");
        TestGame.Do("tap GoalsGiftboxManager.GiftBoxButton");
        Assert.Equal(3, node.childCount);
        TestGame.Wait(1.5f);
        Assert.Equal("interactable", TestGame.Shown("GoalsGiftboxManager.ContinueButton"));
        TestGame.Do("tap GoalsGiftboxManager.ContinueButton");
        Assert.Equal(Menu.None, TestGame.Get<UIState>().MenuOpen.Value);
        Assert.Equal(0, node.childCount);

        // Taking the mega reward counts it, resets the bar to 0 of 9, and draws the next set.
        Assert.Equal(1, p.PlayerGoalsRewardsClaimed.Value);
        Assert.Equal("0/9", TestGame.Shown("GoalUIManager.MegaRewardProgressText"));
        Assert.Equal(new Dictionary<string, string> { ["Slot_1"] = "Hire 1 agent", ["Slot_2"] = "Win 1 boss fight", ["Slot_3"] = "Get 1 new clothing item" }, Cards());
    }

    /// <summary>Boots a player with these title-data settings (the server's "Settings" JSON), as a tuned
    /// game reads them at login.</summary>
    static string BootWithSettings(string settings, string dir = null)
    {
        var file = System.IO.Path.GetTempFileName();
        // The settings JSON is stored as a string value under "Settings", so it ends up serialized
        // inside the outer object.
        System.IO.File.WriteAllText(file, new System.Text.Json.Nodes.JsonObject { ["Settings"] = settings }.ToJsonString());
        // The variable and the file exist only during Boot, and they are removed even if it
        // throws. The returned directory lets a later boot reuse the save.
        System.Environment.SetEnvironmentVariable("PLAYFAB_TITLE_DATA_FILE", file);
        try { return TestGame.Boot(dir); }
        finally
        {
            System.Environment.SetEnvironmentVariable("PLAYFAB_TITLE_DATA_FILE", null);
            System.IO.File.Delete(file);
        }
    }

    /// <summary>A returning player whose goals stand at the given claims, with no goal drawn yet (as the
    /// game leaves them when it moves on to the next set).</summary>
    static PlayerData ReturningPlayerWithGoalsClaimed(int claimed, int megaRewardsClaimed, string settings = "{}")
    {
        var dir = BootWithSettings(settings);
        TestGame.Do("tap HudManager.CloseMenus done");
        TestGame.SkipTutorial();
        var p = TestGame.Player;
        // Completed and claimed are set to the same count, so no finished goal waits unclaimed.
        // Clearing the states leaves no goal drawn.
        p.PlayerGoalsCompleted.Value = claimed;
        p.PlayerGoalsClaimed.Value = claimed;
        p.PlayerGoalsRewardsClaimed.Value = megaRewardsClaimed;
        p.PlayerGoalStates.Clear();
        // The wait runs two seconds of frames before quitting. The second boot, with the same
        // settings, draws the goals that follow these counts: after n claims, goals n + 1 to n +
        // 3.
        TestGame.Wait(2f);
        TestGame.Quit();
        BootWithSettings(settings, dir);
        return TestGame.Player;
    }

    [Fact]
    public void TheLastTutorialGoalsFollowAPrestigeAGymVisitAndANewTierThenRandomGoalsTakeOver()
    {
        // Fifteen claims leave the last three tutorial goals, ids 16 to 18, whose skip button is
        // hidden.
        var p = ReturningPlayerWithGoalsClaimed(15, 1);
        var goals = TestGame.Get<PlayerGoals>();
        TestGame.Do("tap HudManager.OpenMenu Goals");
        Assert.Equal(new Dictionary<string, string> { ["Slot_1"] = "Do a big show", ["Slot_2"] = "Stream from a gym", ["Slot_3"] = "Reach a new fame tier" }, Cards());
        Assert.Equal("inactive", TestGame.Shown("GoalMenuItem.SkipGoalButton"));
        TestGame.Do("tap HudManager.CloseParentMenu done");

        // Prestige runs with six bosses and 1e8 prestige likes. The map then goes live at location
        // 3, a gym. After these steps all three goals must be complete.
        for (int i = 0; i < 6; i++) p.PrestigeBosses.Add(new Avatar());
        p.PrestigeLikes.Value = 1e8;
        TestGame.Get<FametubeService>().Prestige(new List<string>(), 0);
        TestGame.Do("tap HudManager.OpenMenu Map");
        TestGame.Do("tap HudManager.OpenMenu PrestigeGoLive");
        TestGame.Do("tap MapManager.Locations.3"); // Gym_1
        TestGame.Do("tap MapManager.GoToLocationButton");
        TestGame.Wait(0.5f);
        Assert.All(goals.CurrentActiveGoals, g => Assert.True(g.Completed.Value, g.Data.DescLocKey));

        var coins = p.Coins.Value;
        // A fixed seed makes the random draws that follow the same on every run.
        PlayerGoals.rnd = new System.Random(1); // the same draws each run
        // These three claims bring the total to 15 + 3 = 18. The round's third claim pays a mini
        // reward of 1000 coins.
        Assert.Equal(3, ClaimAll());
        Assert.Equal(coins + 1000, p.Coins.Value); // a mini reward
        Assert.Equal(18, p.PlayerGoalsClaimed.Value);
        // The tutorial goals are done: eight random goals (ids above 18) wait in their slots, three of them active
        Assert.Equal(8, p.PlayerGoalStates.Count);
        Assert.All(p.PlayerGoalStates.Values, s => Assert.True(s.id > 18));
        // ...each a different goal, and no two of one kind (a currency, an upgrade or a click target counting as its own kind)
        var kinds = goals.CurrentActiveGoals.Select(g => g.Data.Goal is CurrencyGoal c ? "currency " + c.Currency : g.Data.Goal is UpgradeGoal u ? "upgrade " + u.UpgradeCurrency : g.Data.Goal is ObjectClickGoal o ? "click " + o.ClickTarget : g.Data.Goal.Type.ToString()).ToList();
        // Distinct keeps the original order, so it equals the list only if no kind repeats.
        Assert.Equal(kinds.Distinct(), kinds);
        // Three of the eight goals are active and shown, and random goals can be skipped.
        Assert.Equal(3, goals.CurrentActiveGoals.Count(g => g.State.Active.Value));
        TestGame.Wait(0.5f);
        Assert.Equal(3, Cards().Count);
        Assert.Equal("interactable", TestGame.Shown("GoalMenuItem.SkipGoalButton"));
    }

    [Fact]
    public void AnInvestGoalForAnAgentNoSlotHoldsFollowsLunaInstead()
    {
        // After six claims, slot 3 holds goal 9: 6 + 3.
        var p = ReturningPlayerWithGoalsClaimed(6, 0);
        Assert.Equal(9, p.PlayerGoalStates[3].id); // "Level up <agent> 5 times"
        // The data directory is read from GAME_DATA_DIR before quitting. The store file holds one
        // account whose Base user data is itself a JSON string, so it is parsed, edited, and
        // serialized back into its field.
        var dir = System.Environment.GetEnvironmentVariable("GAME_DATA_DIR");
        TestGame.Quit();
        // A save from an older version: slot 2 holds "Mom" (Luna now), and the goal names Emily, whom no slot holds
        var file = System.IO.Path.Combine(dir, PlayFab.PlayFabServer.StoreFileName);
        var store = System.Text.Json.Nodes.JsonNode.Parse(System.IO.File.ReadAllText(file));
        var data = store["Accounts"].AsObject().Single().Value["UserData"]["Base"];
        var save = System.Text.Json.Nodes.JsonNode.Parse(data["Value"].GetValue<string>());
        // Slot 2 gets an older agent name, and the goal gets an agent that no slot holds. On the
        // next boot the card names slot 2's current agent instead.
        save["SlotStates"].AsArray().Single(s => (int)s["Slot"] == 2)["Agent"] = "Mom";
        save["PlayerGoalStates"]["3"]["AgentName"] = "Emily";
        data["Value"] = save.ToJsonString();
        System.IO.File.WriteAllText(file, store.ToJsonString());

        TestGame.Boot(dir);
        TestGame.Do("tap HudManager.OpenMenu Goals");
        Assert.Equal("Level up Luna 5 times", Cards()["Slot_3"]);
        // The goal counts level-ups only: the unlock is not counted, and two invests bring it to
        // 2.
        var goal = TestGame.Get<PlayerGoals>().CurrentActiveGoals.Single(g => g.State.Slot == 3);
        TestGame.Player.Coins.Value = 1e6;
        TestGame.Do("tap HudManager.CloseParentMenu done");
        TestGame.Get<GameService>().EconomyRunners[1].AgentState.Value.Discovered.Value = true; // as her story does
        TestGame.Do("tap UnlockManager.gameObject");
        TestGame.Do("tap InvestManager.AddButton");
        TestGame.Do("tap InvestManager.AddButton");
        Assert.Equal(2, goal.State.CurrentAmount.Value.ToInt());
    }

    [Fact]
    public void ARandomGoalSkippedOrClaimedRestsForItsCooldownWhileAnotherTakesItsPlace()
    {
        // Eighteen claims and two mega rewards put the player past the tutorial goals.
        // GoalCooldown is set to 600 s through the title settings.
        var p = ReturningPlayerWithGoalsClaimed(18, 2, "{\"GoalCooldown\":600}");
        var goals = TestGame.Get<PlayerGoals>();
        var cooldown = TestGame.Get<GameSettings>().GoalCooldown;
        TestGame.Do("tap HudManager.OpenMenu Goals");
        TestGame.Wait(0.5f);
        Assert.Equal(3, Cards().Count);

        // The skipped card's slot number is parsed from its name, Slot_N.
        var skipped = UnityEngine.Object.FindObjectsOfType<GoalMenuItem>().First();
        var skippedState = p.PlayerGoalStates[int.Parse(skipped.name.Substring("Slot_".Length))];
        TestGame.Do("tap GoalMenuItem.SkipGoalButton");
        TestGame.Wait(1f);
        Assert.True(skippedState.Skipped);
        Assert.False(skippedState.Active.Value);
        // The skipped goal's cooldown starts at the full setting and has run down by at most about
        // 2 s during the waits. Another goal takes its place, so three stay active and the skipped
        // card is gone.
        Assert.InRange(skippedState.CooldownTimer.Value, cooldown - 2, cooldown);
        Assert.Equal(3, goals.CurrentActiveAmount.Value);
        Assert.Equal(3, Cards().Count);
        Assert.DoesNotContain(skipped.name, Cards().Keys);

        var claimed = goals.CurrentActiveGoals.First(g => g.State.Active.Value);
        claimed.State.CurrentAmount.Value = claimed.State.TargetAmount;
        TestGame.Wait(0.5f);
        Assert.Equal(1, ClaimAll());
        Assert.True(claimed.State.Claimed);
        // A claimed goal rests for its cooldown the same way, and claims go from 18 to 19.
        Assert.InRange(claimed.State.CooldownTimer.Value, cooldown - 2, cooldown);
        Assert.Equal(19, p.PlayerGoalsClaimed.Value);
        Assert.Equal(3, goals.CurrentActiveAmount.Value);
        Assert.Equal(3, Cards().Count);

        // After the cooldown, both slots hold new goals
        TestGame.Do("away " + (cooldown + 1));
        TestGame.Wait(2f);
        // After the cooldown plus a second, both slots hold new state objects that are neither
        // skipped nor claimed. Eight goals stay in rotation, three of them active.
        var skippedSlot = p.PlayerGoalStates[skippedState.Slot];
        var claimedSlot = p.PlayerGoalStates[claimed.State.Slot];
        Assert.NotSame(skippedState, skippedSlot);
        Assert.NotSame(claimed.State, claimedSlot);
        Assert.False(skippedSlot.Skipped || skippedSlot.Claimed || claimedSlot.Skipped || claimedSlot.Claimed);
        Assert.Equal(3, goals.CurrentActiveAmount.Value);
        Assert.Equal(8, goals.CurrentActiveGoals.Count);
    }
}
