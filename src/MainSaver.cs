using UnityEngine;
using Zenject;
using UniRx;
using System;
using UnityEngine.SceneManagement;

/// <summary>
/// Triggers PlayFab saves on lifecycle events, purchases, prestige, cat reward level-ups and a
/// timer, and restarts the game when a save fails.
/// </summary>
public class MainSaver : IInitializable
{
    [Inject] private PlayFabSaveLoad saveLoad;
    [Inject] private PlayFabClient playFabClient;
    [Inject] private PlayerData player;
    [Inject] private GameSettings settings;
    [Inject] private RewardService rewards;
    [Inject] private ApplicationStateService applicationStateService;
    [Inject] private TimeService timeService;
    [Inject(Id="Root")] private GameObject root;

    public const string SAVE_REASON_PRESTIGE = "prestige";
    public const string SAVE_REASON_IAP = "iap";
    public const string SAVE_REASON_CAT_REWARDS = "cat_rewards";

    public void Initialize()
    {
        // Only the first transition into playing counts, delayed one second; Take(1) prevents
        // later play transitions from being treated as a start.
        var appStart = applicationStateService.StateTransition
            .Where(t => t.IsPlaying())
            .Delay(TimeSpan.FromSeconds(1))
            .Select(_ => "app_start")
            .Take(1);

        var appPause = applicationStateService.StateTransition
            .Where(t => t.IsPausing())
            .Select(t => "app_pause");

        // Resume saves wait two seconds after resuming.
        var appResume = applicationStateService.StateTransition
            .Where(t => t.IsResuming())
            .Delay(TimeSpan.FromSeconds(2))
            .Select(t => "app_resume");

        // Skip(1) drops the initial value so loading data does not count as a prestige.
        var prestige = player.PrestigesDone.Skip(1).Select(_ => SAVE_REASON_PRESTIGE);

        // Periodic saves only fire after at least ten seconds of continuous play (100000000 ticks
        // at 100 ns).
        var periodic = Observable.Interval(TimeSpan.FromSeconds(60))
            .Where(_ => CanSave())
            .Select(_ => "periodic_save");

        var iap = rewards.RewardGiven
            .Where(rg => rg.Source == IncomeType.Iap)
            .Select(_ => SAVE_REASON_IAP);

        // IAP saves require not only a save, but also that the locally updated objects are 
        // mapped to the player data. Here we delay IAP saves by one frame to enable that.
        iap
            .DelayFrame(1)
            .ThrottleFirst(TimeSpan.FromSeconds(settings.SaveThrottleSeconds))
            .Subscribe(reason => Save(player, reason))
            .AddTo(root);

        // Because cat ad rewards [furry friends] are not NEW income events
        // we need to handle them separately to force a save when a new
        // reward level is unlocked (thus persisting AdReward cooldown after kill)
        var catRewardLevelUp = player.CatRewardLevel.Pairwise()
                                                    .Where(p => p.Previous > 0 && p.Current == 0);

        // Cat reward saves bypass the throttle so a level reset is always persisted.
        catRewardLevelUp.Subscribe(reason => Save(player, SAVE_REASON_CAT_REWARDS))
                        .AddTo(root);

        // All other save reasons can proceed at will
        var all = Observable.Merge(appStart, appPause, appResume, periodic, prestige)
                    .ThrottleFirst(TimeSpan.FromSeconds(settings.SaveThrottleSeconds))
                    .Subscribe(reason => Save(player, reason))
                    .AddTo(root);

        // Any failed save marks a network error and tears down the game.
        saveLoad.LastOperationSuccessful
            .Where(s => !s)
            .Subscribe(_ => {
                InitializationManager.EncounteredNetworkError = true;
                Restart();
            })
            .AddTo(root);
    }

    public static void Restart()
    {
        var pc = UnityEngine.Object.FindObjectOfType( typeof( ProjectContext )) as ProjectContext;

        // Destroying the ProjectContext disposes every container-bound service.
        RXExt.DestroyAndNotify(pc.gameObject);
        // Await a few frames and then if the project context no longer exists, reload the scene
        Observable.TimerFrame(5).Subscribe(_ => {
            // Unity's overloaded null check is true once the destroyed object is gone; the scene
            // only reloads then.
            if (pc == null)
            {
                SceneManager.LoadScene("Initialize");
            }
        });
    }

    public void Save(PlayerData player, string reason)
    {
        saveLoad.Save(player, reason);
    }

    private bool CanSave()
    {
        return applicationStateService.StateTransition.HasValue &&
               applicationStateService.StateTransition.Value.newState == ApplicationStateTransition.State.PLAYING &&
               timeService.NowTicks() - applicationStateService.StateTransition.Value.timestampTicks > 100000000L;
    }

    public void QuitApplicationFromAndroidQuitMenu()
    {
        // Quit follows immediately, so this save is started but not awaited.
        saveLoad.Save(player, "app_quit");
        Application.Quit();
    }
}
