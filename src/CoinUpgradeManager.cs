/*
 * Binds the shared upgrade panel logic to the coin-upgrade streams. Buying charges the next coin
 * item's gold price and passes a callback that raises the coin upgrade level by one.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class CoinUpgradeManager : UpgradeManager
{
    protected override void setFields()
    {
        canAfford = playerUpgrades.CanAffordNextCoinItem;
        allowed = playerUpgrades.AllowedToBuyNextCoinItem;
        nextItem = playerUpgrades.NextCoinItem;
        previousItem = playerUpgrades.PreviousCoinItem;
        upgradeLevel = playerData.CoinUpgrades;
        upgradeType = "coinUpgrade";
    }

    public void buy()
    {
        gameService.BuyWithGold(playerUpgrades.NextCoinItem.Value.price, upgradeType, () => playerData.CoinUpgrades.Value += 1);
    }
}
