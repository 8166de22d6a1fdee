using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System.Linq;
using Big;
using Zenject;

// Handles the Post-Goal GIFT BOX animation and associated menu / popup
// Gets triggered by Reward Service watching the Information Notification Feed
public class GoalsGiftboxManager : MonoBehaviour
{
    [SerializeField] private Animator GiftboxAnimator;        // give animations a go from this guy - don't give the animatator a big punch
    [SerializeField] private Animator GiftboxPopupAnimator;     // Animator for the open gift box popup
    [SerializeField] private Button GiftBoxButton;            // Clickable Gift Box
    [SerializeField] private Button ContinueButton;           // Advances the InterfaceState to GIFT POP
    [SerializeField] private GameObject GemRewardPrefab;      // prefab for Reward to be spawned
    [SerializeField] private GameObject LikeRewardPrefab;      // prefab for Reward to be spawned
    [SerializeField] private GameObject CoinRewardPrefab;      // prefab for Reward to be spawned
    [SerializeField] private GameObject ClothRewardPrefab;      // prefab for Reward to be spawned
    [SerializeField] private Transform RewardContentNode;     // Point for which to build reward icons into the UI
    
    [Inject] private UIState uiState;
    [Inject] private RewardService rewards;
    [Inject] private GameInstantiator instantiator;
    [Inject] private LocalizationService loc;
    [Inject] private PlayerData player;
    [Inject] private AvatarAssetManager avatarAssetManager;
    
    private ReactiveCollection<GameObject> m_rewards = new ReactiveCollection<GameObject>();
    private List<GameObject> m_rewardObjects = new List<GameObject>();

    [Inject]
    private void Init()
    {
        // Listen for Rewards that originate from a GOAL ACHIEVED
        rewards.RewardGiven
            .Where(rg => rg.Source == IncomeType.MegaGoalReward)
            .Subscribe(rg => instantiateRewardObject(rg))
            .AddTo(this);
    }

    void Start ()
    {
        uiState.MenuOpen
            .Where(m => m == Menu.GoalsGiftBoxPopup)
            .Subscribe(_ => setupRewardFlow())
            .AddTo(this);

        // Pairwise fires on the change away from the gift box popup, so rewards are destroyed when
        // the popup closes, not while it is open.
        uiState.MenuOpen
            .Pairwise()
            .Where(mp => mp.Previous == Menu.GoalsGiftBoxPopup)
            .Subscribe(_ => cleanupRewardObjects())
            .AddTo(this);

        ContinueButton.OnClickAsObservable()
            .Subscribe(_ => uiState.MenuOpen.Value = Menu.None)
            .AddTo(this);
    }

    // Turn the RewardGiven into an icon to be shown when gift box is clicked
    private void instantiateRewardObject(RewardGiven rg)
    {
        GameObject rewardObject = null;
        switch (rg.Reward.Type) {
            case RewardType.addToGems:
                rewardObject = createRewardObject(GemRewardPrefab, getResourceAmountString(rg.Reward.Amount) + " " + loc.Text("Currency.Gems"));
                m_rewards.Add(rewardObject);
                break;
            case RewardType.addToCoins:
                rewardObject = createRewardObject(CoinRewardPrefab, getResourceAmountString(rg.Reward.Amount) + " " + loc.Text("Currency.Coins"));
                m_rewards.Add(rewardObject);
                break;
            case RewardType.addToPrestigeLikes:
                rewardObject = createRewardObject(LikeRewardPrefab, getResourceAmountString(rg.Reward.Amount) + " " + loc.Text("Currency.Likes"));
                m_rewards.Add(rewardObject);
                break;
            case RewardType.addToCloth:
                var clothID = rg.Reward.Parameter;
                GameObject clothIcon = avatarAssetManager.CreateItemIcon(clothID, player.Avatar);
                // Do no show the cloth icon in the shop card
                clothIcon.SetActive(false);
                // The clothing reward is added one frame later, so a popup that opens in the same
                // frame can miss it.
                Observable.NextFrame(FrameCountType.Update)
                    .Subscribe(_ => {
                        // Throws if clothID is not among the player's equippable items; the
                        // exception is raised inside the next-frame callback.
                        string clothName = avatarAssetManager.GetPlayerEquippableItems(player.Avatar)[clothID].name;
                        rewardObject = createRewardObject(ClothRewardPrefab, loc.Text("Cloths." + clothName), clothIcon);
                        m_rewards.Add(rewardObject);
                    })
                    .AddTo(this);
                break;
            default:
                // Any other reward type throws, and the reward given from that event is not shown.
                throw new SystemException("Don't know what to do with reward: " + rg.Reward.Type);
        }
    }

