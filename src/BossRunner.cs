/*
 * Runs boss stages on top of the level runner. It assigns a boss avatar to each upcoming boss
 * level, starts a countdown when a boss stage is activated, watches likes buffered during that
 * countdown and reports pass or fail through PassedBoss. Zenject calls Init at injection, before
 * Initialize wires the streams, each tied to root's lifetime. BossTimer is the shared state: a
 * value above zero means a boss is active, each frame lowers it, and passing sets it to zero.
 * m_passedBoss and m_outOfTime keep one boss from both passing and failing.
 */
using System;
using System.Linq;
using Big;
using UniRx;
using UnityEngine;
using Zenject;

public class BossRunner : IInitializable
{
    [Inject(Id = "Root")] public GameObject root;

    [Inject] private LevelRunner levelRunner;
    [Inject] private PlayerData player;
    [Inject] private GameSettings settings;
    [Inject] private SocialPlatformService socialPlatformService;
    [Inject] private UIState uiState;
    [Inject] private GameService game;
    [Inject] private TappingService tappingService;
    
    public ReactiveProperty<Avatar> CurrentBossAvatar = Observable.Never<Avatar>().ToReactiveProperty();
    public ReactiveDictionary<long, PublicPlayerData> LevelBosses = new ReactiveDictionary<long, PublicPlayerData>();
    public ReactiveProperty<LevelData> BossLevelData;
    public IObservable<LevelData> NextBossLevelData;
    
    public FloatReactiveProperty BossTimer = new FloatReactiveProperty(0);
    public IObservable<bool> BossStarts; 
    public ReactiveProperty<bool> BossLevelActive = new ReactiveProperty<bool>();
    public IObservable<bool> BossEnds;
    public Subject<bool>  PassedBoss = new Subject<bool>();
    public ReactiveProperty<BigDouble> BossLikesCollected = new ReactiveProperty<BigDouble>(0);

    private bool m_passedBoss;
    private bool m_outOfTime;
    
    [Inject] void Init()
    {
        // Only boss levels pass the filter, so this keeps the last boss level's data through
        // regular levels and holds no value until a boss level has been current.
        BossLevelData = levelRunner.CurrentData
            .Where(cd => cd.Type == LevelType.boss)
            .ToReactiveProperty();
    }
    
    
    public void Initialize()
    {
        // The next-boss stream below always points past the current level, so a player starting on
        // a boss level gets that level's boss here, at normal difficulty.
        if (levelRunner.CurrentData.Value.Level % GameSettings.BOSS_LEVEL_INTERVAL == 0)
        {
            LevelBosses[(int) levelRunner.CurrentData.Value.Level] = socialPlatformService.GetNextBossByDifficulty(BossDifficulty.normal);
        }
        
        
        // Rounds up to the next multiple of the interval, strictly above the current level: with
        // an interval of 10, level 7 gives 10 and level 10 gives 20. Distinct sets up each boss
        // level once.
        var nextBossLevel = levelRunner.CurrentData.Select(cd => cd.Level + (GameSettings.BOSS_LEVEL_INTERVAL - cd.Level % GameSettings.BOSS_LEVEL_INTERVAL)).Distinct();
        NextBossLevelData = nextBossLevel.Select(lvl => levelRunner.LevelDatas.Data(lvl));
        
        NextBossLevelData
            .Subscribe(ld => SetupLevelBoss(ld))
            .AddTo(root);
        

        // Switch stops waiting on the previous level's activation. Activation starts the full
        // countdown on boss levels and zeroes it on other levels.
        levelRunner.CurrentData
            .Select(cd => levelRunner.StageActivated.Where(a => a).Select(_ => cd))
            .Switch()
            .Subscribe(cd => BossTimer.Value = cd.Type != LevelType.boss ? 0 : settings.BossLevelDurationSeconds)
            .AddTo(root);
        
        BossLevelActive = BossTimer.Select(t => t > 0).DistinctUntilChanged().ToReactiveProperty();

        // Counts down once per frame, clamped at zero. Reaching zero turns BossLevelActive false
        // and fires BossEnds.
        Observable.EveryUpdate()
            .Where(_ => BossLevelActive.Value)
            .Select(_ => Mathf.Max(0, BossTimer.Value - Time.deltaTime))
            .Subscribe(t => { BossTimer.Value = t; })
            .AddTo(root);

        BossStarts = BossLevelActive.Where(a => a);
        BossEnds = BossStarts.Select(_ => BossLevelActive.Where(b => !b)).Switch();
        
        BossStarts
            .Subscribe(_ => player.Level.BossLevelAvailable.Value = true)
            .AddTo(root);
        
        // Each boss start opens a new stream of buffered likes that ends with BossEnds.
        var bossLikes = BossStarts.SelectMany(_ => collectsDuringBoss());
        BossLikesCollected = bossLikes.ToReactiveProperty();
        
        BossStarts
            .Subscribe(_ => BossLikesCollected.Value = 0)
            .AddTo(root);
        
        BossStarts
            .Subscribe(_ =>
            {
                m_passedBoss = false;
                m_outOfTime = false;
            })
            .AddTo(root);
        
        // Passing zeroes the timer, which ends the boss at once. m_passedBoss is set first, so the
        // fail path below does not fire on that end.
        bossLikes.Where(c => c >= BossLevelData.Value.LikesToCompleteStage)
            .Where(_ => !m_outOfTime)
            .Subscribe(_ =>
            {
                m_passedBoss = true;
                PassedBoss.OnNext(m_passedBoss);
                BossTimer.Value = 0;
            })
            .AddTo(root);
        
        // Reached only when the timer ran out, and m_outOfTime then blocks any later pass for this
        // boss.
        BossEnds.Where(_ => !m_passedBoss)
            .Subscribe(_ =>
            {
                m_outOfTime = true;
                PassedBoss.OnNext(false);
            })
            .AddTo(root);
        
        PassedBoss
            .Where(p => p)
            .Subscribe(_ => player.Level.BossLevelAvailable.Value = false)
            .AddTo(root);

        PassedBoss
            .Where(p => p)
            .Subscribe(_ =>
            {
                player.LifeTimeBossesBeat.Value++;
                // Only the first PRESTIGE_BOSS_REQ beaten bosses are recorded.
                if (player.PrestigeBosses.Count < GameSettings.PRESTIGE_BOSS_REQ)
                {
                    player.PrestigeBosses.Add(CurrentBossAvatar.Value);
                }
                
                CurrentBossAvatar.Value = null;
            })
            .AddTo(root);
        
        PassedBoss
            .Where(p => p)
            .Subscribe(_ => levelRunner.CompleteStage(true))
            .AddTo(root);

        // No failure screen is shown when the player left the fight.
        PassedBoss.Where(p => !p && levelRunner.LeftBossFight.Value == false)
            .Subscribe(_ => uiState.LevelState.Value = UILevelState.BOSS_LEVEL_FAILED)
            .AddTo(root);
    }

