/*
 * Drives the co-star picker popup. It shows one co-star at a time from CoStarRunner.CoStars: name,
 * localized description, charity, link buttons and an avatar. It lets the player cycle through
 * them and choose one. All text and visibility bindings hang off the DisplayedCoStar property, so
 * changing the index and setting that property is enough to refresh the panel. While a co-star is
 * active it shows the current one and its remaining time; otherwise it picks one at random on each
 * opening.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class CoStarPopupManager : MonoBehaviour
{
    [Inject] private GameSettings settings;
    [Inject] private PlayerData player;
    [Inject] private CoStarRunner coStarRunner;
    [Inject] AvatarAssetManager avatarAssetManager;
    [Inject] LocalizationService loc;
    [Inject] private UIState uiState;

    [SerializeField] private GameObject CoStarActive;
    [SerializeField] private GameObject CoStarInActive;
    [SerializeField] private Button NextInfluencer;
    [SerializeField] private Button PreviousInfluencer;
    [SerializeField] private Transform CoStarParent;

    [SerializeField] private Text LikeBoost;
    [SerializeField] private Text CoStarName;
    [SerializeField] private Text CoStarDescription;
    [SerializeField] private Text CoStarTimerText;
    [SerializeField] private GameObject CoStarCharity;
    [SerializeField] private Text CoStarCharityText;
    [SerializeField] private Button YouTubeLink;
    [SerializeField] private Button FacebookLink;
    [SerializeField] private Button InstagramLink;
    [SerializeField] private Button TwitchLink;
    [SerializeField] private Button ChooseCoStar;

    /// <summary>
    /// Position in CoStarRunner.CoStars of the co-star on screen; SwitchInfluencer steps it with
    /// wraparound.
    /// </summary>
    private int displayedCoStarIndex;
    /// <summary>
    /// Avatar currently shown for the displayed co-star, kept so it can be released before another
    /// is created.
    /// </summary>
    private OtherAvatarController coStarAvatarController;

    /// <summary>
    /// Built from a never-emitting source, so it starts with no value and its subscribers do not
    /// run until a co-star is first assigned. The Select lambdas below therefore never see a null
    /// co-star.
    /// </summary>
    private ReactiveProperty<CoStar> DisplayedCoStar = Observable.Never<CoStar>().ToReactiveProperty();
    void Start()
    {
        DisplayedCoStar.Select(cs => cs.DisplayName).SubscribeToText(CoStarName).AddTo(this);
        DisplayedCoStar.Select(cs => loc.Text("CoStar.Description." + cs.Id)).SubscribeToText(CoStarDescription).AddTo(this);
        DisplayedCoStar.Select(cs => !String.IsNullOrEmpty(cs.Charity)).SubscribeToActive(CoStarCharity).AddTo(this);
        DisplayedCoStar.Select(cs => cs.Charity).SubscribeToText(CoStarCharityText).AddTo(this); 
        // Each link button is hidden when its URL is null or empty, so only links the table
        // provides can be clicked.
        DisplayedCoStar.Subscribe(cs => 
        {
            YouTubeLink.gameObject.SetActive(!String.IsNullOrEmpty(cs.YouTubeLinkURL));
            FacebookLink.gameObject.SetActive(!String.IsNullOrEmpty(cs.FacebookLinkURL));
            InstagramLink.gameObject.SetActive(!String.IsNullOrEmpty(cs.InstagramLinkURL));
            TwitchLink.gameObject.SetActive(!String.IsNullOrEmpty(cs.TwitchLinkURL));
        }).AddTo(this);
        // Clicks read DisplayedCoStar at click time, so they always open the link of whichever
        // co-star is on screen.
        YouTubeLink.OnClickAsObservable().Subscribe(_ => { XPromoPlugin.openURL(DisplayedCoStar.Value.YouTubeLinkURL); }).AddTo(this);
        FacebookLink.OnClickAsObservable().Subscribe(_ => { XPromoPlugin.openURL(DisplayedCoStar.Value.FacebookLinkURL); }).AddTo(this);
        InstagramLink.OnClickAsObservable().Subscribe(_ => { XPromoPlugin.openURL(DisplayedCoStar.Value.InstagramLinkURL); }).AddTo(this);
        TwitchLink.OnClickAsObservable().Subscribe(_ => { XPromoPlugin.openURL(DisplayedCoStar.Value.TwitchLinkURL); }).AddTo(this);

        // With an active co-star, show the one the player chose. FirstOrDefault yields null for an
        // unknown id, IndexOf(null) returns -1, and the display is then left unchanged.
        if (coStarRunner.CoStarActive.Value){
            var coStar = coStarRunner.CoStars.Where(cs => cs.Id == player.CurrentCoStar.Value).FirstOrDefault();
            var idx = coStarRunner.CoStars.IndexOf(coStar);

            if (idx >= 0)
            {
                SetDisplayedCoStarByIndex(idx);
            }

        } else {
            RandomizeSelectedCoStar();
        }

        // Next passes false and Previous passes true to SwitchInfluencer, which selects the wrap
        // direction.
        NextInfluencer.OnClickAsObservable().Subscribe(_ =>
                {
                    SwitchInfluencer(false);
                }).AddTo(this);

        PreviousInfluencer.OnClickAsObservable().Subscribe(_ =>
                {
                    SwitchInfluencer(true);
                }).AddTo(this);

        coStarRunner.CoStarActive.SubscribeToActive(CoStarActive).AddTo(this);

        coStarRunner.CoStarActive
            .Select(a => !a)
            .SubscribeToActive(CoStarInActive)
            .AddTo(this);

        // Turns the multiplier into a percentage bonus, e.g. 1.25 gives (0.25 × 100) = 25 and the
        // label "+25%".
        LikeBoost.text = "+" + Math.Round((settings.CoStarActiveMultiplier - 1)*100).ToString() + "%";

        ChooseCoStar.OnClickAsObservable().Subscribe(_ =>
        {
            // SetCoStar only takes effect when no co-star timer is running; the menu closes either
            // way.
            coStarRunner.SetCoStar(DisplayedCoStar.Value.Id);
            uiState.MenuOpen.Value = Menu.None;
        }).AddTo(this);

        // DistinctUntilChanged keeps the label from being rewritten when a tick yields the same
        // formatted string.
        player.CoStarTimer
            .Select(HudManager.formatSeconds)
            .DistinctUntilChanged()
            .SubscribeToText(CoStarTimerText)
            .AddTo(this);
    }

    /// <summary>
    /// Unity calls OnEnable before Start on the first activation, so a co-star chosen here is
    /// already held by DisplayedCoStar when Start subscribes. With an empty list the menu closes at
    /// once, which keeps the index math below from running on zero entries.
    /// </summary>
    void OnEnable()
    {
        if (coStarRunner.CoStars.Count == 0){
            uiState.MenuOpen.Value = Menu.None;
        } else {
            if (!coStarRunner.CoStarActive.Value)
            {
                RandomizeSelectedCoStar();
            }
        }
    }

    /// <summary>
    /// The index comes from GameService.RandomNumber bounded by 0 and the list count.
    /// </summary>
    private void RandomizeSelectedCoStar(){
		SetDisplayedCoStarByIndex(GameService.RandomNumber(0, coStarRunner.CoStars.Count));
    }

    /// <summary>
    /// Used for the initial pick, so the avatar plays its intro animation.
    /// </summary>
    private void SetDisplayedCoStarByIndex(int index){
        displayedCoStarIndex = index;
        DisplayedCoStar.Value = coStarRunner.CoStars[displayedCoStarIndex];
        SetupCoStarAvatar(coStarRunner.CoStars[displayedCoStarIndex], true);
    }

    /// <summary>
    /// Adding Count before % keeps the result non-negative, because C# % takes the sign of the
    /// dividend: with 5 co-stars, previous from 0 gives (0 - 1 + 5) % 5 = 4, and next from 4 gives
    /// 5 % 5 = 0.
    /// </summary>
    private void SwitchInfluencer(bool previous){
        avatarAssetManager.ReleaseAvatar(coStarAvatarController);
        displayedCoStarIndex = previous ? (displayedCoStarIndex - 1 + coStarRunner.CoStars.Count) % coStarRunner.CoStars.Count : (displayedCoStarIndex + 1) % coStarRunner.CoStars.Count;
        DisplayedCoStar.Value = coStarRunner.CoStars[displayedCoStarIndex];
        SetupCoStarAvatar(DisplayedCoStar.Value, false);
    }

    /// <summary>
    /// Replaces the shown avatar with the NPC registered under the co-star's id. animateIn picks
    /// the intro clip; both cases then loop "NPC_Idle5".
    /// </summary>
    private void SetupCoStarAvatar(CoStar coStar, bool animateIn)
    {
        if (coStarAvatarController != null){
            avatarAssetManager.ReleaseAvatar(coStarAvatarController);
        }
        var npc = avatarAssetManager.Npcs[coStar.Id];
        var avatar = NpcParser.NpcToAvatar(npc);

        var idleAnimInName = animateIn ? "Tutorial_Avatar00" : "NPC_Idle5";

        coStarAvatarController = avatarAssetManager.GetNpcAvatar(avatar: avatar, ui: true, sortingLayerName: "ScreenOverlay", sortingOrder: 1, parent: CoStarParent, introAnimation: idleAnimInName, loopAnimation: "NPC_Idle5");
    }
}
