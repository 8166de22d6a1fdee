/*
 * Makes appComesForeground emit true once right after Init, and again each time the application
 * state transition reports that the app is resuming.
 */
using UnityEngine;
using Zenject;
using UniRx;

public class OnlineOnlySessionService : SessionService
{
    [Inject] private ApplicationStateService applicationStateService;

    [Inject]
    public override void Init()
    {
        base.Init();

        appComesForeground = Observable.Merge(
            applicationStateService.StateTransition
                .Where(t => t.IsResuming())
                .Select(_ => true),
            Observable
                .Return(true));
    }
}
