/*
 * Buys through the game's store paths and checks what is granted, when, and how many times. A
 * purchase completes only inside Paid, which sets StandardPurchasingModule.TestPaysNextPurchase
 * around one action and a half-second wait; any other buy fails. BootPastTutorial reaches a game
 * with the tutorial done, so the shop and offers can open. Offers are triggered by setting the
 * player's reactive values (LifeTimeBossesBeat, PrestigesDone, Location) and waiting. Banners
 * reads the texts of the notification items under the banner pool, rather than subscribing.
 */
using System;
using System.Linq;
using Big;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>Purchases: the gem shop, the bundle offers and the quick buy of gems, through IAPService and the
/// billing stand-in, which pays only when a test says so.</summary>
public class StoreTests
{
    /// <summary>
    /// Cuts off "path = " by its length, so a value that itself contains " = " stays whole.
    /// </summary>
    static string Show(string path) => TestGame.Do("show " + path).Substring(path.Length + 3);

    /// <summary>
    /// GetComponentsInChildren skips inactive objects by default, so only banners currently shown
    /// count.
    /// </summary>
    static string[] Banners() => TestGame.Find<HudManager>().NotificationBannerPoolTransform
        .GetComponentsInChildren<NotificationItem>().Select(n => n.NotificationText.text).ToArray();

    /// <summary>A purchase the store pays for.</summary>
    static void Paid(Action buy)
    {
        // The wait is inside the try block, so the flag is still set while the purchase completes.
        // The finally block clears it even on failure.
        StandardPurchasingModule.TestPaysNextPurchase = true;
        try
        {
            buy();
            TestGame.Wait(0.5f);
        }
        finally { StandardPurchasingModule.TestPaysNextPurchase = false; }
    }

    static void BootPastTutorial()
    {
        TestGame.Boot();
        // Closing menus finishes the first tutorial step before the rest is skipped.
        TestGame.Do("tap HudManager.CloseMenus done");
        TestGame.SkipTutorial();
    }

    [Fact]
    public void AGemPackBoughtInTheShopArrivesOnlyWhenTheStorePaysForIt()
    {
        BootPastTutorial();
        var player = TestGame.Player;
        var iaps = TestGame.Get<IAPService>();
        var gems = player.Gems.Value;
        TestGame.Do("tap HudManager.OpenMenu Shop");
        Assert.Equal("\"Pile of Gems\"", Show("IAPShopManager.m_shopItems.0.UpgradeItemTitleText"));
        Assert.Equal("\"100\"", Show("IAPShopManager.m_shopItems.0.UpgradeItemValuesText"));

        // No Paid here, so the store fails the purchase and no gems are added.
        TestGame.Do("tap IAPShopManager.m_shopItems.0.Buy");
        TestGame.Wait(0.5f);

        Assert.Equal("Failed", iaps.IAPNotCompleted.Value.Status);
        Assert.Equal("com.selnevan.life.iap1", iaps.IAPNotCompleted.Value.Item.ProductID);
        Assert.Equal(gems, player.Gems.Value);
        Assert.False(iaps.PurchaseInProgress.Value);
        Assert.Contains("The purchase failed.", Banners());

        // The card is fetched by reflection so Buy can be called inside Paid, and the loading
        // popup can be checked before the store answers.
        var card = TestGame.Field<System.Collections.Generic.List<IAPShopItem>>(TestGame.Find<IAPShopManager>(), "m_shopItems")[0];
        Paid(() =>
        {
            card.Buy(); // its buy button
            Assert.Equal("active", Show("HudManager.BlockingLoadingPopup")); // the screen waits for the store
        });

        Assert.Equal("inactive", Show("HudManager.BlockingLoadingPopup"));
        Assert.Equal(gems + 100, player.Gems.Value);
        Assert.Contains("You got 100 Gems!", Banners());
        Assert.False(iaps.PurchaseInProgress.Value);
        TestGame.Wait(2f);
        // Two more seconds without change show that the purchase is granted only once.
        Assert.Equal(gems + 100, player.Gems.Value); // paid once, granted once
        Assert.Equal("\"" + (gems + 100) + "\"", Show("IAPShopManager.GemWalletAmount"));
        Assert.Equal("iap", player.LastSavedBy);
    }

