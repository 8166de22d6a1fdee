/*
 * Drives the prestige through the game's own UI taps and waits, starting from a booted player past
 * the tutorial. EndOfARun plants the run's bosses and likes, and Prestige with TalkThroughStory
 * walks the breakdown and story menus. Each test then checks the reset player, the prestige
 * history and the menus left open. Followers follow 200 × log10(likes) − 1120, so 1e8 likes give
 * 480 followers and 1e5 likes give none. The map test starts from a prestige made straight through
 * FametubeService and checks which locations 480 followers open.
 */
using System.Collections.Generic;
using System.Linq;
using Big;
using UnityEngine;
using Xunit;

/// <summary>Fametube: the prestige that turns a run's likes into followers, its tier rewards, and the map
/// it leads to.</summary>
public class PrestigeTests
{
    /// <summary>A badge of the map's location building (MapManager.Locations[index]).</summary>
    static GameObject LocationBadge(int index, string badge) =>
        TestGame.Field<GameObject>(TestGame.Field<GameObject[]>(TestGame.Find<MapManager>(), "Locations")[index].GetComponent<LocationItem>(), badge);

    /// <summary>A player past character creation and the tutorial.</summary>
    static PlayerData PlayerPastTheTutorial()
    {
        // The "done" tap closes character creation before SkipTutorial, so the returned player
        // starts on the main screen with the tutorial finished.
        TestGame.Boot();
        TestGame.Do("tap HudManager.CloseMenus done");
        TestGame.SkipTutorial();
        return TestGame.Player;
    }

    /// <summary>The run's bosses beaten (as BossRunner records them) and the likes earned.</summary>
    static void EndOfARun(PlayerData p, int bosses, double likes)
    {
        // Bosses are added to whatever PrestigeBosses already holds, so calls accumulate, while
        // the likes replace any earlier value.
        for (int i = 0; i < bosses; i++) p.PrestigeBosses.Add(new Avatar());
        p.PrestigeLikes.Value = likes;
        // Half a second lets the Fametube button and its follower preview react to the new values
        // before a test reads them.
        TestGame.Wait(0.5f);
    }

    /// <summary>Tap every story line and option until the story sequence closes.</summary>
    static void TalkThroughStory(float seconds = 10f)
    {
        // Steps in half seconds and stops as soon as the parent menu is no longer the story
        // sequence, or after the given seconds of game time if it never closes.
        for (float t = 0; t < seconds && TestGame.Get<UIState>().ParentMenuOpen.Value == Menu.StorySequence; t += 0.5f)
        {
            // Both taps are made on each step because a story may show either a comment line or an
            // option, and the loop does not check which one took effect.
            TestGame.Do("tap CommentItem.SkipTouchLayer");
            TestGame.Do("tap StoryOptionItem.button");
            TestGame.Wait(0.5f);
        }
    }

    /// <summary>The prestige as the user makes it: Fametube, the prestige entry, the breakdown, its rewards one
    /// tap at a time, continue, and the closing story.</summary>
    static void Prestige(int rewardTaps)
    {
        TestGame.Do("tap HudManager.OpenMenu Fametube");
        TestGame.Do("tap HudManager.OpenMenu PrestigeEntry");
        TalkThroughStory();
        TestGame.Wait(11f); // the likes, followers and tier slider roll
        // Each tap reveals one reward of the breakdown, so rewardTaps should match the rewards the
        // passed tiers give, and be zero when none are passed.
        for (int i = 0; i < rewardTaps; i++) TestGame.Do("tap FametubeBreakdownManager.UnlocksButton");
        // Continue starts the closing story, which the second TalkThroughStory taps through.
        TestGame.Do("tap FametubeBreakdownManager.ContinueFromButton");
        TestGame.Wait(1f);
        TalkThroughStory();
        TestGame.Wait(1f);
    }

