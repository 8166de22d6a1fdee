/*
 * Drives the bundle-offer screen and its HUD button from the reactive offer state held by
 * OfferService, PlayerData and the IAP service. Start fills the reward-slot map and then wires
 * every subscription, each tied to this component's lifetime through AddTo. When a non-empty offer
 * becomes current, the reward widgets, localized texts and clothing-star bonuses are rebuilt, and
 * once store product data has arrived the prices are filled in. Opening the offer menu builds a
 * preview avatar wearing the offered cloth, and leaving it releases that avatar. A completed
 * purchase whose product matches the current bundle closes the menu, clears the widgets and ends
 * the offer timer.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Firebase.Analytics;

public class OfferManager : MonoBehaviour
{
    #region dependency injection

    [Inject] private OfferService offerService;
    [Inject] private IAPService IAPs;
    [Inject] private PlayerData player;
    [Inject] private UIState uIState;
    [Inject] private GameInstantiator instantiator;
	[Inject] private GameSettings settings;
    [Inject] private AvatarAssetManager avatarAssetManager;
	[Inject] private ClothStarsService clothStars;
	[Inject] private LocalizationService loc;

    #endregion

    #region unity inspector fields

    [SerializeField] private Text OfferTitleText;
    [SerializeField] private Text OfferDescriptionText;
    [SerializeField] private Text OfferPriceText;
    [SerializeField] private Text OfferTimerText;
    [SerializeField] private Text OfferTimerHUDText;
    [SerializeField] private GameObject OfferMainHUDButton;
    [SerializeField] private Button BuyButton;

    [SerializeField] private GameObject GemRewardPrefab;
    [SerializeField] private GameObject CoinRewardPrefab;
    [SerializeField] private GameObject LikeRewardPrefab;

    [SerializeField] private Transform MainRewardNode;
    [SerializeField] private Transform ExtraRewardNode1;
    [SerializeField] private Transform ExtraRewardNode2;
    [SerializeField] private Transform ExtraRewardNode3;
   
    [SerializeField] private Text GeneralLikeBoostText;
    [SerializeField] private Text BonusLikeBoostText;
    [SerializeField] private GameObject LocationBonus;
    [SerializeField] private GameObject GymBonus;
    [SerializeField] private GameObject NightClubBonus;

    [SerializeField] private GameObject OldPrice;
    [SerializeField] private Text OldPriceText;
    #endregion

    /// <summary>
    /// Reward prefab instances currently on screen; cleanUpOfferItems destroys them before each
    /// rebuild and after a purchase.
    /// </summary>
    private List<GameObject> m_offerObjects = new List<GameObject>();
    /// <summary>
    /// Maps a 1-based extra-reward position (ExtraRewards index plus one) to its UI slot; a
    /// position with no slot is skipped by createExtraOfferUIElements.
    /// </summary>
    private Dictionary<int, Transform> m_offerExtraResourceTransform = new Dictionary<int, Transform>();
    /// <summary>
    /// Preview avatar built by setupOfferAvatar; releaseOfferAvatar hands it back to the asset
    /// manager but does not null this field.
    /// </summary>
    private OtherAvatarController m_offerAvatar;

    void Start()
    {
        // The slot map is filled before the bindings because CurrentOfferData is a
        // ReactiveProperty that replays its current value on subscribe, so createOfferUIElements
        // can run immediately inside bindCreateOfferUIElements.
        m_offerExtraResourceTransform[1] = ExtraRewardNode1;
        m_offerExtraResourceTransform[2] = ExtraRewardNode2;
        m_offerExtraResourceTransform[3] = ExtraRewardNode3;

        bindSetupFromAppStore();
        bindOfferMainHUD();
        bindOfferTimer();
        bindCreateOfferUIElements();
        bindBuying();
        bindOfferTexts();
        bindOfferAvatar();
        bindOfferClothStars();
    }

    void bindSetupFromAppStore()
    {
        // Kept hidden until setupIAPFromAppStore finds a known old-price bundle.
        OldPrice.SetActive(false);
        // CombineLatest re-evaluates whenever either the fetch flag or the current offer changes;
        // an offer that arrives before store data waits until the flag turns true, and each later
        // offer change re-runs the price setup.
        IAPs.ProductDataFetched
            .CombineLatest(offerService.CurrentOfferData, (fetched, od) => fetched && od != OfferData.EMPTY)
            .Where(shouldSetupPrice => shouldSetupPrice)
            .Subscribe(_ => setupIAPFromAppStore())
            .AddTo(this);
    }

    void bindOfferMainHUD()
    {
        // The HUD button is visible exactly while the offer timer is above zero.
        offerService.OfferOn.SubscribeToActive(OfferMainHUDButton).AddTo(this);
        // If the offer expires while its menu is open, the menu is closed so the player is not
        // left on an offer that no longer exists.
        offerService.OfferOn
                    .Where(offerOn => !offerOn && uIState.MenuOpen.Value == Menu.BundleOffer)
                    .Subscribe(_ => uIState.MenuOpen.Value = Menu.None)
                    .AddTo(this);
    }

    void bindOfferTimer()
    {
        // Both timer labels are fed from the same seconds value; DistinctUntilChanged skips text
        // assignments when successive ticks format to the same string.
        player.OfferTimer
              .Select(HudManager.formatSeconds)
              .DistinctUntilChanged()
              .SubscribeToText(OfferTimerText)
              .AddTo(this);
        player.OfferTimer
              .Select(HudManager.formatSeconds)
              .DistinctUntilChanged()
              .SubscribeToText(OfferTimerHUDText)
              .AddTo(this);
    }

    void bindCreateOfferUIElements()
    {
        // EMPTY is filtered out, so an expiring offer does not rebuild anything; widgets are only
        // replaced by the next offer or cleared by a purchase.
        offerService.CurrentOfferData.Where(cod => cod != OfferData.EMPTY)
                    .Subscribe(co => createOfferUIElements(co))
                    .AddTo(this);
    }

    void bindBuying()
    {
        BuyButton.OnClickAsObservable().Subscribe(_ => buy()).AddTo(this);

        // The product is compared with the current offer's bundle at the moment of completion, so
        // purchases of other products are ignored here.
        IAPs.IAPCompleted
            .Select(iapTrans => iapTrans.Item)
            .Where(itm => itm.ProductID == offerService.CurrentOfferData.Value.BundleID)
            .Subscribe(_ => currentOfferBought())
            .AddTo(this);
    }

    void bindOfferTexts()
    {
        offerService.CurrentOfferData.Where(cod => cod != OfferData.EMPTY)
                    .Subscribe(setupOfferTexts)
                    .AddTo(this);
    }

    void bindOfferAvatar()
    {
        // Fires each time MenuOpen is set to BundleOffer while an offer exists, choosing the cloth
        // id for the avatar's current gender.
        uIState.MenuOpen.Where(m => m == Menu.BundleOffer && offerService.CurrentOfferData.Value != OfferData.EMPTY)
                        .Select(_ => offerService.CurrentOfferData.Value.getClothID(player.Avatar.gender))
                        .Subscribe(id => setupOfferAvatar(id))
                        .AddTo(this);
        // Pairwise compares consecutive menu values, so the avatar is released on any change away
        // from BundleOffer, including the switch to None after a purchase.
        uIState.MenuOpen.Pairwise()
                        .Where(pw => pw.Previous == Menu.BundleOffer)
                        .Subscribe(_ => releaseOfferAvatar())
                        .AddTo(this);

    }

	void bindOfferClothStars()
	{
        offerService.CurrentOfferData
                    .Where(od => od != OfferData.EMPTY)
                    .Select(od => od.getClothID(player.Avatar.gender))                     
                    .Subscribe(id => 
                    {
						// The cloth id is looked up among items equippable by the player's avatar;
						// if it is absent, the star UI keeps whatever it showed before.
						var oic = avatarAssetManager.GetAllEquippableItemsFromAvatar(player.Avatar);
						if (oic.ContainsKey(id))
						{
						    setupOfferStarsUI(oic[id]);
						}
                    })
                    .AddTo(this);
	}

	void setupOfferTexts(OfferData offer)
	{
        OfferTitleText.text = loc.Text(offer.LocTitle);
        OfferDescriptionText.text = loc.Text(offer.LocText);            
	}

	void setupOfferStarsUI(EquippableItemData eid)
	{
		// Star amounts are summed by type: gym and nightclub stars feed the location bonus, every
		// other type counts toward the general bonus.
		var cs = clothStars.getClothesStarsForTags(eid.tags, false);

		var gymStars = 0;
		var nightClubStars = 0;
		var regularStars = 0;

		for (int i = 0; i < cs.Count; i++)
		{
			var c = cs[i];
			if (c.Type == ClothStarsType.GymStars)
			{
				gymStars += c.Amount;
			}
            else if (c.Type == ClothStarsType.NightclubStars)
            {
                nightClubStars += c.Amount;
            }
			else
			{
				regularStars += c.Amount;
			}
		}

		NightClubBonus.SetActive(nightClubStars > 0);
		GymBonus.SetActive(gymStars > 0);

		LocationBonus.SetActive(gymStars > 0 || nightClubStars > 0);

        // Only the larger location total feeds the bonus text, e.g. 2 gym and 3 nightclub stars
        // show the bonus for 3.
        var maxLocationStars = gymStars > nightClubStars ? gymStars : nightClubStars;
        BonusLikeBoostText.gameObject.SetActive(maxLocationStars > 0);
            
        // StarsToLikeBonus yields a multiplier; subtracting 1 and scaling by 100 turns it into a
        // percentage, e.g. 1.25 becomes "+25%", with Convert.ToInt32 rounding to the nearest
        // integer.
        GeneralLikeBoostText.text    = "+" + Convert.ToInt32(((clothStars.StarsToLikeBonus(regularStars) - 1f) * 100f)) + "%";
		BonusLikeBoostText.text      = "+" + Convert.ToInt32(((clothStars.StarsToLikeBonus(maxLocationStars) - 1f) * 100f)) + "%";           
	}

    void buy()
    {
        IAPItem item;
        // Clicks do nothing once the offer has ended or when its bundle is not a known IAP item.
        if (offerService.OfferOn.Value && IAPService.Items.TryGetValue(offerService.CurrentOfferData.Value.BundleID, out item))
        {
            // For cloth rewards the gender-specific cloth id is written into the reward parameter
            // just before purchase, so the reward grants the cloth matching the avatar.
            if (item.Reward.Type == RewardType.addToCloth)
            {
                item.Reward.Parameter = offerService.CurrentOfferData.Value.getClothID(player.Avatar.gender);
            }

            IAPs.BuyIAP(item, "offer");
        }
    }

    void setupIAPFromAppStore()
    {
        // The offer is read at call time; bindSetupFromAppStore only calls this while it is
        // non-empty.
        var od = offerService.CurrentOfferData.Value;
        IAPItem item;
        if (IAPService.Items.TryGetValue(od.BundleID, out item))
        {
            // The price comes from the store-provided parameters; without a "Price" entry the
            // previous text stays.
            var iapParams = item.asDictionary();
            if (iapParams.ContainsKey("Price"))
                OfferPriceText.text = iapParams["Price"];
        }
        // The old-price strike-through appears only when the offer names a second bundle and that
        // bundle is known; otherwise it is hidden.
        OldPrice.SetActive(false);
        if (!string.IsNullOrEmpty(od.OldPriceBundleID) && IAPService.Items.TryGetValue(od.OldPriceBundleID, out item))
        {
            OldPrice.SetActive(true);
            var iapParams = item.asDictionary();
            if (iapParams.ContainsKey("Price"))
                OldPriceText.text = iapParams["Price"];
        }
    }

    void currentOfferBought()
    {
        // The banner reads the offer title before the timer is zeroed, because OfferOn turning
        // false makes OfferService reset CurrentOfferData to EMPTY.
        uIState.Notifications.OnNext(new NotificationBanner(loc.Text("IapNotification.Completed.Text", loc.Text(offerService.CurrentOfferData.Value.LocTitle)), null));
        uIState.MenuOpen.Value = Menu.None;
        cleanUpOfferItems();
        player.OfferTimer.Value = 0;
        // Recording the prestige count blocks new offers until another prestige is done, since
        // OfferService compares these two values.
        player.LastOfferBoughtPrestiges.Value = player.PrestigesDone.Value;
    }

    void createOfferUIElements(OfferData od)
    {
        // Old widgets are removed first so switching offers does not stack rewards.
        cleanUpOfferItems();

        IAPItem item;
        if (IAPService.Items.TryGetValue(od.BundleID, out item))
        {
            // i is 1-based to match slot keys 1 to 3; an entry of type none leaves its slot empty,
            // and a fourth or later reward has no slot.
            for (int i = 1; i <= item.ExtraRewards.Count; i++)
            {
                var extraResource = item.ExtraRewards[i - 1];
                if (extraResource.Type == RewardType.none) continue;
                createExtraOfferUIElements(extraResource, i);
            }
        }
    }

    #region offer avatar
    void setupOfferAvatar(string clothID)
    {
        // A clone is used so equipping the offered cloth does not change the player's own avatar.
        var avatar = player.Avatar.Clone();
        var itemList = avatarAssetManager.GetAllEquippableItemsFromAvatar(avatar);
        if (itemList.ContainsKey(clothID))
        {
            var itemData = itemList[clothID];
            avatarAssetManager.EquipAvatarItem(avatar, itemData);
            m_offerAvatar = avatarAssetManager.GetNpcAvatar(avatar, true, "ui", 0, MainRewardNode, "Tutorial_Avatar00", "Avatar_Bundle");
        }
    }

    void releaseOfferAvatar()
    {
        if (m_offerAvatar != null)
        {
            avatarAssetManager.ReleaseAvatar(m_offerAvatar);
        }
    }
    #endregion

    void createExtraOfferUIElements(Reward r, int pos)
    {
        Transform t;
        if (m_offerExtraResourceTransform.TryGetValue(pos, out t))
        {
            // Gems pass their amount as text; coin and like multipliers pass the Reward itself
            // with empty text; any other type creates nothing.
            switch (r.Type)
            {
                case RewardType.addToGems:
                    var g = instantiateAndSetParent(GemRewardPrefab, t);
                    setupExtraOffer(g, r.Amount.ToString());
                    m_offerObjects.Add(g);
                    break;
                case RewardType.multiplyCoins:
                    var c = instantiateAndSetParent(CoinRewardPrefab, t);
                    setupExtraOffer(c, string.Empty, r);
                    m_offerObjects.Add(c);
                    break;
                case RewardType.multiplyPrestigeLikes:
                    var l = instantiateAndSetParent(LikeRewardPrefab, t);
                    setupExtraOffer(l, string.Empty, r);
                    m_offerObjects.Add(l);
                    break;
            }
        }
    }

    void setupExtraOffer(GameObject g, string s, Reward reward = null)
    {
        var offerResourceItem = g.GetComponent<OfferResourceItem>();
        offerResourceItem.Setup(player, settings, s, reward);
    }

    GameObject instantiateAndSetParent(GameObject prefab, Transform t)
    {
        var g = instantiator.Instantiate(prefab);
        // worldPositionStays is false, so the instance keeps its prefab-local layout under the
        // slot.
        g.transform.SetParent(t, false);
        return g;
    }

    void cleanUpOfferItems()
    {
        for (int i = 0; i < m_offerObjects.Count; i++)
        {
            // Each instance is destroyed before the list is cleared, so no stale references
            // remain.
            RXExt.DestroyAndNotify(m_offerObjects[i]);
        }
        m_offerObjects.Clear();
    }
}
