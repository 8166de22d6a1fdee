/*
 * Drives the whole game through TestGame to check the avatar features end to end. Each test boots
 * the game, usually closes character creation and skips the tutorial, then presses UI elements by
 * path with "tap", reads them back with "show" and lets time pass with Wait before checking player
 * state. The helpers here strip the echoed path from "show" results, read the notification
 * banners, and click wardrobe icons by sending a pointer click to their Toggle. Tests that open
 * the wardrobe wait 3.5 seconds so its icon lists exist before touching them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The player's avatar: character creation, the wardrobe, and the co-star who joins the stream.</summary>
public class AvatarTests
{
    /// <summary>
    /// "show X" answers "X = value", so dropping the path plus its three-character " = " separator
    /// leaves the value; for "WardrobeManager.BuyButton = active" this yields "active".
    /// </summary>
    static string Show(string path) => TestGame.Do("show " + path).Substring(path.Length + 3);

    /// <summary>
    /// Reads the text of every NotificationItem currently under the HUD's banner pool, so a test
    /// can check which messages were posted.
    /// </summary>
    static string[] Banners() => TestGame.Find<HudManager>().NotificationBannerPoolTransform
        .GetComponentsInChildren<NotificationItem>().Select(n => n.NotificationText.text).ToArray();

    /// <summary>
    /// Closing character creation first matters: it is what moves a new player to tutorial step 1
    /// before the rest of the tutorial is skipped.
    /// </summary>
    static void BootPastTutorial()
    {
        TestGame.Boot();
        TestGame.Do("tap HudManager.CloseMenus done");
        TestGame.SkipTutorial();
    }

    /// <summary>A finger on a wardrobe item icon.</summary>
    static void Touch(WardrobeItem item)
    {
        // The click goes to the toggle's GameObject with both pointerEnter and pointerPress set to
        // it, so ExecuteEvents delivers it as a complete tap on that Toggle.
        var go = TestGame.Field<Toggle>(item, "toggle").gameObject;
        var data = new PointerEventData(EventSystem.current) { pointerEnter = go, pointerPress = go };
        ExecuteEvents.Execute(go, data, ExecuteEvents.pointerClickHandler);
    }

    /// <summary>
    /// Takes the first icon whose price label reads exactly the given text; First throws if no icon
    /// shows that price.
    /// </summary>
    static WardrobeItem ItemPriced(string price) =>
        Object.FindObjectsOfType<WardrobeItem>().First(i => TestGame.Field<Text>(i, "priceText").text == price);

    /// <summary>Touches the icons of a panel in turn until the wardrobe shows that item picked.</summary>
    static void Pick(string panel, string id)
    {
        // Each touch changes the selection, so the loop stops at the first icon that selects the
        // wanted id and fails the test only after every icon in the panel has been tried.
        var icons = TestGame.Field<GameObject>(TestGame.Find<WardrobeManager>(), panel).GetComponentsInChildren<WardrobeItem>();
        foreach (var icon in icons)
        {
            Touch(icon);
            if (TestGame.Player.Avatar.SelectedItemData.Value.id == id) return;
        }
        Assert.Fail("no icon of " + id + " in " + panel);
    }

    /// <summary>
    /// Flips the gender to whichever one was not preselected, so the test covers a real change from
    /// either starting gender.
    /// </summary>
    [Fact]
    public void TheCharacterMadeAtTheStartIsWornAndOwned()
    {
        TestGame.Boot();
        var player = TestGame.Player;
        var avatar = player.Avatar;
        Assert.Equal(Menu.CharacterCreation, TestGame.Get<UIState>().MenuOpen.Value);
        var other = avatar.gender == Avatar.Gender.FEMALE ? Avatar.Gender.MALE : Avatar.Gender.FEMALE;
        var toggle = other == Avatar.Gender.MALE ? "AvatarManager.MaleToggle" : "AvatarManager.FemaleToggle";

        TestGame.Do("tap " + toggle);

        Assert.Equal(other, avatar.gender);
        Assert.Equal(Avatar.DefaultEyeColor(other), avatar.eyeColor.Value);
        var prefix = other == Avatar.Gender.MALE ? "m_" : "f_";
        // Empty ids mean an empty slot and are skipped; every other worn item must belong to the
        // new gender's set.
        Assert.All(avatar.EquippedItems.Values.Where(id => id != ""), id => Assert.StartsWith(prefix, id));
        var worn = avatar.EquippedItems.ToDictionary(e => e.Key, e => e.Value);
        TestGame.Do("tap " + toggle); // touching the chosen gender again (its toggle goes off) changes nothing
        Assert.Equal(other, avatar.gender);
        Assert.Equal(worn, avatar.EquippedItems.ToDictionary(e => e.Key, e => e.Value));

        var hair = avatar.EquippedItems[EquippableItemType.Hair];
        TestGame.Do("tap AvatarManager.BrowseHairStylesUI true");
        Assert.NotEqual(hair, avatar.EquippedItems[EquippableItemType.Hair]);
        Assert.StartsWith(prefix + "hair_0", avatar.EquippedItems[EquippableItemType.Hair]); // a starting style, not an NPC's
        // Browsing back after browsing forward must restore the exact hair style that was worn
        // before.
        TestGame.Do("tap AvatarManager.BrowseHairStylesUI false");
        Assert.Equal(hair, avatar.EquippedItems[EquippableItemType.Hair]);
        var skin = avatar.skinColor.Value;
        var eyes = avatar.eyeColor.Value;
        TestGame.Do("tap AvatarManager.BrowseSkinColorsUI true");
        TestGame.Do("tap AvatarManager.BrowseEyeColorsUI true");
        Assert.NotEqual(skin, avatar.skinColor.Value);
        Assert.NotEqual(eyes, avatar.eyeColor.Value);
        TestGame.Do("tap AvatarManager.RandomizePlayerAvatar");
        Assert.Equal(other, avatar.gender);
        Assert.All(avatar.EquippedItems.Values.Where(id => id != ""), id => Assert.StartsWith(prefix, id));
        // Nothing counts as owned while the character is still being made; ownership comes only
        // when the menu closes.
        Assert.Empty(player.OwnedItems);

        var final = avatar.EquippedItems.Values.ToList();
        TestGame.Do("tap HudManager.CloseMenus done");
        TestGame.Wait(0.5f);

        // Both lists are sorted before comparing, so this checks that the worn items became owned
        // regardless of order.
        Assert.Equal(final.OrderBy(id => id), player.OwnedItems.OrderBy(id => id));
        Assert.Equal(1, player.TutorialStep.Value);
    }

    /// <summary>
    /// With 100 gems and the 80-gem hair, buying leaves 100 - 80 = 20 gems, and a second buy must
    /// leave that at 20.
    /// </summary>
    [Fact]
    public void AnItemBoughtInTheWardrobeCostsItsGemsAndIsWornAtOnce()
    {
        BootPastTutorial();
        var player = TestGame.Player;
        var avatar = player.Avatar;
        TestGame.Do("tap HudManager.OpenMenu Wardrobe");
        TestGame.Wait(3.5f); // the wardrobe fills its lists
        player.Gems.Value = 100;
        var hair = avatar.EquippedItems[EquippableItemType.Hair];

        var icon = ItemPriced("80");
        Touch(icon);
        var item = avatar.SelectedItemData.Value;
        Assert.EndsWith("_hair_05", item.id);
        Assert.Equal("\"Blue Bun\"", Show("WardrobeManager.ItemDescText"));
        Assert.Equal("active", Show("WardrobeManager.BuyButton"));
        // Selecting an item that is not owned only previews it, so the hair slot still holds the
        // old style until the purchase.
        Assert.Equal(hair, avatar.EquippedItems[EquippableItemType.Hair]); // an item not owned is not worn

        TestGame.Do("tap WardrobeManager.BuySelectedItem");

        Assert.Equal(20, player.Gems.Value);
        Assert.Contains(item.id, player.OwnedItems);
        Assert.Equal(item.id, avatar.EquippedItems[EquippableItemType.Hair]);
        Assert.Equal("inactive", Show("WardrobeManager.BuyButton"));
        Assert.False(TestGame.Field<GameObject>(icon, "priceNode").activeSelf);
        Assert.Contains("Thanks for your purchase!", Banners());
        TestGame.Do("tap WardrobeManager.BuySelectedItem"); // owned: nothing more to pay
        Assert.Equal(20, player.Gems.Value);

        // The hair worn before the purchase is owned, so picking it again puts it back on at once
        // and costs nothing.
        Pick("hairIconPanel", hair); // an item owned is worn as it is picked
        Assert.Equal(hair, avatar.EquippedItems[EquippableItemType.Hair]);
        Assert.Equal("inactive", Show("WardrobeManager.BuyButton"));
        Assert.Equal(20, player.Gems.Value);
    }

    /// <summary>
    /// The starter pack outfit is not in the wardrobe at first; giving it through GameService must
    /// add exactly one icon to the outfit panel and turn on both "new" indicators.
    /// </summary>
    [Fact]
    public void AHiddenOutfitShowsInTheWardrobeOnlyOnceGivenAndThenAsNew()
    {
        BootPastTutorial();
        var player = TestGame.Player;
        var outfit = player.Avatar.gender == Avatar.Gender.FEMALE ? "F_CLOTH_starterPack" : "M_CLOTH_starterPack";
        var wardrobe = TestGame.Find<WardrobeManager>();
        TestGame.Do("tap HudManager.OpenMenu Wardrobe");
        TestGame.Wait(3.5f);
        var outfits = TestGame.Field<GameObject>(wardrobe, "outfitIconPanel");
        var shown = outfits.GetComponentsInChildren<WardrobeItem>().Length;
        Assert.DoesNotContain(outfit, TestGame.Field<System.Collections.Generic.List<string>>(wardrobe, "itemsInWardrobe"));
        Assert.Equal("inactive", Show("WardrobeManager.NewOutfitsIndicator"));

        TestGame.Get<GameService>().AddCloth(outfit); // as a bundle or a goal gives it
        TestGame.Wait(0.1f);

        Assert.Equal(shown + 1, outfits.GetComponentsInChildren<WardrobeItem>().Length);
        Assert.Contains(outfit, TestGame.Field<System.Collections.Generic.List<string>>(wardrobe, "itemsInWardrobe"));
        Assert.Equal("active", Show("WardrobeManager.NewOutfitsIndicator"));
        Assert.Equal("active", Show("WardrobeManager.NewClothesIndicator"));
    }

    /// <summary>
    /// Shoes are removed from the catalogue before the wardrobe opens, so its build runs with an
    /// empty shoe category; the panels built after it must still fill and the loading panel must
    /// close.
    /// </summary>
    [Fact]
    public void AWardrobeWithNoShoesBuildsTheCategoriesAfterThemAndHidesItsLoadingPanel()
    {
        BootPastTutorial();
        var catalogue = TestGame.Get<AvatarAssetManager>().GetAllEquippableItemsFromAvatar(TestGame.Player.Avatar);
        foreach (var shoes in catalogue.Values.Where(i => i.type == EquippableItemType.Shoes).ToList()) catalogue.Remove(shoes.id); // a catalogue with no shoes
        var wardrobe = TestGame.Find<WardrobeManager>();
        TestGame.Do("tap HudManager.OpenMenu Wardrobe");
        TestGame.Wait(3.5f);

        Assert.Equal("inactive", Show("WardrobeManager.WardrobeLoadingPanel"));
        foreach (var panel in new[] { "pantsIconPanel", "accessoriesIconPanel", "outfitIconPanel" })
            Assert.NotEmpty(TestGame.Field<GameObject>(wardrobe, panel).GetComponentsInChildren<WardrobeItem>());
    }

    /// <summary>
    /// Coins are set to 1e6 so the hire can be afforded, and the runner is marked discovered so the
    /// unlock is offered; the player is already tapping when the hire happens.
    /// </summary>
    [Fact]
    public void AnAgentHiredWhileThePlayerTapsAtALocationWithoutSwipeClipsPlaysAnIdleClip()
    {
        BootPastTutorial();
        var location = TestGame.Player.Location.Value;
        Spine.Unity.SkeletonDataAsset.BlankAnimationNames.Remove(location + "_Swipe1"); // this location's art has no swipe clips (the next boot puts it back)
        TestGame.Player.Coins.Value = 1e6;
        TestGame.Get<GameService>().EconomyRunners[1].AgentState.Value.Discovered.Value = true; // as her story does
        TestGame.Do("tap TappingProfitManager.gameObject"); // the player taps...
        Assert.True(TestGame.Get<TappingService>().IsTapping.Value);
        TestGame.Do("tap UnlockManager.gameObject"); // ...as Luna is hired and her avatar joins the stream
        TestGame.Wait(0.5f);

        var luna = TestGame.Find<LocationAgentManager>().GetComponentsInChildren<OtherAvatarController>().Single(a => a.avatar.DisplayName.Value == "Luna").GetComponent<AvatarAnimationController>();
        // With no swipe clip for this location, either the generic idle or the location's own idle
        // is accepted.
        Assert.Contains(luna.CurrentAnimation()?.Animation.Name, new[] { "Generic_Idle1", location + "_Idle1" });
    }

    /// <summary>
    /// Six prestige bosses and 1e8 prestige likes make the prestige possible, which then gives
    /// access to Gym_1 from the map.
    /// </summary>
    [Fact]
    public void ThePlayerTappingAtALocationWithoutSwipeClipsPlaysAnIdleClip()
    {
        BootPastTutorial();
        var p = TestGame.Player;
        var clips = TestGame.Find<PlayerAvatarController>().GetComponent<AvatarAnimationController>();
        clips.AnimationClipNames.Remove("Gym_1_Swipe1"); // the player's art has no swipe clips for Gym_1
        for (int i = 0; i < 6; i++) p.PrestigeBosses.Add(new Avatar());
        p.PrestigeLikes.Value = 1e8;
        TestGame.Get<FametubeService>().Prestige(new System.Collections.Generic.List<string>(), 0);
        TestGame.Do("tap HudManager.OpenMenu Map");
        TestGame.Do("tap HudManager.OpenMenu PrestigeGoLive");
        TestGame.Do("tap MapManager.Locations.3"); // Gym_1
        TestGame.Do("tap MapManager.GoToLocationButton");
        // Up to 20 rounds skip the story sequence for the new location, stopping as soon as it is
        // no longer the open menu.
        for (int t = 0; t < 20 && TestGame.Get<UIState>().ParentMenuOpen.Value == Menu.StorySequence; t++)
        {
            TestGame.Do("tap CommentItem.SkipTouchLayer");
            TestGame.Do("tap StoryOptionItem.button");
            TestGame.Wait(0.5f);
        }
        Assert.Equal("Gym_1", p.Location.Value);

        // Three taps start the tapping state; since the player's art has no Gym_1 swipe clip, an
        // idle clip is expected instead.
        for (int i = 0; i < 3; i++) TestGame.Do("tap TappingProfitManager.gameObject");
        TestGame.Wait(0.2f);
        Assert.True(TestGame.Get<TappingService>().IsTapping.Value);
        Assert.Contains(clips.CurrentAnimation()?.Animation.Name, new[] { "Generic_Idle1", "Gym_1_Idle1" });
    }

    /// <summary>
    /// The chosen co-star runs for 4 * 3600 = 14400 seconds; after about 3 seconds the timer is
    /// between 14397 and 14398 and reads "3h 59m ".
    /// </summary>
    [Fact]
    public void AChosenCoStarDoublesTheLikesWhileTheirTimeRuns()
    {
        BootPastTutorial();
        var player = TestGame.Player;
        var tapping = TestGame.Get<TappingService>();
        var perTap = tapping.CurrentLikesPerTap.Value;
        TestGame.Do("tap HudManager.OpenMenu InfluencerSelectPopup");
        Assert.Equal("active", Show("CoStarPopupManager.CoStarInActive"));
        var first = Show("CoStarPopupManager.CoStarName");
        TestGame.Do("tap CoStarPopupManager.NextInfluencer");
        var shown = Show("CoStarPopupManager.CoStarName");
        Assert.NotEqual(first, shown);

        TestGame.Do("tap CoStarPopupManager.ChooseCoStar");

        // "show" returns text values in quotes, so the quotes are added to each co-star's name
        // before comparing.
        var chosen = TestGame.Get<CoStarRunner>().CoStars.Single(c => "\"" + c.DisplayName + "\"" == shown);
        Assert.Equal(chosen.Id, player.CurrentCoStar.Value);
        Assert.InRange(player.CoStarTimer.Value, 4 * 3600 - 1, 4 * 3600);
        Assert.Equal(Menu.None, TestGame.Get<UIState>().MenuOpen.Value);
        Assert.Equal("active", Show("CoStarPopupManager.CoStarActive"));
        Assert.Equal(perTap * 2, tapping.CurrentLikesPerTap.Value);
        TestGame.Wait(3f);
        Assert.InRange(player.CoStarTimer.Value, 4 * 3600 - 4, 4 * 3600 - 2);
        Assert.Equal("\"3h 59m \"", Show("CoStarPopupManager.CoStarTimerText"));
    }

    /// <summary>
    /// A second choice is refused while the first timer runs. After 10000 seconds away, 14400 -
    /// 10000 = 4400 seconds remain; another 5000 seconds away runs past zero, and the timer stops
    /// at 0 so a new choice is allowed.
    /// </summary>
    [Fact]
    public void NoOtherCoStarCanBeChosenUntilTheTimeOfTheFirstHasRunOutAlsoWhileAway()
    {
        BootPastTutorial();
        var player = TestGame.Player;
        TestGame.Do("tap HudManager.OpenMenu InfluencerSelectPopup");
        TestGame.Do("tap CoStarPopupManager.ChooseCoStar");
        var first = player.CurrentCoStar.Value;

        TestGame.Do("tap HudManager.OpenMenu InfluencerSelectPopup");
        TestGame.Do("tap CoStarPopupManager.NextInfluencer");
        TestGame.Do("tap CoStarPopupManager.ChooseCoStar");
        Assert.Equal(first, player.CurrentCoStar.Value);
        Assert.InRange(player.CoStarTimer.Value, 4 * 3600 - 1, 4 * 3600);

        TestGame.Do("away 10000");
        TestGame.Wait(2f);
        Assert.InRange(player.CoStarTimer.Value, 4 * 3600 - 10000 - 3, 4 * 3600 - 10000);
        TestGame.Do("away 5000");
        TestGame.Wait(2f);
        Assert.Equal(0f, player.CoStarTimer.Value);
        Assert.Equal("active", Show("CoStarPopupManager.CoStarInActive"));

        TestGame.Do("tap HudManager.OpenMenu InfluencerSelectPopup"); // the other co-star is still on show
        TestGame.Do("tap CoStarPopupManager.ChooseCoStar");
        Assert.NotEqual(first, player.CurrentCoStar.Value);
        Assert.InRange(player.CoStarTimer.Value, 4 * 3600 - 1, 4 * 3600);
    }
}
