/*
 * Checks the boss level that closes each block of twenty levels through the real UI and clock. The
 * shared setup puts a player on level 19 with just enough buffered likes to finish it, then waits
 * for the move to level 20 and the boss introduction. From there the tests either finish the boss
 * with one tap, let its timer run out, or leave the app mid-fight; another test saves a player
 * standing on level 20 and checks what the timeline shows after a restart.
 */
using Big;
using Xunit;

/// <summary>The boss level that closes each block of twenty levels: entered from the timeline, fought
/// against the clock, won (on to the next block) or lost (back to the level before it).</summary>
public class BossTests
{
    /// <summary>A player past the tutorial, in the boss fight of level 20 once its introduction is over.</summary>
    static PlayerData InTheBossFight()
    {
        TestGame.Boot();
        TestGame.Do("tap HudManager.CloseMenus done"); // character creation closed, as a new player does
        TestGame.SkipTutorial();
        var player = TestGame.Player;
        player.Level.LevelNumber.Value = 19;
        // Filling level 19's likes ends it, and the 4.5 second wait lets the game move to the boss
        // and play its introduction.
        player.BufferedLikes.Value = TestGame.Get<LevelRunner>().CurrentData.Value.LikesToCompleteStage;
        TestGame.Wait(4.5f);
        return player;
    }

    static Menu MenuOpen => TestGame.Get<UIState>().MenuOpen.Value;

    [Fact]
    public void ABossWonPaysTenLevelsOfCoinsAndOpensTheNextBlock()
    {
        var player = InTheBossFight();
        var levels = TestGame.Get<LevelRunner>();
        var settings = TestGame.Get<GameSettings>();
        Assert.Equal(Menu.BossActive, MenuOpen);
        Assert.True(TestGame.Get<BossRunner>().BossLevelActive.Value);
        var need = levels.CurrentData.Value.LikesToCompleteStage;
        Assert.Equal(levels.LevelDatas.LikesForLevel(20) * settings.BossLevelLikeReqMultiplier, need);
        var coins = player.Coins.Value;

        // Falling short by only 0.01 means the next single tap completes the boss.
        player.BufferedLikes.Value = need - 0.01;
        TestGame.Do("tap TappingProfitManager.gameObject");

        Assert.Equal(Menu.BossComplete, MenuOpen);
        Assert.Equal(1, player.LifeTimeBossesBeat.Value);
        Assert.Single(player.PrestigeBosses);
        Assert.Equal(21, player.Level.LevelNumber.Value);
        Assert.False(player.Level.BossLevelAvailable.Value);
        // The payout is compared as doubles to four decimal places.
        Assert.Equal((levels.LevelDatas.LikesForLevel(20) * settings.CoinsPerLike * settings.BossLevelCoinRewardMultiplier).ToDouble(),
            (player.Coins.Value - coins).ToDouble(), 4);

        TestGame.Wait(6f);
        Assert.Equal(Menu.None, MenuOpen);
        Assert.Equal("LevelManager.TimeLineNode = active", TestGame.Do("show LevelManager.TimeLineNode"));
        Assert.Equal("\"Level 21\"", TestGame.Do("show LevelItem.LevelNumberText").Split(" = ")[1]);
    }

    [Fact]
    public void ABossLostGoesBackToTheLevelBeforeItUntilTheTimelineEntersItAgain()
    {
        var player = InTheBossFight();
        var levels = TestGame.Get<LevelRunner>();
        var settings = TestGame.Get<GameSettings>();

        TestGame.Wait(settings.BossLevelDurationSeconds);
        Assert.Equal(Menu.BossLevelFail, MenuOpen);
        // On the fail screen, a tap empties the buffered likes to zero.
        TestGame.Do("tap TappingProfitManager.gameObject");
        Assert.Equal(BigDouble.ZERO, player.BufferedLikes.Value);

        TestGame.Wait(6f);
        Assert.Equal(Menu.None, MenuOpen);
        Assert.Equal(19, player.Level.LevelNumber.Value);
        Assert.True(player.Level.BossLevelAvailable.Value);
        Assert.Equal(0, player.LifeTimeBossesBeat.Value);

        // Level 19 now pays again on each fill instead of opening the boss.
        var coins = player.Coins.Value;
        player.BufferedLikes.Value = levels.CurrentData.Value.LikesToCompleteStage;
        TestGame.Wait(0.1f);
        Assert.Equal(19, player.Level.LevelNumber.Value);
        Assert.True(player.Coins.Value > coins);

        Assert.Equal("clicked BossLevelItem.Button", TestGame.Do("tap BossLevelItem.Button"));
        Assert.Equal(20, player.Level.LevelNumber.Value);
        Assert.Equal(Menu.BossInit, MenuOpen);
    }

    [Fact]
    public void APlayerWhoReturnsOnTheBossLevelSeesTheTimelineOfItsOwnBlock()
    {
        var dir = TestGame.Boot();
        TestGame.Do("tap HudManager.CloseMenus done");
        TestGame.SkipTutorial();
        TestGame.Player.Level.LevelNumber.Value = 20;
        TestGame.Quit();

        TestGame.Boot(dir);
        Assert.Equal(20, TestGame.Player.Level.LevelNumber.Value);
        Assert.Equal("Level 1", TestGame.Shown("LevelItem.LevelNumberText"));
        // The timeline's nineteenth item (index 18) shows level 19, so the whole block 1 to 19 is
        // laid out before the boss.
        Assert.Equal("Level 19", TestGame.Shown("LevelItem[18].LevelNumberText"));
        Assert.Equal(TestGame.Get<BossRunner>().LevelBosses[20].avatar.DisplayName.Value, TestGame.Shown("BossLevelItem.BossName"));
    }

    [Fact]
    public void LeavingTheAppMidFightGivesUpTheBossWithoutTheFailScreen()
    {
        var player = InTheBossFight();

        // Sixty seconds away mid-fight counts as leaving it: the boss ends and the player goes
        // back to level 19 without the fail screen.
        TestGame.Do("away 60");

        Assert.True(TestGame.Get<LevelRunner>().LeftBossFight.Value);
        Assert.NotEqual(Menu.BossLevelFail, MenuOpen);
        Assert.Equal(19, player.Level.LevelNumber.Value);
        Assert.False(TestGame.Get<BossRunner>().BossLevelActive.Value);
    }
}
