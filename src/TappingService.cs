/*
 * Turns taps and swipes into likes and tapping feedback. Zenject calls the [Inject] Init before
 * Initialize. Init sets up intensity, price and per-second streams, and Initialize builds the
 * likes-per-tap multiplier chains and the tap subscriptions. Once the tutorial reaches step 9,
 * swipe distance is turned into synthetic taps and raises intensity. From step 11 each tap on Taps
 * grants likes, capped at what the current stage still needs. An idle timer resets intensity after
 * the last tap.
 */
using System;
using System.Collections.Generic;
using Big;
using UniRx;
using UnityEngine;
using Zenject;
using System.Linq;


public class TappingService : IInitializable
{
    /// <summary>
    /// Each emission counts as one tap; it feeds intensity, the idle reset, the tap sound and,
    /// later, likes.
    /// </summary>
    public Subject<bool> Taps = new Subject<bool>();
    public Subject<DragDelta> DragDeltas = new Subject<DragDelta>();

    [Inject]
    protected PlayerData player;

    [Inject(Id="Root")]
    private GameObject root;
    [Inject]
    private GameSettings settings;
    [Inject]
    private GameService game;
    [Inject]
    private RewardService rewards;
    [Inject]
    private PlayerUpgrades upgrades;
    [Inject]
    private SkillRunner skillRunner;
    [Inject]
    private LevelRunner levelRunner;
    [Inject]
    private ClothStarsService cloths;
    [Inject]
    private FriendViewerService friendViewerService;
    [Inject]
    private Economies economies;

    public ReactiveProperty<float> CumulativeSwipeDistance = new ReactiveProperty<float>(0f);
    public ReactiveProperty<float> TappingIntensity = new ReactiveProperty<float>(0f); // [0.0, 1.0]
    public ReactiveProperty<float> TappingIntensityCurve;
    public ReactiveProperty<bool> IsTapping;

    public CycledMilestone Milestones;
    public IObservable<IEnumerable<MilestoneLevel>> AcquiredMilestones;
    public ReactiveProperty<bool> Active;
    public IObservable<float> MilestoneMultiplier;

    public Big.BigDouble AverageLikesFromTap = 0L;
    public ReactiveProperty<Big.BigDouble> CurrentLikesPerTap;
    public ReactiveProperty<Big.BigDouble> NextLikesPerTapIncrease;
    public ReactiveProperty<Big.BigDouble> InvestPrice;
    public ReactiveProperty<Big.BigDouble> TapLikesPerSecond;
    public Subject<Big.BigDouble> UncappedTapLikes = new Subject<Big.BigDouble>();
    private IObservable<float> CoStarMultiplier;
    /// <summary>
    /// Seconds without a tap before TappingIntensity drops back to zero.
    /// </summary>
    private float m_timer = .5f;

    public static string FormatLikesPerTap(Big.BigDouble likesPerTap)
    {
        // Values up to 999 are shown rounded to two decimals, e.g. 3.14159 becomes "3.14"; larger
        // values go through BigString.
        return likesPerTap <= 999 ? Math.Round(likesPerTap.ToDouble(), 2).ToString() : BigString.ToString(likesPerTap.RoundSmall(200), 2);
    }

    [Inject]
    private void Init()
    {
        // Squaring makes the curve rise slowly at low intensity, e.g. 0.5 gives 0.25.
        TappingIntensityCurve = this.TappingIntensity.Select(ti => ti * ti).ToReactiveProperty();
        // Emits only on transitions between tapping and idle, so listeners are not re-notified on
        // every intensity change.
        IsTapping = TappingIntensity.Select(s => s > Mathf.Epsilon).DistinctUntilChanged().ToReactiveProperty();
        InvestPrice = player.TapInvestmentLevel.Select(investPrice).ToReactiveProperty();
        // Sums the uncapped tap likes of each one-second window; a window with no taps yields the
        // seed 0.
        TapLikesPerSecond = UncappedTapLikes.Buffer(TimeSpan.FromSeconds(1)).Select(tl => tl.Aggregate((Big.BigDouble)0L, (acc, next) =>
        {
            return acc + next;
        })).ToReactiveProperty();
    }

