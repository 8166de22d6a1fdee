/*
 * Drives the booted game the way a player would and checks three things after each step: the
 * player's reactive values, the services fetched with TestGame.Get, and the text that "show"
 * reports. A step is a tap or a wait sent to the game. Each test boots afresh. Most tests pass the
 * tutorial through Play first, because taps pay nothing before it. Time only moves through
 * TestGame.Wait or a change to Unity's global time scale, so every assertion that depends on a
 * timer follows a wait long enough for it.
 */
using System.Linq;
using Big;
using TimelineProgression;
using UnityEngine.UI;
using Xunit;

/// <summary>The core loop: taps and agents earn likes, a full stage pays coins and moves the timeline on,
/// skills multiply the earnings for a while.</summary>
public class CoreLoopTests
{
    /// <summary>A player past the tutorial, on level 1.</summary>
    static PlayerData Play()
    {
        TestGame.Boot();
        TestGame.Do("tap HudManager.CloseMenus done"); // character creation closed, as a new player does
        TestGame.SkipTutorial();
        return TestGame.Player;
    }

    /// <summary>
    /// Returns the game's whole report in the form "Member = value", which the assertions below
    /// compare in full.
    /// </summary>
    static string Show(string member) => TestGame.Do("show " + member);

    [Fact]
    public void ATapEarnsItsLikesButNeverMoreThanTheStageStillNeeds()
    {
        var player = Play();
        var perTap = TestGame.Get<TappingService>().CurrentLikesPerTap.Value;
        var need = TestGame.Get<LevelRunner>().CurrentData.Value.LikesToCompleteStage;

        // One tap credits the same amount to the stage buffer, the prestige total and the lifetime
        // total, so all three equal perTap when they start from zero.
        TestGame.Do("tap TappingProfitManager.gameObject");

        Assert.True(perTap > 0);
        Assert.Equal(perTap, player.BufferedLikes.Value);
        Assert.Equal(perTap, player.PrestigeLikes.Value);
        Assert.Equal(perTap, player.LifetimeLikes.Value);

        // With 0.01 left to fill the stage, the next tap is capped at that remainder, so lifetime
        // likes rise by 0.01 whatever perTap is. The lifetime difference is compared rather than
        // the buffer, because the buffer can be emptied when the stage completes.
        player.BufferedLikes.Value = need - 0.01;
        var before = player.LifetimeLikes.Value;
        TestGame.Do("tap TappingProfitManager.gameObject");

        Assert.Equal(0.01, (player.LifetimeLikes.Value - before).ToDouble(), 6);
    }

    [Fact]
    public void TapsEarnNothingBeforeTheTutorialLetsThem()
    {
        // Boots without Play, so the tutorial step stays below the one that allows stage
        // completion and the tap earns nothing.
        TestGame.Boot();

        TestGame.Do("tap TappingProfitManager.gameObject");

        Assert.True(TestGame.Player.TutorialStep.Value < TutorialService.ALLOWSTAGECOMPLETESTEP);
        Assert.Equal(BigDouble.ZERO, TestGame.Player.LifetimeLikes.Value);
    }

    [Fact]
    public void AnUnlockedAgentEarnsLikesEverySecond()
    {
        var player = Play();
        var runner = TestGame.Get<GameService>().EconomyRunners[1];
        // The agent must be discovered before its panel will unlock it, and exactly its unlock
        // cost is enough. The short wait runs a frame with the new coins before the tap.
        runner.AgentState.Value.Discovered.Value = true;
        player.Coins.Value = runner.Economy.unlockCost;
        TestGame.Wait(0.1f);
        TestGame.Do("tap UnlockManager.gameObject");

        // Read before waiting, so the rate already includes the unlocked agent. A level-1 agent
        // earns initialProfit per initialTime seconds: for example, 1 like per 1 s is 1/s, which
        // gives about 2 buffered likes after the two-second wait, checked to one decimal.
        var perSecond = TestGame.Get<GameService>().TotalEarningsPerSecond.Value;
        TestGame.Wait(2f);

        Assert.Equal(runner.Economy.initialProfit / runner.Economy.initialTime, perSecond);
        Assert.Equal(2 * perSecond.ToDouble(), player.BufferedLikes.Value.ToDouble(), 1);
        Assert.Equal("HudManager.PlayerLikesPerSecondText = \"" + BigString.ToString(perSecond, 2) + "/s\"",
            Show("HudManager.PlayerLikesPerSecondText"));
    }