    [Fact]
    public void APrestigeTurnsTheRunsLikesIntoFollowersAndTierRewardsAndStartsANewRun()
    {
        var p = PlayerPastTheTutorial();
        var ui = TestGame.Get<UIState>();
        // Non-default investment, coins and tap level give the reset something to undo, checked
        // after the story closes.
        p.SlotStates[0].InvestmentLevel.Value = 7;
        p.Coins.Value = 5000;
        p.TapInvestmentLevel.Value = 4;

        EndOfARun(p, 5, 1e8);
        // Slot 0's investment shows one agent under the first location node, and the same node is
        // empty after the reset.
        Assert.Equal("1", TestGame.Shown("LocationAgentManager.AgentNodes.0.transform.childCount"));
        // With five bosses the prestige is not offered yet and the preview shows a question mark;
        // the sixth boss added below is what enables it.
        Assert.Equal("inactive", TestGame.Shown("FametubeManager.PrestigeButton"));
        Assert.Equal("+?", TestGame.Shown("FametubeManager.FollowerAmountPrestigeButtonText"));
        p.PrestigeBosses.Add(new Avatar());
        TestGame.Wait(0.5f);
        // 200 × log10(1e8) − 1120 followers
        Assert.Equal("interactable", TestGame.Shown("FametubeManager.PrestigeButton"));
        // log10(1e8) is 8, so 1600 − 1120 leaves the 480 shown.
        Assert.Equal("+480", TestGame.Shown("FametubeManager.FollowerAmountPrestigeButtonText"));

        TestGame.Do("tap HudManager.OpenMenu Fametube");
        TestGame.Do("tap HudManager.OpenMenu PrestigeEntry");
        // The entry tap starts the prestige at once; the flag stays true through the breakdown and
        // the closing story and turns false only at the end.
        Assert.True(TestGame.Get<FametubeService>().PrestigeOnGoing.Value);
        Assert.Equal(Menu.PrestigeBreakdown, ui.MenuOpen.Value);
        TestGame.Wait(11f);
        // After the eleven-second roll the likes counter has run down to zero and the follower
        // count has reached 480.
        Assert.Equal("0", TestGame.Shown("FametubeBreakdownManager.LikeText"));
        Assert.Equal("480", TestGame.Shown("FametubeBreakdownManager.FollowersText"));
        Assert.Equal("50 / 50", TestGame.Shown("FametubeBreakdownManager.TierSliderText"));
        // 480 followers pass D1, D2 and D3: Beach Gym and 20 gems, Club Velvet, the D3 jacket and 30 gems
        Assert.Equal("active", TestGame.Shown("FametubeBreakdownManager.UnlockNode"));
        // The first tap reveals one reward and four more reveal the rest, five in all for the
        // three tiers passed.
        TestGame.Do("tap FametubeBreakdownManager.UnlocksButton");
        Assert.Equal(1, TestGame.Field<Transform>(TestGame.Find<FametubeBreakdownManager>(), "RewardsNode").childCount);
        for (int i = 1; i < 5; i++) TestGame.Do("tap FametubeBreakdownManager.UnlocksButton");
        Assert.Equal(5, TestGame.Field<Transform>(TestGame.Find<FametubeBreakdownManager>(), "RewardsNode").childCount);
        TestGame.Do("tap FametubeBreakdownManager.ContinueFromButton");
        TestGame.Wait(1f);
        Assert.Equal(Menu.StorySequence, ui.ParentMenuOpen.Value);
        // Still zero while the closing story is showing, because the prestige counts as done only
        // when that story ends.
        Assert.Equal(0, p.PrestigesDone.Value);
        TalkThroughStory();
        TestGame.Wait(1f);

        Assert.Equal(1, p.PrestigesDone.Value);
        Assert.Equal(480, p.Followers.Value);
        Assert.Equal("480", TestGame.Shown("FametubeManager.FollowerAmountText"));
        // Only the F_ variant of the D3 jacket is granted to this player.
        Assert.Contains("F_CLOTH_tierD3", p.OwnedItems);
        Assert.DoesNotContain("M_CLOTH_tierD3", p.OwnedItems);
        // The two tier gem rewards, 20 + 30, make 50.
        Assert.Equal(50, p.Gems.Value);
        // Coins are reset to 100 instead of keeping the 5000 set before the run ended.
        Assert.Equal(new BigDouble(100), p.Coins.Value);
        Assert.Equal(BigDouble.ZERO, p.PrestigeLikes.Value);
        Assert.Empty(p.PrestigeBosses);
        Assert.Equal(1, p.Level.LevelNumber.Value);
        Assert.Equal(1, p.TapInvestmentLevel.Value);
        Assert.Equal(0, p.CoinUpgrades.Value);
        // Every slot's investment returns to zero, including slot 0 that was set to 7.
        Assert.All(p.SlotStates, s => Assert.Equal(0, s.InvestmentLevel.Value));
        Assert.Equal("0", TestGame.Shown("LocationAgentManager.AgentNodes.0.transform.childCount")); // the agent left with its slot
        var episode = Assert.Single(p.PrestigeHistory);
        Assert.Equal(1, episode.episode);
        Assert.Equal("Nightclub_1", episode.location);
        Assert.Equal(480, episode.followers);
        // Checked as a lower bound rather than an exact value.
        Assert.True(episode.likes >= new BigDouble(1e8));
        Assert.Contains(StoryService.PRESTIGE_AFTER_FIRST_BREAKDOWN, p.StoriesSeen);
        Assert.Equal(1, p.StoryTier.Value);
        Assert.False(TestGame.Get<FametubeService>().PrestigeOnGoing.Value);
        // The prestige ends on the map with the go-live menu open, the same state
        // PrestigedTo480Followers rebuilds by hand.
        Assert.Equal(Menu.Map, ui.ParentMenuOpen.Value);
        Assert.Equal(Menu.PrestigeGoLive, ui.MenuOpen.Value);
    }

