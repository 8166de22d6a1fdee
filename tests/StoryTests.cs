/*
 * Tests that boot the game through TestGame, set player fields directly and tap UI targets by
 * name, then check story transcripts, StoriesSeen, menus and banner texts. Each test boots first,
 * because TestGame.Player and TestGame.Get refer to the game of the latest boot. The helpers build
 * on each other: PlayerPastTheTutorial boots and skips the tutorial, Prestiged fakes a finished
 * run, GoTo travels on the map, and TalkThroughStory polls the open story and records what it
 * shows.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Story sequences: the intro stories of the first run, and the NPC stories of each tier that start,
/// continue and end around prestiges, and the agents they bring.</summary>
public class StoryTests
{
    /// <summary>Boots a new player with these title-data settings (the server's "Settings" JSON), as a tuned
    /// game reads them at login.</summary>
    static string BootWithSettings(string settings)
    {
        // The settings reach the boot through a temp file whose path sits in
        // PLAYFAB_TITLE_DATA_FILE, so the variable must be set before Boot is called.
        var file = System.IO.Path.GetTempFileName();
        // The settings text is stored as a JSON string value, not as a nested object, e.g.
        // {"Settings":"{\"StoryTierCooldown\":600}"}.
        System.IO.File.WriteAllText(file, new System.Text.Json.Nodes.JsonObject { ["Settings"] = settings }.ToJsonString());
        System.Environment.SetEnvironmentVariable("PLAYFAB_TITLE_DATA_FILE", file);
        try { return TestGame.Boot(); }
        finally
        {
            // Clearing the variable and deleting the file run even when Boot throws, so later
            // boots in the same process start without these settings.
            System.Environment.SetEnvironmentVariable("PLAYFAB_TITLE_DATA_FILE", null);
            System.IO.File.Delete(file);
        }
    }

    static PlayerData PlayerPastTheTutorial(string settings = null)
    {
        // A null argument gives a plain boot; either way the player returned comes from this new
        // boot.
        if (settings == null) TestGame.Boot(); else BootWithSettings(settings);
        TestGame.Do("tap HudManager.CloseMenus done");
        TestGame.SkipTutorial();
        return TestGame.Player;
    }

    /// <summary>The run's bosses beaten and likes earned, then the prestige's reset as ContinueFromButton ends
    /// it, and the map with the go-live menu.</summary>
    static void Prestiged(PlayerData p, double likes)
    {
        // Six bosses and the given likes stand in for a finished run before Prestige is called
        // directly with an empty list and zero.
        for (int i = 0; i < 6; i++) p.PrestigeBosses.Add(new Avatar());
        p.PrestigeLikes.Value = likes;
        TestGame.Get<FametubeService>().Prestige(new List<string>(), 0);
        // Map is opened before PrestigeGoLive, and the half-second wait lets the menus settle
        // before the caller checks them.
        TestGame.Do("tap HudManager.OpenMenu Map");
        TestGame.Do("tap HudManager.OpenMenu PrestigeGoLive");
        TestGame.Wait(0.5f);
    }

    static void GoTo(int location)
    {
        // The location number is part of the tap target's name; tests use 3 for Gym_1.
        TestGame.Do("tap MapManager.Locations." + location);
        TestGame.Wait(0.2f);
        TestGame.Do("tap MapManager.GoToLocationButton");
        TestGame.Wait(0.5f);
    }

    /// <summary>The story's lines as the user reads them, tapping each line and picking the first option,
    /// until the story sequence closes.</summary>
    static List<string> TalkThroughStory(float seconds = 15f)
    {
        // Polls in half-second steps until the time budget is spent or StorySequence stops being
        // the parent menu; the default of 15 seconds allows at most 30 passes.
        var lines = new List<string>();
        for (float t = 0; t < seconds && TestGame.Get<UIState>().ParentMenuOpen.Value == Menu.StorySequence; t += 0.5f)
        {
            var comment = TestGame.Find<CommentItem>();
            if (comment != null)
            {
                var text = TestGame.Shown("CommentItem.Comment");
                // A line stays on screen across several polls, so it is added only when it differs
                // from the last entry; a repeat of an earlier, non-adjacent line is still added.
                if (lines.LastOrDefault() != text) lines.Add(text);
            }
            var option = TestGame.Find<StoryOptionItem>();
            if (option != null)
            {
                var text = "> " + TestGame.Shown("StoryOptionItem.optionText");
                // Options get a "> " prefix and are checked against the whole list, so an option
                // seen on several polls is recorded once.
                if (!lines.Contains(text)) lines.Add(text);
            }
            // Both taps are sent on every pass whether or not the items are shown: one skips the
            // comment on screen, the other picks the option found.
            TestGame.Do("tap CommentItem.SkipTouchLayer");
            TestGame.Do("tap StoryOptionItem.button");
            TestGame.Wait(0.5f);
        }
        return lines;
    }

    [Fact]
    public void BeatingTheFirstBossBringsLunasStoryWhichHiresHer()
    {
        var p = PlayerPastTheTutorial();
        var ui = TestGame.Get<UIState>();
        var luna = p.AgentStates.First(a => a.Agent.id == "Luna");
        // Luna must start undiscovered, so the discovery asserted later comes from her story.
        Assert.False(luna.Discovered.Value);

        p.LifeTimeBossesBeat.Value = 1; // as BossRunner counts a won fight
        TestGame.Wait(0.5f);
        Assert.Equal(Menu.StorySequence, ui.ParentMenuOpen.Value);
        var lines = TalkThroughStory();

        // Story.hireluna.1, then its sequel Story.hireluna.2 with the hire option
        Assert.Equal(new[] { "Hey girl, I loved your stream!", "Thanks! Who are you?",
            "I'm Luna. I could help you get more likes!", "> You're hired, Luna!", "Yay! Let's get you famous!" }, lines);
        // The hire step's lines play, yet only FIRST_AGENT_UNLOCK is recorded in StoriesSeen and
        // FIRST_AGENT_HIRESTEP is not.
        Assert.Contains(StoryService.FIRST_AGENT_UNLOCK, p.StoriesSeen);
        Assert.DoesNotContain(StoryService.FIRST_AGENT_HIRESTEP, p.StoriesSeen);
        Assert.True(luna.Discovered.Value);
        Assert.Equal(Menu.AgentUnlockedPopup, ui.MenuOpen.Value);
        Assert.Equal("Luna", TestGame.Shown("StoryManager.NPCUnlockedNameText"));
        // The popup's button leads to the Agents parent menu with no child menu open.
        TestGame.Do("tap StoryManager.NPCUnlockedButton");
        Assert.Equal(Menu.Agents, ui.ParentMenuOpen.Value);
        Assert.Equal(Menu.None, ui.MenuOpen.Value);
    }

    [Fact]
    public void TheFirstRunsBannerNamesTheNextLevelFromTheTutorialsEndAndTheBigShowOnceItIsAvailable()
    {
        var p = PlayerPastTheTutorial();
        // Right after the tutorial, before any boss, the banner names level 30.
        Assert.Equal("Reach level 30", TestGame.Shown("StoryManager.MainQuestText"));

        p.LifeTimeBossesBeat.Value = 1; // as BossRunner counts a won fight
        TestGame.Wait(0.5f);
        TalkThroughStory(); // Luna's
        TestGame.Do("tap StoryManager.NPCUnlockedButton");
        // Bosses jump from 1 to 6 in one assignment; the story that follows records
        // PRESTIGE_AVAIL_STORY and switches the banner to the big show.
        p.LifeTimeBossesBeat.Value = 6; // the sixth
        TestGame.Wait(0.5f);
        TalkThroughStory();
        Assert.Contains(StoryService.PRESTIGE_AVAIL_STORY, p.StoriesSeen);
        Assert.Equal("Go live on Fametube for your big show!", TestGame.Shown("StoryManager.MainQuestText"));
    }

    [Fact]
    public void AfterAPrestigeEmilyTellsHerStoryAtTheBeachGymAndJoinsAsAnAgent()
    {
        var p = PlayerPastTheTutorial();
        var ui = TestGame.Get<UIState>();
        var story = TestGame.Get<StoryService>();
        // After the prestige the player is on story tier 1, which holds Emily's stories.
        Prestiged(p, 1e8);
        Assert.Equal(1, p.StoryTier.Value);

        GoTo(3); // Gym_1
        Assert.Equal(Menu.StorySequence, ui.ParentMenuOpen.Value);
        Assert.Equal("Emily", story.CurrentNPCStory.Value.Npc);
        var start = TalkThroughStory();
        // Emily.Story_1.S.1 with its options, then its sequel S.2
        Assert.Equal(new[] { "Hi! I'm Emily. New to the gym?", "> Yes, first time here!", "Then let's train together!", "Deal!",
            "Level up your stream and I'll be back.", "See you soon!" }, start);
        // As with Luna, the sequel's lines play but only S.1 is recorded as seen.
        Assert.Contains("Emily.Story_1.S.1", p.StoriesSeen);
        Assert.DoesNotContain("Emily.Story_1.S.2", p.StoriesSeen);
        // The first-prestige popup shows only after a further wait once the story closes.
        TestGame.Wait(1.5f);
        Assert.Equal(Menu.TutorialFirstPrestigeComplete, ui.MenuOpen.Value);
        TestGame.Do("tap HudManager.CloseMenus done");
        Assert.Equal("Reach level 80", TestGame.Shown("StoryManager.MainQuestText"));
        var emily = p.AgentStates.First(a => a.Agent.id == "Emily");
        Assert.False(emily.Discovered.Value);

        // Level 81 passes the level-80 target; the loop waits up to ten seconds, closing skill
        // announcements each second, until the story sequence opens.
        p.Level.LevelNumber.Value = 81; // as the run reaches level 81
        for (int i = 0; i < 10 && ui.ParentMenuOpen.Value != Menu.StorySequence; i++)
        {
            TestGame.Wait(1f);
            TestGame.Do("tap HudManager.CloseMenus done"); // the skills that unlocked on the way announce themselves
        }
        var middle = TalkThroughStory();
        Assert.Equal(new[] { "You got strong! Want me on your team?", "> Join me, Emily!", "Yes! Let's do this!", "I'll bring you new fans." }, middle);
        Assert.Contains("Emily.Story_1.M.1", p.StoriesSeen);
        Assert.True(emily.Discovered.Value);
        Assert.Equal(Menu.AgentUnlockedPopup, ui.MenuOpen.Value);
        Assert.Equal("Emily", TestGame.Shown("StoryManager.NPCUnlockedNameText"));
        // After the middle story the banner moves on to Emily's big show.
        Assert.Equal("Do a big show with Emily", TestGame.Shown("StoryManager.MainQuestText"));
        TestGame.Do("tap StoryManager.NPCUnlockedButton");
        Assert.Equal(Menu.Agents, ui.ParentMenuOpen.Value);
    }

    [Fact]
    public void ThePrestigeAtAnNpcsLocationPlaysItsLastStoriesAndTheFinishedTierOpensTheNextAfterItsCooldown()
    {
        // A 600-second tier cooldown keeps the cooldown checks below in known numbers.
        var p = PlayerPastTheTutorial("{\"StoryTierCooldown\":600}");
        var ui = TestGame.Get<UIState>();
        var story = TestGame.Get<StoryService>();
        var settings = TestGame.Get<GameSettings>();
        Prestiged(p, 1e8);
        GoTo(3); // Gym_1
        TalkThroughStory();
        TestGame.Wait(1.5f);
        TestGame.Do("tap HudManager.CloseMenus done");
        // Seen before: Emily's middle story and all of Jordan's at Nightclub_1
        foreach (var id in new[] { "Emily.Story_1.M.1", "Jordan.Story_1.S.1", "Jordan.Story_1.M.1", "Jordan.Story_1.P.1", "Jordan.Story_1.E.1" })
            p.StoriesSeen.Add(id);
        TestGame.Wait(0.5f);
        // No cooldown runs while the tier still has stories left.
        Assert.Equal(0f, p.StoryCooldown.Value);
        Assert.Equal("Do a big show with Emily", TestGame.Shown("StoryManager.MainQuestText"));

        // A new run result, then opening Fametube and PrestigeEntry at Emily's location plays her
        // P story before the breakdown.
        for (int i = 0; i < 6; i++) p.PrestigeBosses.Add(new Avatar());
        p.PrestigeLikes.Value = 1e5;
        TestGame.Do("tap HudManager.OpenMenu Fametube");
        TestGame.Do("tap HudManager.OpenMenu PrestigeEntry");
        Assert.Equal(Menu.StorySequence, ui.ParentMenuOpen.Value);
        Assert.Equal(new[] { "Big show time! Good luck!", "Thanks, coach!" }, TalkThroughStory());
        Assert.Contains("Emily.Story_1.P.1", p.StoriesSeen);
        Assert.Equal(Menu.PrestigeBreakdown, ui.MenuOpen.Value);
        // By these asserts the count reads 1 at the breakdown and 2 only after ContinueFromButton.
        Assert.Equal(1, p.PrestigesDone.Value);
        // The wait lets the breakdown finish before its continue button is tapped.
        TestGame.Wait(11f);
        TestGame.Do("tap FametubeBreakdownManager.ContinueFromButton");
        TestGame.Wait(0.5f);
        Assert.Equal(Menu.StorySequence, ui.ParentMenuOpen.Value);
        Assert.Equal(new[] { "What a show! I'm so proud of you." }, TalkThroughStory());
        Assert.Contains("Emily.Story_1.E.1", p.StoriesSeen);
        Assert.Equal(2, p.PrestigesDone.Value);

        // Tier 1 is done: the next tier waits for its cooldown, also while the player is away
        Assert.Equal(1, p.StoryTier.Value);
        // The cooldown starts near its setting; with 600 the range [595, 600] allows up to five
        // seconds already elapsed.
        Assert.InRange(p.StoryCooldown.Value, settings.StoryTierCooldown - 5, settings.StoryTierCooldown);
        TestGame.Do("tap HudManager.CloseMenus done");
        TestGame.Do("tap HudManager.CloseParentMenu done");
        TestGame.Wait(1.5f);
        // About two seconds have passed, so 600 seconds minus that shows as 9 minutes and some
        // seconds.
        Assert.StartsWith("Next story in 9m", TestGame.Shown("StoryManager.MainQuestCooldownText"));
        // Away for 540 seconds, about 60 remain: after two more seconds the tier is still 1, and
        // the 61-second wait runs the cooldown out so tier 2 opens with Gym_2 and Nightclub_2.
        TestGame.Do("away " + (settings.StoryTierCooldown - 60));
        TestGame.Wait(2f);
        Assert.Equal(1, p.StoryTier.Value);
        TestGame.Wait(61f);
        Assert.Equal(2, p.StoryTier.Value);
        Assert.Equal(new[] { "Gym_2", "Nightclub_2" }, story.CurrentAvailableStories.Value.Select(s => s.Location).OrderBy(l => l));
    }

    /// <summary>The player's last save stamped that many seconds later than the server's clock now stands, as
    /// a session whose clock ran ahead of the wall clock leaves it.</summary>
    static void LastSaveStampedAhead(string dir, int seconds)
    {
        // Every account's Base user data in the store file gets its LastUpdated stamp moved
        // forward by the given seconds.
        var file = System.IO.Path.Combine(dir, PlayFab.PlayFabServer.StoreFileName);
        var store = System.Text.Json.Nodes.JsonNode.Parse(System.IO.File.ReadAllText(file));
        foreach (var account in store["Accounts"].AsObject())
        {
            var data = account.Value["UserData"]["Base"];
            // Parsed with AdjustToUniversal so that the stamp written back with a literal Z stays
            // in UTC, keeping milliseconds.
            var stamp = System.DateTime.Parse((string)data["LastUpdated"], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal);
            data["LastUpdated"] = stamp.AddSeconds(seconds).ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture);
        }
        System.IO.File.WriteAllText(file, store.ToJsonString());
    }

    [Fact]
    public void ARestartSoonAfterALongSessionKeepsTheStoriesLeftInTheTier()
    {
        var p = PlayerPastTheTutorial();
        Prestiged(p, 1e8);
        // The data directory is read before Quit so the reboot loads the same saved player.
        var dir = System.Environment.GetEnvironmentVariable("GAME_DATA_DIR");
        TestGame.Do("tap HudManager.CloseMenus done");
        TestGame.Do("tap HudManager.CloseParentMenu done");
        TestGame.Wait(3f);
        TestGame.Quit();
        // A save 120 seconds ahead of the server clock is what the restart must cope with.
        LastSaveStampedAhead(dir, 120);

        TestGame.Boot(dir);
        p = TestGame.Player;
        Assert.Equal(1, p.StoryTier.Value);
        // After 150 seconds, past the 120-second lead, the tier is still 1 with no cooldown and
        // both Emily and Jordan available, so the remaining stories are kept.
        TestGame.Wait(150f);
        Assert.Equal(1, p.StoryTier.Value);
        Assert.Equal(0f, p.StoryCooldown.Value);
        Assert.Equal(new[] { "Emily", "Jordan" }, TestGame.Get<StoryService>().CurrentAvailableStories.Value.Select(s => s.Npc).OrderBy(n => n));
    }

    [Fact]
    public void AStoryThatStartsWithinASecondOfTheLastOnesEndPlaysToItsEnd()
    {
        var p = PlayerPastTheTutorial();
        // Level 29 is one below the level-30 target, so the next level-up starts another story.
        p.Level.LevelNumber.Value = 29; // as the run reaches level 29
        p.LifeTimeBossesBeat.Value = 1; // as BossRunner counts a won fight
        TestGame.Wait(0.5f);
        TalkThroughStory(); // Luna's
        TestGame.Do("tap StoryManager.NPCUnlockedButton");

        // Reaching level 30 right after Luna's story closed, with only a 0.1-second wait, starts
        // the next story within a second of the last one's end.
        p.Level.LevelNumber.Value = 30; // as the next touches complete level 29
        TestGame.Wait(0.1f);

        // The transcript must hold all three lines, including the last, and SKILL_INTRO_STORY must
        // be recorded as seen.
        Assert.Equal(new[] { "Want to learn a trick?", "Watch this dance move!", "Wow, the likes went crazy!" }, TalkThroughStory());
        Assert.Contains(StoryService.SKILL_INTRO_STORY, p.StoriesSeen);
    }
}
