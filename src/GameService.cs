/*
 * Runs the game economy: it builds one SlotEconomyRunner per agent slot, combines their earnings
 * and states into reactive totals, grants idle and per-frame agent likes, and credits or debits
 * player currencies. Zenject runs Init right after injection, creating the runners and derived
 * properties; Initialize from IInitializable runs afterwards and wires subscriptions that read
 * them, each tied to the root GameObject's lifetime. Purchases pass through buyWith, which
 * deducts, publishes a FundsSpent on Spend and then runs the caller's action.
 */
using System;
using UniRx;
using Zenject;
using System.Collections.Generic;
using System.Linq;
using Big;
using UnityEngine;
using System.Runtime.InteropServices;
using Player = PlayerData;

public class GameService : IInitializable {
    [Inject]
    public GameSettings settings;

    [Inject]
    public PlayerData Player;

    [Inject]
    public Economies economies;

    [Inject]
    DiContainer Container;

    [Inject(Id = "Root")]
    public GameObject root;

    [Inject]
    private ApplicationStateService applicationStateService;

    [Inject]
    private AvatarAssetManager avatarAssetManager;

    [Inject]
    private LevelRunner levelRunner;

    [Inject]
    private TimeService timeService;

    [Inject]
    private FametubeService fametubeService;

    [Inject]
    private RewardService rewards;

    [Inject]
    private TappingService tapping;

    [Inject]
    private SkillRunner skillRunner;

    [Inject]
    private CoStarRunner coStarRunner;


    public Dictionary<int, SlotEconomyRunner> EconomyRunners;

    public ReactiveProperty<int> UnlockedAgents;
    public ReadOnlyReactiveProperty<int> MostAgentsUnlocked;

    public ReactiveProperty<BigDouble> TotalEarningsPerSecond;
    public ReactiveProperty<BigDouble> TotalLikesWhileAway;

    public ReactiveProperty<BigDouble> Viewers;

    public ReactiveProperty<int> EarnedFollowers;

    /// <summary>
    /// Observable.Never emits nothing, so this holds the default value until something sets Value.
    /// </summary>
    public ReactiveProperty<bool> SceneStarted = Observable.Never<bool>().ToReactiveProperty();

    /// <summary>
    /// Initialize swaps in a new property here, so anything subscribed before that stays on this
    /// empty instance.
    /// </summary>
    public ReactiveProperty<Dictionary<EquippableItemType, List<string>>> EquippedTags = Observable.Never<Dictionary<EquippableItemType, List<string>>>().ToReactiveProperty();
    
    
    
    [Inject]
    private void Init() {
        // Each runner is keyed by its slot number and gets its dependencies from the container
        // before Initialize runs. Duplicate slot numbers would make ToDictionary throw.
        EconomyRunners = economies.AgentSlots.ToDictionary(ss => ss.slot, ss => {
            SlotEconomyRunner r1 = new SlotEconomyRunner(ss.slot);
            Container.Inject(r1);
            r1.Initialize();
            return r1;
        });

        // Each runner's latest earnings are added pairwise, giving the sum over all slots; runners
        // at 2 and 3 give 5.
        TotalEarningsPerSecond = EconomyRunners.Values
            .Select(r => r.EarningsPerSecond.AsObservable()).CombineLatest((a, b) => a + b).ToReactiveProperty();

        // An active runner maps to 1 and an inactive one to 0, so the sum is the number of active
        // slots.
        UnlockedAgents = EconomyRunners.Values
            .Select(r => r.myState.Active.Select(a => a ? 1 : 0).AsObservable())
            .CombineLatest((a, b) => a + b).ToReactiveProperty();

        // UnlockedTimes is capped at 1 per runner, so a slot unlocked three times still adds only
        // 1; the sum counts slots unlocked at least once.
        MostAgentsUnlocked = EconomyRunners.Values
            .Select(r => r.myState.UnlockedTimes.Select(e => (int) Math.Min(1, e)).AsObservable())
            .CombineLatest((a, b) => a + b).ToReadOnlyReactiveProperty();

        // Each new co-star away time recomputes idle likes from the current earnings rate and the
        // time since the last save.
        TotalLikesWhileAway = coStarRunner.LastSecsAwayWithCoStar.Select(s => calculateIdleProfits((long) s))
            .ToReactiveProperty();

        EarnedFollowers = Player.PrestigeLikes.Select(pl => calculateNewPrestigePoints(pl)).ToReactiveProperty();

        // Base viewers are five times earnings per second, at least 3; tapping adds intensity*2
        // times that, plus followers. Earnings 10, intensity 0.5, 4 followers: v = 50, 4 + 50 +
        // 1*50 = 104.
        Viewers = TotalEarningsPerSecond.Select(e => BigDouble.Max(3L, e * 5L))
            .CombineLatest(tapping.TappingIntensity, (v, t) => ((long) Player.Followers.Value + v + (BigDouble) (double) (t * 2f) * v))
            .ToReactiveProperty();
    }

    public BoolReactiveProperty WelcomeBackActive = new BoolReactiveProperty(false);

