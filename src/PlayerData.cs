/*
 * Holds one player's state as fields with starting values: currencies, lifetime statistics,
 * progression, social links, achievements, agents, goals, purchases, offers, story, skills and
 * prestige history. Most fields are UniRx reactive properties or collections, so other code can
 * subscribe to changes, as the offer text does with Coins and PrestigeLikes. The constructor only
 * forwards the current UTC ticks to BaseData.
 */
using Big;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class PlayerData : BaseData
{
    // Currencies

    public BigDoubleReactiveProperty Coins = new BigDoubleReactiveProperty(0);
    public BigDoubleReactiveProperty BufferedLikes = new BigDoubleReactiveProperty(0);
    /// <summary>
    /// Gems and LifetimeGems are longs, while coin and like amounts use BigDouble.
    /// </summary>
    public LongReactiveProperty Gems = new LongReactiveProperty(0);

    // Followers

    public IntReactiveProperty Followers = new IntReactiveProperty(0);

    // Identity

    public StringReactiveProperty Location = new StringReactiveProperty();
    /// <summary>
    /// The offer text binding shows PrestigeLikes times (multiplier - 1) plus the settings' minimum
    /// likes goal.
    /// </summary>
    public BigDoubleReactiveProperty PrestigeLikes = new BigDoubleReactiveProperty(0);
    public BigDoubleReactiveProperty LifetimeLikes = new BigDoubleReactiveProperty(0);
    public LongReactiveProperty LifetimeGems = new LongReactiveProperty(0);
    public IntReactiveProperty LifetimeAgentsUnlocked = new IntReactiveProperty(0);
    public IntReactiveProperty LifetimeCats = new IntReactiveProperty(0);
    public IntReactiveProperty LifeTimeInvested = new IntReactiveProperty(0);
    public IntReactiveProperty LifeTimeBossesBeat = new IntReactiveProperty(0);

    public IntReactiveProperty PrestigesDone = new IntReactiveProperty(0);
    public IntReactiveProperty TutorialStep = new IntReactiveProperty(0);

    public Level Level = new Level();

    /// <summary>
    /// This field has no initializer, so it stays null until something assigns it; the same holds
    /// for PlayerGoalStates and StreamingTheme.
    /// </summary>
    public Dictionary<string, FBPlayer> FBPlayers;
    public ReactiveCollection<Avatar> PrestigeBosses = new ReactiveCollection<Avatar>();

    public PublicPlayerData NextBoss = new PublicPlayerData();

    // Achievements

    public LongReactiveProperty MaxLevelAchieved = new LongReactiveProperty(1);
    public LongReactiveProperty FriendsInvited = new LongReactiveProperty(0);
    public ReactiveCollection<string> UnlockedAchievementIDs = new ReactiveCollection<string>();

    /// <summary>
    /// These are plain fields rather than reactive properties, so changing them notifies no
    /// subscribers.
    /// </summary>
    public bool HasSeenOrLikedFacebookPage = false;
    public bool SocialPlatformPermissionState = false;
    /// <summary>
    /// Starts as the literal string none rather than null.
    /// </summary>
    public string SocialPlatformPermissionAskedVersion = "none";

    // Coin Upgrades

    public IntReactiveProperty CoinUpgrades = new IntReactiveProperty(0);

    // Cats

    public FloatReactiveProperty CatTimer = new FloatReactiveProperty(0);
    public IntReactiveProperty CatRewardLevel = new IntReactiveProperty(0);

    // Durable Cats

    public FloatReactiveProperty DurableCatMultiplier = new FloatReactiveProperty(1);

    // TapInvestment

    public LongReactiveProperty TapInvestmentLevel = new LongReactiveProperty(1);

    // Agents

    public List<AgentState> AgentStates = new List<AgentState>();
    public List<SlotState> SlotStates = new List<SlotState>();

    public StringReactiveProperty CurrentCoStar = new StringReactiveProperty();
    public FloatReactiveProperty CoStarTimer = new FloatReactiveProperty();

    // Goals

    public IntReactiveProperty PlayerGoalsCompleted = new IntReactiveProperty(0);
    public IntReactiveProperty PlayerGoalsClaimed = new IntReactiveProperty(0);
    public IntReactiveProperty PlayerGoalsRewardsClaimed = new IntReactiveProperty(0);
    /// <summary>
    /// Starts at -1, unlike the other goal counters, which start at 0.
    /// </summary>
    public IntReactiveProperty PlayerGoalsMegaRewardStep = new IntReactiveProperty(-1);
    public StringReactiveProperty PlayerGoalMenuState = new StringReactiveProperty();
    public Dictionary<int, PlayerGoalState> PlayerGoalStates;

    // Shop

    public ReactiveCollection<string> OwnedItems = new ReactiveCollection<string>();

    // IAP

    public ReactiveCollection<string> OwnedDurableBundleIDs =
      new ReactiveCollection<string>();

    // PlayFab Custom Data
    public long PlayFabUserDataVersion;

    // Offers

    public StringReactiveProperty CurrentOfferID = new StringReactiveProperty();
    /// <summary>
    /// OfferTimer and CoStarTimer start at the float default of 0.
    /// </summary>
    public FloatReactiveProperty OfferTimer = new FloatReactiveProperty();

    // Story

    public IntReactiveProperty StoryTier = new IntReactiveProperty(0);
    public FloatReactiveProperty StoryCooldown = new FloatReactiveProperty();
    public ReactiveCollection<string> StoriesSeen = new ReactiveCollection<string>();

    /// <summary>
    /// Each new PlayerData gets its own dictionary from PlayerDataLoader.InitSkillStates, because
    /// field initializers run per instance.
    /// </summary>
    public Dictionary<SkillSlot, SkillState> SkillStates =
      PlayerDataLoader.InitSkillStates();

    // Prestige History
    public ReactiveCollection<PrestigeEpisode> PrestigeHistory =
      new ReactiveCollection<PrestigeEpisode>();
    /// <summary>
    /// Starts at -1, while PrestigesDone starts at 0.
    /// </summary>
    public ReactiveProperty<int> LastOfferBoughtPrestiges =
      new ReactiveProperty<int>(-1);

    // Battery saver 
    public ReactiveProperty<bool> PowerSaveOn = new ReactiveProperty<bool>(false);

    // Name Changes
    public LongReactiveProperty LastNameChangeTimestamp = new LongReactiveProperty(0);

    public Avatar Avatar = new Avatar();

    /// <summary>
    /// These are plain, non-reactive values, so updates to them raise no change notifications.
    /// </summary>
    public long LPLX;
    public double LPLN;
    public int PPFI;
    public long PPFS;
    public float TEPSN;
    public long TEPSX;
    /// <summary>
    /// It is built from a source that never emits, so it starts with no published value, and
    /// subscribers receive nothing until Value is set.
    /// </summary>
    public ReactiveProperty<Dictionary<string, string>> PlayFabToFBIds
      = Observable.Never<Dictionary<string, string>>().ToReactiveProperty();

    public ReadOnlyReactiveProperty<string> StreamingTheme;

    public PlayerData(long nowUtcTicks) : base(nowUtcTicks)
    {
    }
}
