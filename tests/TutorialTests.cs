using System.Linq;
using Big;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The tutorial: its steps as a new player walks them, and the parts of the game each step opens.</summary>
public class TutorialTests
{
    /// <summary>The user reads the tutorial's bubbles: taps the ones that wait for a tap and picks the first
    /// option, until the step moves on.</summary>
    static void Talk(PlayerData p, int untilStep, float seconds = 20f)
    {
        for (float t = 0; t < seconds && p.TutorialStep.Value < untilStep; t += 0.5f)
        {
            TestGame.Do("tap TutorialManager.m_comment.SkipTouchLayer");
            TestGame.Do("tap TutorialManager.m_option1.button");
            TestGame.Wait(0.5f);
        }
    }

    static void Swipe(int taps)
    {
        for (int i = 0; i < taps; i++) TestGame.Do("tap TappingProfitManager.gameObject");
    }

    [Fact]
    public void ANewPlayerIsWalkedFromCharacterCreationToTheFirstCoins()
    {
        TestGame.Boot();
        var p = TestGame.Player;
        var ui = TestGame.Get<UIState>();
        Assert.Equal(0, p.TutorialStep.Value);
        Assert.Equal(Menu.CharacterCreation, ui.MenuOpen.Value);

        TestGame.Do("tap HudManager.CloseMenus done");
        Assert.Equal(1, p.TutorialStep.Value);
        Assert.Equal(Menu.Map, ui.ParentMenuOpen.Value);
        Assert.Equal(Menu.PrestigeGoLive, ui.MenuOpen.Value);

        TestGame.Do("tap MapManager.Locations.0"); // Nightclub_1
        TestGame.Do("tap MapManager.GoToLocationButton");
        Assert.Equal(2, p.TutorialStep.Value);
        Assert.Equal(Menu.None, ui.ParentMenuOpen.Value);

        // The superstar's visit: "Want some gems?", and the gems
        TestGame.Wait(2f);
        Assert.Equal("Time to become a star!", TestGame.Shown("TutorialManager.m_comment.Comment"));
        Talk(p, 3);
        Assert.Equal(3, p.TutorialStep.Value);
        Assert.Equal(TestGame.Get<GameSettings>().TutorialGemRewardAmount, p.Gems.Value);

        // The wardrobe: the first clothes bought with them
        TestGame.Do("tap HudManager.OpenMenu Wardrobe");
        Assert.Equal(4, p.TutorialStep.Value);
        TestGame.Wait(3f);
        var item = UnityEngine.Object.FindObjectsOfType<WardrobeItem>()
            .First(w => TestGame.Field<GameObject>(w, "priceNode").activeSelf && TestGame.Field<Text>(w, "priceText").text != "0");
        TestGame.Field<Toggle>(item, "toggle").isOn = true;
        var bought = p.Avatar.SelectedItemData.Value;
        TestGame.Do("tap WardrobeManager.BuySelectedItem");
        Assert.Equal(5, p.TutorialStep.Value);
        Assert.Equal(100 - bought.price, p.Gems.Value);
        Assert.Contains(bought.id, p.OwnedItems);
        TestGame.Do("tap HudManager.CloseParentMenu done");
        Assert.Equal(6, p.TutorialStep.Value);

        // The superstar tells of Fametube; the player opens an account
        Talk(p, 7);
        Assert.Equal(7, p.TutorialStep.Value);
        TestGame.Do("tap HudManager.OpenMenu FametubeCreateAccount");
        Assert.Equal(8, p.TutorialStep.Value);
        Assert.Equal("FametubeManager.CreateAccountButton is not interactable", TestGame.Do("tap FametubeManager.CreateAccountButton"));
        TestGame.Do("tap FametubeManager.NameInputField Stella");
        TestGame.Do("tap FametubeManager.CheckNameField");
        TestGame.Wait(0.5f);
        Assert.Equal("Stella", p.Avatar.DisplayName.Value);
        Assert.Equal("interactable", TestGame.Shown("FametubeManager.CreateAccountButton"));
        TestGame.Do("tap FametubeManager.CreateAccountButton");
        Assert.Equal(9, p.TutorialStep.Value);
        TestGame.Do("tap HudManager.CloseParentMenu done");
        Assert.Equal(10, p.TutorialStep.Value);

        // Going live: ten taps, which earn nothing yet
        TestGame.Wait(5f);
        Swipe(10);
        Assert.Equal(11, p.TutorialStep.Value);
        Assert.Equal(BigDouble.ZERO, p.BufferedLikes.Value);

        // The first likes fill the first stage, which pays the first coin
        TestGame.Wait(11f);
        Assert.Equal("Let's get 10 likes!", TestGame.Shown("TutorialManager.m_comment.Comment"));
        for (int i = 0; i < 300 && p.TutorialStep.Value == 11; i++) Swipe(1);
        Assert.Equal(12, p.TutorialStep.Value);
        Assert.Equal(2, p.Level.LevelNumber.Value);
        Assert.True(p.Coins.Value >= 1);
    }

