/*
 * Base panel for a purchasable upgrade track. Start first calls the subclass's setFields to supply
 * its observables and type tag, then wires the buy button, a progress slider and a notification
 * banner. The slider shows coin progress from the previous item's price toward the next one, and
 * animates upward toward that target. Formatting helpers turn booster multipliers into the
 * percentage numbers used in localized texts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;
using Big;

public abstract class UpgradeManager : MonoBehaviour
{
    [Inject] protected PlayerData playerData;
    [Inject] protected PlayerUpgrades playerUpgrades;
    [Inject] protected GameService gameService;
    [Inject] protected LocalizationService localization;
    [Inject] protected UIState uiState;
    [Inject] protected GameInstantiator instantiator;

    protected IObservable<bool> canAfford;
    protected IObservable<bool> allowed;
    protected IObservable<UpgradeItem> nextItem;
    protected IObservable<UpgradeItem> previousItem;
    protected IObservable<int> upgradeLevel;
    protected string upgradeType;

    public ReactiveProperty<float> SliderValue = new ReactiveProperty<float>();
    private ReactiveProperty<float> rollingSliderValue = new ReactiveProperty<float>();

    public Button BuyButton;
    public Slider CoinProgressSlider;

    protected abstract void setFields();

    void Start()
    {
        // Must run first: the bind methods read the fields setFields assigns.
        setFields();
        bindCanBuy();
        bindSlider();
        bindNotification();
    }  

    protected void bindCanBuy()
    {
        // The button is clickable only while the item is both affordable and allowed.
        canAfford.CombineLatest(allowed, (c, a) => c ? a : false)
            .Subscribe(canBuy => {
                BuyButton.interactable = canBuy;
            })
            .AddTo(this);
    }

    protected void bindSlider()
    {
        // Combining with CoinUpgrades recomputes progress when the level changes, even if coins
        // stay the same; only the coin value is used.
        playerData.CoinUpgrades.CombineLatest(playerData.Coins, (cu, c) => c)
            .Select(pc => calculateSliderValue(pc))
            .Subscribe(val => {
                SliderValue.Value = val;
            })
            .AddTo(this);

        // Fires when the animated value catches up with the target; startRolling fires when it
        // falls behind.
        var stopRolling = rollingSliderValue
            .CombineLatest(SliderValue, (rolling, sv) => rolling >= sv)
            .DistinctUntilChanged()
            .Where(stop => stop);

        var startRolling = rollingSliderValue
            .CombineLatest(SliderValue, (rolling, sv) => rolling < sv)
            .DistinctUntilChanged()
            .Where(start => start);

        // Each frame while behind, the bar advances 0.9 per second, capped at the target, so
        // filling an empty bar takes about 1.1 seconds.
        startRolling
            .SelectMany(_ => Observable.EveryUpdate().TakeUntil(stopRolling))
            .Subscribe( _ =>
            {
                float rollSpeed = 0.9f;
                rollingSliderValue.Value = Mathf.Min(rollingSliderValue.Value + rollSpeed*Time.deltaTime, SliderValue.Value);
            })
            .AddTo(this);

        playerData.CoinUpgrades
            .Subscribe(_ =>
            {
                // A new level restarts the animation from empty, so the bar refills toward the new
                // progress.
                rollingSliderValue.Value = 0f;
            })
            .AddTo(this);

        rollingSliderValue.Subscribe(rsv =>
            {
                CoinProgressSlider.value = rsv;
            })
            .AddTo(this);
    }

    private float calculateSliderValue(BigDouble coins)
    {
        // Fraction of the way from the previous price to the next price, capped at 1: previous
        // 100, next 300, coins 200 → 0.5.
        return Mathf.Min(1f, ((coins - playerUpgrades.PreviousCoinItem.Value.price) / (playerUpgrades.NextCoinItem.Value.price - playerUpgrades.PreviousCoinItem.Value.price)).ToFloat());
    }

    private void bindNotification()
    {
        // Skip(1) ignores the value present at startup, so a banner appears only for upgrades
        // bought afterward; NOT_IMPLEMENTED items are excluded.
        playerUpgrades.PreviousCoinItem.Skip(1).Where(itm => itm != UpgradeItem.NOT_IMPLEMENTED).Subscribe(itm =>
                {
                    var icon = getNotificationIcon(itm);
                    string text = upgradeDescription(itm);

                    uiState.Notifications.OnNext(new NotificationBanner(text, icon));
                }).AddTo(this);
    }

    private void bindIcon(BoosterType type, GameObject go)
    {
        nextItem
            .Select(i => i.booster.Type == type)
            .DistinctUntilChanged()
            .SubscribeToActive(go)
            .AddTo(this);
    }

    /// <summary>
    /// Slot-bound items get a freshly instantiated prefab of that slot's current agent; other items
    /// get no icon (null).
    /// </summary>
    private GameObject getNotificationIcon(UpgradeItem itm)
    {
        GameObject go = null;
        if (itm.slot > 0)
        {
            var slot = gameService.EconomyRunners[itm.slot];
            var type = slot.myState.Agent.Value.id;
            go = instantiator.Instantiate("Agents/" + type);
        }

        return go;
    }

    /// <summary>
    /// Slot items use the "slot" key and others the "global" key. Slot automators take no argument.
    /// </summary>
    protected string upgradeDescription(UpgradeItem itm)
    {
        if (itm.slot > 0)
        {
            if (itm.booster.Type == BoosterType.automator) {
                return localization.Text("coinUpgrade.description.slot." + itm.booster.Type);
            }

            return localization.Text("coinUpgrade.description.slot." + itm.booster.Type, upgradeItemDescArgument(itm.booster));
        }
        return localization.Text("coinUpgrade.description.global." + itm.booster.Type, upgradeItemDescArgument(itm.booster));
    }

    private string upgradeMultiplierText(Booster booster)
    {
        return localization.Text("coinUpgrade.multiplier." + booster.Type, boosterMultiplierArgument(booster));
    }

    /// <summary>
    /// cutTime multipliers are shown as a discount and follower multipliers as a bonus; any other
    /// type prints the raw multiplier.
    /// </summary>
    public static string boosterMultiplierArgument(Booster booster){
        switch(booster.Type){
            case BoosterType.cutTime:
                return toDiscountPercentage(booster.Multiplier);
            case BoosterType.followers:
                return followerBoostPercentage(booster.Multiplier);
            default:
                return booster.Multiplier.ToString();
        }
    }

    public static string upgradeItemDescArgument(Booster booster)
    {
        switch (booster.Type){
            case BoosterType.cutTime:
                return toDiscountPercentage(booster.Multiplier);
            case BoosterType.followers:
                return followerBoostPercentage(booster.Multiplier);
            default:
                return booster.Multiplier.ToString();
        }
    }

    /// <summary>
    /// 1.5 → (0.5 × 100) → "50".
    /// </summary>
    public static string followerBoostPercentage(float multiplier){
        return Mathf.Round((multiplier - 1f) * 100f).ToString();
    }

    /// <summary>
    /// 0.8 → (0.2 × 100) → "20".
    /// </summary>
    public static string toDiscountPercentage(float multiplier){
        return Mathf.Round((1f - multiplier) * 100f).ToString();
    }
}
