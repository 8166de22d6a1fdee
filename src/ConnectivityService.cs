using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Whether the device can reach the internet, from Application.internetReachability, checked every
/// frame while the project lives; the current value is replayed to new subscribers.
/// </summary>
public class ConnectivityService
{
    [Inject(Id = "Root")] GameObject root;

    public ReadOnlyReactiveProperty<bool> InternetConnectionAvailable;

    [Inject]
    void Init()
    {
        InternetConnectionAvailable = Observable.EveryUpdate()
            .TakeUntilDestroy(root)
            .Select(_ => Reachable())
            .StartWith(Reachable())
            .DistinctUntilChanged()
            .ToReadOnlyReactiveProperty();
    }

    static bool Reachable()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }
}
