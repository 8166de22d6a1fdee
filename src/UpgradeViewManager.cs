/*
 * Shows the upgrade notification while a coin upgrade is affordable and has not been seen since
 * this object was last disabled.
 */
using System;
using System.Linq;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class UpgradeViewManager : MonoBehaviour {

    [Inject]
    PlayerUpgrades playerUpgrades;
    [Inject]
    PlayerData playerData;

    public GameObject UpgradeNotification;
    public GameObject GoogleGamesButton;

    /// <summary>
    /// Zenject calls this after injection; it turns on GoogleGamesButton and wires the indicator.
    /// </summary>
    [Inject]
    void Init()
    {
		GoogleGamesButton.SetActive(true);
        InitializeUpgradeAvailableNotification();
    }
    public void InitializeUpgradeAvailableNotification()
    {
        // Example: disabling while affordable sets minimumSeen to 1, which hides the indicator; it
        // drops to 0 when the upgrade becomes unaffordable, and becoming affordable again shows
        // the indicator.
        var availableCounts = playerUpgrades.CanAffordNextCoinItem
            .Select(a => a ? 1 : 0)
            .ToReactiveProperty();

        var minimumSeen = new ReactiveProperty<int>(0);

        availableCounts.Where(a => a < minimumSeen.Value)
            .Subscribe(m => minimumSeen.Value = m)
            .AddTo(this);

        gameObject.OnDisableAsObservable()
            .Subscribe(_ => minimumSeen.Value = availableCounts.Value)
            .AddTo(this);

        var showNotificationIndicator = availableCounts.CombineLatest(minimumSeen, (avail, min) => avail > min)
            .DistinctUntilChanged();

        showNotificationIndicator.SubscribeToActive(UpgradeNotification).AddTo(this);
    }
}