    public void Initialize()
    {
        // The co-star multiplier applies while the timer is above zero; otherwise it is 1.
        CoStarMultiplier = player.CoStarTimer.Select(t => t > Mathf.Epsilon ? settings.CoStarActiveMultiplier : 1.0f).DistinctUntilChanged();
        Milestones = economies.TapMilestones;
        // Emits only when the number of owned milestones changes, not on every level change.
        AcquiredMilestones = player.TapInvestmentLevel.Select(lvl => Milestones.milestoneLevels().owned(lvl)).DistinctUntilChanged(aq => aq.Count());
        Active = player.TapInvestmentLevel.Select(l => l > 0L).DistinctUntilChanged().ToReactiveProperty();
        MilestoneMultiplier = acquiredMultiplier(AcquiredMilestones, BoosterType.profit);

        // CombineLatest produces nothing until every source has emitted, and any later change in a
        // factor recomputes the product; level 0 gives 0 likes per tap.
        CurrentLikesPerTap = player.TapInvestmentLevel.CombineLatest(MilestoneMultiplier, (l, m) =>
        settings.TapBoostInitialProfit * l * m
        ).CombineLatest(upgrades.CurrentFollowersMultiplier, (a, b) => a * b
        ).CombineLatest(cloths.TotalLikeboostMultiplier, (a, b) => a * b
        ).CombineLatest(skillRunner.SkillLPSMultiplier, (a, b) => a * b
        ).CombineLatest(skillRunner.SkillTapMultiplier, (a, b) => a * b
        ).CombineLatest(CoStarMultiplier, (a, b) => a * b
        ).CombineLatest(friendViewerService.CurrentProfitBonus, (a, b) => a * b
        ).ToReactiveProperty();

        // The next increment but we don't know the new current LPS
        var nextMilestoneMultiplier = acquiredMultiplier(player.TapInvestmentLevel.Select(lvl => Milestones.milestoneLevels().owned(lvl + 1)).DistinctUntilChanged(aq => aq.Count()), BoosterType.profit);
        // Builds the same product for level + 1 with the milestones owned at that level, then
        // subtracts the current value. For example, a base profit of 2, level 3 and all
        // multipliers at 1 give 8 - 6 = 2.
        NextLikesPerTapIncrease = player.TapInvestmentLevel.Select(l => l + 1).CombineLatest(nextMilestoneMultiplier, (l, m) =>
        settings.TapBoostInitialProfit * l * m
        ).CombineLatest(upgrades.CurrentFollowersMultiplier, (a, b) => a * b
        ).CombineLatest(cloths.TotalLikeboostMultiplier, (a, b) => a * b
        ).CombineLatest(skillRunner.SkillLPSMultiplier, (a, b) => a * b
        ).CombineLatest(skillRunner.SkillTapMultiplier, (a, b) => a * b
        ).CombineLatest(CoStarMultiplier, (a, b) => a * b
        ).CombineLatest(friendViewerService.CurrentProfitBonus, (a, b) => a * b
        ).CombineLatest(CurrentLikesPerTap, (n, c) => n - c
        ).ToReactiveProperty();

        // Reset the average likes per tap after every purchase
        game.TotalEarningsPerSecond
            .Select(_ => true)
            .Merge(
                upgrades.CurrentFollowersMultiplier.Select(_ => true)
            )
            .Subscribe(_ =>
            {
                // Snapshots the current per-tap value whenever earnings per second or the
                // followers multiplier changes.
                AverageLikesFromTap = CurrentLikesPerTap.Value;
                return;
            })
            .AddTo(root);

        // Reset tapping intensity if we stopped tapping
        var cancelTaps = Taps
            .Select(_ => Observable.Return(true).Delay(TimeSpan.FromSeconds(m_timer)))
            .Switch();

        // Each tap starts a fresh m_timer delay, and Switch drops the previous one, so only the
        // delay after the last tap fires. Taps mapped to false are filtered out, so only that
        // delay resets intensity. For example, taps at 0 s and 0.3 s reset intensity at 0.8 s.
        cancelTaps
            .Merge(
                Taps
                    .Select(_ => false)
            )
            .Where(b => b)
            .Subscribe(_ =>
            {
                TappingIntensity.Value = 0f;
            })
            .AddTo(root);

        // The tap sound is skipped while any skill is active.
        Taps
            .Where(_ => !skillRunner.AnySkillActive.Value)
            .Subscribe(_ =>
            {
                AudioController.Instance.QueueEvent(new AudioEvent("Tap", AUDIOEVENTACTION.Play));
            }).AddTo(root);

        //Start Earning likes from taps
        game.Player.TutorialStep.Where(ts => ts >= 11).Take(1).TakeUntilDestroy(root)
            .Subscribe(_ => startGeneratingLikesFromTaps()).AddTo(root);
        // Swipe handling and intensity start at tutorial step 9, two steps before taps start
        // paying likes above; Take(1) keeps each setup to one run.
        game.Player.TutorialStep.Where(ts => ts >= 9).Take(1)
            .Subscribe(_ => startActivityAnimations()).AddTo(root);

    }

