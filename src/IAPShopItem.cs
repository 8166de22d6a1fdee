/*
 * Shows one purchasable item in the shop and gives feedback when that item is bought. Init must
 * run first: it stores the item, builds the picture from a prefab path derived from the item name,
 * and fills in the title, badges, reward amount and a default price. It also listens for completed
 * purchases while the shop menu is open. When the product ID matches, it plays sounds and sends
 * gems from the item's position. SetupStoreInformation later replaces the title and price with
 * store data, and Buy starts the purchase.
 */
using Zenject;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class IAPShopItem : MonoBehaviour {
    [Inject] IAPService IAPs;
    [Inject] LocalizationService Localization;
    [Inject] GameInstantiator Instantiator;
    [Inject] UIState uiState;

    [SerializeField]
    Text UpgradeItemTitleText;
    [SerializeField]
    GameObject PopularBadge;
    [SerializeField]
    GameObject ValuableBadge;
    [SerializeField]
    GameObject ImageParent;
    [SerializeField]
    Text UpgradeItemValuesText;
    [SerializeField]
    Text PurchasePriceText;

    IAPItem IAPItem;
    SlerpManager GemSlerp;
    
    public void Init(IAPItem iapItem, bool popBadge, bool valBadge, SlerpManager s)
    {
        this.IAPItem = iapItem;
        this.GemSlerp = s;

        // For an item named N, the path is "IAPItems/IAPImg.N".
        GameObject sprite = Instantiator.Instantiate("IAPItems/IAPImg." + iapItem.Name);
        // Passing false keeps the picture's local layout relative to the new parent instead of its
        // world position.
        sprite.transform.SetParent(ImageParent.transform, false);
        UpgradeItemTitleText.text = Localization.Text(iapItem.Name);
        PopularBadge.SetActive(popBadge);
        ValuableBadge.SetActive(valBadge);
        UpgradeItemValuesText.text = iapItem.Reward.Amount.ToString();
        // This placeholder stays until SetupStoreInformation supplies the store's price.
        PurchasePriceText.text = Localization.Text("IapItem.DefaultPrice.Text");

        //STAR-180: Send particles on purchase
        //I listen to the CLIENT in order to get directly to the shop GUI rather than:
        //IAPService -> GameService (update money) -> GameService (trigger GO) -> GUI (show money in HUD)

        // listen for iap complete after buy button pressed
        IAPs.IAPCompleted
        .Where(compl => uiState.ParentMenuOpen.Value == Menu.Shop )
        .Where(compl => compl.Item.ProductID == IAPItem.ProductID)
        .Subscribe(_ => SlerpSomeGems())
        .AddTo(this);
    }

    private void SlerpSomeGems()
    {
        AudioController.Instance.QueueEvent(new AudioEvent("PurchaseComplete", AUDIOEVENTACTION.Play));
        AudioController.Instance.QueueEvent(new AudioEvent("GemsAppear", AUDIOEVENTACTION.Play));
        
        // Emits once per frame for 100 frames, starting a gem slerp from this item each time;
        // AddTo ends the stream if this object is destroyed.
        Observable.IntervalFrame(1).Take(100)
        .Subscribe(_ => GemSlerp.SlerpFromHud(gameObject.transform.position))
        .AddTo(this);
    }

    public void SetupStoreInformation()
    {
        Dictionary<string, string> iapDict = IAPItem.asDictionary();
        
        // A missing key leaves the text set by Init in place.
        if (iapDict.ContainsKey("Title"))
        {
            this.UpgradeItemTitleText.text = iapDict["Title"];
        }
        
        if (iapDict.ContainsKey("Price"))
        {
            this.PurchasePriceText.text = iapDict["Price"];
        }
    }

    public void Buy () {
        IAPs.BuyIAP(IAPItem, "store");
    }

}
