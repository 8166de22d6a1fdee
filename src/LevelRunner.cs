using System.Linq;
using Big;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Runs the timeline on PlayerData.Level. A normal stage completes when the buffered likes reach
/// its requirement: it pays those likes as coins (CoinsPerLike) and moves on to the next stage,
/// or after StagesInNormalLevels stages to the next level. Finishing the last normal level of a
/// block enters its boss level; the fight starts when the boss screen opens and BossRunner times
/// and judges it. A boss won pays BossLevelCoinRewardMultiplier times a normal level's coins and
/// moves on; a boss lost (or left) goes back to the end of the level before it, which then pays
/// again on each completion until the player enters the boss level from the timeline.
/// </summary>
public class LevelRunner : IInitializable
{
    [Inject] private PlayerData player;
    [Inject] private GameSettings settings;
    [Inject] private RewardService rewards;
    [Inject] private UIState uiState;
    [Inject(Id = "Root")] private GameObject root;

    public LevelDatas LevelDatas;
    public IReadOnlyReactiveProperty<LevelData> CurrentData;
    public Subject<LevelData> CompletedStage = new Subject<LevelData>();
    public ReactiveProperty<bool> LeftBossFight = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> StageActivated = new ReactiveProperty<bool>(true);

    public GameObject[] StageProgressBlockingGameObjects = new GameObject[0];
    public Animator LikeBarController;

    [Inject]
    private void Init()
    {
        LevelDatas = new LevelDatas(settings);
        CurrentData = player.Level.LevelNumber
            .Select(l => LevelDatas.Data(l))
            .ToReadOnlyReactiveProperty();
    }

    public void Initialize()
    {
        player.Level.LevelNumber
            .Where(l => l > player.MaxLevelAchieved.Value)
            .Subscribe(l => player.MaxLevelAchieved.Value = l)
            .AddTo(root);

        // A game that starts on a boss level (left while the fight ran) starts that fight again.
        if (CurrentData.Value.Type == LevelType.boss)
        {
            startBossLevel(CurrentData.Value.Level);
        }

        // The boss fight starts when its screen opens, after the introduction.
        uiState.MenuOpen
            .Where(m => m == Menu.BossActive && CurrentData.Value.Type == LevelType.boss && !StageActivated.Value)
            .Subscribe(_ =>
            {
                player.BufferedLikes.Value = 0;
                uiState.LevelState.Value = UILevelState.BOSS_LEVEL_ACTIVE;
                StageActivated.Value = true;
            })
            .AddTo(root);

        // A lost fight stops collecting until the player is back on a normal level.
        uiState.LevelState
            .Where(s => s == UILevelState.BOSS_LEVEL_FAILED)
            .Subscribe(_ => StageActivated.Value = false)
            .AddTo(root);

        StageActivated
            .Where(a => a && CurrentData.Value.Type == LevelType.normal)
            .Subscribe(_ => uiState.LevelState.Value = UILevelState.CORE_STAGE_ACTIVE)
            .AddTo(root);

        // Checked once a frame, so a completion never runs inside the notification that filled
        // the stage, and waits while anything that blocks stage progress is shown.
        Observable.EveryUpdate()
            .Where(_ => StageActivated.Value
                        && CurrentData.Value.Type == LevelType.normal
                        && player.TutorialStep.Value >= TutorialService.ALLOWSTAGECOMPLETESTEP
                        && player.BufferedLikes.Value >= CurrentData.Value.LikesToCompleteStage)
            .Subscribe(_ => CompleteStage(false))
            .AddTo(root);
    }

    /// <summary>
    /// Completes the current stage: pays it, clears the buffered likes and moves on. Unless forced,
    /// nothing happens while a stage-progress-blocking object is shown.
    /// </summary>
    public void CompleteStage(bool force)
    {
        if (!force && StageProgressBlocked())
        {
            return;
        }

        var completed = CurrentData.Value;
        bool boss = completed.Type == LevelType.boss;

        var coins = LevelDatas.LikesForLevel(completed.Level) * settings.CoinsPerLike;
        if (boss)
        {
            coins *= settings.BossLevelCoinRewardMultiplier;
        }
        player.BufferedLikes.Value = 0;
        rewards.GiveReward(new Reward { Type = RewardType.addToCoins, Amount = coins.Floor(2) },
            boss ? IncomeType.BossCompleted : IncomeType.StageCompleted);

        uiState.LevelState.Value = boss ? UILevelState.BOSS_LEVEL_COMPLETED : UILevelState.CORE_STAGE_COMPLETED;
        if (!boss && LikeBarController != null)
        {
            LikeBarController.SetTrigger("StageCompleted");
        }
        CompletedStage.OnNext(completed);

        if (boss)
        {
            moveToLevel(completed.Level + 1);
            StageActivated.Value = true;
            uiState.LevelState.Value = UILevelState.CORE_STAGE_ACTIVE;
        }
        else if (player.Level.StageNumber.Value < settings.StagesInNormalLevels)
        {
            player.Level.StageNumber.Value++;
            uiState.LevelState.Value = UILevelState.CORE_STAGE_ACTIVE;
        }
        else if (LevelDatas.next(completed.Level).Type == LevelType.boss)
        {
            if (player.Level.BossLevelAvailable.Value)
            {
                // The boss is waiting to be entered from the timeline: this level pays again.
                player.Level.StageNumber.Value = 1;
                uiState.LevelState.Value = UILevelState.CORE_STAGE_ACTIVE;
            }
            else
            {
                startBossLevel(completed.Level + 1);
            }
        }
        else
        {
            moveToLevel(completed.Level + 1);
            uiState.LevelState.Value = UILevelState.CORE_STAGE_ACTIVE;
        }
    }

    /// <summary>
    /// Enters the boss level that closes the current block of levels.
    /// </summary>
    public void enterBossLevel()
    {
        if (CurrentData.Value.Type == LevelType.boss)
        {
            return;
        }

        long level = CurrentData.Value.Level;
        startBossLevel(level + (GameSettings.BOSS_LEVEL_INTERVAL - level % GameSettings.BOSS_LEVEL_INTERVAL));
    }

    /// <summary>
    /// Leaves the boss level for the end of the level before it, whose stage counts as completed;
    /// the stage starts again when StageActivated is set.
    /// </summary>
    public void goBackToEndOfPreviousLevelFromBoss()
    {
        if (CurrentData.Value.Type != LevelType.boss)
        {
            return;
        }

        StageActivated.Value = false;
        moveToLevel(CurrentData.Value.Level - 1);
        uiState.LevelState.Value = UILevelState.CORE_STAGE_COMPLETED;
    }

    private void startBossLevel(long level)
    {
        StageActivated.Value = false;
        LeftBossFight.Value = false;
        moveToLevel(level);
        uiState.LevelState.Value = UILevelState.BOSS_LEVEL_INIT;
    }

    private void moveToLevel(long level)
    {
        player.BufferedLikes.Value = 0;
        player.Level.StageNumber.Value = 1;
        player.Level.LevelNumber.Value = level;
    }

    private bool StageProgressBlocked()
    {
        return StageProgressBlockingGameObjects != null
               && StageProgressBlockingGameObjects.Any(go => go != null && go.activeInHierarchy);
    }
}
