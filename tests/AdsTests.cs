using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The cat ad: rewarded ads through AdService and the ad networks, the cat timer and levels they
/// buy, the rewards once it ends; the failed-ad popups and the in-game banners.</summary>
public class AdsTests
{
    static string Show(string path) => TestGame.Do("show " + path).Substring(path.Length + 3);

    /// <summary>The texts of the banners on screen (HudManager's banner pool).</summary>
    static string[] Banners() => TestGame.Find<HudManager>().NotificationBannerPoolTransform
        .GetComponentsInChildren<NotificationItem>().Select(n => n.NotificationText.text).ToArray();

    [Fact]
    public void AWatchedCatAdStartsTheCatWhoseRewardsArePaidWhenItsTimeIsUp()
    {
        TestGame.Boot();
        TestGame.Do("tap HudManager.CloseMenus done");
        var player = TestGame.Player;
        var settings = TestGame.Get<GameSettings>();
        Assert.Equal("interactable", Show("CatAdWorldManager.CatEntry"));

        TestGame.Do("tap CatAdWorldManager.CatEntry");
        TestGame.Do("tap CatPopupManager.WatchAdButton");
        TestGame.Wait(1.5f);

        Assert.Equal(1, player.CatRewardLevel.Value);
        Assert.Equal(1, player.LifetimeCats.Value);
        Assert.InRange(player.CatTimer.Value, settings.CatDuration - 2, settings.CatDuration - 1);
        Assert.Equal("\"3h 59m \"", Show("CatAdWorldManager.CatTimerText"));
        Assert.Equal("active", Show("CatAdWorldManager.CatTimer"));
        Assert.Equal("not interactable", Show("CatAdWorldManager.CatEntry")); // a running cat is extended from its popup
        Assert.Equal("active", Show("CatPopupManager.UnlockedLevels.0"));
        Assert.Equal("active", Show("CatPopupManager.InactiveLevels.1"));

        TestGame.Do("tap CatPopupManager.TryShowAd"); // a second ad extends the cat and raises its level
        TestGame.Wait(0.5f);
        Assert.Equal(2, player.CatRewardLevel.Value);
        Assert.Equal(2, player.LifetimeCats.Value);
        Assert.InRange(player.CatTimer.Value, settings.CatDuration + settings.CatExtendTime - 3, settings.CatDuration + settings.CatExtendTime - 1);
        Assert.Equal("active", Show("CatPopupManager.UnlockedLevels.1"));

        TestGame.Do("away " + (settings.CatDuration + settings.CatExtendTime)); // the timer runs on while the app is away
        TestGame.Wait(5f);
        Assert.Equal(0f, player.CatTimer.Value);
        Assert.Equal("active", Show("CatAdWorldManager.CatClaim"));

        var coins = player.Coins.Value;
        var likes = player.PrestigeLikes.Value;
        TestGame.Do("tap HudManager.OpenMenu CatAdEntry");
        Assert.Equal("\"1000\"", Show("CatPopupManager.RewardAmounts.0")); // level 1: coins, at least GoalMinCoins
        Assert.Equal("\"1000\"", Show("CatPopupManager.RewardAmounts.1")); // level 2: likes, at least GoalMinLikes
        Assert.Equal("inactive", Show("CatPopupManager.rewardParents.2")); // no third reward at level 2

        TestGame.Do("tap CatPopupManager.ClaimRewardsButton");
        TestGame.Wait(0.5f);

        Assert.Equal(coins + Big.BigDouble.Max(coins, 1000), player.Coins.Value);
        Assert.Equal(likes + Big.BigDouble.Max(likes, 1000), player.PrestigeLikes.Value);
        Assert.Equal(0, player.CatRewardLevel.Value);
        Assert.Equal("cat_rewards", player.LastSavedBy);
        Assert.Equal("interactable", Show("CatAdWorldManager.CatEntry")); // a new cat can be started
    }

    [Fact]
    public void TheCatRisesToFiveLevelsAtMostAndItsTimerStopsAtItsCap()
    {
        // The operators' settings: an extension long enough to reach the cap.
        var file = Path.Combine(Path.GetTempPath(), "title-" + Guid.NewGuid().ToString("N") + ".json");
        File.WriteAllText(file, "{\"Settings\":\"{\\\"CatExtendTime\\\":36000}\"}");
        Environment.SetEnvironmentVariable("PLAYFAB_TITLE_DATA_FILE", file);
        try { FiveLevels(); }
        finally { Environment.SetEnvironmentVariable("PLAYFAB_TITLE_DATA_FILE", null); }
    }

