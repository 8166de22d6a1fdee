/*
 * Runs the cat rewarded-ad event. Watching the cat ad starts or extends a countdown in PlayerData
 * and raises the reward level. When the countdown ends, that level becomes a reward list, which
 * DeliverCatRewards pays out. Zenject calls the injected Init first, which builds the timer, the
 * ad-watch handlers and CatAdAvailable; Initialize then adds the offline catch-up and the
 * CatRewards stream. The countdown ticks once a second while the event is on and the app is not
 * paused, and the UI components read CatState, CatTimerOn, CatEventOn and TimerText.
 */
using Big;
using Facebook.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

public class CatAdRunner : IInitializable
{
    [Inject] private AdService ads;
    [Inject] private FrequencyCaps AdCaps;
    [Inject] private GameSettings gameSettings;
    [Inject] private PlayerData player;
    [Inject(Id = "Root")] private GameObject root;
    [Inject] private TutorialService tut;
    [Inject] private ApplicationStateService applicationStateService;
    [Inject] private TimeService timeService;
    [Inject] private PlayerGoals goals;
    [Inject] private RewardService rewards;
    [Inject] private FollowersLeaderboardService leaderboardService;

    /// <summary>
    /// Highest reward level: a watch at this level no longer extends the event, and GetReward has a
    /// case for each level from 1 up to it.
    /// </summary>
    public const int AVAILABLE_REWARD_LEVELS = 5;

    public ReactiveProperty<CatAnimationState> CatState = new ReactiveProperty<CatAnimationState>(CatAnimationState.Idle);
    /// <summary>
    /// Never emits; Initialize replaces it with the stream of reward lists.
    /// </summary>
    public ReactiveProperty<List<Reward>> CatRewards = Observable.Never<List<Reward>>().ToReactiveProperty();

    public IObservable<bool> CatAdAvailable;

    public ReactiveProperty<bool> CatTimerOn;
    public ReactiveProperty<bool> CatEventOn;

    public static List<int> Levels = new List<int> { 0, 1, 2, 3, 4, AVAILABLE_REWARD_LEVELS };

    public IObservable<string> TimerText;

    [Inject]
    private void Init()
    {
        // True while seconds remain; comparing with Epsilon keeps a tiny float remainder from
        // counting as running.
        CatTimerOn = player.CatTimer.Select(t => t > Mathf.Epsilon).ToReactiveProperty();
        CatEventOn = player.CatRewardLevel.Select(r => r > 0).DistinctUntilChanged().ToReactiveProperty();

        // The resume branch only carries true, so the value follows CatEventOn, but every
        // emission, whatever its value, restarts the ticker below through Switch.
        var catIsOn = applicationStateService.StateTransition.Select(t => t.IsResuming()).Where(t => t).Delay(TimeSpan.FromSeconds(1)).StartWith(true)
            .CombineLatest(CatEventOn, (a, b) => a && b);

        // Either a pause or the event ending stops the current ticker.
        var runnerStops = Observable.Merge(
            applicationStateService.StateTransition.Select(t => t.newState == ApplicationStateTransition.State.PAUSED).Where(t => t),
            CatEventOn.Where(isOn => !isOn)
        );

        // Each tick reads the live CatTimer and subtracts one second, clamped at 0, so counting
        // resumes from whatever ads or AdvanceIdleTimer last wrote; Switch drops the previous
        // ticker so only one runs.
        var timer = catIsOn.Select(_ =>
            Observable.Interval(TimeSpan.FromSeconds(1))
                      .Select(i => Mathf.Max(0, player.CatTimer.Value - 1))
                      .TakeUntil(runnerStops)
        ).Switch();

        timer.Subscribe(t => player.CatTimer.Value = t).AddTo(root);

        TimerText = player.CatTimer.Select(HudManager.formatSeconds).DistinctUntilChanged();

        // Ad watched
        ads.AdsWatched.Where(w => w.placement == AdPlacement.cat)
                      .Where(_ => CatEventOn.Value && player.CatRewardLevel.Value < AVAILABLE_REWARD_LEVELS)
                      .Subscribe(_ =>
                      {
                          // E.g. 100 s left, extend 300, max 350 gives 350.
                          player.CatTimer.Value = Mathf.Min(player.CatTimer.Value + gameSettings.CatExtendTime, gameSettings.CatMaxDuration);
                          player.CatRewardLevel.Value++;
                          player.LifetimeCats.Value++;
                      }).AddTo(root);

        // Starts the event at level 1. The extension handler is subscribed first, so if a watch
        // reaches handlers in subscription order, the watch that starts the event is not also
        // counted as an extension.
        ads.AdsWatched.Where(w => w.placement == AdPlacement.cat)
                      .Where(_ => !CatEventOn.Value)
                      .Subscribe(_ =>
                      {
                          player.CatTimer.Value = gameSettings.CatDuration;
                          player.LifetimeCats.Value++;
                          player.CatRewardLevel.Value = 1;
                      })
                      .AddTo(root);

        // Only the first added goal that asks for the cat ad entry while the goals tutorial is
        // unfinished; Take(1) ignores later ones.
        var nextSidequest = goals.CurrentActiveGoals.ObserveAdd()
            .Where(addEvent => !tut.PlayerGoalsTutorialComplete.Value && addEvent.Value.Data.Goal.Type == PlayerGoalType.uistate && ((UIStateGoal)addEvent.Value.Data.Goal).Menu == Menu.CatAdEntry)
            .Select(addEvent => addEvent.Value)
            .Take(1);

        // False until that goal appears, then true until it completes.
        var sidequestActive = nextSidequest
            .SelectMany(cpg => cpg.Completed)
            .Select(compl => !compl)
            .StartWith(false);

        // Available when an ad is ready and capping allows the cat placement, or while the
        // tutorial goal is open even with no ad ready.
        CatAdAvailable = RXExt.And(ads.AdReady, AdCaps.placementEnabledByCapping(AdPlacement.cat))
            .Or(sidequestActive)
            .DistinctUntilChanged()
            .TakeUntilDestroy(root);
    }

