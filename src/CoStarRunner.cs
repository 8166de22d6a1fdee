/*
 * Owns the co-star list and the countdown of the active co-star. Init runs at injection: it loads
 * the list, clears a saved co-star id that no longer exists, and derives CoStarActive from the
 * remaining seconds in PlayerData. Initialize then starts a one-second live countdown. On each
 * return to play, it also subtracts the real time elapsed since the last save.
 * LastSecsAwayWithCoStar reports how much of that away time the co-star covered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using Zenject;
using System.Collections.ObjectModel;

public class CoStarRunner : IInitializable
{
    [Inject] private GameSettings settings;
    [Inject] private PlayerData player;
    [Inject] private ApplicationStateService applicationStateService;
    [Inject] private TimeService timeService;
    [Inject] private UIState uiState;

    [Inject(Id = "Root")] private GameObject root;

    /// <summary>
    /// Starts without a value, so subscribers hear nothing until AdvanceIdleTimer first runs.
    /// </summary>
    public ReactiveProperty<float> LastSecsAwayWithCoStar = Observable.Never<float>().ToReactiveProperty();
    public ReactiveProperty<bool> CoStarActive;
    public ReadOnlyCollection<CoStar> CoStars;

    [Inject]
    private void Init()
    {
        CoStars = CoStarParser.parseCoStars().AsReadOnly();

        // A saved id missing from the table is cleared and its timer zeroed, so nothing stays
        // active for an unknown co-star.
        if (player.CurrentCoStar.HasValue && !CoStarExists(player.CurrentCoStar.Value))
        {
            player.CurrentCoStar.Value = String.Empty;
            player.CoStarTimer.Value = 0;
        }

        // Active means the timer is above Mathf.Epsilon; DistinctUntilChanged emits only on/off
        // changes, not every tick.
        CoStarActive = player.CoStarTimer.Select(t => t > Mathf.Epsilon).DistinctUntilChanged().ToReactiveProperty();
    }

    public void Initialize()
    {
        bindCoStarTimer();
        // Offline time is applied only when entering play with a recorded save time (LastSaved >
        // 0).
        applicationStateService.StateTransition
            .Where(t => t.IsPlaying())
            .Where(_ => player.LastSaved > 0)
            .Subscribe(_ => { AdvanceIdleTimer();  })
            .AddTo(root);
    }

    public bool CoStarExists(string coStar){
        return CoStars.Any(cs => cs.Id == coStar);
    }

    /// <summary>
    /// A new co-star is accepted only once the previous timer has run out. ForceNotify makes
    /// subscribers hear the choice even when the same id is picked again.
    /// </summary>
    public void SetCoStar(string coStar){
        if (player.CoStarTimer.Value < Mathf.Epsilon)
        {
            player.CurrentCoStar.SetValueAndForceNotify(coStar);
            player.CoStarTimer.Value = settings.CoStarActivationSeconds;
        }
    }

    private void bindCoStarTimer()
    {
        // Emits once at start and one second after each resume, and CombineLatest also emits on
        // every timer change. Each emission builds a new interval below.
        IObservable<bool> runnerStarts =
            applicationStateService.StateTransition
                .Select(t => t.IsResuming())
                .Where(t => t)
                .Delay(TimeSpan.FromSeconds(1))
                .StartWith(true)
                .CombineLatest(player.CoStarTimer, (a, b) => a && b > Mathf.Epsilon);
                


        // The countdown stops on pause or when the timer reaches zero.
        IObservable<bool> runnerStops = applicationStateService.StateTransition
            .Select(t => t.newState == ApplicationStateTransition.State.PAUSED)
            .Where(t => t)
            .Merge(
                player.CoStarTimer
                    .Where(t => t < Mathf.Epsilon)
                    .Select(_ => true)
            );

        // Switch drops the previous interval whenever runnerStarts emits, so only the newest one
        // drives the timer.
        var timer = runnerStarts.Select(_ =>
                Observable.Interval(TimeSpan.FromSeconds(1))
                    .Select(i =>
                    {
                        // Each tick takes one second off, floored at zero: 2.5 → 1.5 → 0.5 → 0.
                        return Mathf.Max(0f, player.CoStarTimer.Value - 1f);
                    })
                    .TakeUntil(runnerStops)
            )
            .Switch();

        timer.Subscribe(t =>
        {
            player.CoStarTimer.Value = t;
        }).AddTo(root);

    }
    public void AdvanceIdleTimer()
    {
        // Time since the last save, from ticks converted to seconds.
        var tSecs = (float) TimeSpan.FromTicks(timeService.NowTicks() - player.LastSaved).TotalSeconds;

        var currCostarTimer = player.CoStarTimer.Value;
        player.CoStarTimer.Value = Mathf.Max(0f, player.CoStarTimer.Value - tSecs);

        // Reports the part of the absence the co-star covered, e.g. timer 100 s and 300 s away →
        // timer 0, reported 100; 30 s away → timer 70, reported 30.
        LastSecsAwayWithCoStar.SetValueAndForceNotify(Mathf.Min(currCostarTimer, tSecs));
    }
}
