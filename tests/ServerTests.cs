/*
 * Boots the game through TestGame and checks how the start and the running game deal with the
 * server: lost connections, the minimum app version, remote settings, pausing, pay for time away,
 * the followers leaderboard and linking the account to Facebook. The server is steered by the
 * static PlayFabServer.Fail flag and by environment variables that point at temporary JSON files.
 * Each test resets these in a finally block, so a failed assertion cannot leave later tests
 * offline or reading another test's file. Boot returns the data folder, so a test can Quit and
 * Boot the same folder to see what a restart reads back. The active scene name and the text of
 * MNPopup.Showing show where a start stopped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Big;
using JSON;
using PlayFab;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ServerTests
{
    [Fact]
    public void AStartThatCannotReachTheServerOffersARetryUntilItConnects()
    {
        // Set before Boot so the very first login fails. The finally block clears it even if an
        // assertion throws.
        PlayFabServer.Fail = true;
        try
        {
            TestGame.Boot();
            Assert.Equal("Initialize", SceneManager.GetActiveScene().name);
            Assert.StartsWith("No connection", MNPopup.Showing?.ToString());

            // The flag is still set here, so Retry must leave the start in Initialize and show the
            // same dialog again rather than move on.
            TestGame.Do("popup Retry"); // still offline: the dialog comes back
            TestGame.Wait(1f);
            Assert.Equal("Initialize", SceneManager.GetActiveScene().name);
            Assert.StartsWith("No connection", MNPopup.Showing?.ToString());

            // Retry succeeds only once the flag is cleared; the three-second wait covers login and
            // the scene load.
            PlayFabServer.Fail = false;
            TestGame.Do("popup Retry");
            TestGame.Wait(3f);
        }
        finally
        {
            PlayFabServer.Fail = false;
        }
        // These checks sit after the finally block, so they run with the server reachable again.
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        Assert.Null(MNPopup.Showing);
        // A non-empty playerId shows the login really finished, not just the scene change.
        Assert.False(string.IsNullOrEmpty(TestGame.Player.playerId));
    }

    [Fact]
    public void AnAppOlderThanTheServersMinimumVersionCanOnlyBeUpdated()
    {
        // A unique name per run keeps repeated or parallel runs from reading each other's title
        // data.
        var titleData = Path.Combine(Path.GetTempPath(), "title-" + Guid.NewGuid().ToString("N") + ".json");
        Environment.SetEnvironmentVariable("PLAYFAB_TITLE_DATA_FILE", titleData);
        try
        {
            // A minimum equal to the app's version still lets the start reach Main; only a higher
            // one, such as "1.0.1" next, blocks it.
            File.WriteAllText(titleData, "{\"Settings\":{\"MinimumSupportedVersionAndroid\":\"1.0\"}}"); // the app's own version
            TestGame.Boot();
            Assert.Equal("Main", SceneManager.GetActiveScene().name);

            File.WriteAllText(titleData, "{\"Settings\":{\"MinimumSupportedVersionAndroid\":\"1.0.1\"}}");
            TestGame.Boot();
            Assert.Equal("Initialize", SceneManager.GetActiveScene().name);
            Assert.StartsWith("Update needed", MNPopup.Showing?.ToString());
            TestGame.Do("popup Update"); // opens the store, and the dialog stays
            TestGame.Wait(1f);
            Assert.Equal("Initialize", SceneManager.GetActiveScene().name);
            Assert.StartsWith("Update needed", MNPopup.Showing?.ToString());

            // It is the login's own check that stops the start.
            var payload = JSONObject.Create("{\"TitleData\":{\"Settings\":\"{\\\"MinimumSupportedVersionAndroid\\\":\\\"2.0\\\"}\"}}");
            // Settings is nested as a JSON string inside TitleData, so its quotes are escaped
            // twice, once for C# and once for the inner JSON. Calling
            // InitPlayerDataAndClaimSession directly with a minimum of "2.0" shows that this
            // method itself throws VersionMismatchException.
            Assert.Throws<VersionMismatchException>(() => { TestGame.Get<PlayerDataInitializer>().InitPlayerDataAndClaimSession(payload); });
        }
        finally
        {
            // Clearing the variable makes later Boots fall back to their default title data.
            Environment.SetEnvironmentVariable("PLAYFAB_TITLE_DATA_FILE", null);
            File.Delete(titleData);
        }
    }

    [Fact]
    public void RemoteConfigTablesAndSettingsApplyFromTheNextStart()
    {
        // FriendBonusX is in both messages (0.05 first, 0.07 second), SaveThrottleSeconds only in
        // the first and MaxFriendBonusX only in the second. The table's escaped tab and newline
        // are stored as real characters, as the next assertion checks.
        const string first = "{\"Config\":{\"test_table\":\"a\\tb\\nc\\td\"},\"Settings\":{\"FriendBonusX\":0.05,\"SaveThrottleSeconds\":3}}";
        const string second = "{\"Settings\":{\"FriendBonusX\":0.07,\"MaxFriendBonusX\":4}}";
        var remote = Path.Combine(Path.GetTempPath(), "remote-" + Guid.NewGuid().ToString("N") + ".json");
        // The file keeps each message as a string under its own key, in the order they arrive.
        File.WriteAllText(remote, new JsonObject { ["first"] = first, ["second"] = second }.ToJsonString());
        Environment.SetEnvironmentVariable("REMOTE_CONFIG_FILE", remote);
        try
        {
            var dir = TestGame.Boot();
            Assert.Equal("a\tb\nc\td", StringCache.Stored("Config/test_table"));
            // parseConfig must return exactly two pairs: the table, then a single Settings entry
            // equal to what the start cached. This means the two messages' settings are merged
            // into one string.
            var cached = new KeyValuePair<string, string>("Settings", StringCache.Stored("Settings"));
            Assert.Equal(new[] { new KeyValuePair<string, string>("Config/test_table", "a\tb\nc\td"), cached },
                TestGame.Get<ConfigLoader>().parseConfig("{\"content\":[" + first + "," + second + "]}"));

            // Quit and Boot on the same folder, because the settings take effect only on the next
            // start.
            TestGame.Quit();
            TestGame.Boot(dir);
            var settings = TestGame.Get<GameSettings>();
            var defaults = new GameSettings();
            Assert.Equal(0.05f, settings.FriendBonusX); // the first message's value wins
            // Comes from the second message, so merging keeps keys that the first message lacks.
            Assert.Equal(4f, settings.MaxFriendBonusX);
            Assert.Equal(3, settings.SaveThrottleSeconds);
            // Keys absent from both messages keep GameSettings' defaults.
            Assert.Equal(defaults.CatDuration, settings.CatDuration);
            Assert.Equal(defaults.RenameAvatarCooldownMinutes, settings.RenameAvatarCooldownMinutes);
        }
        finally
        {
            Environment.SetEnvironmentVariable("REMOTE_CONFIG_FILE", null);
            File.Delete(remote);
        }
    }

    [Fact]
    public void PausingFreezesTheGameAndResumingSetsTheClockByTheServer()
    {
        TestGame.Boot();
        var app = TestGame.Get<ApplicationStateService>();
        var clock = TestGame.Get<ExternalTimeService>();
        var seen = new List<(ApplicationStateTransition.State state, float timeScale)>();
        // Records Time.timeScale together with each new state, so the test can see the game was
        // already frozen when PAUSED was published.
        UniRx.ObservableExtensions.Subscribe(app.StateTransition, t => seen.Add((t.newState, Time.timeScale)));
        seen.Clear(); // the state at the start
        TestGame.Wait(2f); // past the save throttle after the start's save
        // The server-synced clock before leaving; after "away 300" it must have moved about 300
        // seconds.
        long before = clock.NowTicks();

        TestGame.Do("away 300");

        // Exactly one pause and one resume, in that order.
        Assert.Equal(new[] { ApplicationStateTransition.State.PAUSED, ApplicationStateTransition.State.PLAYING }, seen.Select(s => s.state));
        Assert.Equal(0f, seen[0].timeScale);
        Assert.True(app.StateTransition.Value.IsResuming());
        Assert.Equal(1f, Time.timeScale);
        Assert.InRange(TimeSpan.FromTicks(clock.NowTicks() - before).TotalSeconds, 299.9, 301); // the engine's float clock loses ms late in a run
        // The pause saves at once. The resume's save lands only after the further wait, so right
        // after resuming the last save is still the pause's.
        Assert.Equal("app_pause", TestGame.Player.LastSavedBy);
        TestGame.Wait(2.5f);
        Assert.Equal("app_resume", TestGame.Player.LastSavedBy);

        // A resume whose clock sync fails counts as a failed save: the game restarts offline.
        PlayFabServer.Fail = true;
        try
        {
            // With the server failing, the resume's clock sync fails even after only ten seconds
            // away, and the game goes back to Initialize.
            TestGame.Do("away 10");
            TestGame.Wait(1f);
            Assert.Equal("Initialize", SceneManager.GetActiveScene().name);
            Assert.StartsWith("No connection", MNPopup.Showing?.ToString());
        }
        finally
        {
            PlayFabServer.Fail = false;
        }
    }

    [Fact]
    public void AfterTenMinutesAwayTheWelcomeBackPopupPaysWhatTheAgentsEarned()
    {
        TestGame.Boot();
        var p = TestGame.Player;
        var game = TestGame.Get<GameService>();
        var settings = TestGame.Get<GameSettings>();
        var slot = p.SlotStates.First(s => s.Slot == 1);
        // The slot's agent must be discovered and invested in before it earns anything.
        p.AgentStates.Find(a => a.Agent == slot.Agent.Value).Discovered.Value = true;
        slot.InvestmentLevel.Value = 10; // an agent at work
        TestGame.Wait(3f);
        // The rate is read after a wait, once it has had time to update from the new investment
        // level.
        var perSecond = game.TotalEarningsPerSecond.Value;
        Assert.True(perSecond > 0);
        var coins = p.Coins.Value;
        var likes = p.PrestigeLikes.Value;

        // 700 seconds is past ten minutes, so this absence brings the popup; the 120-second one
        // below does not.
        TestGame.Do("away 700");
        TestGame.Wait(3f);

        var away = game.TotalLikesWhileAway.Value;
        Assert.InRange(away.ToDouble(), perSecond.ToDouble() * 699, perSecond.ToDouble() * 701); // whole seconds
        Assert.True(game.WelcomeBackActive.Value);
        // Coins gain away × CoinsPerLike × IdleCoinMultiplier, while prestige likes gain away ×
        // IdleCoinMultiplier without CoinsPerLike.
        var paid = away * settings.CoinsPerLike * settings.IdleCoinMultiplier;
        Assert.Equal(paid.ToDouble(), (p.Coins.Value - coins).ToDouble(), 6);
        Assert.Equal((away * settings.IdleCoinMultiplier).ToDouble(), (p.PrestigeLikes.Value - likes).ToDouble(), 6);
        // The popup text is the pay floored to two decimals and formatted with two decimals by the
        // Big library.
        Assert.Equal("\"" + paid.Floor(2).ToString(2) + "\"", TestGame.Do("show WelcomeBackManager.GoldEarnedText").Split(" = ")[1]);

        coins = p.Coins.Value;
        TestGame.Do("tap WelcomeBackManager.DoubleButton"); // an ad doubles the pay
        TestGame.Wait(1f);
        // The ad pays the same amount again, so the absence is paid twice in total.
        Assert.Equal(paid.ToDouble(), (p.Coins.Value - coins).ToDouble(), 6);
        TestGame.Do("tap WelcomeBackManager.WelcomeBack");
        Assert.False(game.WelcomeBackActive.Value);

        // A short absence is paid without the popup.
        coins = p.Coins.Value;
        TestGame.Do("away 120");
        TestGame.Wait(1f);
        // Coins still rise even though no popup opens.
        Assert.True(p.Coins.Value > coins);
        Assert.False(game.WelcomeBackActive.Value);
    }

    [Fact]
    public void TheFollowersLeaderboardShowsTheTopAndThePlayersOwnPlace()
    {
        // A fresh folder, so the seeded store file is the one the server reads on Boot.
        var dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // Followers are 100 + 2 × i for i from 0 to 54, so the top entry is i = 54 with 208.
        SeedAccounts(dir, 55); // other players with 100, 102, ... 208 followers
        TestGame.Boot(dir);
        var p = TestGame.Player;
        var board = TestGame.Get<FollowersLeaderboardService>();

        TestGame.Do("tap HudManager.CloseMenus done"); // the leaderboard starts after the first tutorial step
        TestGame.Wait(1f);
        var entries = board.GlobalLeaderboardPlayers.Value;
        Assert.Equal(208, entries[0].StatValue);
        Assert.Equal("Streamer54", entries[0].DisplayName);
        // Positions are zero-based: 0 to 49 for the top 50.
        Assert.Equal(Enumerable.Range(0, 50), entries.Take(50).Select(e => e.Position));
        // Without a score the player stands last, shown after the top 50 with the players around.
        Assert.Equal(p.playerId, board.CurrentPlayerEntry.Value.PlayerId);
        // After the 55 seeded players (positions 0 to 54), a player without a score comes next at
        // 55.
        Assert.Equal(55, board.CurrentPlayerEntry.Value.Position);
        // 53 means the top 50 plus three more rows for the player's place.
        Assert.Equal(53, entries.Count);

        TestGame.Do("tap FametubeManager.NameInputField Me Myself");
        TestGame.Do("tap FametubeManager.CheckNameField");
        // 121 followers: seeded values above it need 100 + 2i > 121, so i is 11 to 54. That is 44
        // players, hence position 44.
        p.Followers.Value = 121;
        TestGame.Do("away 1"); // saved on pause; the board is read again on resume
        TestGame.Wait(3f);
        entries = board.GlobalLeaderboardPlayers.Value;
        // With the player inside the top 50, no extra rows are added.
        Assert.Equal(50, entries.Count);
        Assert.Equal(44, board.CurrentPlayerEntry.Value.Position); // behind the 44 players with more
        Assert.Equal("Me Myself", board.CurrentPlayerEntry.Value.DisplayName);
        Assert.Equal(121, board.CurrentPlayerEntry.Value.StatValue);

        TestGame.Wait(2f); // the board's rows are laid out one a frame
        var row = UnityEngine.Object.FindObjectsOfType<LeaderboardItem>().Single(i => i.LeaderboardPlayerId == p.playerId);
        // The row shows rank one-based with a dot: position 44 becomes "45.".
        Assert.Equal("45.", Shown(row, "Rank"));
        Assert.Equal("Me Myself", Shown(row, "PlayerName"));
        Assert.Equal("121", row.FollowerAmount.text);
    }

    [Fact]
    public void CloudSyncLinksThePlayersServerAccountToFacebook()
    {
        TestGame.Boot();
        TestGame.Do("tap FriendViewerManager.AddFriendAgentButton"); // logs in to Facebook
        TestGame.Wait(1f);
        TestGame.Do("tap SettingsPopupManager.CloudSyncButton");

        Assert.False(TestGame.Player.CloudSyncConflict.Value);
        // Right after syncing, the resolved account is the player's own and shows no conflict.
        Assert.Equal(TestGame.Player.playerId, new PlayFabAccountIds(TestGame.Get<AccountLinkService>().ResolvedAccount.Value).PlayFabId);
        JSONObject login = null;
        UniRx.ObservableExtensions.Subscribe(TestGame.Get<PlayFabClient>().LoginAndGetInfo(), l => login = l);
        // A fresh login now carries both the player's id and the Facebook user's id, which proves
        // the link was stored on the server.
        var next = new PlayFabAccountIds(login);
        Assert.Equal(TestGame.Player.playerId, next.PlayFabId);
        Assert.Equal(Facebook.Unity.AccessToken.CurrentAccessToken.UserId, next.FacebookId);
    }

    [Fact]
    public void ASecondPlayersCloudSyncWithTheSameFacebookUserOpensTheConflictWithBothSaves()
    {
        var first = TestGame.Boot();
        TestGame.Do("tap FriendViewerManager.AddFriendAgentButton");
        TestGame.Wait(1f);
        TestGame.Do("tap SettingsPopupManager.CloudSyncButton");
        var firstId = TestGame.Player.playerId;
        TestGame.Quit();

        var second = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(second);
        // Only the server store is copied and no local save, so this Boot creates a new player on
        // the same server.
        File.Copy(Path.Combine(first, PlayFabServer.StoreFileName), Path.Combine(second, PlayFabServer.StoreFileName));
        TestGame.Boot(second); // the same server, another device
        TestGame.Do("tap FriendViewerManager.AddFriendAgentButton");
        TestGame.Wait(1f);
        TestGame.Do("tap SettingsPopupManager.CloudSyncButton");

        // The second link finds the Facebook user already tied to the first player and opens the
        // conflict popup.
        Assert.Equal(Menu.CloudSyncPopup, TestGame.Get<UIState>().MenuOpen.Value);
        var saves = TestGame.Get<AccountLinkService>().SocialAccountConflict.Value;
        Assert.NotEqual(firstId, TestGame.Player.playerId);
        // LocalData holds the new player and SocialData the first one, so the popup can offer both
        // saves.
        Assert.Equal(TestGame.Player.playerId, new PlayFabAccountIds(saves.LocalData).PlayFabId);
        Assert.Equal(firstId, new PlayFabAccountIds(saves.SocialData).PlayFabId);
        Assert.True(saves.SocialData.asJSONObject("InfoResultPayload").asJSONObject("UserData").HasField("Base")); // the first player's save
        // The player's conflict flag stays false while the choice is still open.
        Assert.False(TestGame.Player.CloudSyncConflict.Value);
    }

    /// <summary>
    /// Reads a private Text field by reflection. It throws if the field does not exist or is not a
    /// Text.
    /// </summary>
    static string Shown(object owner, string textField) =>
        ((UnityEngine.UI.Text)owner.GetType().GetField(textField, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(owner)).text;

    /// <summary>Other players' accounts, as the PlayFab stand-in keeps them in the data folder.</summary>
    static void SeedAccounts(string dir, int count)
    {
        // All accounts go into one store, keyed by id, with an empty Sessions object.
        var accounts = new JsonObject();
        for (int i = 0; i < count; i++)
        {
            // 13 zeros plus three digits make 16-character ids for i up to 999.
            var id = "0000000000000" + i.ToString("000");
            accounts[id] = new JsonObject
            {
                ["PlayFabId"] = id,
                ["DisplayName"] = "Streamer" + i.ToString("00"),
                ["Created"] = "2018-01-01T00:00:00.000Z",
                ["DataVersion"] = 0,
                ["UserData"] = new JsonObject(),
                ["Statistics"] = new JsonObject { ["Followers"] = new JsonObject { ["Value"] = 100 + 2 * i, ["Version"] = 0 } },
                ["Friends"] = new JsonArray(),
                ["CustomId"] = "seed-" + i
            };
        }
        // Replaces any existing store file, so it must run before Boot reads the folder.
        File.WriteAllText(Path.Combine(dir, PlayFabServer.StoreFileName),
            new JsonObject { ["Accounts"] = accounts, ["Sessions"] = new JsonObject() }.ToJsonString());
    }
}