    [Fact]
    public void ASkipWhileTheSuperstarIsOnHerWayLeavesNoSuperstarOnStage()
    {
        TestGame.Boot();
        var p = TestGame.Player;
        TestGame.Do("tap HudManager.CloseMenus done");
        TestGame.Do("tap MapManager.Locations.0"); // Nightclub_1
        TestGame.Do("tap MapManager.GoToLocationButton");
        TestGame.Wait(4.2f); // the first bubble has hidden; the superstar comes a second later
        TestGame.Get<TutorialService>().SkipAllTutorials();
        TestGame.Wait(5f);
        Assert.Equal(TutorialService.end, p.TutorialStep.Value);
        var stage = TestGame.Field<Transform>(TestGame.Find<AvatarManager>(), "bossContainer");
        Assert.DoesNotContain(stage.GetComponentsInChildren<OtherAvatarController>(true), a => a.gameObject.activeInHierarchy);
    }

    [Fact]
    public void EachPartOfTheStreamOpensAtItsTutorialStep()
    {
        TestGame.Boot();
        var p = TestGame.Player;
        var tapping = TestGame.Get<TappingService>();
        TestGame.Do("tap HudManager.CloseMenus done");
        TestGame.Wait(0.5f);

        // Before step 9 a tap neither animates the stream nor earns
        p.TutorialStep.Value = 8;
        Swipe(3);
        Assert.Equal(0f, tapping.TappingIntensity.Value);
        Assert.Equal(BigDouble.ZERO, p.BufferedLikes.Value);
        // Step 9: the stream reacts to taps, still without likes
        p.TutorialStep.Value = 9;
        Swipe(3);
        Assert.True(tapping.TappingIntensity.Value > 0f);
        Assert.Equal(BigDouble.ZERO, p.BufferedLikes.Value);
        // Step 11: taps earn likes
        p.TutorialStep.Value = 11;
        Swipe(3);
        Assert.True(p.BufferedLikes.Value > 0);

        // Luna hired, but her likes wait for step 20; the timeline waits for step 18
        p.AgentStates.First(a => a.Agent.id == "Luna").Discovered.Value = true;
        p.Coins.Value = 1000;
        p.TutorialStep.Value = 17;
        TestGame.Wait(0.5f);
        TestGame.Do("tap HudManager.OpenMenu Agents");
        TestGame.Do("tap UnlockManager.gameObject");
        Assert.True(TestGame.Get<GameService>().EconomyRunners[1].myState.Active.Value);
        TestGame.Do("tap HudManager.CloseParentMenu done");
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<TimelineProgression.LevelItem>());
        var likes = p.PrestigeLikes.Value;
        TestGame.Wait(3f);
        Assert.Equal(likes, p.PrestigeLikes.Value);

        p.TutorialStep.Value = 18;
        TestGame.Wait(0.5f);
        Assert.Equal(19, UnityEngine.Object.FindObjectsOfType<TimelineProgression.LevelItem>().Length);

        p.TutorialStep.Value = 20;
        TestGame.Do("tap HudManager.CloseParentMenu done");
        likes = p.PrestigeLikes.Value;
        TestGame.Wait(3f);
        Assert.True(p.PrestigeLikes.Value > likes);
    }
}
