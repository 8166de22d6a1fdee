/*
 * Decides when to ask for an app review as the player's lifetime count of unlocked agents grows.
 * Init runs after injection and picks one of two schedules. Without native iOS review support, the
 * review popup opens when the unlock schedule and the review service's readiness agree. With
 * native support, the popup follows one schedule only until the Facebook page has been visited,
 * while the native review follows another. Subscriptions are tied to this component's lifetime
 * through AddTo.
 */
using UnityEngine;
using Zenject;
using UniRx;

public class ReviewPopupManager : MonoBehaviour {

    [Inject] GameService game;
    [Inject] ReviewAppService reviewService;
    [Inject] UIState uiState;
    [Inject] ConnectivityService connectivityService;
    [Inject] TutorialService tut;

    [SerializeField] GameObject NoReviewContent;
    [SerializeField] GameObject ReviewContent;

    bool m_reviewContentAllowed = true;
    

    [Inject]
    void Init()
    {
        m_reviewContentAllowed = !XPromoPlugin.iOSNativeReviewSupported();
        NoReviewContent.SetActive(true);
        ReviewContent.SetActive(false);

        bindReviewLogic();
    }

    void bindReviewLogic()
    {
        if (m_reviewContentAllowed)
        {
            // Skip(1) ignores the first emitted count. From FirstUnlockNumberForReview on, the
            // value is true once every DelayInUnlocksForReview unlocks. With 5 and 3, counts 5, 8
            // and 11 give true, while 6 and 7 give false.
            var canShowPopup = game.Player.LifetimeAgentsUnlocked.Skip(1).Where(unlocked => unlocked >= game.settings.FirstUnlockNumberForReview).Select(unlocked => (unlocked - game.settings.FirstUnlockNumberForReview) % (game.settings.DelayInUnlocksForReview) == 0)
            .ToSequentialReadOnlyReactiveProperty();

            canShowPopup.And(reviewService.ReadyForReview).Where(showPopup => showPopup).Subscribe(_ =>
            {
                ShowPopup();
            }).AddTo(this);
        }
        else
        {
            var canShowPopup = game.Player.LifetimeAgentsUnlocked.Skip(1).Where(unlocked => unlocked >= game.settings.FirstUnlockNumberForReview).Select(unlocked => (!game.Player.HasSeenOrLikedFacebookPage) && (unlocked - game.settings.FirstUnlockNumberForReview) % (game.settings.DelayInUnlocksForReview) == 0)
                .ToSequentialReadOnlyReactiveProperty();

            var canShowNativeReview = game.Player.LifetimeAgentsUnlocked.Skip(1).Where(unlocked => unlocked >= game.settings.FirstUnlockNumberForiOSNativeReview).Select(unlocked => (unlocked - game.settings.FirstUnlockNumberForiOSNativeReview) % game.settings.DelayInUnlocksForiOSNativeReview == 0)
            .ToSequentialReadOnlyReactiveProperty();

            // In this branch the popup needs an internet connection instead of ReadyForReview.
            canShowPopup.And(connectivityService.InternetConnectionAvailable).Where(showPopup => showPopup).Subscribe(_ =>
            {
                ShowPopup();
            })
			.AddTo(this);

            canShowNativeReview.And(reviewService.ReadyForReview).Where(showNativeReview => showNativeReview).Subscribe(_ =>
            {
                ReviewGame();
            })
			.AddTo(this);
        }
    }

    void ShowPopup()
    {
        uiState.CloseParentMenu("Review_Triggered");   
        uiState.OpenMenu(Menu.ReviewPopup);
    }

    public void ReviewGame()
    {
        reviewService.ReviewGame("SA");
    }

    public void NeedsImprovement()
    {
        reviewService.NeedsImprovement();
    }

    public void GotoFBPage()
    {
        // The flag is set before opening, so from the next count on the popup schedule above stops
        // producing true.
        game.Player.HasSeenOrLikedFacebookPage = true;
        string fbUrl = "fb://page/" + game.settings.FacebookPageID;

        if (FBAppStatusPlugin.FBAppStatus.isFBAppInstalled())
            XPromoPlugin.openURL(fbUrl);
        else
            XPromoPlugin.openURL(game.settings.FacebookPage);
    }



}
