/*
 * Runs the not-enough-gems popup. When the runner reports a shortfall, it picks a gem pack to
 * offer and fills in its amount, name and price, using store data once product data has been
 * fetched. QuickBuyItem is shared by the pack choice, the purchase filter and QuickBuy. A
 * completed purchase of that product while the popup is open plays sounds and a gem animation.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Zenject;

public class NotEnoughGemsManager : MonoBehaviour
{

    [Inject]
    private IAPService IAPs;

    [Inject]
    private NotEnoughGemsRunner Runner;

    [Inject]
    private LocalizationService Localization;

    [Inject]
    private UIState uiState;
    
    [SerializeField]
    private Text GemAmount;

    [SerializeField]
    private Text IAPPrice;

    [SerializeField]
    private Text GemPackName;


    [SerializeField]
    private SlerpManager GemSlerp;
    

    private IAPItem QuickBuyItem;


    protected void Start()
    {
        Runner.MissingGems.Subscribe(missing =>
        {
            SetupBestGemPackIAP(missing);
        })
        .AddTo(this);

        IAPs.IAPCompleted
            .Where(compl => uiState.MenuOpen.Value == Menu.NotEnoughGems)
            .Where(compl => compl.Item.ProductID == QuickBuyItem.ProductID)
        .Subscribe(_ =>
        {
            SlerpSomeGems();
        })
        .AddTo(this);
    }
    
    void SlerpSomeGems()
    {
        AudioController.Instance.QueueEvent(new AudioEvent("PurchaseComplete", AUDIOEVENTACTION.Play, null));

        AudioController.Instance.QueueEvent(new AudioEvent("GemsAppear", AUDIOEVENTACTION.Play, null));

        // Calls SlerpFromHud once a frame for 50 frames from this object's position. AddTo(this)
        // ends the calls if the object is destroyed.
        Observable.IntervalFrame(1)
            .Take(50)
            .Subscribe(_ => GemSlerp.SlerpFromHud(gameObject.transform.position))
            .AddTo(this);
    }

    private void SetupBestGemPackIAP(long missingGems)
    {
        QuickBuyItem = null;
        // The result is the smallest pack that covers the shortfall, or the largest pack if none
        // does. For packs 100, 500, 1200 and 300 missing gems: 100 is taken first, 500 replaces it
        // because 100 falls short, and 1200 covers but is not smaller, so 500 stays.
        foreach (var item in IAPService.Items)
        { 
            if (item.Value.Reward.Type != RewardType.addToGems)
            {
                continue;
            }
            else if (QuickBuyItem == null
                || (item.Value.Reward.Amount >= missingGems
                && item.Value.Reward.IntAmount() < QuickBuyItem.Reward.IntAmount())
                || (missingGems > QuickBuyItem.Reward.Amount && item.Value.Reward.Amount > QuickBuyItem.Reward.Amount)
            )
            {
                QuickBuyItem = item.Value;
            }
        }

        // With no gem pack among the items, the texts keep their earlier values.
        if(QuickBuyItem == null)
        {
            return;
        }

        GemAmount.text = QuickBuyItem.Reward.Amount.ToString();

        // The default price is set first, so a new pack never shows the previous pack's store
        // price.
        IAPPrice.text = Localization.Text("IapItem.DefaultPrice.Text");
        GemPackName.text = Localization.Text(QuickBuyItem.Name);

        // Only the current ProductDataFetched value is checked; store texts are not applied if the
        // data arrives later.
        if (IAPs.ProductDataFetched.Value)
        {
            SetIAPTextsWithStoreData();
        }
    }

    private void SetIAPTextsWithStoreData()
    {
        // Only keys present in the store data overwrite the localized texts.
        var dictionaryRep = QuickBuyItem.asDictionary();
        if (dictionaryRep.ContainsKey("Title")) GemPackName.text = dictionaryRep["Title"];
        if (dictionaryRep.ContainsKey("Price")) IAPPrice.text = dictionaryRep["Price"];
    }


    public void QuickBuy()
    {
        if(QuickBuyItem == null)
        {
            return;
        }

        IAPs.BuyIAP(QuickBuyItem, "quick buy");
        // The menu from before the popup is restored at once, without waiting for the purchase
        // result.
        uiState.MenuOpen.Value = Runner.PreviousMenu.Value;
    }
}