    /// <summary>
    /// Six bosses with 1e5 likes: the prestige is offered, but the negative follower count is paid
    /// as zero and the run is still reset.
    /// </summary>
    [Fact]
    public void APrestigeWithTooFewLikesAddsNoFollowersAndNoTierButStillRestartsTheRun()
    {
        var p = PlayerPastTheTutorial();
        p.Coins.Value = 5000;
        // 200 × log10(1e5) − 1120 = −120 followers: shown and paid as none
        EndOfARun(p, 6, 1e5);
        Assert.Equal("+0", TestGame.Shown("FametubeManager.FollowerAmountPrestigeButtonText"));

        // No reward taps, since no tier is passed and the unlock node stays hidden.
        Prestige(0);

        Assert.Equal("inactive", TestGame.Shown("FametubeBreakdownManager.UnlockNode"));
        Assert.Equal(1, p.PrestigesDone.Value);
        Assert.Equal(0, p.Followers.Value);
        Assert.Equal(0, Assert.Single(p.PrestigeHistory).followers);
        Assert.Equal(0, p.Gems.Value);
        Assert.DoesNotContain("F_CLOTH_tierD3", p.OwnedItems);
        // The reset happens anyway: coins go back to 100 and the bosses are cleared.
        Assert.Equal(new BigDouble(100), p.Coins.Value);
        Assert.Empty(p.PrestigeBosses);
    }

    /// <summary>A first prestige with 480 followers, as ContinueFromButton ends it: the service's reset, then
    /// the map with the go-live menu.</summary>
    static PlayerData PrestigedTo480Followers()
    {
        // Six bosses and 1e8 likes give the same 480 followers as the first test, short of the 500
        // that tier C1 needs.
        var p = PlayerPastTheTutorial();
        EndOfARun(p, 6, 1e8);
        // Goes straight to the service, so no breakdown menu or story runs before the menus below
        // are opened.
        TestGame.Get<FametubeService>().Prestige(new List<string>(), 0);
        TestGame.Do("tap HudManager.OpenMenu Map");
        TestGame.Do("tap HudManager.OpenMenu PrestigeGoLive");
        TestGame.Wait(0.5f);
        return p;
    }

