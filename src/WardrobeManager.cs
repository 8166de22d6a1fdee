/*
 * Runs the wardrobe screen. It builds one icon per clothing item in each category panel, shows the
 * selected item's name, star bonuses and buy button, and keeps the gem balance, owned/total counts
 * and new-item badges up to date. Start wires reactive subscriptions against the injected player
 * state, and each one is tied to this component's lifetime by AddTo(this). Most behaviour hangs
 * off player.Avatar.SelectedItemData: it drives the buy button, the description text, the info
 * node, auto-equipping of owned items and the star readouts. A purchase runs from BuySelectedItem
 * to game.BuyWithGems, which calls GiveItem back; GiveItem grants a WardrobePurchase reward. Any
 * id added to player.OwnedItems that has no icon yet gets one at its sorted position.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Facebook.Unity;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;
using Zenject;
using Big;
using Spine.Unity;
using Spine;

public class WardrobeManager : MonoBehaviour {
	[Inject] PlayerData player;
	[Inject] AvatarAssetManager avatarAssetManager;
	[Inject] GameInstantiator instantiator;
	[Inject] UIState uiState;
	[Inject] GameService game;
	[Inject] NotEnoughGemsRunner gemsRunner;
	[Inject] FollowersLeaderboardService leaderboardService;
	[Inject] RewardService rewards;
	[Inject] LocalizationService loc;
	[Inject] ClothStarsService cloths;

	[SerializeField] GameObject WardrobeLoadingPanel;

	[SerializeField] GameObject ClothesInfoNode;
	[SerializeField] GameObject femaleEquippableItemIconPrefab;
	[SerializeField] GameObject femaleEquippableOutfitIconPrefab;
	[SerializeField] GameObject maleEquippableItemIconPrefab;
	[SerializeField] GameObject maleEquippableOutfitIconPrefab;

	[SerializeField] GameObject hairIconPanel;
	[SerializeField] GameObject shirtIconPanel;
	[SerializeField] GameObject shoesIconPanel;
	[SerializeField] GameObject pantsIconPanel;
	[SerializeField] GameObject accessoriesIconPanel;
	[SerializeField] GameObject outfitIconPanel;

	[SerializeField] Text GemBalanceText;
	[SerializeField] GameObject BuyButton;

	/// <summary>
	/// Per-category "new item" flags. Each WardrobeItem of a category receives its flag in
	/// SetupItem. Enabling that category's panel clears the flag, and the six flags together drive
	/// NewClothesIndicator.
	/// </summary>
	ReactiveProperty<bool> newHairs = new ReactiveProperty<bool>();
	ReactiveProperty<bool> newShirts = new ReactiveProperty<bool>();
	ReactiveProperty<bool> newShoes = new ReactiveProperty<bool>();
	ReactiveProperty<bool> newPants = new ReactiveProperty<bool>();
	ReactiveProperty<bool> newAccessories = new ReactiveProperty<bool>();
	ReactiveProperty<bool> newOutfits = new ReactiveProperty<bool>();

	[SerializeField] Text ItemDescText;
	[SerializeField] ToggleGroup ClothesToggles;
	/// <summary>
	/// Count handed to RXExt.TimesPerUpdate in SetupItemButtons, which sets the pace at which icons
	/// are created.
	/// </summary>
	const int ITEMS_PER_FRAME = 15;
	/// <summary>
	/// Filled by setupPanelTypeMappings. AddNewItem ignores any item whose type has no entry here.
	/// </summary>
	Dictionary<EquippableItemType, GameObject> iconPanelsByType = new Dictionary<EquippableItemType, GameObject>();
	/// <summary>
	/// Ids that already have an icon. SetupItemButton checks this list, so the batched build and
	/// the purchase path never create two icons for one id.
	/// </summary>
	List<string> itemsInWardrobe = new List<string>();

	[SerializeField] Animator SceneContentAnimator;

	[Header("Cloth Indicator Variables")]
	[SerializeField] GameObject NewClothesIndicator;
	[SerializeField] GameObject NewHairsIndicator;
	[SerializeField] GameObject NewShirtsIndicator;
	[SerializeField] GameObject NewShoesIndicator;
	[SerializeField] GameObject NewPantsIndicator;
	[SerializeField] GameObject NewAccessoriesIndicator;
	[SerializeField] GameObject NewOutfitsIndicator;

	[Header("Cloth Stats Variables")]
	[SerializeField] Text HairCollectionText;
	[SerializeField] Text ShirtCollectionText;
	[SerializeField] Text ShoesCollectionText;
	[SerializeField] Text PantsCollectionText;
	[SerializeField] Text AccessoriesCollectionText;
	[SerializeField] Text OutfitsCollectionText;

	[Header("Cloth Stars Variables")]
	[SerializeField] Text GenericStarAmountText;
	[SerializeField] Text BonusStarAmountText;
	[SerializeField] GameObject GymStars;
	[SerializeField] GameObject NightclubStars;
	[SerializeField] GameObject GenericStars;
	[SerializeField] GameObject GenericStarsIconNode;
	[SerializeField] GameObject BonusStarsIconNode;
	[SerializeField] GameObject TotalGymBonusBadge;
	[SerializeField] GameObject TotalNightclubBonusBadge;

	/// <summary>
	/// Starts as a property that never emits. bindClothStars replaces it with one derived from the
	/// selection before any star subscription is made.
	/// </summary>
	ReactiveProperty<List<ClothStars>> selectedItemClothStars = Observable.Never<List<ClothStars>>().ToReactiveProperty();

	/// <summary>
	/// setupPanelTypeMappings runs first so that an OwnedItems add seen by bindPurchasing finds its
	/// panel in iconPanelsByType.
	/// </summary>
	void Start () {
		setupPanelTypeMappings();
		bindUserInterface();
		bindSettingInitialOwnedItems();
		bindToggle();
		bindSelection();
		bindPurchasing();
		bindClothStars();
		setbindingsFromTutorialSteps();
	}

	void setupPanelTypeMappings() {
		iconPanelsByType[EquippableItemType.Accessories] = accessoriesIconPanel;
		iconPanelsByType[EquippableItemType.Hair] = hairIconPanel;
		iconPanelsByType[EquippableItemType.Shirt] = shirtIconPanel;
		iconPanelsByType[EquippableItemType.Shoes] = shoesIconPanel;
		iconPanelsByType[EquippableItemType.Pants] = pantsIconPanel;
		iconPanelsByType[EquippableItemType.Outfit] = outfitIconPanel;
	}

	/// <summary>
	/// Three one-shot triggers. Icons are built once, the first time the tutorial has started and
	/// the wardrobe is the parent menu. Badges and collection counts wait until the tutorial step
	/// exceeds 1.
	/// </summary>
	void setbindingsFromTutorialSteps() {
		player.TutorialStep
			.CombineLatest(uiState.ParentMenuOpen, (ts, pm) => ts > 0 && pm == Menu.Wardrobe)
			.Where(w => w)
			.Take(1)
			.Subscribe(_ => {
				setupAllButtons();
			})
			.AddTo(this);

		player.TutorialStep
			.Where(ts => ts > 1)
			.Take(1)
			.Subscribe(_ => {
				bindNotificationBadges();
			})
			.AddTo(this);

		player.TutorialStep
			.Where(ts => ts > 1)
			.Take(1)
			.Subscribe(_ => {
				bindCollectionTexts();
			})
			.AddTo(this);
	}

	void bindClothStars() {
		// An empty selection is filtered out, so the star readouts keep the last real item's
		// values after the selection is cleared.
		selectedItemClothStars = player.Avatar.SelectedItemData
														.Where(sid => sid != EquippableItemData.EMPTY)
														.Select(sid => {
															return cloths.getClothesStarsForTags(sid.tags, false);
														}).ToReactiveProperty();

		// Sums Amount per star type. For entries Stars 2, Stars 1 and GymStars 3, this gives
		// generic 3, gym 3 and nightclub 0.
		IObservable<int> GenericStarsAmount = selectedItemClothStars.Select(itms => {
			return itms
				.Where(itm => itm.Type == ClothStarsType.Stars)
				.Select(itm => itm.Amount)
				.Aggregate(0, (a, b) => a + b)
			;
		});

		IObservable<int> GymStarsAmount = selectedItemClothStars.Select(itms => {
			return itms
				.Where(itm => itm.Type == ClothStarsType.GymStars)
				.Select(itm => itm.Amount)
				.Aggregate(0, (a, b) => a + b);
		});

		IObservable<int> NightclubStarsAmount = selectedItemClothStars.Select(itms => {
			return itms
				.Where(itm => itm.Type == ClothStarsType.NightclubStars)
				.Select(itm => itm.Amount)
				.Aggregate(0, (a, b) => a + b);
		});

		// StarsToLikeBonus's result is treated as a factor, and its excess over 1 is shown as a
		// whole percentage, so 1.25 becomes "+25%".
		GenericStarsAmount
			.DistinctUntilChanged()
			.Select(amount => cloths.StarsToLikeBonus(amount))
			.Select(lb => System.Convert.ToInt32((lb - 1) * 100))
			.Select(lb => "+" + lb.ToString() + "%")
			.SubscribeToText(GenericStarAmountText)
			.AddTo(this)
		;

		// There is no DistinctUntilChanged here, so both objects get SetActive again on every
		// non-empty selection.
		GenericStarsAmount
			.Select(amnt => amnt > 0)
			.Subscribe(a => {
				GenericStarsIconNode.SetActive(a);
				GenericStars.SetActive(a);
			})
			.AddTo(this)
		;

		GymStarsAmount.Where(amnt => amnt > 0)
			.Merge(NightclubStarsAmount.Where(amnt => amnt > 0))
			.DistinctUntilChanged()
			.Select(amount => cloths.StarsToLikeBonus(amount))
			.Select(lb => System.Convert.ToInt32((lb - 1) * 100))
			.Select(lb => "+" + lb.ToString() + "%")
			.SubscribeToText(BonusStarAmountText)
			.AddTo(this)
		;

		GymStarsAmount.Select(amount => amount > 0)
			.DistinctUntilChanged()
			.SubscribeToActive(GymStars)
			.AddTo(this)
		;

		NightclubStarsAmount.Select(amount => amount > 0)
			.DistinctUntilChanged()
			.SubscribeToActive(NightclubStars)
			.AddTo(this)
		;

		// The bonus icon node is visible while either the gym or the nightclub sum is positive.
		GymStarsAmount.Select(gym => gym > 0)
			.CombineLatest(NightclubStarsAmount.Select(night => night > 0), (a, b) => a || b)
			.DistinctUntilChanged()
			.SubscribeToActive(BonusStarsIconNode)
			.AddTo(this)
		;

		// The badges follow an exact string match on the streaming theme, "Gym" or "Nightclub".
		player.StreamingTheme.Select(st => st == "Gym")
			.DistinctUntilChanged()
			.SubscribeToActive(TotalGymBonusBadge)
			.AddTo(this)
		;

		player.StreamingTheme.Select(st => st == "Nightclub")
			.DistinctUntilChanged()
			.SubscribeToActive(TotalNightclubBonusBadge)
			.AddTo(this)
		;
	}

	void bindCollectionTexts() {
		setOwnedItemAmountForEquippableItemType(EquippableItemType.Hair);
		setOwnedItemAmountForEquippableItemType(EquippableItemType.Shirt);
		setOwnedItemAmountForEquippableItemType(EquippableItemType.Shoes);
		setOwnedItemAmountForEquippableItemType(EquippableItemType.Pants);
		setOwnedItemAmountForEquippableItemType(EquippableItemType.Accessories);
		setOwnedItemAmountForEquippableItemType(EquippableItemType.Outfit);

		// After an add, only the counter for the added item's category is recomputed. The type is
		// looked up in the avatar's full item dictionary by the added id.
		player.OwnedItems.ObserveAdd()
			.Select(added => avatarAssetManager.GetAllEquippableItemsFromAvatar(player.Avatar)[added.Value].type)
			.Subscribe(eit => {
				setOwnedItemAmountForEquippableItemType(eit);
			})
			.AddTo(this)
		;
	}

	/// <summary>
	/// Total counts the player's catalogue for this type, and owned counts those ids found in
	/// OwnedItems. For example, 12 hair items with 5 owned shows "5/12".
	/// </summary>
	void setOwnedItemAmountForEquippableItemType(EquippableItemType eit) {
		List<string> possibleClthIDs = getClothIDsForEquippableItemType(eit);
		string totalAmt = possibleClthIDs.Count.ToString();
		string ownedAmt = possibleClthIDs
												.Where(id => player.OwnedItems.Contains(id))
												.Count()
												.ToString();

		getCollectionTextComponentForEquippableItemType(eit).text = ownedAmt + "/" + totalAmt;	
	}

	/// <summary>
	/// Maps each of the six categories to its counter text and throws for any other type.
	/// </summary>
	Text getCollectionTextComponentForEquippableItemType(EquippableItemType eit) {
		switch (eit) {
			case EquippableItemType.Hair:
				return HairCollectionText;
			case EquippableItemType.Shirt:
				return ShirtCollectionText;
			case EquippableItemType.Shoes:
				return ShoesCollectionText;
			case EquippableItemType.Pants:
				return PantsCollectionText;
			case EquippableItemType.Accessories:
				return AccessoriesCollectionText;
			case EquippableItemType.Outfit:
				return OutfitsCollectionText;
			default:
				throw new SystemException("Don't know what to do with equippableitemtype: " + eit.ToString());

		}
	}

	List<string> getClothIDsForEquippableItemType(EquippableItemType eit) {
		return avatarAssetManager.GetPlayerEquippableItems(player.Avatar).Values
															.Where(c => c.type == eit)
															.Select(c => c.id)
															.ToList()
		;
	}

	/// <summary>
	/// Sums the prices of owned items in the player's catalogue. The 0L seed keeps the sum a long,
	/// and it is 0 when nothing is owned.
	/// </summary>
	long getTotalValueOfOwnedItems() {
		return avatarAssetManager.GetPlayerEquippableItems(player.Avatar).Values
			.Where(itm => player.OwnedItems.Contains(itm.id))
			.Select(itm => itm.price)
			.Aggregate(0L, (a, b) => a+b);
	}

	/// <summary>
	/// StartWith puts the current balance on screen immediately. DistinctUntilChanged skips writing
	/// a string that hasn't changed.
	/// </summary>
	void bindUserInterface() {
		player.Gems
			.Select(g => new BigDouble(g))
			.ToRollingObservable(2, 0)
			.Select(gr => gr.ToLong())
			.StartWith(player.Gems.Value)
			.Select(gl => gl.ToString())
			.DistinctUntilChanged()
			.SubscribeToText(GemBalanceText)
			.AddTo(this);
		
		// Pairwise sees menu transitions. Leaving the wardrobe clears the selection, which hides
		// the info node and the buy button.
		uiState.ParentMenuOpen.Pairwise().Where(m => m.Previous == Menu.Wardrobe).Subscribe(_ => {
			player.Avatar.SelectedItemData.Value = EquippableItemData.EMPTY;
		}).AddTo(this);
	}
	
	void bindSettingInitialOwnedItems(){
		// Take(1) makes this fire only the first time the menu moves away from character creation.
		// At that point the items equipped there become owned.
		uiState.MenuOpen.Pairwise().Where(m => m.Previous == Menu.CharacterCreation).Take(1).Subscribe(_ => {
			setInitialOwnedItems();
		}).AddTo(this);
	}
		
	void bindToggle() {
		// Adds an enable trigger, so every time the toggle group is enabled all its toggles are
		// switched off.
		ClothesToggles.gameObject.AddComponent<ObservableEnableTrigger>().OnEnableAsObservable().Subscribe(_ => {
			ClothesToggles.SetAllTogglesOff();
		}).AddTo(this);
	}
		
	void bindSelection() {
		player.Avatar.SelectedItemData.Select(sid => sid != EquippableItemData.EMPTY && !player.OwnedItems.Contains(sid.id))
			.SubscribeToActive(BuyButton)
			.AddTo(this);

		player.Avatar.SelectedItemData
			.Where(sid => sid != EquippableItemData.EMPTY)
			.Select(sid => sid.name)
			.Select(localizeClothesAllowFailInEditor)
			.SubscribeToText(ItemDescText)
			.AddTo(this);
	
		player.Avatar.SelectedItemData.Where(sid => sid == EquippableItemData.EMPTY).Subscribe(_ => {
			ClothesInfoNode.SetActive(false);
		}).AddTo(this);

		// The info node is hidden, then shown one frame later only if something is still selected
		// then. Each new selection therefore turns the node off and on again.
		player.Avatar.SelectedItemData.Where(sid => sid != EquippableItemData.EMPTY).Subscribe(_ => {
			ClothesInfoNode.SetActive(false);
			Observable.NextFrame().Where(__ => player.Avatar.SelectedItemData.Value != EquippableItemData.EMPTY).Subscribe(__ => ClothesInfoNode.SetActive(true)).AddTo(this);
		}).AddTo(this);

		// Selecting an owned item equips it at once. Items that aren't owned are not equipped
		// here.
		player.Avatar.SelectedItemData.Where(sid => sid != EquippableItemData.EMPTY).Where(sid => player.OwnedItems.Contains(sid.id)).Subscribe(sid => {
			avatarAssetManager.EquipAvatarItem(player.Avatar, sid);
		}).AddTo(this);
	}

	/// <summary>
	/// The lookup key is "Cloths." plus the item name, and any exception from loc.Text reaches the
	/// caller.
	/// </summary>
	string localizeClothesAllowFailInEditor(string locID) {
		try {
			return loc.Text("Cloths." + locID);
		} catch (Exception ex) {
			throw ex;
		}
	}
		
	void bindPurchasing() {
		// Null or empty ids are skipped, as are ids that already have an icon. Every other newly
		// owned id gets an icon inserted in its panel.
		player.OwnedItems.ObserveAdd()
			.Where(entry => !string.IsNullOrEmpty(entry.Value) && !itemsInWardrobe.Contains(entry.Value))
			.Subscribe(entry => {
				EquippableItemData itm = avatarAssetManager.GetAllEquippableItemsFromAvatar(player.Avatar)[entry.Value];
				AddNewItem(itm);
			})
			.AddTo(this)
		;

		// Re-sending the same selection makes every selection subscriber run again. The buy button
		// then hides for the now-owned item, and the owned-item equip path runs.
		rewards.RewardGiven
			.Where(rg => rg.Source == IncomeType.WardrobePurchase && rg.Reward.Type == RewardType.addToCloth)
			.Subscribe(rg => {
				player.Avatar.SelectedItemData.SetValueAndForceNotify(player.Avatar.SelectedItemData.Value);
			})
			.AddTo(this)
		;

		// Every wardrobe purchase reward shows a thank-you banner, whatever its reward type.
		rewards.RewardGiven
			.Where(rg => rg.Source == IncomeType.WardrobePurchase)
			.Subscribe(_ => {
				uiState.Notifications.OnNext(new NotificationBanner(loc.Text("CODE.Wardrobe.thankyoupurchase")));
			})
			.AddTo(this)
		;

	}

	void bindNotificationBadges() {
		bindSettingNewNotificationOff(newHairs, hairIconPanel);
		bindSettingNewNotificationOff(newShirts, shirtIconPanel);
		bindSettingNewNotificationOff(newShoes, shoesIconPanel);
		bindSettingNewNotificationOff(newPants, pantsIconPanel);
		bindSettingNewNotificationOff(newAccessories, accessoriesIconPanel);
		bindSettingNewNotificationOff(newOutfits, outfitIconPanel);

		bindCategoryNewNotificationBadge(newHairs, NewHairsIndicator);
		bindCategoryNewNotificationBadge(newShirts, NewShirtsIndicator);
		bindCategoryNewNotificationBadge(newShoes, NewShoesIndicator);
		bindCategoryNewNotificationBadge(newPants, NewPantsIndicator);
		bindCategoryNewNotificationBadge(newAccessories, NewAccessoriesIndicator);
		bindCategoryNewNotificationBadge(newOutfits, NewOutfitsIndicator);

		// The overall indicator follows the Or-combination of the six category flags.
		newHairs.Or(newShirts).Or(newShoes).Or(newPants).Or(newAccessories).Or(newOutfits).SubscribeToActive(NewClothesIndicator).AddTo(this);
	}

	/// <summary>
	/// Enabling a category panel clears that category's new flag.
	/// </summary>
	void bindSettingNewNotificationOff(ReactiveProperty<bool> b, GameObject g) {
		g.AddComponent<ObservableEnableTrigger>().OnEnableAsObservable().Subscribe(_ => {
			b.Value = false;
		}).AddTo(this);
	}

	void bindCategoryNewNotificationBadge(ReactiveProperty<bool> showNewClothesIndicator, GameObject g) {
		showNewClothesIndicator.SubscribeToActive(g).AddTo(this);
	}

	void setupAllButtons() {
		// The loading panel covers the lists until every category is built. The first batch waits
		// 2.4 seconds, and each category after it starts only when LastOrDefault() sees the one
		// before complete, also when it had no items.
		WardrobeLoadingPanel.SetActive(true);
		// The male or female prefab is chosen when each category starts building. Outfits use the
		// outfit prefab and every other category uses the item prefab.
		Observable.Timer(TimeSpan.FromSeconds(2.4f))
			.SelectMany(_ => SetupItemButtons(EquippableItemType.Hair, hairIconPanel.transform, GetEquippableItemIconPrefab())).LastOrDefault()
			.SelectMany(_ => SetupItemButtons(EquippableItemType.Shirt, shirtIconPanel.transform, GetEquippableItemIconPrefab())).LastOrDefault()
			.SelectMany(_ => SetupItemButtons(EquippableItemType.Shoes, shoesIconPanel.transform, GetEquippableItemIconPrefab())).LastOrDefault()
			.SelectMany(_ => SetupItemButtons(EquippableItemType.Pants, pantsIconPanel.transform, GetEquippableItemIconPrefab())).LastOrDefault()
			.SelectMany(_ => SetupItemButtons(EquippableItemType.Accessories, accessoriesIconPanel.transform, GetEquippableItemIconPrefab())).LastOrDefault()
			.SelectMany(_ => SetupItemButtons(EquippableItemType.Outfit, outfitIconPanel.transform, GetEquippableOutfitItemIconPrefab())).LastOrDefault()
			.Subscribe(_ => {
				WardrobeLoadingPanel.SetActive(false);
			}).AddTo(this);
		
	}

	void AddNewItem(EquippableItemData itemData) {
		// Items whose type has no panel get no icon.
		if(!iconPanelsByType.ContainsKey(itemData.type)) {
			return;
		}

		GameObject iconParent = iconPanelsByType[itemData.type];
		var itemsOfType = avatarAssetManager.GetPlayerEquippableItems(player.Avatar).Values.Where(i => i.type == itemData.type);
		// Finds the item's position in the same order SortItemsForWardrobe gives the batched
		// build. If sorted hair is [empty, a, b] and b is new, the index is 2.
		var index = Array.IndexOf(SortItemsForWardrobe(itemsOfType), itemData);

		SetupItemButton(itemData, iconParent.transform, itemData.type != EquippableItemType.Outfit ? GetEquippableItemIconPrefab() : GetEquippableOutfitItemIconPrefab(), iconParent.GetComponent<ToggleGroup>(), index);
	}

	GameObject GetEquippableItemIconPrefab(){
		return (player.Avatar.gender == Avatar.Gender.FEMALE) ? femaleEquippableItemIconPrefab : maleEquippableItemIconPrefab;
	}

	GameObject GetEquippableOutfitItemIconPrefab(){
		return (player.Avatar.gender == Avatar.Gender.FEMALE) ? femaleEquippableOutfitIconPrefab : maleEquippableOutfitIconPrefab;
	}

	/// <summary>
	/// Zip pairs each sorted item with one tick of RXExt.TimesPerUpdate(ITEMS_PER_FRAME), and Take
	/// caps the ticks at the item count. The result emits true per icon built and completes after
	/// the last item, or at once if the category is empty.
	/// </summary>
	IObservable<bool> SetupItemButtons(EquippableItemType type, Transform buttonParent, GameObject iconPrefab) {
		Dictionary<string,EquippableItemData> equippableItems = avatarAssetManager.GetPlayerEquippableItems(player.Avatar);
		ToggleGroup toggleGroup = buttonParent.GetComponent<ToggleGroup>();

		var items = equippableItems.Values.Where(i => i.type == type);
		var itemsSorted = SortItemsForWardrobe(items);
		return Observable.Zip(RXExt.TimesPerUpdate(ITEMS_PER_FRAME).Take(itemsSorted.Length), itemsSorted.ToObservable(), (index, item) => item)
			.Do(item => SetupItemButton(item, buttonParent, iconPrefab, toggleGroup))
			.Select(_ => true)
		;
	}

	/// <summary>
	/// Items tagged "empty" come first, then items are grouped by the name part before the first
	/// underscore, then ordered by price, then by AttachmentAggregateId. For example, "jacket_blue"
	/// at 20 sorts before "jacket_red" at 50.
	/// </summary>
	EquippableItemData[] SortItemsForWardrobe(IEnumerable<EquippableItemData> items){
		return items.OrderBy(i => i.tags.Contains("empty") ? 0 : 1)
					.ThenBy(i => i.name.Split('_')[0])
					.ThenBy(i => i.price)
					.ThenBy(i => i.AttachmentAggregateId)
					.ToArray();
	}

	/// <summary>
	/// Ids already present are skipped. Otherwise the icon's skeleton is cleared, given stencil
	/// overrides and dressed in this one item with Color.clear before it is posed.
	/// </summary>
	public void SetupItemButton(EquippableItemData item, Transform buttonParent, GameObject iconPrefab, ToggleGroup toggleGroup, int indexInPanel = -1) {
		if(itemsInWardrobe.Contains(item.id)){
			return;
		}

		GameObject Icon = instantiator.Instantiate(iconPrefab);
		SkeletonRenderer skeletonRenderer = Icon.GetComponentInChildren<SkeletonRenderer>();
		avatarAssetManager.ClearAllSlotItems(skeletonRenderer);
		avatarAssetManager.SetupStencilMaterialOverrides(skeletonRenderer);
		avatarAssetManager.Equip(skeletonRenderer, item.id, player.Avatar, true, Color.clear);
		SkeletonAnimation skeletonAnimation = Icon.GetComponentInChildren<SkeletonAnimation>();
		TrackEntry trackEntry = skeletonAnimation.AnimationState.SetAnimation(0, item.iconAnimation, false);
		// A zero mix skips blending from the previous pose. Update(0) and LateUpdate then apply
		// the icon pose right away instead of on the next frame.
		trackEntry.mixDuration = 0;
		skeletonAnimation.Update(0);
		skeletonAnimation.LateUpdate();
		// Passing false keeps the prefab's local position, rotation and scale under the new
		// parent.
		Icon.transform.SetParent(buttonParent, false);
		// Index -1 (the batched build's default, or an item not in the catalogue) leaves the icon
		// last among its siblings, where SetParent put it.
		if(indexInPanel >= 0){
			Icon.transform.SetSiblingIndex(indexInPanel);
		}
		// The item's category flag goes to the WardrobeItem. The id is recorded only after setup,
		// so it is marked as built once its icon exists.
		Icon.GetComponent<WardrobeItem>().SetupItem(item, toggleGroup, getNotificationPropertyForItemType(item.type));
		itemsInWardrobe.Add(item.id);
    }

	/// <summary>
	/// Returns the category's new-item flag and throws for any other type.
	/// </summary>
	ReactiveProperty<bool> getNotificationPropertyForItemType(EquippableItemType eit) {
		switch (eit) {
			case EquippableItemType.Hair:
				return newHairs;
			case EquippableItemType.Shirt:
				return newShirts;
			case EquippableItemType.Pants:
				return newPants;
			case EquippableItemType.Shoes:
				return newShoes;
			case EquippableItemType.Accessories:
				return newAccessories;
			case EquippableItemType.Outfit:
				return newOutfits;
			default:
				throw new SystemException("Don't know what to do with equippableitemtype: " + eit.ToString());
		}
	}
		
	/// <summary>
	/// Clearing the selection hides the info node and the buy button through the bindSelection
	/// subscriptions.
	/// </summary>
	public void ResetSelectedItem() {
		player.Avatar.SelectedItemData.Value = EquippableItemData.EMPTY;
	}

	/// <summary>
	/// Every item equipped at that moment is added to OwnedItems, which also fires the
	/// bindPurchasing and bindCollectionTexts handlers.
	/// </summary>
	void setInitialOwnedItems(){
		var equipped = player.Avatar.EquippedItems.Values.ToList();
		for(var i = 0; i < equipped.Count; i++) {
			player.OwnedItems.Add(equipped[i]);
		}
	}
		
	public void BuySelectedItem() {
		// Nothing happens when the selection is null or already owned.
		if(player.Avatar.SelectedItemData.Value != null){
			if(!player.OwnedItems.Contains(player.Avatar.SelectedItemData.Value.id)){
				// GiveItem is handed over as the callback for BuyWithGems. If the purchase returns
				// false, the shortfall is reported, so a price of 120 with a balance of 80 passes
				// 40.
				bool purchased = game.BuyWithGems(player.Avatar.SelectedItemData.Value.price, "Wardrobe", GiveItem);

				if(!purchased){
					gemsRunner.NotEnoughGems(player.Avatar.SelectedItemData.Value.price - player.Gems.Value);
				}
			}
		}
	}

	/// <summary>
	/// Reads the selection when the callback runs, equips the item and grants an addToCloth reward
	/// tagged WardrobePurchase. That reward triggers the re-notify and banner handlers in
	/// bindPurchasing. Two sounds follow, the second named "FemaleWohoo" or "MaleWohoo" by gender.
	/// </summary>
	void GiveItem() {
		string itemId = player.Avatar.SelectedItemData.Value.id;
		EquippableItemData item = avatarAssetManager.GetAllEquippableItemsFromAvatar(player.Avatar)[itemId];
		avatarAssetManager.EquipAvatarItem(player.Avatar, item);

		rewards.GiveReward(new Reward(){
			Type = RewardType.addToCloth,
			Amount = 1,
			Parameter = itemId
		}, IncomeType.WardrobePurchase);

		AudioController.Instance.QueueEvent(new AudioEvent("PurchaseWearable", AUDIOEVENTACTION.Play));

		String gender = (player.Avatar.gender == Avatar.Gender.FEMALE) ? "Female" : "Male";
		AudioController.Instance.QueueEvent(new AudioEvent(gender + "Wohoo", AUDIOEVENTACTION.Play));
	}
}