    [Fact]
    public void TheSecondBossWonOffersTheStarterPackWhoseOutfitGemsAndBoostsComeWithItsPurchase()
    {
        BootPastTutorial();
        var player = TestGame.Player;
        var cloth = player.Avatar.gender == Avatar.Gender.FEMALE ? "F_CLOTH_starterPack" : "M_CLOTH_starterPack";
        // The first boss won brings no offer; the second, below, does.
        player.LifeTimeBossesBeat.Value++; // as BossRunner counts a boss won
        TestGame.Wait(0.5f);
        Assert.Equal("", player.CurrentOfferID.Value);
        player.LifeTimeBossesBeat.Value++;
        TestGame.Wait(1.5f);

        Assert.Equal("starterPack", player.CurrentOfferID.Value);
        // 172800 seconds is 48 hours, less the one to two seconds already waited, hence "47h 59m".
        Assert.InRange(player.OfferTimer.Value, 172800 - 2, 172800 - 1);
        Assert.Equal("active", Show("OfferManager.OfferMainHUDButton"));
        Assert.Equal("\"47h 59m \"", Show("OfferManager.OfferTimerHUDText"));
        TestGame.Do("tap HudManager.OpenMenu BundleOffer");
        Assert.Equal("\"Starter Pack\"", Show("OfferManager.OfferTitleText"));

        var coins = player.Coins.Value;
        var likes = player.PrestigeLikes.Value;
        var gems = player.Gems.Value;
        // An unpaid tap changes nothing and keeps the offer open.
        TestGame.Do("tap OfferManager.BuyButton");
        TestGame.Wait(0.5f);
        Assert.Equal(gems, player.Gems.Value);
        Assert.DoesNotContain(cloth, player.OwnedItems);
        Assert.Equal("starterPack", player.CurrentOfferID.Value);

        Paid(() => TestGame.Do("tap OfferManager.BuyButton"));

        Assert.Contains(cloth, player.OwnedItems);
        Assert.Equal(gems + 100, player.Gems.Value);
        // For example, with 500 coins the gain is max(1000, 2000) = 2000, giving 2500.
        Assert.Equal(coins + BigDouble.Max(1000, 1000 + 2 * coins), player.Coins.Value); // ×3
        Assert.Equal(likes + BigDouble.Max(1000, 1000 + likes), player.PrestigeLikes.Value); // ×2
        Assert.Contains("com.selnevan.life.bundle1", player.OwnedDurableBundleIDs);
        Assert.Contains("You got Starter Pack!", Banners());
        Assert.Equal(Menu.None, TestGame.Get<UIState>().MenuOpen.Value);
        Assert.Equal(0f, player.OfferTimer.Value);
        Assert.Equal("", player.CurrentOfferID.Value);
        Assert.Equal("inactive", Show("OfferManager.OfferMainHUDButton"));
        // Records the prestige in which an offer was bought, which stops more offers in the same
        // prestige.
        Assert.Equal(player.PrestigesDone.Value, player.LastOfferBoughtPrestiges.Value);

        gems = player.Gems.Value;
        // Buys the bundle again directly through BuyIAP, outside the offer screen.
        Paid(() => TestGame.Get<IAPService>().BuyIAP(IAPService.Items["com.selnevan.life.bundle1"], "offer"));
        Assert.Equal(gems, player.Gems.Value); // a bundle is granted once
    }

    [Fact]
    public void TheOldPriceShowsOnlyForAnOfferThatHasOne()
    {
        BootPastTutorial();
        var player = TestGame.Player;
        // Setting two bosses at once triggers the offer just as two single increments do.
        player.LifeTimeBossesBeat.Value = 2;
        TestGame.Wait(1f);
        Assert.Equal("starterPack", player.CurrentOfferID.Value);
        Assert.Equal("active", Show("OfferManager.OldPrice")); // its full price, struck through

        // 180000 seconds is more than the 172800-second timer.
        TestGame.Do("away 180000"); // the starter pack runs out
        TestGame.Wait(1f);
        // Owning the starter outfit and one prestige, then entering a location, brings the
        // location's bundle instead.
        player.OwnedItems.Add(player.Avatar.gender == Avatar.Gender.FEMALE ? "F_CLOTH_starterPack" : "M_CLOTH_starterPack");
        player.PrestigesDone.Value = 1;
        player.Location.SetValueAndForceNotify("Nightclub_1");
        TestGame.Wait(0.5f);

        Assert.Equal("funnyBundle", player.CurrentOfferID.Value);
        Assert.Equal("inactive", Show("OfferManager.OldPrice"));
    }

