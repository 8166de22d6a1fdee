/*
 * Builds the gem shop and reacts to purchase results. During injection, Init subscribes to
 * completed purchases, except the current offer's bundle, and to failed purchases, posting a
 * banner for each. It then creates one shop item per non-bundle product. In Start, each time
 * product data is reported as fetched, the store titles and prices are pushed to every created
 * item. The wallet text is bound to the player's gem count.
 */
using Zenject;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using System.Collections.Generic;
    
public class IAPShopManager : MonoBehaviour {
    [Inject] IAPService IAPs;
    [Inject] LocalizationService Localization;
    [Inject] GameInstantiator Instantiator;
    [Inject] UIState UI;
    [Inject] PlayerData Player;
	[Inject] OfferService OfferService;

    [SerializeField] Transform ContentNode;
    [SerializeField] Transform BigItemContentNode;
    [SerializeField] SlerpManager GemSlerp;

    [SerializeField] IAPShopItem PrefabIAPShopItem;
    [SerializeField] IAPShopItem PrefabIAPShopItemBig;
    [SerializeField] Text GemWalletAmount;

    List<IAPShopItem> m_shopItems = new List<IAPShopItem>();

    [Inject]
    void Init()
    {
		// Purchases of the bundle belonging to the current offer get no banner here.
		IAPs.IAPCompleted
		.Where(iap => iap.Item.ProductID != OfferService.CurrentOfferData.Value.BundleID )
		.Subscribe (iap => UI.Notifications.OnNext(new NotificationBanner (LocalizedIapNotification (iap))))
		.AddTo(this);

        // Only the "Failed" status posts a banner; any other status is ignored.
        IAPs.IAPNotCompleted
            .Where( iap => iap.Status == "Failed")
            .Subscribe(iap => UI.Notifications.OnNext(new NotificationBanner(Localization.Text("IapNotification.NotCompleted.Text"))))
            .AddTo(this);
        SetupItems();

    }

    protected void Start()
    {
        IAPs.ProductDataFetched
        .Where(fetched => fetched)
        .Subscribe(_ => SetupStoreInformationForItems())
        .AddTo(this);


        Player.Gems
        .SubscribeToText(GemWalletAmount)
        .AddTo(this);
    }

    string LocalizedIapNotification(IAPTransactionState iap)
    {
        // Only gem rewards produce text, for example "100 Gems" inside the completed message; any
        // other reward type returns an empty string.
        string IAPNotification = string.Empty;
        
        if (iap.Item.Reward.Type == RewardType.addToGems)
        {
            IAPNotification = Localization.Text("IapNotification.Completed.Text", iap.Item.Reward.Amount + " " + Localization.Text("Currency.Gems"));
        }

        return IAPNotification;
    }
   
    protected void SetupItems()
    {
        foreach ( KeyValuePair<string, IAPItem> kv in IAPService.Items)
        {
			// Products whose key contains "bundle" are left out of this list.
			if(!kv.Key.Contains("bundle"))
			{
	            // Product iap5 uses the big prefab and the big content node; every other product
	            // uses the regular ones.
	            GameObject prefab = (kv.Value.ProductID != "com.selnevan.life.iap5") ?
	                 PrefabIAPShopItem.gameObject : PrefabIAPShopItemBig.gameObject;

				IAPShopItem shopItem = Instantiator.Instantiate(prefab).GetComponent<IAPShopItem>();
	            Transform nodeIn = (kv.Value.ProductID != "com.selnevan.life.iap5") ?
	                ContentNode : BigItemContentNode;
				
				shopItem.transform.SetParent(nodeIn, false);
				// Product iap3 shows the popular badge and product iap5 shows the valuable badge.
				shopItem.Init(kv.Value,kv.Value.ProductID == "com.selnevan.life.iap3",
					kv.Value.ProductID == "com.selnevan.life.iap5",GemSlerp);
				
	            // Kept so that SetupStoreInformationForItems can update each item once store data
	            // arrives.
	            m_shopItems.Add(shopItem);
			}
        }
    }

    protected void SetupStoreInformationForItems()
    {
        foreach (IAPShopItem item in m_shopItems)
        {
            item.SetupStoreInformation();
        }
    }
}