    private void SetupLevelBoss(LevelData ld)
    {
        var level = ld.Level;
        var difficulty = getBossDifficulty(ld.LikesToCompleteStage, game.TotalEarningsPerSecond.Value);
        var avatar = socialPlatformService.GetNextBossByDifficulty(difficulty);
        LevelBosses[level] = avatar;
    }

    private IObservable<BigDouble> collectsDuringBoss()
    {
        return player.BufferedLikes.TakeUntil(BossEnds);
    }
    
    /// <summary>
    /// Each threshold is passive earnings over the boss duration plus tapping at the average like
    /// value, at 1, 8, 12 or 18 taps per second. The requirement is checked strictly above each
    /// threshold, hardest first. With 30 seconds, 2 likes per tap and 10 per second, the thresholds
    /// are 360, 780, 1020 and 1380, so 800 is normal and exactly 780 is easy.
    /// </summary>
    public BossDifficulty getBossDifficulty(BigDouble likeReq, BigDouble lps)
    {
        // The cast drops fractional seconds here, but not in the tapping terms.
        var makePerBoss = lps * (long) settings.BossLevelDurationSeconds;
        var easyTreshold = 1 * settings.BossLevelDurationSeconds * tappingService.AverageLikesFromTap + makePerBoss;
        var normalTreshold = 8 * settings.BossLevelDurationSeconds * tappingService.AverageLikesFromTap + makePerBoss;
        var hardTreshold = 12 * settings.BossLevelDurationSeconds * tappingService.AverageLikesFromTap + makePerBoss;
        var impossibleTreshhold = 18 * settings.BossLevelDurationSeconds * tappingService.AverageLikesFromTap + makePerBoss;

        if (likeReq > impossibleTreshhold)
        {
            return BossDifficulty.impossible;
        }

        if (likeReq > hardTreshold)
        {
            return BossDifficulty.hard;
        }

        if (likeReq > normalTreshold)
        {
            return BossDifficulty.normal;
        }

        if (likeReq > easyTreshold)
        {
            return BossDifficulty.easy;
        }

        return BossDifficulty.veryEasy;
    }
}