    [Fact]
    public void AnOfferSkipsOwnedOutfitsRunsOutWhileThePlayerIsAwayAndComesOncePerPrestige()
    {
        BootPastTutorial();
        var player = TestGame.Player;
        var female = player.Avatar.gender == Avatar.Gender.FEMALE;
        // With the starter outfit already owned, two bosses won bring no starter pack.
        player.OwnedItems.Add(female ? "F_CLOTH_starterPack" : "M_CLOTH_starterPack");

        player.LifeTimeBossesBeat.Value = 2;
        TestGame.Wait(0.5f);
        Assert.Equal("", player.CurrentOfferID.Value);

        player.PrestigesDone.Value = 1; // after the first prestige, going live offers a bundle of the location
        player.Location.SetValueAndForceNotify("Nightclub_1");
        TestGame.Wait(0.5f);
        Assert.Equal("funnyBundle", player.CurrentOfferID.Value);
        Assert.Equal("active", Show("OfferManager.OfferMainHUDButton"));

        // Long enough for the funny bundle's timer to run out while away.
        TestGame.Do("away 90000");
        TestGame.Wait(1f);
        Assert.Equal(0f, player.OfferTimer.Value);
        Assert.Equal("", player.CurrentOfferID.Value);
        Assert.Equal("inactive", Show("OfferManager.OfferMainHUDButton"));

        // Entering the location again offers the bundle again, because none was bought in this
        // prestige.
        player.Location.SetValueAndForceNotify("Nightclub_1");
        TestGame.Wait(0.5f);
        Paid(() => TestGame.Do("tap OfferManager.BuyButton"));
        Assert.Contains(female ? "F_CLOTH_funnyBundle" : "M_CLOTH_funnyBundle", player.OwnedItems);
        player.Location.SetValueAndForceNotify("Nightclub_1"); // one offer bought in a prestige is the last of it
        TestGame.Wait(0.5f);
        Assert.Equal("", player.CurrentOfferID.Value);
    }

    /// <summary>A finger on the wardrobe item that shows that price.</summary>
    static void PickItemPriced(string price)
    {
        // First throws if no visible item shows that price. The click goes to the item's toggle
        // through the EventSystem, as a tap would.
        var item = UnityEngine.Object.FindObjectsOfType<WardrobeItem>().First(i => TestGame.Field<Text>(i, "priceText").text == price);
        var go = TestGame.Field<Toggle>(item, "toggle").gameObject;
        var data = new PointerEventData(EventSystem.current) { pointerEnter = go, pointerPress = go };
        ExecuteEvents.Execute(go, data, ExecuteEvents.pointerClickHandler);
    }

    [Fact]
    public void ShortOfGemsForAnItemTheQuickBuyOffersTheSmallestGemPackThatCoversIt()
    {
        BootPastTutorial();
        var player = TestGame.Player;
        var uiState = TestGame.Get<UIState>();
        TestGame.Do("tap HudManager.OpenMenu Wardrobe");
        TestGame.Wait(3.5f); // the wardrobe fills its lists
        // 30 gems against an item of 80 leaves 50 missing; the smallest pack covering 50 is the
        // 100-gem pack.
        player.Gems.Value = 30;
        PickItemPriced("80");

        TestGame.Do("tap WardrobeManager.BuySelectedItem");

        Assert.Equal(Menu.NotEnoughGems, uiState.MenuOpen.Value);
        Assert.Equal(50, TestGame.Get<NotEnoughGemsRunner>().MissingGems.Value);
        Assert.Equal("\"100\"", Show("NotEnoughGemsManager.GemAmount"));
        Assert.Equal("\"Pile of Gems\"", Show("NotEnoughGemsManager.GemPackName"));
        Assert.Equal(30, player.Gems.Value);

        Paid(() => TestGame.Do("tap NotEnoughGemsManager.QuickBuy"));

        // 30 + 100 = 130; buying the item next leaves 130 − 80 = 50.
        Assert.Equal(130, player.Gems.Value);
        // The quick buy closes its menu so the player is back at the wardrobe.
        Assert.Equal(Menu.None, uiState.MenuOpen.Value); // back where the gems were missing
        TestGame.Do("tap WardrobeManager.BuySelectedItem");
        Assert.Equal(50, player.Gems.Value);

        var runner = TestGame.Get<NotEnoughGemsRunner>();
        runner.NotEnoughGems(700);
        // 700 missing is covered by the 1200 pack.
        Assert.Equal("\"1200\"", Show("NotEnoughGemsManager.GemAmount"));
        runner.NotEnoughGems(10000); // no pack covers it: the largest
        Assert.Equal("\"6500\"", Show("NotEnoughGemsManager.GemAmount"));
    }
}
