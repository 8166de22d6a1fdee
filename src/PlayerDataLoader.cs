/*
 * Converts a player's save state between the PlayerData model and JSON in both directions. Saved
 * JSON has a "Base" object holding almost every field and a separate top-level "Avatar" object.
 * fillBaseData reads that shape, and any missing key falls back to a default, so Create builds a
 * new player by reading an empty object. fillJson writes the same shape back, and getGroupedJson
 * splits it into its two parts. The injected StateLoader must be set before either Create or
 * fillBaseData runs, because slot and agent states are built through it even when they fall back
 * to defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Big;
using Firebase.RemoteConfig;
using UniRx;
using Zenject;

public class PlayerDataLoader : BaseDataConverterImpl
{
    [Inject]
    StateLoader stateLoader;
    [Inject]
    SaveLoad saveLoad;

    public PlayerDataLoader()
    {

    }

    /// <summary>
    /// Builds a fresh player by running the normal load path over an empty object, so every field
    /// takes its fallback, for example Location "Nightclub_1", MaxLevelAchieved 1 and four default
    /// skill states.
    /// </summary>
    public override BaseData Create()
    {
        var playerData = new PlayerData(0);
        fillBaseData(new JSONObject(), playerData);

        // StreamingTheme is the part of the location before the first underscore, so "Nightclub_1"
        // gives "Nightclub" and it updates whenever Location changes. A location without an
        // underscore makes IndexOf return -1, and Substring then throws
        // ArgumentOutOfRangeException, so every location value must contain '_'.
        playerData.StreamingTheme = playerData.Location
            .Select(l => l.Substring(0, playerData.Location.Value.IndexOf('_')))
            .ToReadOnlyReactiveProperty();

        return playerData;
    }

    /// <summary>
    /// Only the "Base" sub-object is passed to the base class and used for the field reads. The
    /// Avatar is read from the outer object, matching where fillJson writes it.
    /// </summary>
    public override void fillBaseData(JSONObject json, BaseData baseData)
    {
        JSONObject baseJSON = JSONExtracting.asJSONObject(json, "Base");

        base.fillBaseData(baseJSON, baseData);
        var pd = (PlayerData)baseData;

        // Large counters are read as BigDouble because fillJson stores them as strings.
        pd.Coins.Value = JSONExtracting.asBigDouble(baseJSON, "Coins", () => (BigDouble)0);
        pd.BufferedLikes.Value = JSONExtracting.asBigDouble(baseJSON, "BufferedLikes", () => (BigDouble)0);
        pd.Gems.Value = JSONExtracting.asLong(baseJSON, "Gems", () => 0);
        pd.Followers.Value = JSONExtracting.asInt(baseJSON, "Followers", () => 0);
        pd.Location.Value = JSONExtracting.asString(baseJSON, "Location", () => "Nightclub_1");
        pd.PrestigeLikes.Value = JSONExtracting.asBigDouble(baseJSON, "PrestigeLikes", () => (BigDouble)0);
        pd.LifetimeLikes.Value = JSONExtracting.asBigDouble(baseJSON, "LifetimeLikes", () => (BigDouble)0);
        pd.LifetimeGems.Value = JSONExtracting.asLong(baseJSON, "LifetimeGems", () => 0);
        pd.LifetimeCats.Value = JSONExtracting.asInt(baseJSON, "LifetimeCats", () => 0);
        pd.LifetimeAgentsUnlocked.Value = JSONExtracting.asInt(baseJSON, "LifetimeAgentsUnlocked", () => 0);
        pd.LifeTimeInvested.Value = JSONExtracting.asInt(baseJSON, "LifeTimeInvested", () => 0);
        pd.LifeTimeBossesBeat.Value = JSONExtracting.asInt(baseJSON, "LifeTimeBossesBeat", () => 0);
        pd.PrestigesDone.Value = JSONExtracting.asInt(baseJSON, "PrestigesDone", () => 0);
        pd.TutorialStep.Value = JSONExtracting.asInt(baseJSON, "TutorialStep", () => 0);
        // Level must be assigned before PrestigeBosses, because the boss default on the next line
        // is built from pd.Level.
        pd.Level = JSONExtracting.asCustom<Level>(baseJSON, "Level", Level.JSONToLevel, () => new Level());
        // Saves without "PrestigeBosses" get one placeholder boss per 20 completed levels, capped
        // at six, through PlayerDataToInitialPrestigeBosses.
        pd.PrestigeBosses = JSONExtracting.asCustom(baseJSON, "PrestigeBosses", (f) => new ReactiveCollection<Avatar>(JSONToAvatarList(f)),
            () => new ReactiveCollection<Avatar>(PlayerDataToInitialPrestigeBosses(pd)));
        pd.NextBoss = JSONExtracting.asCustom(baseJSON, "NextBoss", PublicPlayerData.JSONToPublicPlayerData, () => new PublicPlayerData());
        // Several defaults are not zero: MaxLevelAchieved and TapInvestmentLevel start at 1,
        // DurableCatMultiplier at 1, and the mega reward step and last offer prestige count at -1.
        pd.MaxLevelAchieved.Value = JSONExtracting.asLong(baseJSON, "MaxLevelAchieved", () => 1);
        pd.FBPlayers = JSONExtracting.asCustom(baseJSON, "FBPlayers",
            (f) => new Dictionary<string, FBPlayer>(FBPlayer.JSONToFBPlayers(f)),
            () => new Dictionary<string, FBPlayer>());
        pd.FriendsInvited.Value = JSONExtracting.asLong(baseJSON, "FriendsInvited", () => 0);
        pd.HasSeenOrLikedFacebookPage = JSONExtracting.asBool(baseJSON, "HasSeenOrLikedFacebookPage", () => false);
        pd.UnlockedAchievementIDs = JSONExtracting.asCustom(baseJSON, "UnlockedAchievementIDs", (f) => new ReactiveCollection<String>(JSONToStringList(f)),
            () => new ReactiveCollection<String>());
        pd.SocialPlatformPermissionState = JSONExtracting.asBool(baseJSON, "SocialPlatformPermissionState", () => false);
        pd.SocialPlatformPermissionAskedVersion = JSONExtracting.asString(baseJSON, "SocialPlatformPermissionAskedVersion", () => "none");

        pd.CoinUpgrades.Value = JSONExtracting.asInt(baseJSON, "CoinUpgrades", () => 0);
        pd.CatTimer.Value = JSONExtracting.asFloat(baseJSON, "CatTimer", () => 0);
        pd.CatRewardLevel.Value = JSONExtracting.asInt(baseJSON, "CatRewardLevel", () => 0);
        pd.DurableCatMultiplier.Value = JSONExtracting.asFloat(baseJSON, "DurableCatMultiplier", () => 1);
        pd.TapInvestmentLevel.Value = JSONExtracting.asLong(baseJSON, "TapInvestmentLevel", () => 1);
        // When the key is missing, the empty-array fallback still goes through StateLoader, so its
        // default slot and agent lists come from there and not from here.
        pd.SlotStates = JSONExtracting.asCustom(baseJSON, "SlotStates",
            (f) => this.stateLoader.LoadSlotStates(f),
            () => this.stateLoader.LoadSlotStates(JSONObject.Create(JSONObject.Type.ARRAY)));
        pd.AgentStates = JSONExtracting.asCustom(baseJSON, "AgentStates",
            (f) => this.stateLoader.LoadAgentStates(f),
            () => this.stateLoader.LoadAgentStates(JSONObject.Create(JSONObject.Type.ARRAY)));
        pd.CurrentCoStar.Value = JSONExtracting.asString(baseJSON, "CurrentCoStar", () => string.Empty);
        pd.CoStarTimer.Value = JSONExtracting.asFloat(baseJSON, "CoStarTimer", () => 0);
        pd.PlayerGoalStates = JSONExtracting.asCustom(baseJSON, "PlayerGoalStates",
            f => new Dictionary<int, PlayerGoalState>(PlayerGoals.JSONToPlayerGoalStates(f)),
            () => new Dictionary<int, PlayerGoalState>());
        pd.PlayerGoalsCompleted.Value = JSONExtracting.asInt(baseJSON, "PlayerGoalsCompleted", () => 0);
        pd.PlayerGoalsClaimed.Value = JSONExtracting.asInt(baseJSON, "PlayerGoalsClaimed", () => 0);
        pd.PlayerGoalsRewardsClaimed.Value = JSONExtracting.asInt(baseJSON, "PlayerGoalsRewardsClaimed", () => 0);
        pd.PlayerGoalsMegaRewardStep.Value = JSONExtracting.asInt(baseJSON, "PlayerGoalsMegaRewardStep", () => -1);
        pd.PlayerGoalMenuState.Value = JSONExtracting.asString(baseJSON, "PlayerGoalMenuState", () => "ftue");
        pd.OwnedItems = JSONExtracting.asCustom(baseJSON, "OwnedItems", (f) => new ReactiveCollection<String>(JSONToStringList(f)),
            () => new ReactiveCollection<String>());
        pd.OwnedDurableBundleIDs = JSONExtracting.asCustom(baseJSON, "OwnedDurableBundleIDs", (f) => new ReactiveCollection<String>(JSONToStringList(f)),
            () => new ReactiveCollection<String>());
        pd.CurrentOfferID.Value = JSONExtracting.asString(baseJSON, "CurrentOfferID", () => string.Empty);
        pd.OfferTimer.Value = JSONExtracting.asFloat(baseJSON, "OfferTimer", () => 0);
        pd.StoryTier.Value = JSONExtracting.asInt(baseJSON, "StoryTier", () => 0);
        pd.StoryCooldown.Value = JSONExtracting.asFloat(baseJSON, "StoryCooldown", () => 0);
        pd.StoriesSeen = JSONExtracting.asCustom(baseJSON, "StoriesSeen", (f) => new ReactiveCollection<String>(JSONToStringList(f)),
            () => new ReactiveCollection<String>());
        // Missing skill states fall back to InitSkillStates, which supplies the four slots that
        // SkillStatesToJSON later looks up.
        pd.SkillStates = JSONExtracting.asCustom(baseJSON, "SkillStates", SkillState.JSONToSkillStates,
            InitSkillStates);
        pd.PrestigeHistory = JSONExtracting.asCustom(baseJSON, "PrestigeHistory",
            (ph) => new ReactiveCollection<PrestigeEpisode>(JSONToPrestigeEpisodes(ph)),
            () => new ReactiveCollection<PrestigeEpisode>());
        pd.LastOfferBoughtPrestiges.Value = JSONExtracting.asInt(baseJSON, "LastOfferBoughtPrestiges", () => -1);
        pd.PowerSaveOn.Value = JSONExtracting.asBool(baseJSON, "PowerSaveOn", () => false);
        pd.PlayFabUserDataVersion = JSONExtracting.asLong(baseJSON, "PlayFabUserDataVersion", () => 0);
        pd.LastNameChangeTimestamp.Value = JSONExtracting.asLong(baseJSON, "LastNameChangeTimestamp", () => 0);

        pd.LPLN = JSONExtracting.asFloat(baseJSON, "LPLN", () => 0);
        pd.LPLX = JSONExtracting.asLong(baseJSON, "LPLX", () => 0);

        // The avatar is read from the top-level json, not from baseJSON.
        pd.Avatar = JSONExtracting.asCustom(json, "Avatar", Avatar.JSONToAvatar, () => new Avatar());
    }

    /// <summary>
    /// Serializes the player once through fillJson, then returns the "Avatar" and "Base"
    /// sub-objects as separate entries under those same keys.
    /// </summary>
    public Dictionary<string, JSONObject> getGroupedJson(BaseData baseData)
    {
        JSONObject json = JSONObject.Create();

        fillJson(json, baseData);

        var result = new Dictionary<string, JSONObject>();

        result.Add("Avatar", JSONExtracting.asJSONObject(json, "Avatar"));
        result.Add("Base", JSONExtracting.asJSONObject(json, "Base"));

        return result;
    }

    /// <summary>
    /// Builds integer statistics from the player and the current time. Followers is included only
    /// when the avatar has a non-empty display name.
    /// </summary>
    public Dictionary<string, int> GetStatistics(PlayerData player, TimeService timeService)
    {
        var stats = new Dictionary<string, int>();

        if (player.Avatar.DisplayName.HasValue && !string.IsNullOrEmpty(player.Avatar.DisplayName.Value))
        {
            stats["Followers"] = player.Followers.Value;
        }
        stats["SaveFileVersion"] = (int)GameSettings.SAVE_FILE_VERSION;
        // Seconds since UTC midnight, in the range 0 to 86399; 13:30:15 UTC gives 48615.
        stats["LoginTimeSeconds"] = (int)timeService.NowUTC().TimeOfDay.TotalSeconds;

        return stats;
    }

    /// <summary>
    /// Writes the shape that fillBaseData reads: every field goes into a new "Base" object, then
    /// "Base" and "Avatar" are added to the given json.
    /// </summary>
    public override void fillJson(JSONObject json, BaseData baseData)
    {
        JSONObject baseJSON = JSONObject.Create();
        JSONObject avatarJSON = JSONObject.Create();

        base.fillJson(baseJSON, baseData);
        var pd = (PlayerData)baseData;

        // BigDouble values are stored as strings, and fillBaseData parses them back with
        // asBigDouble.
        baseJSON.AddField("Coins", pd.Coins.Value.ToString());
        baseJSON.AddField("BufferedLikes", pd.BufferedLikes.Value.ToString());

        // Gems, LifetimeGems and CoinUpgrades are left out when not positive. On load a missing
        // key reads as 0, so a zero value comes back as 0.
        if (pd.Gems.Value > 0)
        {
            baseJSON.AddField("Gems", pd.Gems.Value);
        }
        baseJSON.AddField("Followers", pd.Followers.Value);
        baseJSON.AddField("Location", pd.Location.Value);
        baseJSON.AddField("PrestigeLikes", pd.PrestigeLikes.Value.ToString());
        baseJSON.AddField("LifetimeLikes", pd.LifetimeLikes.Value.ToString());
        if (pd.LifetimeGems.Value > 0)
        {
            baseJSON.AddField("LifetimeGems", pd.LifetimeGems.Value);
        }
        baseJSON.AddField("LifetimeAgentsUnlocked", pd.LifetimeAgentsUnlocked.Value);
        baseJSON.AddField("LifetimeCats", pd.LifetimeCats.Value);
        baseJSON.AddField("LifeTimeInvested", pd.LifeTimeInvested.Value);
        baseJSON.AddField("LifeTimeBossesBeat", pd.LifeTimeBossesBeat.Value);
        baseJSON.AddField("PrestigesDone", pd.PrestigesDone.Value);
        baseJSON.AddField("TutorialStep", pd.TutorialStep.Value);
        baseJSON.AddField("Level", pd.Level.ToJSON());
        baseJSON.AddField("PrestigeBosses", AvatarCollectionToJSON(pd.PrestigeBosses));
        baseJSON.AddField("NextBoss", pd.NextBoss.ToJSON());
        baseJSON.AddField("MaxLevelAchieved", pd.MaxLevelAchieved.Value);
        baseJSON.AddField("FriendsInvited", pd.FriendsInvited.Value);
        baseJSON.AddField("HasSeenOrLikedFacebookPage", pd.HasSeenOrLikedFacebookPage);
        baseJSON.AddField("UnlockedAchievementIDs", CollectionToJSON(pd.UnlockedAchievementIDs));
        baseJSON.AddField("SocialPlatformPermissionState", pd.SocialPlatformPermissionState);
        baseJSON.AddField("SocialPlatformPermissionAskedVersion", pd.SocialPlatformPermissionAskedVersion);
        if (pd.CoinUpgrades.Value > 0)
        {
            baseJSON.AddField("CoinUpgrades", pd.CoinUpgrades.Value);
        }
        baseJSON.AddField("CatTimer", pd.CatTimer.Value);
        baseJSON.AddField("CatRewardLevel", pd.CatRewardLevel.Value);
        baseJSON.AddField("DurableCatMultiplier", pd.DurableCatMultiplier.Value);
        baseJSON.AddField("TapInvestmentLevel", pd.TapInvestmentLevel.Value);
        // Slot and agent states are written as arrays in list order, and StateLoader reads them
        // back from that array.
        baseJSON.AddField("SlotStates", new JSONObject(pd.SlotStates.Select((bs) => bs.toJSON()).ToArray()));
        baseJSON.AddField("AgentStates", new JSONObject(pd.AgentStates.Select((a) => a.toJSON()).ToArray()));
        baseJSON.AddField("CurrentCoStar", pd.CurrentCoStar.Value);
        baseJSON.AddField("CoStarTimer", pd.CoStarTimer.Value);
        baseJSON.AddField("PlayerGoalStates", PlayerGoalStatesToJSON(pd));
        baseJSON.AddField("PlayerGoalsCompleted", pd.PlayerGoalsCompleted.Value);
        baseJSON.AddField("PlayerGoalsClaimed", pd.PlayerGoalsClaimed.Value);
        baseJSON.AddField("PlayerGoalsRewardsClaimed", pd.PlayerGoalsRewardsClaimed.Value);
        baseJSON.AddField("PlayerGoalsMegaRewardStep", pd.PlayerGoalsMegaRewardStep.Value);
        baseJSON.AddField("PlayerGoalMenuState", pd.PlayerGoalMenuState.Value);
        baseJSON.AddField("OwnedItems", CollectionToJSON(pd.OwnedItems));
        baseJSON.AddField("OwnedDurableBundleIDs", CollectionToJSON(pd.OwnedDurableBundleIDs));
        baseJSON.AddField("CurrentOfferID", pd.CurrentOfferID.Value);
        baseJSON.AddField("OfferTimer", pd.OfferTimer.Value);
        baseJSON.AddField("StoryTier", pd.StoryTier.Value);
        baseJSON.AddField("StoryCooldown", pd.StoryCooldown.Value);
        baseJSON.AddField("StoriesSeen", CollectionToJSON(pd.StoriesSeen));
        baseJSON.AddField("SkillStates", SkillStatesToJSON(pd));
        baseJSON.AddField("PrestigeHistory", PrestigeEpisodesToJSON(pd.PrestigeHistory));
        baseJSON.AddField("LastOfferBoughtPrestiges", pd.LastOfferBoughtPrestiges.Value);
        baseJSON.AddField("PowerSaveOn", pd.PowerSaveOn.Value);
        baseJSON.AddField("PlayFabUserDataVersion", pd.PlayFabUserDataVersion);
        baseJSON.AddField("LastNameChangeTimestamp", pd.LastNameChangeTimestamp.Value);

        // Stored as a single-precision float, which matches the asFloat read in fillBaseData.
        baseJSON.AddField("LPLN", Convert.ToSingle(pd.LPLN));
        baseJSON.AddField("LPLX", pd.LPLX);
        baseJSON.AddField("PPFI", pd.PPFI);
        baseJSON.AddField("PPFS", pd.PPFS);

        baseJSON.AddField("TEPSN", Convert.ToSingle(pd.TEPSN));
        baseJSON.AddField("TEPSX", pd.TEPSX);

        json.AddField("Base", baseJSON);
        json.AddField("Avatar", pd.Avatar.ToJSON());
    }

    /// <summary>
    /// Returns a new dictionary with a default SkillState for each of four slots. Each call builds
    /// fresh instances, so players never share state objects.
    /// </summary>
    public static Dictionary<SkillSlot, SkillState> InitSkillStates()
    {
        var result = new Dictionary<SkillSlot, SkillState>();
        result.Add(SkillSlot.SKILL_SLOT_ONE, new SkillState());
        result.Add(SkillSlot.SKILL_SLOT_TWO, new SkillState());
        result.Add(SkillSlot.SKILL_SLOT_THREE, new SkillState());
        result.Add(SkillSlot.SKILL_SLOT_FOUR, new SkillState());
        return result;
    }

    private JSONObject UnlockedAchievementIDsToJSON(PlayerData pd)
    {
        var json = new JSONObject(JSONObject.Type.OBJECT);
        foreach (var id in pd.UnlockedAchievementIDs)
        {
            json.Add(JSONObject.CreateStringObject(id));
        }
        return json;
    }

    /// <summary>
    /// Writes each Facebook player as an object of Id, Name, Playing, Invited and GiftTimeStamp,
    /// keyed by its dictionary key.
    /// </summary>
    public static JSONObject FBPlayersToJSON(PlayerData Player)
    {
        JSONObject jobj = new JSONObject(JSONObject.Type.OBJECT);
        foreach (KeyValuePair<string, FBPlayer> pair in Player.FBPlayers)
        {
            JSONObject fbPlayerJSON = new JSONObject(JSONObject.Type.OBJECT);
            fbPlayerJSON.AddField("Id", pair.Value.Id);
            fbPlayerJSON.AddField("Name", pair.Value.Name);
            fbPlayerJSON.AddField("Playing", pair.Value.Playing);
            fbPlayerJSON.AddField("Invited", pair.Value.Invited);
            fbPlayerJSON.AddField("GiftTimeStamp", pair.Value.GiftTimeStamp);
            jobj.AddField(pair.Key, fbPlayerJSON);
        }
        return jobj;
    }

    /// <summary>
    /// Walks integer keys from 1 up to the number of goal states, in ascending order, and writes
    /// each present state under its key as a string. With keys 1, 2 and 3 this gives "1", "2" and
    /// "3". Amounts are written as strings, and the reactive CooldownTimer and Active values are
    /// unwrapped.
    /// </summary>
    private JSONObject PlayerGoalStatesToJSON(PlayerData Player)
    {
        JSONObject jobj = new JSONObject(JSONObject.Type.OBJECT);
        for (int i = 1; i <= Player.PlayerGoalStates.Count(); i++)
        {
            if (Player.PlayerGoalStates.ContainsKey(i))
            {
                PlayerGoalState ps = Player.PlayerGoalStates[i];
                JSONObject psJSON = new JSONObject(JSONObject.Type.OBJECT);
                psJSON.AddField("id", ps.id);
                psJSON.AddField("TargetAmount", ps.TargetAmount.ToString());
                psJSON.AddField("CurrentAmount", ps.CurrentAmount.ToString());
                psJSON.AddField("Slot", ps.Slot);
                psJSON.AddField("CooldownTimer", ps.CooldownTimer.Value);
                psJSON.AddField("Claimed", ps.Claimed);
                psJSON.AddField("Skipped", ps.Skipped);
                psJSON.AddField("GoalSeen", ps.GoalSeen);
                psJSON.AddField("CompletionTracked", ps.CompletionTracked);
                psJSON.AddField("Active", ps.Active.Value);
                psJSON.AddField("CreatedTimeStamp", ps.CreatedTimeStamp);
                psJSON.AddField("AgentName", ps.AgentName);
                jobj.AddField(i.ToString(), psJSON);
            }
        }
        return jobj;
    }

    /// <summary>
    /// Writes one object per SkillSlot enum value, named by the value's ToString. Each enum value
    /// must be a key in pd.SkillStates, or the indexer throws KeyNotFoundException.
    /// </summary>
    private JSONObject SkillStatesToJSON(PlayerData pd)
    {
        JSONObject json = new JSONObject();
        foreach (SkillSlot slot in Enum.GetValues(typeof(SkillSlot)))
        {
            SkillState state = pd.SkillStates[slot];
            JSONObject stateJSON = JSONObject.Create();
            stateJSON.AddField("ActiveTimer", state.ActiveTimer.Value);
            stateJSON.AddField("RechargeTimer", state.RechargeTimer.Value);
            stateJSON.AddField("ChargedRounds", state.ChargedRounds.Value);
            stateJSON.AddField("Discovered", state.Discovered);
            json.AddField(slot.ToString(), stateJSON);
        }
        return json;
    }

    /// <summary>
    /// Seeds placeholder bosses from progress: the level number divided by 20 with integer
    /// division, capped at 6. For example, level 50 gives 2, level 19 gives 0, and level 200 gives
    /// 6.
    /// </summary>
    private List<Avatar> PlayerDataToInitialPrestigeBosses(PlayerData pd)
    {
        long levelsComplete = (int)pd.Level.LevelNumber.Value;
        long initialBossCount = Math.Min(6L, levelsComplete / 20L);

        var result = new List<Avatar>();

        for (int i = 0; i < initialBossCount; i++) {
            result.Add(new Avatar());
        }

        return result;
    }

    /// <summary>
    /// A null input gives an empty list. Otherwise elements are read by index, so the list keeps
    /// stored order.
    /// </summary>
    private List<Avatar> JSONToAvatarList(JSONObject jobj)
    {
        var result = new List<Avatar>();

        if (jobj == null)
        {
            return result;
        }

        for (int i = 0; i < jobj.Count; ++i)
        {
            result.Add(Avatar.JSONToAvatar(jobj[i]));
        }
        return result;
    }

    /// <summary>
    /// Appends each avatar's JSON in collection order. JSONToAvatarList reads them back by index in
    /// the same order.
    /// </summary>
    private JSONObject AvatarCollectionToJSON(ReactiveCollection<Avatar> listAvatar)
    {
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        foreach (Avatar item in listAvatar)
        {
            json.Add(item.ToJSON());
        }
        return json;
    }

    /// <summary>
    /// Appends each string as a string element in collection order, for JSONToStringList to read
    /// back by index.
    /// </summary>
    public static JSONObject CollectionToJSON(ReactiveCollection<String> listString)
    {
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        foreach (var item in listString)
        {
            json.Add(JSONObject.CreateStringObject(item));
        }
        return json;
    }

    /// <summary>
    /// Returns an empty list for null input. Otherwise it takes each element's str value in index
    /// order.
    /// </summary>
    public static List<String> JSONToStringList(JSONObject jobj)
    {
        var result = new List<String>();

        if (jobj == null)
        {
            return result;
        }

        for (int i = 0; i < jobj.Count; ++i)
        {
            result.Add(jobj[i].str);
        }
        return result;
    }

    /// <summary>
    /// A null input gives an empty list, as with the other list readers. Episodes are rebuilt in
    /// stored order.
    /// </summary>
    private List<PrestigeEpisode> JSONToPrestigeEpisodes(JSONObject json)
    {
        var result = new List<PrestigeEpisode>();
        if (json != null)
        {
            for (int i = 0; i < json.Count; ++i)
            {
                result.Add(PrestigeEpisode.JSONToPrestigeEpisode(json[i]));
            }
        }
        return result;
    }

    /// <summary>
    /// Appends each episode's toJSON output in collection order, and JSONToPrestigeEpisodes reads
    /// them back by index.
    /// </summary>
    private JSONObject PrestigeEpisodesToJSON(ReactiveCollection<PrestigeEpisode> prestigeEpisodes)
    {
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        foreach (var prestigeEpisode in prestigeEpisodes)
        {
            json.Add(prestigeEpisode.toJSON());
        }
        return json;
    }
}