    /// <summary>
    /// Drag distances accumulate, and every full SwipeDistancePerTap of swiping becomes one tap.
    /// </summary>
    private void startActivityAnimations()
    {
        DragDeltas.Subscribe(dd =>
        {
            CumulativeSwipeDistance.Value = CumulativeSwipeDistance.Value + dd.deltaDistance;
        }).AddTo(root);

        CumulativeSwipeDistance.Where(d => d > settings.SwipeDistancePerTap)
            .Subscribe(_ =>
            {
                // Setting Value inside this subscriber re-emits at once, so a long swipe yields
                // several taps. With a threshold of 1 and a total of 2.5, it emits two taps and
                // leaves 0.5. The comparison is strict, so a total of exactly 1 emits no tap.
                CumulativeSwipeDistance.Value = CumulativeSwipeDistance.Value - settings.SwipeDistancePerTap;
                Taps.OnNext(true);
            }).AddTo(root);

        Taps.Subscribe(_ =>
        {
            // Each tap adds a fixed increment, capped at 1.
            TappingIntensity.Value = Mathf.Min(TappingIntensity.Value + settings.TappingIntensityIncrement, 1f);
        }).AddTo(root);

    }

    /// <summary>
    /// The uncapped amount goes to the per-second stats, but the reward is limited to the likes
    /// still needed. For example, a stage needing 1000 with 950 buffered and 80 per tap pays 50.
    /// </summary>
    private void startGeneratingLikesFromTaps()
    {
        Taps.Subscribe(_ =>
        {
            var likesPerTap = CurrentLikesPerTap.Value;
            UncappedTapLikes.OnNext(likesPerTap);

            var amount = Big.BigDouble.Min(likesPerTap, levelRunner.CurrentData.Value.LikesToCompleteStage - player.BufferedLikes.Value);
            rewards.GiveReward(new Reward() { Type = RewardType.addToLikes, Amount = amount }, IncomeType.Tap);
        }).AddTo(root);
    }

    /// <summary>
    /// Multiplies the booster multipliers of the given type across the acquired milestones; with
    /// none of that type the result is 1.
    /// </summary>
    private ReactiveProperty<float> acquiredMultiplier(IObservable<IEnumerable<MilestoneLevel>> acquiredMilestones, BoosterType type)
    {
        return acquiredMilestones
            .Select(aq => aq.ofType(type)
                .Select(l => l.booster.Multiplier)
                .Aggregate(1f, (a, b) => a * b))
            .ToReactiveProperty();
    }

    /// <summary>
    /// Price grows geometrically: level 1 costs the initial price, and level 3 with a multiplier of
    /// 1.15 costs the initial price × 1.3225.
    /// </summary>
    private Big.BigDouble investPrice(long level)
    {
        return settings.TapBoostInitialPrice * Big.BigDouble.Pow(settings.TapBoostPriceMultiplier, level - 1);
    }
}

public struct DragFrame
{
    public Vector3 worldPosition;
    public float time;

    public DragFrame(Vector3 worldPosition, float time)
    {
        this.worldPosition = worldPosition;
        this.time = time;
    }
}

public struct DragDelta
{
    public float deltaDistance;
    public float deltaTime;

    public DragDelta(float deltaDistance, float deltaTime)
    {
        this.deltaDistance = deltaDistance;
        this.deltaTime = deltaTime;
    }
}
