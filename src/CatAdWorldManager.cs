/*
 * Binds the cat's world objects to CatAdRunner and PlayerData streams: the entry button, timer
 * label, active and claim markers, and whether the plain or rainbow cat shows. It also picks the
 * cat's animation state whenever CatEventOn or CatState changes, which CatAnimationController then
 * plays.
 */
using Big;
using Facebook.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class CatAdWorldManager : MonoBehaviour
{
    [Inject] private PlayerData playerData;
    [Inject] private CatAdRunner catRunner;

    [SerializeField] private Button CatEntry;
    [SerializeField] private GameObject CatTimer;
    [SerializeField] private Text CatTimerText;
    [SerializeField] private GameObject CatClaim;
    [SerializeField] private GameObject CatActive;

    [SerializeField] private GameObject Cat;
    [SerializeField] private GameObject RainbowCat;

    [Inject]
    private void Init()
    {
        catRunner.CatTimerOn.SubscribeToActive(CatActive).AddTo(this);

        // Claimable once the countdown reaches zero while a level is still pending, i.e. before
        // rewards are delivered.
        var catCanBeClaimed = playerData.CatTimer.CombineLatest(playerData.CatRewardLevel, (t, l) => t < Mathf.Epsilon && l > 0);

        catCanBeClaimed.SubscribeToActive(CatClaim).AddTo(this);

        // Level 0 means no event is running, so the entry only works between events.
        catRunner.CatAdAvailable.CombineLatest(playerData.CatRewardLevel, (available, level) => available && level == 0)
                             .SubscribeToInteractable(CatEntry).AddTo(this);
        catRunner.CatEventOn.Subscribe(isOn => CatTimer.SetActive(isOn)).AddTo(this);

        catRunner.TimerText.SubscribeToText(CatTimerText).AddTo(this);

        var showCat = catRunner.CatTimerOn.CombineLatest(catRunner.CatAdAvailable, (t, a) => t || a)
            .DistinctUntilChanged();

        // The plain cat hides while the rainbow variant or the claim marker is shown.
        showCat.CombineLatest(catRunner.CatState, (a, s) => a && s != CatAnimationState.ActiveWithRainbow)
            .CombineLatest(catCanBeClaimed, (a, c) => a && !c)
            .SubscribeToActive(Cat).AddTo(this);

        catRunner.CatTimerOn.CombineLatest(catRunner.CatState, (a, s) => a && s == CatAnimationState.ActiveWithRainbow)
            .SubscribeToActive(RainbowCat).AddTo(this);

        // Runs on every CatState change, including the Idle that CatAnimationController forces
        // when a clip completes, so each completion chooses a state again.
        catRunner.CatEventOn.CombineLatest(catRunner.CatState, (_, s) => s)
            .Subscribe(s => SetCatState(s, playerData.CatRewardLevel.Value)).AddTo(this);
    }

    public static double hours(float seconds)
    {
        // E.g. 5400 seconds gives 1.5.
        return System.TimeSpan.FromSeconds(seconds).TotalHours;
    }

    private void SetCatState(CatAnimationState state, int rewardLevel) {
        if (rewardLevel == 0) {
            catRunner.CatState.Value = CatAnimationState.Sleeping;
        } else {
            // At the top level, Random.value below 0.2 picks the rainbow cat about one time in
            // five; lower levels are always Active.
            catRunner.CatState.Value = (rewardLevel != CatAdRunner.AVAILABLE_REWARD_LEVELS || Random.value >= .2f) ? CatAnimationState.Active : CatAnimationState.ActiveWithRainbow;
        }
    }
}
