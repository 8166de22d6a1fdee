/*
 * Binds HUD widgets to reactive game and player values through UniRx, so texts, badges and audio
 * toggles update themselves whenever those values change. Init wires the subscriptions when
 * injection completes, and each one is tied to this component with AddTo, so it ends when the
 * component is destroyed. Start then marks the scene as started after a short delay and mirrors
 * the loading state onto a blocking popup. The public string-taking methods pass UI events on to
 * UIState, and each notification spawns its own banner that removes itself after two seconds.
 */
using Big;
using DG.Tweening;
using Facebook.Unity;
using Firebase.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UnityEngine.EventSystems;
using UniRx;



// Updates UI items based on game state
public class HudManager : MonoBehaviour
{
    [Inject] GameService game;
    [Inject] GameInstantiator instantiator;
    [Inject] PlayerData player;
    [Inject] IAPService iaps;
    [Inject] UIState uiState;
    [Inject] ApplicationStateService applicationStateService;
    [Inject] LocalizationService loc;
    [Inject] TappingService tappingService;
    [Inject] ClothStarsService clothStars;

    public Text PlayerLikesPerSecondText;
    public GameObject NotificationBanner;
    public Transform NotificationBannerPoolTransform;
    public ParticleSystem MilestoneParticles;
    public GameObject BlockingLoadingPopup;

    [SerializeField] Text PlayerWalletCoinText;
    
    [SerializeField] Text PlayerWalletGemText;
    
    [SerializeField] Text PlayerPrestigeLikesText;

    [SerializeField] GameObject AgentNotificationBadge;

    [SerializeField] Text FollowersText;
    [SerializeField] Text StyleBonusMultiplierText;
    [SerializeField] Text LPSText;

    [SerializeField] GameObject Audio, Sfx, Music;

    /// <summary>
    /// Zenject calls this after the fields above are injected, so every service is available when
    /// the subscriptions are built.
    /// </summary>
    [Inject]
    void Init()
    {
        game.TotalEarningsPerSecond
            .Select(total => BigString.ToString(total, 2) + "/s")
            .SubscribeToText(PlayerLikesPerSecondText)
            .AddTo(this);

        // Each time a purchase starts, one loading operation is added. SelectMany with Take(1)
        // pairs it with the next time PurchaseInProgress turns false and carries the same instance
        // forward, so Remove takes out exactly the operation that was added.
        iaps.PurchaseInProgress
            .Where(inProgress => (inProgress == true))
            .Select(_ => new LoadingOperation(LoadingOperation.Operation.PURCHASE, "IAP"))
            .Do(op => applicationStateService.LoadingOperations.Add(op))
            .SelectMany(op => iaps.PurchaseInProgress.Where(inProgress => inProgress == false).Select(_ => op).Take(1))
            .Do(op => applicationStateService.LoadingOperations.Remove(op))
            .Subscribe()
            .AddTo(this);

        uiState.FailedAds
            .Subscribe(ShowFailedAdPopup)
            .AddTo(this);

        uiState.Notifications
            .Subscribe(ShowNotificationBanner)
            .AddTo(this);

        uiState.MilestoneReached
            .Subscribe(_ => MilestoneParticles.Play())
            .AddTo(this);
    

        bindWallet();
        bindAgentNotificationBadge();
        bindReactionStreamInfo();
        bindAudioObjects();

        // Only in debug builds: logs an error when a menu marked as a parent is opened through
        // MenuOpen instead of as a parent menu.
        if( game.settings.DebugBuild )
        {
            uiState.MenuOpen
                .Where(m=> m.isParentMenu() && m != Menu.None)
                .Subscribe(m=>
                {
                    Debug.LogError("ERROR : Opening Menu " + m.ToString() + " as normal menu but it is marked as parent!");
                })
                .AddTo(this);
        }
    }

    private void bindReactionStreamInfo()
    {
        // Counts up to 999 are shown as a plain number. From 1000 on they go through BigString
        // with 2 decimals.
        player.Followers
            .Select(f => f > 999 ? BigString.ToString(f, 2) : f.ToString())
            .SubscribeToText(FollowersText)
            .AddTo(this);
        
        // For a multiplier of 1.25, (1.25 - 1) * 100 = 25, which gives "+25%". Convert.ToInt32
        // rounds to the nearest integer instead of truncating.
        clothStars.TotalLikeboostMultiplier
            .Select(lb => Convert.ToInt32((lb - 1) * 100f))
            .Select(lb => "+" + lb.ToString() + "%")
            .SubscribeToText(StyleBonusMultiplierText)
            .AddTo(this);

            // CombineLatest emits only after both sources have produced a value, and then on every
            // change of either. It shows passive and tap income added together.
            game.TotalEarningsPerSecond
            .CombineLatest(tappingService.TapLikesPerSecond, (l, t) => l+t)
            .Select(e => TappingService.FormatLikesPerTap(e) + "/s")
            .SubscribeToText(LPSText)
            .AddTo(this);
    }

    private void bindAgentNotificationBadge()
    {
        // Reduces each runner's current unlock-or-invest price to the cheapest one with
        // BigDouble.Min.
        IObservable<BigDouble> slotInvestCost = game.EconomyRunners.Values.Select(r => r.CurrentUnlockOrInvestPrice).CombineLatest(BigDouble.Min);
        IObservable<BigDouble> cheapestPurchase = slotInvestCost.CombineLatest(tappingService.InvestPrice, BigDouble.Min);
        // The badge shows while coins cover the cheapest purchase. Leaving the Agents parent menu
        // pushes false and hides it, and DistinctUntilChanged lets it come back only on the next
        // coin or price change that is still affordable.
        cheapestPurchase.CombineLatest(player.Coins, (sp, c) => c >= sp)
            .Merge(uiState.ParentMenuOpen
            .Pairwise().Where(pm => pm.Previous == Menu.Agents)
            .Select(_ => false))
            .DistinctUntilChanged()
            .SubscribeToActive(AgentNotificationBadge)
            .AddTo(this);
    }