    [Fact]
    public void AFullStagePaysItsLikesAsCoinsAndMovesToTheNextLevel()
    {
        var player = Play();
        var settings = TestGame.Get<GameSettings>();
        var need = TestGame.Get<LevelRunner>().CurrentData.Value.LikesToCompleteStage;

        // One tap fills the stage with its 0.01 remainder, and the wait lets the completion pay
        // out. Coins become need × CoinsPerLike (for example, 100 likes × 0.05 = 5 coins), the
        // level becomes 2, and the buffer and progress bar return to zero.
        player.BufferedLikes.Value = need - 0.01;
        TestGame.Do("tap TappingProfitManager.gameObject");
        TestGame.Wait(2.5f);

        Assert.Equal((need * settings.CoinsPerLike).ToDouble(), player.Coins.Value.ToDouble(), 6);
        Assert.Equal(2, player.Level.LevelNumber.Value);
        Assert.Equal(BigDouble.ZERO, player.BufferedLikes.Value);
        Assert.Equal("LevelManager.LevelProgressBar = 0", Show("LevelManager.LevelProgressBar"));
        // The expected wallet text is the coins passed through Floor(3) and then ToInt.
        Assert.Equal("HudManager.PlayerWalletCoinText = \"" + player.Coins.Value.Floor(3).ToInt() + "\"",
            Show("HudManager.PlayerWalletCoinText"));
    }

    [Fact]
    public void AStageWaitsWhileItIsBlockedAndALevelHoldsItsStages()
    {
        var player = Play();
        var levels = TestGame.Get<LevelRunner>();
        // A new GameObject starts active, so listing it as a blocker holds the stage even though
        // its likes are full: there is no level change and no coins are paid.
        var blocker = new UnityEngine.GameObject("StoryOnScreen");
        levels.StageProgressBlockingGameObjects = new[] { blocker };

        player.BufferedLikes.Value = levels.CurrentData.Value.LikesToCompleteStage;
        TestGame.Wait(0.5f);
        Assert.Equal(1, player.Level.LevelNumber.Value);
        Assert.Equal(BigDouble.ZERO, player.Coins.Value);

        // StagesInNormalLevels is set before the wait, so the unblocked completion only moves to
        // stage 2 of level 1 and pays coins. The second full stage then closes the level and
        // starts level 2 at stage 1.
        blocker.SetActive(false);
        TestGame.Get<GameSettings>().StagesInNormalLevels = 2;
        TestGame.Wait(0.1f);
        Assert.Equal(1, player.Level.LevelNumber.Value);
        Assert.Equal(2, player.Level.StageNumber.Value);
        Assert.True(player.Coins.Value > 0);

        player.BufferedLikes.Value = levels.CurrentData.Value.LikesToCompleteStage;
        TestGame.Wait(0.1f);
        Assert.Equal(2, player.Level.LevelNumber.Value);
        Assert.Equal(1, player.Level.StageNumber.Value);
    }

    [Fact]
    public void TheTimelineShowsNineteenLevelsClosedByTheirBossLevel()
    {
        var player = Play();
        var levels = TestGame.Get<LevelRunner>();

        // LevelNumberText is private, so it is read by reflection. The timeline's items must show
        // Level 1 to 19 in the order FindObjectsOfType returns them, alongside a single boss item.
        // The level data makes levels 20 and 40 bosses.
        var levelText = typeof(LevelItem).GetField("LevelNumberText", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var shown = UnityEngine.Object.FindObjectsOfType<LevelItem>().Select(item => ((Text)levelText.GetValue(item)).text).ToList();
        Assert.Equal(Enumerable.Range(1, 19).Select(l => "Level " + l), shown);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<BossLevelItem>());
        Assert.All(Enumerable.Range(1, 19), l => Assert.Equal(LevelType.normal, levels.LevelDatas.Data(l).Type));
        Assert.Equal(LevelType.boss, levels.LevelDatas.Data(20).Type);
        Assert.Equal(LevelType.boss, levels.LevelDatas.Data(40).Type);

        // The last normal level of the block, once filled, opens the boss level.
        player.Level.LevelNumber.Value = 19;
        // CurrentData is read after the level is set to 19, so these likes fill level 19's stage.
        // Completing it opens the boss-init menu and UI state instead of starting a normal stage.
        player.BufferedLikes.Value = levels.CurrentData.Value.LikesToCompleteStage;
        TestGame.Wait(0.1f);

        Assert.Equal(20, player.Level.LevelNumber.Value);
        Assert.Equal(Menu.BossInit, TestGame.Get<UIState>().MenuOpen.Value);
        Assert.Equal(UILevelState.BOSS_LEVEL_INIT, TestGame.Get<UIState>().LevelState.Value);
    }