    static void FiveLevels()
    {
        TestGame.Boot();
        TestGame.Do("tap HudManager.CloseMenus done");
        var player = TestGame.Player;
        var settings = TestGame.Get<GameSettings>();
        var ads = TestGame.Get<AdService>();

        TestGame.Do("tap CatPopupManager.TryShowAd");
        TestGame.Wait(0.5f);
        TestGame.Do("tap CatPopupManager.TryShowAd");
        TestGame.Wait(0.5f);
        Assert.InRange(player.CatTimer.Value, settings.CatDuration + 36000 - 2, settings.CatDuration + 36000);
        TestGame.Do("tap CatPopupManager.TryShowAd");
        TestGame.Wait(0.5f);
        Assert.InRange(player.CatTimer.Value, settings.CatMaxDuration - 1, settings.CatMaxDuration); // not 4 h + 2 × 10 h
        ads.ShowAd(AdPlacement.dailydouble); // an ad of another placement leaves the cat alone
        TestGame.Wait(0.5f);
        Assert.Equal(3, player.CatRewardLevel.Value);

        TestGame.Do("tap CatPopupManager.TryShowAd");
        TestGame.Wait(0.5f);
        TestGame.Do("tap CatPopupManager.TryShowAd");
        TestGame.Wait(0.5f);
        Assert.Equal(5, player.CatRewardLevel.Value);
        Assert.Equal("inactive", Show("CatPopupManager.WatchAdButton"));
        Assert.Equal("active", Show("CatPopupManager.AllAdsWatched"));

        ads.ShowAd(AdPlacement.cat); // an ad watched anyway buys nothing more
        TestGame.Wait(0.5f);
        Assert.Equal(5, player.CatRewardLevel.Value);
        Assert.Equal(5, player.LifetimeCats.Value);

        var followers = player.Followers.Value;
        var gems = player.Gems.Value;
        TestGame.Do("away " + settings.CatMaxDuration);
        TestGame.Wait(5f);
        TestGame.Do("tap HudManager.OpenMenu CatAdEntry");
        // Five levels pay five rewards: coins, likes, followers (at least GoalMinFollowers), a skill charge, gems.
        Assert.Equal(new[] { "1000", "1000", "3", "1", "10" }, Enumerable.Range(0, 5).Select(i => Show("CatPopupManager.RewardAmounts." + i).Trim('"')));
        TestGame.Do("tap CatPopupManager.ClaimRewardsButton");
        Assert.Equal(followers + 3, player.Followers.Value);
        Assert.Equal(gems + 10, player.Gems.Value);
        Assert.Equal(0, player.CatRewardLevel.Value);
    }

    [Fact]
    public void AFailedOrMissingAdOpensItsPopupAndBuysNothing()
    {
        TestGame.Boot();
        TestGame.Do("tap HudManager.CloseMenus done");
        TestGame.SkipTutorial();
        var player = TestGame.Player;
        var uiState = TestGame.Get<UIState>();

        AdNetwork.ShowsFail = true;
        try
        {
            TestGame.Find<CatPopupManager>().TryShowAd(); // the watch button
            Assert.Equal("not interactable", Show("CatPopupManager.WatchAdButton")); // no second ad while one runs
            TestGame.Wait(0.5f);
        }
        finally { AdNetwork.ShowsFail = false; }
        Assert.Equal(Menu.AdFailed, uiState.MenuOpen.Value);
        Assert.Equal(0, player.CatRewardLevel.Value);
        Assert.Equal(0, player.AdsInLifetime.Value);
        Assert.Equal("interactable", Show("CatPopupManager.WatchAdButton"));

        TestGame.Do("tap HudManager.CloseMenus ok");
        AdNetwork.AdsReady = false;
        try
        {
            TestGame.Wait(0.5f);
            Assert.Equal("not interactable", Show("CatAdWorldManager.CatEntry"));
            Assert.Equal("active", Show("CatPopupManager.NoAdsAvailable"));
            TestGame.Do("tap CatPopupManager.TryShowAd");
            TestGame.Wait(0.5f);
            Assert.Equal(Menu.AdNotAvailable, uiState.MenuOpen.Value);
            Assert.Equal(0, player.CatRewardLevel.Value);

            TestGame.Do("tap CatPopupManager.NotAvailable"); // the sleeping cat touched: a banner says why
        }
        finally { AdNetwork.AdsReady = true; }
        Assert.Equal(new[] { "No video available right now. Try again later." }, Banners());
        TestGame.Wait(2.5f);
        Assert.Empty(Banners()); // a banner goes after two seconds
    }
}
