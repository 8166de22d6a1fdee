/*
 * Drives the cat ad popup UI from reactive streams of the cat runner, player data and UI state.
 * Init wires the visibility of the timer text, cat art, level markers, the watch-ad button and the
 * all-watched and no-ads banners. Start attaches the popup animation's sound events and opens the
 * claim popup when the cat timer stops while the cat menu is open and at least one reward level
 * was earned. TryShowAd locks the button until the next cat ad result, and ButtonClaimRewards
 * delivers rewards and swaps back to the main popup. AddTo ties each subscription to this
 * component's lifetime.
 */
using Big;
using Spine.Unity;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class CatPopupManager : MonoBehaviour
{
    [Inject]
    GameService game;
    [Inject]
    LocalizationService loc;
    [Inject]
    PlayerData player;
    [Inject]
    CatAdRunner catRunner;
    [Inject]
    AdService adService;
    [Inject]
    UIState uiState;

    [SerializeField]
    Text CatExtendPopupTimerText;
    [SerializeField]
    Button WatchAdButton;
    [SerializeField]
    GameObject AllAdsWatched;
    [SerializeField]
    GameObject[] InactiveLevels;
    [SerializeField]
    GameObject[] UnlockedLevels;
    [SerializeField]
    GameObject CatActive;
    [SerializeField]
    GameObject CatInactive;
    [SerializeField]
    GameObject CatPopup;
    [SerializeField]
    GameObject ClaimRewardsPopup;
    [SerializeField]
    SkeletonAnimation PopupCatAnimation;

    [SerializeField]
    Text[] RewardAmounts;
    [SerializeField]
    Button ClaimRewardsButton;
    [SerializeField]
    GameObject NoAdsAvailable;
    
    /// <summary>
    /// One parent per RewardAmounts entry, in the same order; TriggerRewardSequence indexes both
    /// arrays by reward index, so the reward list must not be longer than RewardAmounts.
    /// </summary>
    GameObject[] rewardParents;

    [Inject]
    void Init() {
        // Must be built before DeactiveRewardParents, which loops over it, so reward rows start
        // hidden until a reward sequence shows them.
        rewardParents = RewardAmounts.Select(ra => ra.transform.parent.gameObject).ToArray();
        DeactiveRewardParents();

        catRunner.CatEventOn
            .SubscribeToActive(CatExtendPopupTimerText.gameObject)
            .AddTo(this);

        catRunner.CatEventOn
            .Subscribe(cat => {
                CatActive.SetActive(cat);
                CatInactive.SetActive(!cat);
            })
            .AddTo(this);

        player.CatRewardLevel
            .Subscribe(SetupLevelObjects)
            .AddTo(this);

        catRunner.TimerText
            .SubscribeToText(CatExtendPopupTimerText)
            .AddTo(this);

        // The button shows only while an ad is available and the level is still below
        // AVAILABLE_REWARD_LEVELS; at that cap it hides and AllAdsWatched appears instead.
        catRunner.CatAdAvailable
            .CombineLatest(player.CatRewardLevel, (a, l) => a && l < CatAdRunner.AVAILABLE_REWARD_LEVELS)
            .SubscribeToActive(WatchAdButton.gameObject)
            .AddTo(this);
        player.CatRewardLevel
            .Select(l => l == CatAdRunner.AVAILABLE_REWARD_LEVELS)
            .SubscribeToActive(AllAdsWatched)
            .AddTo(this);
        catRunner.CatAdAvailable
            .Select(a => !a)
            .SubscribeToActive(NoAdsAvailable)
            .AddTo(this);
    }

    // Start is called before the first frame update
    public void Start()
    {
        // The trigger is added at runtime so the first enable of CatActive can be observed;
        // Take(1) attaches the Spine handler once, since each re-enable would otherwise add
        // another handler and queue duplicate sounds.
        CatActive.AddComponent<ObservableEnableTrigger>().OnEnableAsObservable()
            .Take(1)
            .Subscribe(_ => {
                PopupCatAnimation.state.Event += (entry, e) => {
                    // The string carried by each Spine animation event is used as the name of the
                    // audio event to play.
                    AudioController.Instance.QueueEvent(new AudioEvent(e.Data.String, AUDIOEVENTACTION.Play));
                };
            })
            .AddTo(this);

        // CombineLatest fires on either change, so the sequence starts when the timer stops while
        // the cat menu is open, or when that menu opens after the timer stopped; level 0 means
        // nothing was earned, so nothing is shown.
        catRunner.CatTimerOn
            .CombineLatest(uiState.MenuOpen, (t, m) => !t && m == Menu.CatAdEntry)
            .Where(c => c && player.CatRewardLevel.Value > 0)
            .Subscribe(_ => TriggerRewardSequence(catRunner.CatRewards.Value))
            .AddTo(this);
    }

    public void TryShowAd() {
        // Kept off until a cat ad result arrives, so repeated taps cannot request several ads at
        // once.
        WatchAdButton.interactable = false;

        // Subscribed before ShowAd so that a result published during that call is still seen.
        adService.AdResults
            .Skip(1) // We don't care about a previously stored ad result, not related to cat.
            .Where(ar => ar.placement == AdPlacement.cat) // We don't care about non-cat ads.
            .Take(1) // Handle only the first one.
            .Subscribe(_ => WatchAdButton.interactable = true) // Whatever happens, end this sequence and drop everything.
            .AddTo(this);

        adService.ShowAd(AdPlacement.cat);
    }

    public void ButtonClaimRewards() {
        // Rewards are delivered first, then the rows are hidden and the popups swapped back.
        catRunner.DeliverCatRewards();

        DeactiveRewardParents();
        ClaimRewardsPopup.SetActive(false);
        CatPopup.SetActive(true);
    }

    public void NotAvailable()
    {
        uiState.Notifications.OnNext(new NotificationBanner(loc.Text("Ads.notification.notAvailable"), null));
    }

    /// <summary>
    /// Level n unlocks the first n slots: at level 2, indices 0 and 1 show the unlocked object and
    /// the rest the inactive one. UnlockedLevels must be at least as long as InactiveLevels.
    /// </summary>
    void SetupLevelObjects(int currentCatLevel)
    {
        // currentCatLevel tells how many times you have got the reward. at the start of the game it's 0.

        // objects that are shown when the cat is not in level 5 yet
        for (int i = 0; i < InactiveLevels.Length; i++)
        {
            InactiveLevels[i].SetActive(currentCatLevel - 1 < i);
            UnlockedLevels[i].SetActive(currentCatLevel - 1 >= i);
        }
    }

    void TriggerRewardSequence(List<Reward> rewards) {
        for (int i = 0; i < rewards.Count; i++) {
            rewardParents[i].SetActive(true);
            BigDouble amount = rewards[i].Amount;
            // Amounts up to 999999 show as a plain integer; larger ones go through BigString with
            // two decimals to keep the label short.
            RewardAmounts[i].text = amount <= 999999 ? amount.Floor(6).ToInt().ToString() : BigString.ToString(amount.Floor(2), 2);
        }

        uiState.MenuOpen.Value = Menu.CatAdEntry;
        ClaimRewardsPopup.SetActive(true);
        CatPopup.SetActive(false);
    }

    void DeactiveRewardParents() {
        for (int i = 0; i < rewardParents.Length; i++)
            rewardParents[i].SetActive(false);
    }

}