    public void Initialize() {
        if (settings.DebugBuild) {
            this.debug(nameof(Initialize));

            SceneStarted.Subscribe(_ => this.debug("Game started")).AddTo(root);
        }

        // Take(1) starts the per-frame agent likes once, the first time the tutorial step reaches
        // the agent step, so no second stream is created.
        Player.TutorialStep
            .Select(ts => ts >= TutorialService.STARTGENERATINGLIKESFROMAGENTSSTEP)
            .Where(start => start)
            .Take(1)
            .Subscribe(_ => startGeneratingLikesFromAgents())
            .AddTo(root);

        
        
        
        
        // One second after the scene first starts, unused assets are unloaded, once.
        SceneStarted
            .Delay(TimeSpan.FromSeconds(1))
            .Take(1)
            .Subscribe(_ => {
                Resources.UnloadUnusedAssets();
            }).AddTo(root);

        // HandleStart is deferred by one frame.
        Observable.TimerFrame(1).Subscribe(_ => { applicationStateService.HandleStart(); }).AddTo(root);
        
        // Tags are recomputed whenever an equipped slot is replaced, and once when the tutorial
        // first reaches step 2.
        EquippedTags = Player.Avatar.EquippedItems.ObserveReplace()
            .Select(_ => true)
            .Merge(
                Player.TutorialStep.Where(ts => ts >= 2).Select(_ => true).Take(1)
            )
            .Select(_ => GetEquippedTags())
            .ToReactiveProperty();
    }
    
    public BigDouble calculateIdleProfits(long secsAwayWithCoStar) {
        // Elapsed ticks are clamped at 0, so a clock behind the last save gives 0 seconds rather
        // than a negative time.
        long secsAway = (long) TimeSpan.FromTicks(Math.Max(0, timeService.NowTicks() - Player.LastSaved)).TotalSeconds;

        if (settings.DebugBuild) {
            this.debug($"Seconds away from the game : {secsAway}");
        }

        return calculateProfits(secsAway, secsAwayWithCoStar);
    }

    public BigDouble calculateFutureProfits(long secsAway, long secsAwayWithCoStar) {
        return calculateProfits(secsAway, secsAwayWithCoStar);
    }

    private BigDouble calculateProfits(long secsAway, long secsAwayWithCoStar) {
        BigDouble profits = new BigDouble(0);
        // Base idle likes are earnings per second times seconds away, divided by the skill LPS
        // multiplier floored at 1. 100 LPS, 60 s, multiplier 2: 3000.
        profits = (TotalEarningsPerSecond.Value * secsAway) / Math.Max(1, skillRunner.SkillLPSMultiplier.Value);

        // The co-star bonus applies only with positive co-star seconds and an expired co-star
        // timer; it adds (multiplier - 1, at least 1) times the adjusted rate for those seconds.
        // 100 LPS, multiplier 3, skill 1, 20 s: 200 * 20 = 4000 added.
        if (secsAwayWithCoStar > 0L && Player.CoStarTimer.Value < Mathf.Epsilon) {
            BigDouble additionalLPS = (TotalEarningsPerSecond.Value * Math.Max(1, settings.CoStarActiveMultiplier - 1)) / Math.Max(1, skillRunner.SkillLPSMultiplier.Value);
            BigDouble additionalLPSused = additionalLPS * secsAwayWithCoStar;
            profits += additionalLPSused;
        }

        return profits;
    }


    private void startGeneratingLikesFromAgents() {
        // Each frame turns earnings per second into this frame's likes, caps them at the stage
        // target minus buffered likes, and grants them as agent income while a stage is active and
        // no prestige runs. 0.02 s at 100 LPS gives 2 likes; with 1.5 left, 1.5 are granted.
        Observable.EveryUpdate()
             .Select(_ => (((BigDouble) Time.deltaTime) * TotalEarningsPerSecond.Value))
             .Where(likeAmount => likeAmount > 0)
             .Select(likeAmount => BigDouble.Min(likeAmount, levelRunner.CurrentData.Value.LikesToCompleteStage - Player.BufferedLikes.Value))
             .Where(_ => levelRunner.StageActivated.Value && !fametubeService.PrestigeOnGoing.Value)
             .Subscribe((likeAmount) => {
                 rewards.GiveReward(new Reward {
                     Type = RewardType.addToLikes,
                     Amount = likeAmount
                 }, IncomeType.Agents);
             }).AddTo(root);
    }

