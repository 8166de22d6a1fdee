using System.Linq;
using Xunit;

/// <summary>The data the game loads by name: every shipped table read by its own parser at start-up.</summary>
public class DataTests
{
    [Fact]
    public void EveryShippedTableIsReadByItsParserWhenTheGameStarts()
    {
        TestGame.Boot();

        // Economy: eight slots, each with an economy, a default agent that exists, and its milestones
        var economies = TestGame.Get<Economies>();
        Assert.Equal(Economies.SlotAmount, economies.AgentEconomies.Count);
        Assert.Equal(Economies.SlotAmount, economies.AgentSlots.Count);
        Assert.All(economies.AgentSlots, s => Assert.Contains(economies.Agents, a => a.id == s.defaultAgentId));
        Assert.All(Enumerable.Range(1, Economies.SlotAmount), slot => Assert.True(economies.Milestones.ContainsKey(slot), "milestones of slot " + slot));
        Assert.NotNull(economies.TapMilestones);
        Assert.NotNull(economies.CoinUpgrades);

        // Locations and tiers: every location the map wires has its unlock row, whose tier exists
        var map = TestGame.Get<MapService>();
        var leaderboards = TestGame.Get<FollowersLeaderboardService>();
        Assert.Contains(leaderboards.LeaderboardTiers, t => t.Limit == 0);
        foreach (var location in new[] { "Nightclub_1", "Nightclub_2", "Nightclub_3", "Gym_1", "Gym_2", "Gym_3", "Gym_4" })
        {
            var unlock = Assert.Single(map.LocationUnlocks, u => u.Location == location);
            Assert.Contains(leaderboards.LeaderboardTiers, t => t.Id == unlock.TierReq);
        }

        // Stories: every NPC of every tier has all four placements at a location of the map, is an agent and
        // has a look; the one-off stories the code names are there
        var stories = TestGame.Get<StoryService>();
        var avatars = TestGame.Get<AvatarAssetManager>();
        Assert.Equal(new[] { 1, 2, 3, 4 }, stories.NPCStories.Keys.OrderBy(k => k));
        foreach (var npc in stories.NPCStories.Values.SelectMany(tier => tier))
        {
            Assert.NotEmpty(npc.Start);
            Assert.NotEmpty(npc.Middle);
            Assert.NotEmpty(npc.Prestige);
            Assert.NotEmpty(npc.End);
            Assert.Contains(map.LocationUnlocks, u => u.Location == npc.Location);
            Assert.Contains(economies.Agents, a => a.id == npc.Npc);
            Assert.True(avatars.Npcs.ContainsKey(npc.Npc), npc.Npc);
        }
        foreach (var id in new[] { StoryService.FIRST_AGENT_UNLOCK, StoryService.FIRST_AGENT_HIRESTEP, StoryService.SKILL_INTRO_STORY,
            StoryService.PRESTIGE_INTRO_STORY, StoryService.PRESTIGE_AVAIL_STORY, StoryService.PRESTIGE_AFTER_FIRST_BREAKDOWN })
            Assert.True(stories.IntroStories.ContainsKey(id), id);
        Assert.Contains(stories.NPCStories[1], n => n.Middle[0].id == StoryService.EMILY_UNLOCK_STORY && n.Start[0].id == StoryService.BEACH_GYM_STORY_AFTER_PRESTIGE);

        // Goals: the eighteen authored tutorial goals and random ones after them, every one of a known kind
        var goals = PlayerGoalParser.ParseGoals();
        Assert.All(Enumerable.Range(1, 18), id => Assert.True(goals.ContainsKey(id), "goal " + id));
        Assert.Contains(goals.Keys, id => id > 18);
        Assert.All(goals.Values, g => Assert.NotEqual(PlayerGoalType.none, g.Goal.Type));

        // Store: gem packs and the bundles every offer sells
        Assert.NotNull(TestGame.Get<IAPService>());
        Assert.Contains(IAPService.Items.Values, i => i.ProductID.Contains("iap") && i.Reward.Type == RewardType.addToGems);
        var offers = TestGame.Get<OfferService>();
        Assert.True(offers.Items.ContainsKey(OfferService.STARTER_PACK_OFFER_BUNDLE));
        Assert.All(offers.Items.Values, o => Assert.True(IAPService.Items.ContainsKey(o.BundleID), o.BundleID));

        // Co-stars are NPCs; achievements and local notifications are read
        Assert.All(TestGame.Get<CoStarRunner>().CoStars, c => Assert.True(avatars.Npcs.ContainsKey(c.Id), c.Id));
        Assert.NotNull(TestGame.Get<AchievementService>());
        Assert.NotEmpty(AchievementService.Items);
        Assert.NotNull(TestGame.Get<NotificationService>());
    }
}
