/*
 * Runs the prestige breakdown screen. When the PrestigeBreakdown menu opens, a coroutine rolls the
 * prestige likes down to zero while counting followers and the like bonus up, then fills a slider
 * toward the next leaderboard tier. If the new follower total reaches that tier, TierUnlocked
 * fires and a second flow gathers the location, cloth and gem rewards of every tier crossed,
 * showing one per tap. The cloth IDs and gem total collected there stay in fields until
 * ContinueFromButton passes them to the fametube service after the story ends, and CleanUp then
 * resets the screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;
using UniRx.Triggers;
using System;
using Big;

public class FametubeBreakdownManager : MonoBehaviour
{
    #region Injects

    [Inject] private UIState uiState;
    [Inject] private PlayerData player;
    [Inject] private GameService game;
    [Inject] private GameSettings settings;
    [Inject] private GameInstantiator instantiator;
    [Inject] private FollowersLeaderboardService leaderboardService;
    [Inject] private FametubeService fametubeService;
    [Inject] private AvatarAssetManager avatarAssetManager;
    [Inject] private MapService map;
    [Inject] private LocalizationService loc;
    [Inject] private StoryService storyService;
    #endregion

    #region Serialized
    [SerializeField] private UnityEngine.UI.Text LikeText = null;
    [SerializeField] private UnityEngine.UI.Text FollowersText = null;
    [SerializeField] private UnityEngine.UI.Text LikeBoostText = null;
    [SerializeField] private UnityEngine.UI.Button Button = null;
    [SerializeField] private Transform FametierImageNode = null;
    [SerializeField] private Transform FametierUnlocksImageNode = null;
    [SerializeField] private Transform RewardsNode = null;
    [SerializeField] private float RollTextDuration = 1.5f;
    [SerializeField] private float RollSliderDuration = 2f;

    [SerializeField] private Animator Animator = null;
    [SerializeField] private Animator GiftBoxAnimator = null;
    [SerializeField] private Slider TierSlider = null;
    [SerializeField] private Text TierSliderText = null;
    [SerializeField] private GameObject BreakdownNode = null;
    [SerializeField] private GameObject UnlockNode = null;
    [SerializeField] private Button UnlocksButton = null;

    [SerializeField] private GameObject ClothRewardPrefab = null;
    [SerializeField] private GameObject GemRewardPrefab = null;

    [SerializeField] private GameObject TapLayer = null;



    #endregion

    #region Private fields
    private GameObject m_currTierImage;
    private GameObject m_newTierImage;
    /// <summary>
    /// While true the continue Button is hidden (see Start), so the player cannot leave
    /// mid-animation.
    /// </summary>
    private ReactiveProperty<bool> FlowOn = new ReactiveProperty<bool>();
    /// <summary>
    /// Built from Observable.Never, so it holds no value at first and subscribers are not called
    /// until a tier is actually assigned in BreakdownFlow.
    /// </summary>
    private ReactiveProperty<LeaderboardTier> TierUnlocked =
        Observable.Never<LeaderboardTier>().ToReactiveProperty();

    private List<GameObject> m_rewardImages = new List<GameObject>();
    /// <summary>
    /// Filled in TierUnlockFlow and handed to Prestige in ContinueFromButton, so it must survive
    /// until then; CleanUp empties it.
    /// </summary>
    private List<string> m_rewardClothIDs = new List<string>();
    private int m_gemRewardAmount = 0;
    /// <summary>
    /// Added in Start, so TierUnlockFlow relies on Start having run first.
    /// </summary>
    private ObservableEnableTrigger TapLayerEnableTrigger;
    #endregion

    void Start()
    {
        // Each opening of the menu restarts the breakdown from a clean state.
        uiState.MenuOpen.Where(m => m == Menu.PrestigeBreakdown)
                        .Subscribe(_ =>
                        {
                            UnlockNode.SetActive(false);
                            BreakdownNode.SetActive(true);
                            StartCoroutine(BreakdownFlow());
                        })
                        .AddTo(this);

        TierUnlocked.Subscribe(tu =>
        {
            UnlockNode.SetActive(true);
            BreakdownNode.SetActive(false);
            TierUnlockFlow(tu);
        })
        .AddTo(this);

        FlowOn.Select(f => !f)
         .SubscribeToActive(Button.gameObject)
         .AddTo(this);

        TapLayerEnableTrigger = TapLayer.AddComponent<ObservableEnableTrigger>();
    }

    IEnumerator BreakdownFlow()
    {
        // Destroying the old tier image also disposes any roll subscriptions left from a previous
        // run, since they were added to it.
        CleanUp();

        FlowOn.Value = true;

        float rollDuration = RollTextDuration;

        BigDouble likes = player.PrestigeLikes.Value;
        // Chosen so the likes reach zero in rollDuration seconds, e.g. 3000 likes over 1.5 s drain
        // at 2000 per second.
        BigDouble likeRollSpeed = likes * (1 / rollDuration);

        var likeRollValue = new ReactiveProperty<BigDouble>(likes);

        LikeText.text = BigString.ToString(likeRollValue.Value, 2);

        int newFollowers = game.EarnedFollowers.Value;
        int newTotalFollowers = player.Followers.Value + newFollowers;
        float followerRollSpeed = newFollowers * (1 / rollDuration);

        var followersRollValue = new ReactiveProperty<int>(player.Followers.Value);
        FollowersText.text = player.Followers.Value.ToString();

        // Worked example: 10 current followers, 5 earned, base 2 gives new 30, current 20, added
        // 10; the roll starts at 20 and climbs by 10 to reach 30.
        var newLikeBonusPercentage = (game.EarnedFollowers.Value + player.Followers.Value) * settings.PrestigeProfitMultiplierBasePercentage;
        var currentLikeBonusPercentage = player.Followers.Value * settings.PrestigeProfitMultiplierBasePercentage;
        var addedLikeBonusPercentage = newLikeBonusPercentage - currentLikeBonusPercentage;

        var addedLikeBonusRollSpeed = addedLikeBonusPercentage * (1 / rollDuration);
        var addedLikeBonusRollValue = new ReactiveProperty<BigDouble>(currentLikeBonusPercentage);

        LikeBoostText.text = BigString.ToString(addedLikeBonusRollValue.Value, 2) + "%";

        LeaderboardTier currLT = leaderboardService.CurrentLeaderboardTier.Value;
        LeaderboardTier nextLT = currLT.nextLeaderboardTier(leaderboardService.LeaderboardTiers);
        // With no next tier, or one without a positive limit, the current tier stands in, so the
        // slider measures against its limit and newTierUnlocked stays false.
        nextLT = (nextLT == null || nextLT.Limit <= 0) ? currLT : nextLT;

        m_currTierImage = setupLeaderboardTierImage(currLT, FametierImageNode);

        float sliderDuration = RollSliderDuration;

        int nextReq = nextLT.Limit;
        // Clamping keeps the slider at or below 1, e.g. limit 100 with 150 followers gives target
        // 1.0, with 40 gives 0.4; either way the speed fills the target in sliderDuration seconds.
        float followers = Mathf.Min(newTotalFollowers, nextReq);
        float progressSpeedNormalized = (followers / nextReq) * (1 / sliderDuration);
        float targetProgressSliderValue = followers / nextReq;

        var progressSliderValue = new ReactiveProperty<float>(0f);

        TierSliderText.text = "0 / " + nextReq.ToString("N0");
        TierSlider.value = 0;

        yield return new WaitForSeconds(1.5f);

        // Ends all three roll streams together. If likes start at zero or below, the current value
        // emitted on subscribe ends the roll at once.
        IObservable<bool> stopRoll = likeRollValue.Where(rv => rv <= 0)
                                                  .Select(_ => true)
                                                  .Take(1);

        Observable.EveryUpdate()
                  .TakeUntil(stopRoll)
                  .Subscribe(_ =>
                  {
                      likeRollValue.Value -= likeRollSpeed * Time.deltaTime;
                      followersRollValue.Value += (int)(followerRollSpeed * Time.deltaTime);
                      addedLikeBonusRollValue.Value += addedLikeBonusRollSpeed * Time.deltaTime;
                  })
                  .AddTo(m_currTierImage);

        likeRollValue.Select(rv => BigString.ToString(rv, 2))
                     .TakeUntil(stopRoll)
                     .SubscribeToText(LikeText)
                     .AddTo(m_currTierImage);


        followersRollValue.Select(rv => rv.ToString())
                          .TakeUntil(stopRoll)
                          .SubscribeToText(FollowersText)
                          .AddTo(m_currTierImage);

        addedLikeBonusRollValue.Select(rv => BigString.ToString(rv, 2) + "%")
                               .TakeUntil(stopRoll)
                               .SubscribeToText(LikeBoostText)
                               .AddTo(m_currTierImage);

        // Overwrites the rolled texts with exact final values, since per-frame steps rarely land
        // on the totals.
        stopRoll.Take(1)
                .Subscribe(_ =>
                {
                    LikeText.text = "0";
                    FollowersText.text = newTotalFollowers.ToString();
                    LikeBoostText.text = "+" + BigString.ToString(newLikeBonusPercentage, 2) + "%";
                })
                .AddTo(m_currTierImage);

        AudioController.Instance.QueueEvent(new AudioEvent("PrestigeNumbers", AUDIOEVENTACTION.Play));

        // Gives the number roll time to finish plus a pause before the slider starts.
        yield return new WaitForSeconds(rollDuration + 3f);

        // Fires once the slider reaches the clamped target; the final snap below corrects any
        // overshoot from the last frame.
        IObservable<bool> stopProgressRoll = progressSliderValue.Where(rv => rv >= targetProgressSliderValue)
                                                                .Select(_ => true)
                                                                .Take(1);

        Observable.EveryUpdate()
                  .TakeUntil(stopProgressRoll)
                  .Subscribe(_ =>
                  {
                      progressSliderValue.Value += (progressSpeedNormalized * Time.deltaTime);
                  })
                  .AddTo(m_currTierImage);


        progressSliderValue.TakeUntil(stopProgressRoll)
                           .Subscribe(psv =>
                           {
                               TierSlider.value = psv;
                           })
                           .AddTo(m_currTierImage);

        progressSliderValue.TakeUntil(stopProgressRoll)
                           .Select(psv => (nextReq * psv).ToString("N0") + " / " + nextReq.ToString("N0"))
                           .SubscribeToText(TierSliderText)
                           .AddTo(m_currTierImage);

        stopProgressRoll.Take(1)
                        .Subscribe(_ =>
                        {
                            TierSlider.value = targetProgressSliderValue;
                            TierSliderText.text = followers.ToString("N0") + " / " + nextReq.ToString("N0");
                        })
                        .AddTo(m_currTierImage);


        // Requiring nextLT to differ from currLT excludes the fallback case above, where both are
        // the same tier.
        bool newTierUnlocked = newTotalFollowers >= nextReq && nextLT != currLT;

        float waitForSlider = newTierUnlocked ? sliderDuration : sliderDuration + .5f;

        AudioController.Instance.QueueEvent(new AudioEvent("PrestigeSlider", AUDIOEVENTACTION.Play));

        // Shown values are all set by now; FlowOn turning false shows the Button again.
        yield return new WaitForSeconds(waitForSlider + 1f);

        FlowOn.Value = false;

        if (newTierUnlocked)
        {
            // Looks the tier up by the new total, so it can lie several tiers past nextLT;
            // TierUnlockFlow walks every tier in between.
            TierUnlocked.Value = leaderboardService.GetLeaderboardTier(newTotalFollowers);
        }
    }

    GameObject setupLeaderboardTierImage(LeaderboardTier lt, Transform parent)
    {
        // Tier art is loaded by path from the tier Id, so each tier needs a matching FameTier_
        // prefab.
        var tierImage = instantiator.Instantiate("FameTiers/FameTier_" + lt.Id.ToString());
        tierImage.transform.SetParent(parent, false);
        return tierImage;
    }
    void TierUnlockFlow(LeaderboardTier newTier)
    {
        Debuggable.debug(this, "SetupTierUnlock");
        m_newTierImage = setupLeaderboardTierImage(newTier, FametierUnlocksImageNode);

        AudioController.Instance.QueueEvent(new AudioEvent("PrestigeNewRank", AUDIOEVENTACTION.Play));

        Observable.Timer(TimeSpan.FromSeconds(.95))
                  .Subscribe(_ =>
                  {
                      AudioController.Instance.QueueEvent(new AudioEvent("GiftboxAppears", AUDIOEVENTACTION.Play));
                  })
                  .AddTo(this);

        // The do-while steps at least once, starting from the tier above the current one and
        // ending after collecting the new tier's unlocks, so rewards of skipped tiers are
        // included.
        LeaderboardTier tier = leaderboardService.CurrentLeaderboardTier.Value;
        var rwrds = new ReactiveCollection<UnlockReward>();
        do
        {
            tier = tier.nextLeaderboardTier(leaderboardService.LeaderboardTiers);
            for (int j = 0; j < map.LocationUnlocks.Count; j++)
            {
                var l = map.LocationUnlocks[j];
                if (l.TierReq == tier.Id)
                {
                    // An empty string means that unlock has no reward of that kind; clothes are
                    // only given for the avatar's own gender.
                    if (l.Location != string.Empty)
                        rwrds.Add(new UnlockReward(UnlockRewardType.LOCATION, l.Location));
                    if (l.FemaleClothID != string.Empty && player.Avatar.gender == Avatar.Gender.FEMALE)
                    {
                        rwrds.Add(new UnlockReward(UnlockRewardType.CLOTH, l.FemaleClothID));
                        m_rewardClothIDs.Add(l.FemaleClothID);
                    }
                    if (l.MaleClothID != string.Empty && player.Avatar.gender == Avatar.Gender.MALE)
                    {
                        rwrds.Add(new UnlockReward(UnlockRewardType.CLOTH, l.MaleClothID));
                        m_rewardClothIDs.Add(l.MaleClothID);
                    }
                    if(l.GemReward.Type == RewardType.addToGems)
                    {
                        rwrds.Add(new UnlockReward(UnlockRewardType.GEM, l.GemReward.Amount.ToString()));
                        // The gem amount is summed across all crossed tiers, while the reward list
                        // keeps one entry per unlock.
                        m_gemRewardAmount += l.GemReward.Amount.ToInt();
                    }
                }
            }
        } while (tier.Id != newTier.Id);

        int rewardCount = rwrds.Count;

        // The first reward appears by itself 3 s after the tap layer is enabled, but only if no
        // button press has already taken one from the list in the meantime.
        TapLayerEnableTrigger
            .OnEnableAsObservable()
            .Take(1)
            .Delay(TimeSpan.FromSeconds(3d))
            .Where(_ => rwrds.Count == rewardCount)
            .Subscribe(_ =>
            {
                ProcessNextReward(rwrds);
            }).AddTo(this);

        // ObserveCountChanged(true) also reports the current count on subscribe, so with no
        // rewards at all the flow ends immediately.
        IObservable<bool> endFlow = rwrds.ObserveCountChanged(true)
                                           .Where(c => c == 0)
                                           .Select(_ => true)
                                           .Take(1);

        // Each click reveals the next reward until the list is empty; the subscription ends with
        // endFlow or with the new tier image.
        UnlocksButton
            .OnClickAsObservable()
            .TakeUntil(endFlow)
            .Subscribe(_ =>
            {
                ProcessNextReward(rwrds);
            }).AddTo(m_newTierImage);

        // Plays the closing animations and sound once the last reward has been removed.
        endFlow.Take(1).Subscribe(_ =>
        {
            Animator.SetTrigger("UnlocksFinished");
            GiftBoxAnimator.SetTrigger("FinalReward");
            AudioController.Instance.QueueEvent(new AudioEvent("GiftboxEmpty", AUDIOEVENTACTION.Play));
        }).AddTo(m_newTierImage);
    }

    /// <summary>
    /// Rewards are revealed in the order they were collected; an empty list does nothing.
    /// </summary>
    void ProcessNextReward(IList<UnlockReward> rewards)
    {
        if (rewards.Count > 0)
        {
            var reward = rewards[0];
            InstantiateRewardImage(reward);
            rewards.Remove(reward);
        }
    }

    /// <summary>
    /// For cloth the Id keys the player's equippable items to find the localized name, and for gems
    /// the Id holds the amount as text.
    /// </summary>
    void InstantiateRewardImage(UnlockReward ur)
    {
        if (ur.Type == UnlockRewardType.LOCATION)
        {
            var obj = instantiator.Instantiate("Unlocks/" + ur.Id);
            obj.transform.SetParent(RewardsNode, false);
            m_rewardImages.Add(obj);
        }
        else if (ur.Type == UnlockRewardType.CLOTH)
        {
            var clothes = avatarAssetManager.GetPlayerEquippableItems(player.Avatar);
            // Indexes directly by Id, so the reward cloth must be among the player's equippable
            // items.
            var itemName = clothes[ur.Id].name;
            var obj = instantiator.Instantiate(ClothRewardPrefab);
            obj.GetComponent<RewardIcon>().Setup(avatarAssetManager.CreateItemIcon(ur.Id, player.Avatar), loc.Text("Cloths." + itemName));
            obj.transform.SetParent(RewardsNode, false);
            m_rewardImages.Add(obj);
        }
        else if(ur.Type == UnlockRewardType.GEM)
        {
            var obj = instantiator.Instantiate(GemRewardPrefab);
            obj.GetComponent<RewardIcon>().Setup(null,ur.Id +" "+ loc.Text("Currency.Gems"));
            obj.transform.SetParent(RewardsNode, false);
            m_rewardImages.Add(obj);
        }
    }

    /// <summary>
    /// Resets the screen for a new run: hides the flow, destroys the tier and reward images, and
    /// clears the collected rewards.
    /// </summary>
    private void CleanUp()
    {
        FlowOn.Value = false;
        if (m_currTierImage != null)
        {
            m_currTierImage.DestroyAndNotify();
        }
        if (m_newTierImage != null)
        {
            m_newTierImage.DestroyAndNotify();
        }
        if (m_rewardImages.Count > 0)
        {
            CleanUpRewardImages();
        }
        if (m_rewardClothIDs.Count > 0)
        {
            m_rewardClothIDs.Clear();
        }
        m_gemRewardAmount = 0;
    }

    void CleanUpRewardImages()
    {
        // Destroy only marks the objects; the list is cleared after the loop so the indices stay
        // valid during it.
        for (int i = 0; i < m_rewardImages.Count; i++)
        {
            Destroy(m_rewardImages[i]);
        }
        m_rewardImages.Clear();

    }

    /// <summary>
    /// Subscribes to StoryEnded before signalling completion, so a story end triggered by that
    /// signal is not missed.
    /// </summary>
    public void ContinueFromButton()
    {
        storyService.StoryEnded
            .Take(1)
            .Subscribe(xx =>
            {
                // Prestige must run before CleanUp, because CleanUp clears the cloth IDs and gem
                // amount it is given.
                fametubeService.Prestige(m_rewardClothIDs, m_gemRewardAmount);
                CleanUp();
                // Map opens before PrestigeGoLive; the order of these two calls is kept as is.
                uiState.OpenMenu(Menu.Map);
                uiState.OpenMenu(Menu.PrestigeGoLive);
            })
            .AddTo(this);

        fametubeService.PrestigeBreakDownCompleted.OnNext(true);
    }

    #region Helper structs, enums
    enum UnlockRewardType { CLOTH, LOCATION, GEM }
    /// <summary>
    /// Id holds a location name, a cloth ID or a gem amount as text, depending on Type.
    /// </summary>
    struct UnlockReward
    {
        public UnlockRewardType Type;
        public string Id;
        public UnlockReward(UnlockRewardType ut, string id)
        {
            this.Type = ut;
            this.Id = id;
        }
    }


    #endregion
}