    private Dictionary<EquippableItemType, List<string>> GetEquippedTags() {
        Dictionary<string, EquippableItemData> items = avatarAssetManager.GetPlayerEquippableItems(Player.Avatar);


        // If the outfit slot holds a known item, shirt and pants map to empty tag lists. Items
        // missing from the lookup are skipped; two items of one type would make ToDictionary
        // throw.
        if (!string.IsNullOrEmpty(Player.Avatar.EquippedItems[EquippableItemType.Outfit])
            && items.ContainsKey(Player.Avatar.EquippedItems[EquippableItemType.Outfit])) {
            return Player.Avatar.EquippedItems
                .Select(i => i.Value)
                .Where(iv => items.ContainsKey(iv))
                .Select(iv => items[iv])
                .ToDictionary(item => item.type,
                    item => item.type == EquippableItemType.Shirt || item.type == EquippableItemType.Pants
                        ? new List<string>() { }
                        : item.tags);
        } else {
            return Player.Avatar.EquippedItems
                .Select(i => i.Value)
                .Where(iv => items.ContainsKey(iv))
                .Select(iv => items[iv])
                .ToDictionary(item => item.type,
                    item => item.tags);
        }
    }

    public void AddFundsBufferedLikes(BigDouble amount, string reason) {
        // Likes count toward lifetime, prestige and buffered totals only while a stage is active
        // and no prestige runs; otherwise the amount is dropped.
        if (levelRunner.StageActivated.Value && !fametubeService.PrestigeOnGoing.Value) {
            Player.LifetimeLikes.Value += amount;
            Player.PrestigeLikes.Value += amount;
            Player.BufferedLikes.Value += amount;
        }
    }

    public void AddFundsPrestigeLikes(BigDouble amount, string reason) {
        // Unlike buffered likes, these need no active stage and leave the buffer untouched.
        if (!fametubeService.PrestigeOnGoing.Value) {
            Player.LifetimeLikes.Value += amount;
            Player.PrestigeLikes.Value += amount;
        }
    }

    public void AddFundsCoins(BigDouble amount, string reason) {
        Player.Coins.Value += amount;
    }

    public void AddFundsFollowers(int amount, string reason) {
        // The sum is formed in long and capped at int.MaxValue, so a large follower count cannot
        // wrap negative.
        var followerAmount = Math.Min((long) amount + Player.Followers.Value, int.MaxValue);
        Player.Followers.Value = (int) followerAmount;
    }

    public void AddFundsGems(long amount, string reason) {
        Player.LifetimeGems.Value += amount;
        Player.Gems.Value += amount;
    }

    public void AddCloth(string id) {
        // Ownership is kept as a set of ids; adding an owned id again changes nothing.
        if (!Player.OwnedItems.Contains(id)) {
            Player.OwnedItems.Add(id);
        }
    }

    /// <summary>
    /// Deducts only when the balance covers the price, so a price equal to the balance succeeds and
    /// leaves 0. Spend is published before the action runs; on failure nothing changes and false is
    /// returned.
    /// </summary>
    private bool buyWith(BigDoubleReactiveProperty currency, BigDouble price, CurrencyType ct, string reason,
        Action a) {
        if (currency.Value >= price) {
            currency.Value -= price;
            Spend.OnNext(new FundsSpent(price, ct, reason));
            a();

            return true;
        }

        return false;
    }

    /// <summary>
    /// Same flow for whole-number balances such as gems.
    /// </summary>
    private bool buyWith(LongReactiveProperty currency, long price, CurrencyType ct, string reason, Action a) {
        if (currency.Value >= price) {
            currency.Value -= price;
            Spend.OnNext(new FundsSpent(price, ct, reason));
            a();

            return true;
        }

        return false;
    }

    public bool BuyWithGold(BigDouble amount, string reason, Action action) {
        return buyWith(Player.Coins, amount, CurrencyType.Coin, reason, action);
    }

    public bool BuyWithGems(long amount, string reason, Action action) {
        return buyWith(Player.Gems, amount, CurrencyType.Gem, reason, action);
    }

    public Subject<FundsSpent> Spend = new Subject<FundsSpent>();

    public int calculateNewPrestigePoints(BigDouble prestigeLikes) {
        BigDouble useLike = BigDouble.Max(1L, prestigeLikes);

        int defaultAmount = settings.PrestigePointFormulaIntersect;

        BigDouble stepAmount = settings.PrestigePointFormulaStep;

        // Exponent plus log10 of the mantissa is log10 of the likes; times step, converted by
        // ToInt, plus the intersect. 1e6 likes, step 2, intersect 1: 2 * 6 = 12, result 13. Values
        // below 1 count as 1, giving only the intersect.
        return (stepAmount * ((useLike.exponent + Mathf.Log10((float) useLike.numerator)))).ToInt() + defaultAmount;
    }

    /// <summary>
    /// System.Random is not thread-safe, so the shared instance is used only under this lock.
    /// </summary>
    private static readonly System.Random random = new System.Random();
    private static readonly object syncLock = new object();

    public static int RandomNumber(int min, int max) {
        lock (syncLock) {
            // As with Random.Next, max is exclusive: RandomNumber(1, 4) returns 1, 2 or 3.
            return random.Next(min, max);
        }
    }

    private static readonly System.Random randomDouble = new System.Random();
    private static readonly object syncLockDouble = new object();

    public static double RandomDouble(double min, double max) {
        lock (syncLockDouble) {
            // Scales a [0, 1) sample onto [min, max): min 2, max 6 and sample 0.5 give 4.
            return min + randomDouble.NextDouble() * (max - min);
        }
    }
}