    private void setupRewardFlow()
    {
        ContinueButton.gameObject.SetActive(false);

        // Cleanup Stream
        var clearStream = m_rewards
            .ObserveCountChanged(/*notifyCurrentCount*/ true)
            .Where(c => c == 0)
            .Select(_ => true)
            .Take(1);

        // set the first reward, OR bail because empty
        if (m_rewards.Count > 0)
        {
            // The first reward is shown when the popup opens; each later tap shows the next one.
            GameObject rewardObject = m_rewards[0];
            setupRewardObject(rewardObject);

            // When button is clicked, keep setting up shit, until you run out - also give button OR start dissapear animation
            GiftBoxButton.OnClickAsObservable()
                .TakeUntil(clearStream)
                .Subscribe(_ => {
                    // Count is checked before the reward is removed, so 1 means this tap shows the
                    // final reward.
                    if(m_rewards.Count == 1) {
                        // ITS THE LAST REWARD - play animation then remove content handled behind the curtain,
                        GiftboxAnimator.SetTrigger("FinalReward");
                        GiftboxPopupAnimator.SetTrigger("YouGot");
                        AudioController.Instance.QueueEvent(new AudioEvent("GiftboxEmpty", AUDIOEVENTACTION.Play));
                    } else {
                        // Not full, but is empty for next click...
                        GiftboxAnimator.SetTrigger("Tap");
                    }
                    // Each tap takes the head of the list; setupRewardObject removes it, and the
                    // count reaching 0 ends the tap subscription through clearStream.
                    var rw = m_rewards[0];
                    setupRewardObject(rw);
                })
                .AddTo(rewardObject);
        }

        // Show Continue button after our last reward!
        clearStream
            .Take(1)
            .Delay(TimeSpan.FromSeconds(1))
            .Subscribe(_ => {
                ContinueButton.gameObject.SetActive(true);
            })
            .AddTo(this);
    }
    
    // Parses the GameObject as a RewardIcon to setup visuals and set inactive
    private GameObject createRewardObject(GameObject prefab, string displayName, GameObject icon = null) {
        GameObject rewardObject = instantiator.Instantiate(prefab);
        rewardObject.GetComponent<RewardIcon>().Setup(icon, displayName);
        // Hidden until setupRewardObject puts it into the popup and turns it on.
        rewardObject.SetActive(false);
        return rewardObject;
    }

    private string getResourceAmountString(BigDouble amount)
    {
        // Values under 99999 show as whole numbers; for example 1234.7 gives the ToInt result,
        // while 250000 is given to BigString with 2 decimals.
        return amount < (BigDouble)99999L ? amount.ToInt().ToString() : BigString.ToString(amount, 2);
    }

    // Sets the parent of the reward icon to popup container for active plus spawn animation,
    // additionally, removes reward from the list to signal collection
    private void setupRewardObject(GameObject rw){
        rw.transform.SetParent(RewardContentNode, false);
        rw.SetActive(true);
        m_rewardObjects.Add(rw);
        // Removing the reward changes the count, which can trigger clearStream.
        m_rewards.Remove(rw);
    }

    // Destroy any reward headed to the popup scene, or all in it in general...
    private void cleanupRewardObjects(){
        for(int i=0; i<m_rewardObjects.Count; i++)
        {
            RXExt.DestroyAndNotify(m_rewardObjects[i]);
        }
        // Shown rewards and any not yet shown are both destroyed, so nothing from one popup
        // carries over to the next.
        m_rewardObjects.Clear();
        
        for (int i=0; i<m_rewards.Count; i++)
        {
            RXExt.DestroyAndNotify(m_rewards[i]);
        }
        m_rewards.Clear();
        ContinueButton.gameObject.SetActive(false);
    }

}
