/*
 * Boots the game per test and drives screens and services through TestGame taps and waits, then
 * reads back what the platform services recorded: Social achievements,
 * AndroidNotifications.Scheduled, XPromoPlugin.Requests, FirebaseAnalytics.Events and
 * Application.OpenedUrls. Helpers cover the steps the tests repeat: reading a shown value,
 * capturing console output, a full pointer tap, building a scene object through GameInstantiator,
 * and recording observable values. Tests that change process-wide state (Time.timeScale, an
 * environment variable, the shared social platform) restore or clear it so later tests are
 * unaffected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Area730.Notifications;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Xunit;

/// <summary>The screens and services around the core loop: achievements, reminders, settings, cross-promotion,
/// review, Android quit, frame rate, menus, analytics, debug buttons and the game's instantiation.</summary>
public class ScreenTests
{
    /// <summary>A player past the tutorial, on the main screen.</summary>
    static string BootPastTutorial()
    {
        // Returns the boot directory so a caller can boot the same saved account again.
        var dir = TestGame.Boot();
        TestGame.Do("tap HudManager.CloseMenus done");
        TestGame.SkipTutorial();
        return dir;
    }

    static string Shown(string line)
    {
        // The host answers a show command as the name, " = " and the value; everything after that
        // separator is returned, with quotes included for strings.
        var said = TestGame.Do(line);
        return said.Substring(said.IndexOf(" = ", StringComparison.Ordinal) + 3);
    }

    /// <summary>What the game prints (the platform's achievement screen prints itself).</summary>
    static string Printed(Action action)
    {
        // Output is redirected only while action runs, and the finally restores the previous
        // writer even if action throws.
        var before = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try { action(); }
        finally { Console.SetOut(before); }
        return writer.ToString();
    }

    /// <summary>A finger on a UI element: pointer enter, down, up, click, exit (as the host's tap does).</summary>
    static void Touch(GameObject go)
    {
        // One event object is reused for all five events, in the order a real finger produces
        // them, and the tenth of a second afterwards lets the UI react.
        var data = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(go, data, ExecuteEvents.pointerEnterHandler);
        ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
        ExecuteEvents.Execute(go, data, ExecuteEvents.pointerClickHandler);
        ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
        TestGame.Wait(0.1f);
    }

    /// <summary>An object of the main scene that the inspector would have configured: built inactive as a
    /// prefab, then copied into the running scene by the game's own instantiator.</summary>
    static GameObject SceneObject(string name, Action<GameObject> configure)
    {
        // The holder is inactive, so the prefab under it runs no Awake or OnEnable while configure
        // sets its fields; only the copy made by GameInstantiator does.
        var holder = new GameObject("Prefabs");
        holder.SetActive(false);
        var prefab = new GameObject(name);
        prefab.transform.SetParent(holder.transform, false);
        configure(prefab);
        return TestGame.Get<GameInstantiator>().Instantiate(prefab);
    }

    static IAchievement[] PlatformAchievements()
    {
        // The result is set from the callback, so this relies on LoadAchievements answering before
        // it returns; otherwise null comes back.
        IAchievement[] loaded = null;
        Social.LoadAchievements(a => loaded = a);
        return loaded;
    }

    /// <summary>
    /// Completing level 9's stage lifts the player to level 10, which unlocks the first achievement
    /// and reports it to the platform and to analytics.
    /// </summary>
    [Fact]
    public void ReachingLevelTenUnlocksAnAchievementOnPlayGamesThatTheSettingsShow()
    {
        BootPastTutorial();
        var player = TestGame.Player;
        // The platform is shared by every game started in this process: forget what earlier games reported.
        ((System.Collections.IDictionary)typeof(Local).GetField("progress", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(Social.Active)).Clear();
        player.Level.LevelNumber.Value = 9; // a player on level 9
        // Events recorded before this point are skipped below, so only the unlock's own analytics
        // event is checked.
        var events = FirebaseAnalytics.Events.Count;

        var stage = TestGame.Get<LevelRunner>().CurrentData.Value;
        // A tap reward of exactly LikesToCompleteStage completes the current stage.
        TestGame.Get<RewardService>().GiveReward(new Reward { Type = RewardType.addToLikes, Amount = stage.LikesToCompleteStage }, IncomeType.Tap);
        TestGame.Wait(1f);

        Assert.Equal(10, player.Level.LevelNumber.Value);
        Assert.Equal(new[] { "ACHIEVEMENT_ID_A_GOOD_START" }, player.UnlockedAchievementIDs.ToArray());
        Assert.Equal("ACHIEVEMENT_ID_A_GOOD_START", FirebaseAnalytics.Events.Skip(events).Single(e => e.Key == "Achievement_Unlocked").Value["Achievement_Name"]);
        var reported = PlatformAchievements().Single();
        Assert.Equal("ACHIEVEMENT_ID_A_GOOD_START", reported.id);
        Assert.True(reported.completed);
        // The platform's achievement screen prints each achievement with its progress, here at
        // 100%.
        Assert.Contains("[ACHIEVEMENT_ID_A_GOOD_START 100%]", Printed(() => TestGame.Do("tap SettingsManager.ShowAchievementUI")));

        // Signed out, the settings' button signs in again instead of showing the achievements.
        TestGame.Get<AchievementService>().Logout();
        // After logout the tap signs the player in again instead of printing the screen, and the
        // permission flag is set once more.
        Assert.DoesNotContain("[Achievements]", Printed(() => TestGame.Do("tap SettingsPopupManager.ShowAchievementUI")));
        Assert.True(Social.localUser.authenticated);
        Assert.True(player.SocialPlatformPermissionState);
    }

    [Fact]
    public void LeavingTheGameSchedulesRemindersAndComingBackCancelsThem()
    {
        TestGame.Boot();
        TestGame.Do("tap HudManager.CloseMenus done"); // a new player: no coins or agents to remind of yet

        // Pausing sends the game to the background, which schedules the reminders; they are read
        // before resuming because coming back cancels them, as the last check shows.
        PlayerLoop.Pause(true);
        var scheduled = AndroidNotifications.Scheduled.ToList();
        PlayerLoop.Pause(false);
        TestGame.Wait(1f);

        // One reminder for each hour count of the LocalNotifications table, in the player's language.
        Assert.Equal(new[] { 24.0, 8, 48, 72 }, scheduled.Select(n => n.Delay.TotalHours));
        Assert.All(scheduled, n => Assert.Equal("Your fans miss you! Come back and stream.", n.Body));
        Assert.All(scheduled, n => Assert.Equal("Idle Tuber Empire", n.Title));
        Assert.Empty(AndroidNotifications.Scheduled);
    }

    [Fact]
    public void ARunningCatTimerAddsAReminderHalfAMinuteBeforeItEnds()
    {
        BootPastTutorial();
        // Watching the cat ad starts the cat timer, which must exceed 30 seconds so the reminder's
        // delay is positive.
        TestGame.Do("tap CatPopupManager.TryShowAd");
        TestGame.Wait(1f);
        var catTimer = TestGame.Player.CatTimer.Value;
        Assert.True(catTimer > 30);

        PlayerLoop.Pause(true);
        var cat = AndroidNotifications.Scheduled.Single(n => n.Body == "The cat is waiting with rewards!");
        PlayerLoop.Pause(false);
        TestGame.Wait(1f);

        // Compared to whole seconds: a 300-second timer gives a reminder 270 seconds out.
        Assert.Equal(catTimer - 30, cat.Delay.TotalSeconds, 0);
        Assert.Empty(AndroidNotifications.Scheduled);
    }

    [Fact]
    public void SettingsTogglesSilenceSoundsAndMusicAndSaveBattery()
    {
        TestGame.Boot();
        var player = TestGame.Player;
        // The id text is compared without its quotes; the popup shows the same id after an "id: "
        // prefix.
        Assert.Equal(player.playerId, Shown("show SettingsManager.PlayerIdText").Trim('"'));
        Assert.Equal("\"Version 1.0\"", Shown("show SettingsManager.VersionText"));
        Assert.Equal("\"id: " + player.playerId + "\"", Shown("show SettingsPopupManager.PlayerIdText"));

        TestGame.Do("tap SettingsManager.SoundToggle"); // checked means off
        Assert.False(player.SoundsOn.Value);
        // Sound off hides the sfx icon, while the audio icon stays on as long as music plays; with
        // both off below it hides too.
        Assert.Equal("inactive", Shown("show HudManager.Sfx"));
        Assert.Equal("active", Shown("show HudManager.Audio"));
        Assert.Equal("on", Shown("show SettingsPopupManager.SoundToggle")); // the popup follows

        TestGame.Do("tap SettingsPopupManager.MusicToggle");
        Assert.False(player.MusicOn.Value);
        Assert.Equal("inactive", Shown("show HudManager.Music"));
        Assert.Equal("inactive", Shown("show HudManager.Audio"));

        TestGame.Do("tap SettingsPopupManager.SoundToggle");
        Assert.True(player.SoundsOn.Value);
        Assert.Equal("active", Shown("show HudManager.Sfx"));
        Assert.Equal("active", Shown("show HudManager.Audio"));

        // Power save drops the target to 30 frames a second, and the second tap brings back 60.
        Assert.Equal(60, Application.targetFrameRate);
        TestGame.Do("tap SettingsManager.PowerSaveOn");
        Assert.True(player.PowerSaveOn.Value);
        TestGame.Wait(2f);
        Assert.Equal("\"30.00 [30.00/30.00]\"", Shown("show UIFps.m_text")); // the game runs at 30 frames a second
        TestGame.Do("tap SettingsManager.PowerSaveOn");
        Assert.Equal(60, Application.targetFrameRate);
    }

    [Fact]
    public void TheCrossPromotionButtonOpensThePromotedAppsPageAndMovesOn()
    {
        BootPastTutorial();
        // Earlier requests are skipped below, so only this test's store and page requests are
        // compared.
        var requests = XPromoPlugin.Requests.Count;
        Assert.Equal("\"CA\"", Shown("show XPromoService.ChangeApp.Value"));

        // The promoted app is not installed, so the tap opens its promo menu and the rotation
        // moves on to the next app.
        TestGame.Do("tap XPromoButton.gameObject");

        Assert.Equal(Menu.CraftAwayXPromo, TestGame.Get<UIState>().MenuOpen.Value); // the app is not installed
        Assert.Equal("\"BA\"", Shown("show XPromoService.ChangeApp.Value"));
        Assert.Equal("\"BA\"", Shown("show XPromoButton.m_xpromoApp")); // the button of the app on show only
        TestGame.Wait(120f); // the rotation comes round again
        Assert.Equal("\"CA\"", Shown("show XPromoButton.m_xpromoApp"));

        TestGame.Do("tap XPromoStoreButton.gameObject");
        TestGame.Do("tap XPromoManager.GotoFBPage");
        // Requests that only check whether an app is installed are filtered out before comparing.
        Assert.Equal(new[] { "openAttributedAppStore CA", "openURL https://www.facebook.com/examplegamepage" },
            XPromoPlugin.Requests.Skip(requests).Where(r => !r.StartsWith("checkForExternalApp")));
    }

    /// <summary>A player past the tutorial with coins and every agent found, who has unlocked none yet.</summary>
    static PlayerData PlayerWhoCanUnlockEveryAgent()
    {
        BootPastTutorial();
        // Every economy runner's agent is marked discovered and the coins are raised to 1e30, so
        // each unlock tap can succeed.
        foreach (var runner in TestGame.Get<GameService>().EconomyRunners.Values)
            runner.AgentState.Value.Discovered.Value = true;
        TestGame.Player.Coins.Value = Big.BigDouble.Parse("1e30");
        TestGame.Wait(0.1f);
        return TestGame.Player;
    }

    static void UnlockNextAgent()
    {
        // The host answers "touched" when the tap reached the unlock panel; the short wait lets
        // the unlock settle before the next one.
        Assert.StartsWith("touched", TestGame.Do("tap UnlockManager.gameObject"));
        TestGame.Wait(0.1f);
    }

    [Fact]
    public void TheThirdAgentUnlockedAsksForAReviewThatOpensTheStore()
    {
        var player = PlayerWhoCanUnlockEveryAgent();
        var uiState = TestGame.Get<UIState>();

        UnlockNextAgent();
        UnlockNextAgent();
        // Two unlocks are not enough; the third opens the review popup.
        Assert.NotEqual(Menu.ReviewPopup, uiState.MenuOpen.Value);
        UnlockNextAgent();
        Assert.Equal(3, player.LifetimeAgentsUnlocked.Value);
        Assert.Equal(Menu.ReviewPopup, uiState.MenuOpen.Value);

        // Reviewing marks the player as reviewed, stores "SA" as the state and opens the game's
        // store page.
        TestGame.Do("tap ReviewPopupManager.ReviewGame");

        Assert.True(player.HasReviewed.Value);
        Assert.Equal("SA", player.ReviewState.Value);
        Assert.Equal(TestGame.Get<GameSettings>().AndroidUpdateUrl, Application.OpenedUrls.Last());
    }

    [Fact]
    public void APlayerWhoSaidTheGameNeedsImprovementIsNotAskedAgain()
    {
        var player = PlayerWhoCanUnlockEveryAgent();
        var menus = new List<Menu>();
        // Every value MenuOpen takes is recorded, so a second showing of the popup would appear as
        // another entry.
        TestGame.Get<UIState>().MenuOpen.Subscribe(new Recorder<Menu>(menus.Add));
        for (int i = 0; i < 3; i++) UnlockNextAgent();
        Assert.Equal(Menu.ReviewPopup, menus.Last());

        TestGame.Do("tap ReviewPopupManager.NeedsImprovement");
        TestGame.Do("tap HudManager.CloseMenus review_answered");
        for (int i = 3; i < 8; i++) UnlockNextAgent(); // the eighth unlock is the next the popup waits for

        Assert.Equal(8, player.LifetimeAgentsUnlocked.Value);
        Assert.Equal(ReviewAppService.NEEDS_IMPROVEMENT, player.ReviewState.Value);
        Assert.False(player.HasReviewed.Value);
        // Across eight unlocks the review popup opened once, because the needs-improvement answer
        // stopped the eighth from asking again.
        Assert.Single(menus, Menu.ReviewPopup);
    }

    [Fact]
    public void BackClosesTheOpenMenuThenItsTabThenAsksToQuit()
    {
        BootPastTutorial();
        var uiState = TestGame.Get<UIState>();
        TestGame.Do("tap HudManager.OpenMenu Agents");
        TestGame.Do("tap HudManager.OpenMenu CatAdEntry");

        // The first back closes the cat ad menu and leaves the Agents tab, the second closes the
        // tab, and the third, with nothing open, offers to quit.
        TestGame.Do("back");
        Assert.Equal((Menu.None, Menu.Agents), (uiState.MenuOpen.Value, uiState.ParentMenuOpen.Value));
        TestGame.Do("back");
        Assert.Equal((Menu.None, Menu.None), (uiState.MenuOpen.Value, uiState.ParentMenuOpen.Value));
        TestGame.Do("back");
        Assert.Equal(Menu.AndroidQuitPopup, uiState.MenuOpen.Value);
    }

    [Fact]
    public void QuittingFromTheAndroidQuitMenuSavesThePlayerFirst()
    {
        var dir = TestGame.Boot();
        TestGame.Do("tap HudManager.CloseMenus done");
        TestGame.Wait(2f); // past the save throttle after the start's save

        // The quit button saves before quitting, so the stored save names app_quit as its source.
        TestGame.Do("tap AndroidQuitButton.Quit");
        Assert.True(PlayerLoop.HasQuit);
        Assert.Equal("app_quit", SavedBase(dir)["LastSavedBy"].GetValue<string>());

        TestGame.Boot(dir);
        // The save kept the tutorial step reached by the "done" tap.
        Assert.Equal(1, TestGame.Player.TutorialStep.Value);
    }

    /// <summary>The player's save on the game server.</summary>
    static System.Text.Json.Nodes.JsonNode SavedBase(string dir)
    {
        // Reads the server's store file from the boot directory; Single expects exactly one
        // account, and the save itself is a JSON string inside the user data's Base entry, so it
        // is parsed a second time.
        var store = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(dir, PlayFab.PlayFabServer.StoreFileName)));
        var account = store["Accounts"].AsObject().Single().Value;
        return System.Text.Json.Nodes.JsonNode.Parse(account["UserData"]["Base"]["Value"].GetValue<string>());
    }

    [Fact]
    public void TheFrameRateIsMeasuredOutsideMenusOnly()
    {
        BootPastTutorial();
        var frameRate = TestGame.Get<FrameRateService>();
        TestGame.Wait(1f);
        // Outside menus the measured rate matches the 60 frames a second target, within one.
        Assert.Equal(60f, frameRate.FramesPerSecond.Value, 1);
        Assert.Equal(FrameRateStatus.NORMAL, frameRate.FrameRatePerformance.Value);

        TestGame.Do("tap HudManager.OpenMenu Shop");
        // Opening a menu pins the reading at NORMAL_FRAMERATE_THRESHOLD instead of measuring.
        Assert.Equal(FrameRateService.NORMAL_FRAMERATE_THRESHOLD, frameRate.FramesPerSecond.Value);
        Time.timeScale = 4f; // each frame's deltaTime reads 4/60 s: 15 fps, not sampled while the menu is open
        try
        {
            TestGame.Wait(1f);
            Assert.Equal(FrameRateService.NORMAL_FRAMERATE_THRESHOLD, frameRate.FramesPerSecond.Value);
            TestGame.Do("tap HudManager.CloseParentMenu closed");
            TestGame.Wait(1f);
            // Once the menu closes, sampling resumes and reads 15 frames a second; the finally
            // resets the time scale for later tests.
            Assert.Equal(15f, frameRate.FramesPerSecond.Value, 1);
        }
        finally { Time.timeScale = 1f; }
    }

    [Fact]
    public void MenusOpenAndCloseFromTheHudAndShowTheirScreens()
    {
        BootPastTutorial();
        var uiState = TestGame.Get<UIState>();
        // Three scene objects: one shown while Shop is the parent menu, one while ReviewPopup is
        // the open menu, and a tab whose Toggle stands for the Map menu.
        var shop = SceneObject("ShopScreen", go => go.AddComponent<ParentMenuOpener>().menus = new[] { Menu.Shop });
        var review = SceneObject("ReviewScreen", go => go.AddComponent<MenuOpener>().menus = new[] { Menu.ReviewPopup });
        var mapTab = SceneObject("MapTab", go =>
        {
            var tab = go.AddComponent<TogglingManager>();
            tab.Toggle = go.AddComponent<Toggle>();
            tab.Menu = Menu.Map;
        });

        TestGame.Do("tap HudManager.OpenMenu Shop");
        TestGame.Do("tap HudManager.OpenMenu ReviewPopup");
        Assert.True(shop.activeSelf);
        Assert.True(review.activeSelf);
        // Closing menus hides the child screen but leaves the parent's, and closing the parent
        // menu then hides the shop.
        TestGame.Do("tap HudManager.CloseMenus back");
        Assert.False(review.activeSelf);
        Assert.True(shop.activeSelf);
        TestGame.Do("tap HudManager.CloseParentMenu back");
        Assert.False(shop.activeSelf);

        // Touching the tab makes Map the parent menu; opening Shop takes the slot and unchecks the
        // tab.
        Touch(mapTab);
        Assert.Equal(Menu.Map, uiState.ParentMenuOpen.Value);
        TestGame.Do("tap HudManager.OpenMenu Shop"); // another tab takes the parent slot
        Assert.False(mapTab.GetComponent<Toggle>().isOn);
        // The first touch checks the tab again and the second unchecks it, which leaves no parent
        // menu.
        Touch(mapTab);
        Touch(mapTab);
        Assert.Equal(Menu.None, uiState.ParentMenuOpen.Value);

        var clicks = new List<string>();
        uiState.ObjectClicks.Subscribe(new Recorder<string>(clicks.Add));
        // clickObject is reported on ObjectClicks; OpenURL is not, and reaches the plugin as an
        // openURL request instead.
        TestGame.Do("tap HudManager.clickObject Credits");
        TestGame.Do("tap HudManager.OpenURL https://example.com/credits");
        Assert.Equal(new[] { "Credits" }, clicks);
        Assert.Equal("openURL https://example.com/credits", XPromoPlugin.Requests.Last());
    }

    /// <summary>
    /// Passes each observed value to next; an error from the stream is rethrown so the test fails,
    /// and completion is ignored.
    /// </summary>
    sealed class Recorder<T> : IObserver<T>
    {
        readonly Action<T> next;
        public Recorder(Action<T> next) { this.next = next; }
        public void OnNext(T value) => next(value);
        public void OnError(Exception error) => throw error;
        public void OnCompleted() { }
    }

    [Fact]
    public void ATutorialStepReachesAnalyticsWithTheGlobalParameters()
    {
        TestGame.Boot();
        var before = FirebaseAnalytics.Events.Count;

        TestGame.Do("tap HudManager.CloseMenus done"); // the character is made: tutorial step 1

        // Only events after the boot are searched, and exactly one stage-complete event must be
        // among them.
        var step = FirebaseAnalytics.Events.Skip(before).Single(e => e.Key == "FTUE_Stage_Complete").Value;
        Assert.Equal("2_WaitForSelectLocation", step["FTUE_Stage"]);
        Assert.Equal("1", step["FTUE_Stage_ID"]);
        Assert.Equal("1", step["Session_Number"]);
        Assert.Equal("1", step["Max_Level"]);
        Assert.Equal("0", step["Prestiges"]);
        Assert.Equal(TestGame.Player.OwnedItems.Count.ToString(), step["Clothes_Owned"]);
        // Besides the tutorial's stage name and id, the event carries the global parameters such
        // as session, max level, prestiges and clothes owned, sixteen in all.
        Assert.Equal(16, step.Count);
    }

    /// <summary>The title's settings on the game server (PlayFab title data), as its operators set them.</summary>
    static void WithTitleSettings(string settingsJson, Action run)
    {
        // The settings JSON is serialized as a string value, giving {"Settings":"..."} with the
        // inner JSON escaped; the environment variable points the game server at the file and is
        // cleared in finally even if run throws.
        var file = Path.Combine(Path.GetTempPath(), "title-" + Guid.NewGuid().ToString("N") + ".json");
        File.WriteAllText(file, "{\"Settings\":" + System.Text.Json.JsonSerializer.Serialize(settingsJson) + "}");
        Environment.SetEnvironmentVariable("PLAYFAB_TITLE_DATA_FILE", file);
        try { run(); }
        finally { Environment.SetEnvironmentVariable("PLAYFAB_TITLE_DATA_FILE", null); }
    }

    [Fact]
    public void TheDebugGoalButtonCompletesTheGoalsOnlyInADebugBuild()
    {
        BootPastTutorial();
        var completed = TestGame.Player.PlayerGoalsCompleted.Value;
        TestGame.Do("tap GoalUIManager.DBGCompleteAllGoals");
        TestGame.Wait(1f);
        // Without a debug build the button leaves the completed goals unchanged.
        Assert.Equal(completed, TestGame.Player.PlayerGoalsCompleted.Value);

        WithTitleSettings("{\"DebugBuild\":true}", () =>
        {
            BootPastTutorial();
            Assert.True(TestGame.Get<GameSettings>().DebugBuild);
            completed = TestGame.Player.PlayerGoalsCompleted.Value;
            TestGame.Do("tap GoalUIManager.DBGCompleteAllGoals");
            TestGame.Wait(1f);
            // In a debug build the tap completes and claims three goals.
            Assert.Equal(completed + 3, TestGame.Player.PlayerGoalsCompleted.Value);
            Assert.Equal(completed + 3, TestGame.Player.PlayerGoalsClaimed.Value);
        });
    }

    [Fact]
    public void TheGamesCopiesOfPrefabsAreInjected()
    {
        TestGame.Boot();

        // The slot panels AgentInstantiator copies: their nested unlock panels show their agents' names.
        var names = UnityEngine.Object.FindObjectsOfType<UnlockManager>()
            .Select(u => ((Text)typeof(UnlockManager).GetField("AgentNameText", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(u)).text);
        Assert.Equal(new[] { "Luna", "Emily", "Jordan", "Cole", "Anna", "Leo", "Mia", "Kai" }, names);
    }
}
