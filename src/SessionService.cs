using System;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Play sessions: each time the app comes to the foreground (and once at start) a session starts,
/// counted in SessionNumber; it ends when the app is paused, and its length is added to the
/// player's lifetime play time.
/// </summary>
public class SessionService : IInitializable
{
    [Inject] protected BaseData data;
    [Inject] protected TimeService timeService;
    [Inject(Id = "Root")] protected GameObject root;

    /// <summary>Emits each time the app comes to the foreground; subclasses may set their own source in Init.</summary>
    public IObservable<bool> appComesForeground;
    /// <summary>True when this player had never started a session before this run.</summary>
    public IObservable<bool> newUser;

    private bool sessionRunning;

    [Inject]
    public virtual void Init()
    {
        newUser = new ReactiveProperty<bool>(data.SessionNumber.Value == 0);

        appComesForeground = Observable.Merge(
            Observable.EveryApplicationPause()
                .Where(paused => !paused)
                .Select(_ => true),
            Observable.Return(true));
    }

    public void Initialize()
    {
        Observable.EveryApplicationPause()
            .Where(paused => paused)
            .Subscribe(_ => EndSession())
            .AddTo(root);

        appComesForeground
            .Subscribe(_ => StartSession())
            .AddTo(root);
    }

    public long TicksSinceLastSave()
    {
        return data.LastSaved > 0 ? Math.Max(0, timeService.NowTicks() - data.LastSaved) : 0;
    }

    public long TicksInCurrentSession()
    {
        return sessionRunning ? Math.Max(0, timeService.NowTicks() - data.LastSessionStart.Value) : 0;
    }

    public long TicksPlayedInLifetime()
    {
        return data.TicksPlayed + TicksInCurrentSession();
    }

    private void StartSession()
    {
        EndSession();

        long now = timeService.NowTicks();
        data.AdsInSession.Value = 0;
        data.LastSessionStart.Value = now;
        if (data.InstallTime > 0)
        {
            data.DaysRetained.Value = (int)TimeSpan.FromTicks(Math.Max(0, now - data.InstallTime)).TotalDays;
        }
        sessionRunning = true;
        data.SessionNumber.Value += 1;
    }

    private void EndSession()
    {
        if (sessionRunning)
        {
            data.TicksPlayed += TicksInCurrentSession();
            sessionRunning = false;
        }
    }
}