    /// <summary>
    /// Locked locations show their title but refuse the trip, while unlocked ones move the player
    /// and start the story waiting there.
    /// </summary>
    [Fact]
    public void TheMapTakesThePlayerOnlyToLocationsTheirFollowersHaveUnlocked()
    {
        var p = PrestigedTo480Followers();
        var ui = TestGame.Get<UIState>();
        var map = TestGame.Get<MapService>();

        // Gym_2 needs tier C1 (500 followers)
        TestGame.Do("tap MapManager.Locations.4");
        TestGame.Wait(0.2f);
        Assert.Equal("Iron Gym", TestGame.Shown("MapManager.AvailTitleText"));
        // The available marker stays hidden and the locked badge is shown, since 480 followers
        // fall short of the 500 needed.
        Assert.Equal("inactive", TestGame.Shown("MapManager.Available"));
        Assert.True(LocationBadge(4, "LockedBadgeBG").activeInHierarchy);
        Assert.False(LocationBadge(4, "UnlockedBadgeBG").activeInHierarchy);
        // The tap changes nothing: the location stays Nightclub_1 and the go-live menu stays open.
        TestGame.Do("tap MapManager.GoToLocationButton");
        Assert.Equal("Nightclub_1", p.Location.Value);
        Assert.Equal(Menu.PrestigeGoLive, ui.MenuOpen.Value);

        // Gym_1 needs tier D1 (50 followers); Emily waits there with her story
        TestGame.Do("tap MapManager.Locations.3");
        TestGame.Wait(0.2f);
        Assert.Equal("Beach Gym", TestGame.Shown("MapManager.AvailTitleText"));
        // 480 followers clear the 50 needed, so the location shows as available together with its
        // story greeting.
        Assert.Equal("active", TestGame.Shown("MapManager.Available"));
        Assert.Equal("active", TestGame.Shown("MapManager.StoryAvail"));
        Assert.Equal("Emily wants to train with you.", TestGame.Shown("MapManager.LocationStoryGreetingText"));
        TestGame.Do("tap MapManager.GoToLocationButton");
        TestGame.Wait(0.2f);
        // Travel clears the selection back to EMPTY and moves the you-are-here badge from location
        // 0 to location 3.
        Assert.Equal("Gym_1", p.Location.Value);
        Assert.Equal(MapLocationItem.EMPTY, map.SelectedLocation.Value);
        Assert.True(LocationBadge(3, "YouAreHereBadge").activeInHierarchy);
        Assert.False(LocationBadge(0, "YouAreHereBadge").activeInHierarchy);
        // The backdrop follows the new location, and the location's story opens straight away.
        Assert.Equal("Gym_1", TestGame.Find<BackdropController>().ResolvedLocation.Value);
        Assert.Equal(Menu.StorySequence, ui.ParentMenuOpen.Value);
        Assert.Equal("Emily", TestGame.Get<StoryService>().CurrentNPCStory.Value.Npc);
        TalkThroughStory();

        // Opened from the HUD, without the go-live menu, the map only shows the way
        TestGame.Do("tap HudManager.OpenMenu Map");
        TestGame.Do("tap MapManager.Locations.0");
        TestGame.Wait(0.2f);
        // Without the go-live menu the go button is not interactable and the map shows how to get
        // there instead; the player's location does not change.
        Assert.Equal("MapManager.GoToLocationButton is not interactable", TestGame.Do("tap MapManager.GoToLocationButton"));
        Assert.Equal("active", TestGame.Shown("MapManager.HowToGoHere"));
        Assert.Equal("Gym_1", p.Location.Value);
    }
}
