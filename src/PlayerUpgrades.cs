using System;
using System.Linq;
using UniRx;
using Zenject;

/// <summary>
/// The player's place on the coin upgrade track (Economies.CoinUpgrades): PlayerData.CoinUpgrades
/// counts the upgrades bought, in track order. The next one costs its price in coins
/// (CoinUpgradeManager buys it through GameService.BuyWithGold); a slot upgrade can be bought
/// only once its agent slot is active. Followers raise every profit by
/// PrestigeProfitMultiplierBasePercentage percent each, and bought followers boosters multiply
/// that bonus.
/// </summary>
public class PlayerUpgrades
{
    [Inject] private PlayerData player;
    [Inject] private Economies economies;
    [Inject] private GameSettings settings;

    public IObservable<bool> CanAffordNextCoinItem;
    public IObservable<bool> AllowedToBuyNextCoinItem;
    public IReadOnlyReactiveProperty<UpgradeItem> NextCoinItem;
    public IReadOnlyReactiveProperty<UpgradeItem> PreviousCoinItem;
    public IObservable<float> CurrentFollowersMultiplier;

    [Inject]
    private void Init()
    {
        NextCoinItem = player.CoinUpgrades
            .Select(bought => economies.CoinUpgrades.upgradeItems().ElementAt(bought))
            .ToReadOnlyReactiveProperty();

        PreviousCoinItem = player.CoinUpgrades
            .Select(bought => bought > 0 ? economies.CoinUpgrades.upgradeItems().ElementAt(bought - 1) : UpgradeItem.NOT_IMPLEMENTED)
            .ToReadOnlyReactiveProperty();

        CanAffordNextCoinItem = player.Coins
            .CombineLatest(NextCoinItem, (coins, item) => coins >= item.price)
            .DistinctUntilChanged();

        AllowedToBuyNextCoinItem = NextCoinItem
            .Select(item => item.slot == 0 ? Observable.Return(true) : slotActive(item.slot))
            .Switch()
            .DistinctUntilChanged();

        var followersBoost = player.CoinUpgrades
            .Select(bought => economies.CoinUpgrades.upgradeItems().Take(bought)
                .Where(item => item.booster.Type == BoosterType.followers)
                .Aggregate(1f, (m, item) => m * item.booster.Multiplier));

        CurrentFollowersMultiplier = player.Followers
            .CombineLatest(followersBoost, (followers, boost) => 1f + followers * settings.PrestigeProfitMultiplierBasePercentage / 100f * boost)
            .DistinctUntilChanged()
            .ToReadOnlyReactiveProperty();
    }

    private IObservable<bool> slotActive(int slot)
    {
        var state = player.SlotStates.Find(s => s.Slot == slot);
        return state == null ? Observable.Return(false) : state.Active;
    }
}