    public void Initialize()
    {
        // Two frames after each transition into play, catch the countdown up on time spent away.
        this.applicationStateService.StateTransition.DelayFrame(2)
            .Where(t => t.IsPlaying())
            .Subscribe(_ =>
            {
                AdvanceIdleTimer();
            })
            .AddTo(this.root);

        // When the countdown stops with a level above 0, builds that level's rewards, e.g. level 3
        // gives coins, likes and followers.
        CatRewards = this.CatTimerOn
            .Where((e) => !e && this.player.CatRewardLevel.Value > 0)
            .Select(_ => {
                return GetRewards(this.player.CatRewardLevel.Value);
            }).ToReactiveProperty();
    }

    /// <summary>
    /// Pays out the latest list from CatRewards, then resetting the level to 0 turns CatEventOn off
    /// and ends the event.
    /// </summary>
    public void DeliverCatRewards() {
        var rewards = this.CatRewards.Value;
        for (var i = 0; i < rewards.Count; i++)
        {
            this.rewards.GiveReward(rewards[i], IncomeType.Cat);
        }
        player.CatRewardLevel.Value = 0;
    }

    public void AdvanceIdleTimer() {
        // E.g. 90 s since the last save with 60 s left leaves 0, not a negative value.
        float passedSeconds = (float) new TimeSpan(timeService.NowTicks() - this.player.LastSaved).TotalSeconds;
        this.player.CatTimer.Value = Mathf.Max(0, player.CatTimer.Value - passedSeconds);
    }

    private List<Reward> GetRewards(int level) {
        // One reward per level from 1 to level inclusive; level 0 gives an empty list.
        return Enumerable.Range(1, level).Select(GetReward).ToList();
    }

    private Reward GetReward(int level) {
        // Coin and like rewards scale with the current balance but never fall below the goal
        // minimums.
        switch(level) {
            case 1: return new Reward {
                Type = RewardType.addToCoins,
                Amount = BigDouble.Max(gameSettings.CatRewardAddedCoinsCoefficient * player.Coins.Value, gameSettings.GoalMinCoins)
            };
            case 2: return new Reward {
                Type = RewardType.addToPrestigeLikes,
                Amount = BigDouble.Max(gameSettings.CatRewardAddedLikesCoefficient * player.PrestigeLikes.Value, gameSettings.GoalMinLikes)
            };
            case 3: return new Reward {
                Type = RewardType.addToFollowers,
                Amount = GetRewardedFollowerAmount()
            };
            case 4: return new Reward {
                Type = RewardType.increaseSkillCount,
                Amount = gameSettings.CatRewardSkillCharges
            };
            case 5: return new Reward {
                Type = RewardType.addToGems,
                Amount = gameSettings.CatRewardAddedGems
            };
        }
        // Any level without a case yields this.
        return Reward.NOT_IMPLEMENTED;
    }

    /// <summary>
    /// Keeps the player one below the next tier's limit, then caps by the coefficient share and
    /// CatRewardMaxFollowers, and finally raises to GoalMinFollowers, so the minimum wins over
    /// every cap. E.g. 1000 followers, next limit 1200, coefficient 0.5: min(199, 500) gives 199.
    /// </summary>
    public BigDouble GetRewardedFollowerAmount() {
        var nextTier = leaderboardService.GetTierAbove(leaderboardService.CurrentLeaderboardTier.Value);
        // GetTierAbove returning the current tier means no higher tier, so no tier cap applies.
        var limitFromNextTier = nextTier == leaderboardService.CurrentLeaderboardTier.Value ? int.MaxValue : (nextTier.Limit - 1 - player.Followers.Value);
        var limit = BigDouble.Min(limitFromNextTier, gameSettings.CatRewardAddedFollowersCoefficient * player.Followers.Value);
        var followersUpperLimit = BigDouble.Min(gameSettings.CatRewardMaxFollowers, limit);
        return BigDouble.Max(followersUpperLimit, gameSettings.GoalMinFollowers);
    }

}