    private void bindWallet()
    {
        // StartWith sets the text at once instead of waiting for the first rolling value. Amounts
        // up to 999 are shown as a floored integer and larger ones through BigString.
        // DistinctUntilChanged skips repeated text writes during the roll.
        player.Coins.ToRollingObservable(duration: 2)
            .StartWith(player.Coins.Value)
            .Select(m => m <= 999 ? m.Floor(3).ToInt().ToString() : BigString.ToString(m.Floor(2), 2))
            .DistinctUntilChanged()
            .SubscribeToText(PlayerWalletCoinText)
            .AddTo(this);

        // Gems are turned into BigDouble only so they can roll, then back to long for display.
        player.Gems.Select(g => new BigDouble(g)).ToRollingObservable(duration: 2).Select(gr => gr.ToLong())
            .StartWith(player.Gems.Value)
            .Select(gl => gl.ToString())
            .DistinctUntilChanged()
            .SubscribeToText(PlayerWalletGemText)
            .AddTo(this);

        // No StartWith here, so the text depends on PrestigeLikes emitting its current value on
        // subscribe.
        player.PrestigeLikes
            .Select(m => m <= 999999 ? m.Floor(6).ToInt().ToString() : BigString.ToString(m.Floor(6), 6))
            .DistinctUntilChanged()
            .SubscribeToText(PlayerPrestigeLikesText)
            .AddTo(this);
    }

    private void bindAudioObjects() {
        player.SoundsOn.SubscribeToActive(Sfx).AddTo(this);
        player.MusicOn.SubscribeToActive(Music).AddTo(this);

        // The parent Audio object stays active while either sound or music is on.
        player.SoundsOn.CombineLatest(player.MusicOn, (sfx, music)=> sfx || music)
        .SubscribeToActive(Audio).AddTo(this);

    }

    private void Start()
    {
        // Sets SceneStarted 0.1 seconds after Start instead of during it.
        Observable.Return(true).Delay(TimeSpan.FromSeconds(.1)).Subscribe(_ => game.SceneStarted.Value = true).AddTo(this);
        applicationStateService.Loading.Subscribe(l => ShowBlockingLoadingPopup(l)).AddTo(this);
    }

    public void OpenMenu(string menu)
    {
        // Enum.Parse is case-sensitive and throws if the string does not name a Menu member.
        Menu convertedMenu = (Menu) Enum.Parse(typeof(Menu), menu);
        uiState.OpenMenu(convertedMenu);
    }

    public void CloseMenus(string ReasonForClosingMenu)
    {
        uiState.CloseMenus(ReasonForClosingMenu);
    }

    public void CloseParentMenu(string ReasonForClosingMenu)
    {
        uiState.CloseParentMenu(ReasonForClosingMenu);
    }

    public void OpenURL(string url)
    {
        XPromoPlugin.openURL(url);
    }

    public void clickObject(string objectClicked)
    {
        uiState.ObjectClicks.OnNext(objectClicked);
    }

    private void ShowNotificationBanner(NotificationBanner n)
    {
        string notificationText = n.NotificationText;
        GameObject notificationIcon = n.NotificationIcon;

        if( game.settings.DebugBuild )
        {
            Debuggable.debug(this, "ShowNotificationBanner: " + notificationText);
        }

        // worldPositionStays is false, so the banner keeps its local layout under the pool.
        // SetAsFirstSibling puts the newest banner first among the existing ones.
        GameObject banner = instantiator.Instantiate(NotificationBanner);
        banner.transform.SetParent(NotificationBannerPoolTransform, false);
        banner.transform.SetAsFirstSibling();
        banner.GetComponent<NotificationItem>().SetupNotification(notificationText, notificationIcon);
        Destroy(banner.gameObject, 2f);
    }


    void ShowFailedAdPopup(AdService.V2PShowResult result)
    {

        // NotReady opens AdNotAvailable, and any other result opens AdFailed. It sets MenuOpen
        // directly instead of going through OpenMenu.
        Menu menu = result == AdService.V2PShowResult.NotReady ? Menu.AdNotAvailable : Menu.AdFailed;
        uiState.MenuOpen.Value = menu;
    }

    /// Calculates the formatted time string for how long we been offline
    /// converted to the biggest unit. If its hours, it only shows hours.
    /// If its minutes only shows minutes, if seconds, only shows seconds
    /// example : (1800) should show "30m" while (7200) should show "2h"
    public static string formatSeconds(float seconds)
    {
        TimeSpan time = TimeSpan.FromSeconds(seconds);
        // TotalHours keeps counting past a day, so 90000 seconds gives 25 hours. Minutes and
        // Seconds are only the parts within the hour and minute.
        int hours = (int)time.TotalHours;
        string hs = hours > 0 ? $"{hours}h " : string.Empty;
        string ms = hours <= 0 && time.Minutes <= 0 ? string.Empty : $"{time.Minutes}m ";
        // For 45 seconds, hours and minutes are 0, so only "45s " is returned, with its trailing
        // space. Math.Max turns a negative seconds part into 0.
        string ss = hours == 0 ? $"{Math.Max(0, time.Seconds)}s " : string.Empty;
        return hs + ms + ss;
    }

    void ShowBlockingLoadingPopup(bool show)
    {
        BlockingLoadingPopup.SetActive(show);
    }
}