    [Fact]
    public void ASkillMultipliesLikesWhileItRunsAndUsesACharge()
    {
        var player = Play();
        var settings = TestGame.Get<GameSettings>();
        var tapping = TestGame.Get<TappingService>();
        var perTap = tapping.CurrentLikesPerTap.Value;
        var charges = player.SkillStates[SkillSlot.SKILL_SLOT_ONE].ChargedRounds;

        // Below the first skill's unlock level, the button refuses the tap, the timer stays at 0
        // and all 3 charges remain.
        Assert.Equal("SkillManager.skillBoost1.triggerButton is not interactable", TestGame.Do("tap SkillManager.skillBoost1.triggerButton"));
        Assert.Equal(0f, player.SkillStates[SkillSlot.SKILL_SLOT_ONE].ActiveTimer.Value);
        Assert.Equal(3, charges.Value);

        // At the unlock level, the first tap starts the skill and spends one charge. The second
        // tap comes while the skill runs and is refused, which leaves 2 charges and a
        // non-interactable button.
        player.Level.LevelNumber.Value = settings.SkillUnlockLevels[0];
        TestGame.Do("tap SkillManager.skillBoost1.triggerButton");
        TestGame.Do("tap SkillManager.skillBoost1.triggerButton"); // no second charge while it runs

        Assert.Equal(2, charges.Value);
        Assert.Equal("SkillManager.skillBoost1.chargeAmount = \"2\"", Show("SkillManager.skillBoost1.chargeAmount"));
        Assert.Equal("SkillManager.skillBoost1.triggerButton = not interactable", Show("SkillManager.skillBoost1.triggerButton"));
        Assert.True(TestGame.Get<SkillRunner>().SkillActive(SkillSlot.SKILL_SLOT_ONE).Value);
        // While the skill is active, per tap is multiplied by both the slot's LPS multiplier and
        // its tap multiplier: for example, 1 like × 2 × 3 = 6.
        Assert.Equal((perTap * settings.SkillLPSMultipliers[0] * settings.SkillTapMultipliers[0]).ToDouble(),
            tapping.CurrentLikesPerTap.Value.ToDouble(), 6);

        // Half a second past the skill's duration, it has ended and per tap is back to its value
        // from before the skill.
        TestGame.Wait(settings.SkillDurations[0] + 0.5f);

        Assert.False(TestGame.Get<SkillRunner>().SkillActive(SkillSlot.SKILL_SLOT_ONE).Value);
        Assert.Equal(perTap, tapping.CurrentLikesPerTap.Value);
    }

    [Fact]
    public void ALowFrameRateHidesTheOptionalObjectsAndANormalOneShowsThemAgain()
    {
        Play();
        Assert.Equal("PerformanceManager.optionalObjects.1 = active", Show("PerformanceManager.optionalObjects.1"));

        UnityEngine.Time.timeScale = 4f; // each frame measures 4/60 s: 15 fps, as on a slow device
        // Six seconds at 15 fps are enough to hide both optional objects.
        TestGame.Wait(6f);
        Assert.Equal("PerformanceManager.optionalObjects.0 = inactive", Show("PerformanceManager.optionalObjects.0"));
        Assert.Equal("PerformanceManager.optionalObjects.1 = inactive", Show("PerformanceManager.optionalObjects.1"));

        // The time scale is global, so it is set back to 1. Then 21 s at the normal frame rate
        // bring the objects back.
        UnityEngine.Time.timeScale = 1f;
        TestGame.Wait(21f);
        Assert.Equal("PerformanceManager.optionalObjects.1 = active", Show("PerformanceManager.optionalObjects.1"));
    }

    [Fact]
    public void ALowFrameRateThatVariesStillHidesTheOptionalObjects()
    {
        Play();
        for (int i = 0; i < 14; i++) // 15 then 13.3 fps, so each mean of 16 frames differs a little from the last
        {
            // Alternates 4× and 4.5× every half second, for 7 s in all. At 4.5×, a frame measures
            // 4.5/60 = 0.075 s, which is about 13.3 fps.
            UnityEngine.Time.timeScale = i % 2 == 0 ? 4f : 4.5f;
            TestGame.Wait(0.5f);
        }
        // The global time scale is restored before the assertion, so a failing check does not
        // leave a slow clock for later tests.
        UnityEngine.Time.timeScale = 1f;
        Assert.Equal("PerformanceManager.optionalObjects.1 = inactive", Show("PerformanceManager.optionalObjects.1"));
    }
}
