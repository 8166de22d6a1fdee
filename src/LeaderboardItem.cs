/*
 * Drives one row of a leaderboard list. A caller fills the row with SetTexts, SetAppearanceByType,
 * SetTier, SetItemAvatar and optionally SetProfileImage, and can recycle it with Reset. Reset
 * shows the loading overlay and disables the avatar button; SetItemAvatar later hides the overlay
 * and enables the button unless the row is the player's own. The button reads the stored player id
 * at click time, so the popup opens for whichever entry SetTexts last applied.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardItem : MonoBehaviour
{
    public string LeaderboardPlayerId => leaderboardPlayerId;
    public int Position => position;

    [SerializeField] private GameObject LoadingOverlay = default;

    [Space]
    [SerializeField] private Text Rank = default;
    [SerializeField] private RectTransform TierParent = default;
    [SerializeField] private RectTransform AvatarParent = default;
    [SerializeField] private Text PlayerName = default;
    [SerializeField] public Text FollowerAmount = default;
    [SerializeField] private Image ProfileImage = default;
    [SerializeField] private Button ShowAvatarButton = default;
    [SerializeField] private Image BgColorImage = default;
    [SerializeField] private Image RankBgImage = default;

    [Header("1st")]
    [SerializeField] private Color Color1st = default;
    [SerializeField] private Sprite Bg1st = default;

    [Header("2nd")]
    [SerializeField] private Color Color2nd = default;
    [SerializeField] private Sprite Bg2nd = default;

    [Header("3rd")]
    [SerializeField] private Color Color3rd = default;
    [SerializeField] private Sprite Bg3rd = default;

    [Header("You")]
    [SerializeField] private Color ColorYou = default;
    [SerializeField] private Sprite BgYou = default;

    [Header("Default")]
    [SerializeField] private Color ColorDefault = default;
    [SerializeField] private Sprite BgDefault = default;

    private string leaderboardPlayerId;
    private int position;

    private GameObject tierObject;
    private GameObject avatarObject;
    /// <summary>
    /// Per-row material copy made by SetProfileImage, kept so that copy can be destroyed when a
    /// newer texture replaces it.
    /// </summary>
    private Material profileMaterial;

    /// <summary>
    /// Captured in Awake, before SetProfileImage can overwrite the image, so ResetProfileImage can
    /// restore the original look.
    /// </summary>
    private Sprite placeholderFBImageSprite;
    private Color placeholderFBImageColor;

    private UIState uIState;
    private LeaderboardAvatarPopupManager leaderboardAvatarPopupManager;

    private void Awake()
    {
        placeholderFBImageColor = ProfileImage.color;
        placeholderFBImageSprite = ProfileImage.sprite;
    }

    public void BindShowAvatarButton(UIState us, LeaderboardAvatarPopupManager lbapm)
    {
        uIState = us;
        leaderboardAvatarPopupManager = lbapm;

        // AddTo(this) ties the subscription to this component's GameObject, so it is disposed when
        // the row is destroyed.
        ShowAvatarButton.OnClickAsObservable().Subscribe(_ => {
            leaderboardAvatarPopupManager.SetupForAvatar(leaderboardPlayerId);
            uIState.OpenMenu(Menu.LeaderboardAvatar);
        }).AddTo(this);
    }

    public void BindToPlayerName(ReactiveProperty<string> nameProperty)
    {
        // Later changes to the property overwrite the name that SetTexts wrote into the same Text.
        nameProperty.SubscribeToText(PlayerName).AddTo(this);
    }

    public void Reset()
    {
        DestroyAvatarElements();
        ResetProfileImage();

        // The overlay stays visible and the button disabled until SetItemAvatar is called with the
        // new avatar.
        LoadingOverlay.SetActive(true);
        ShowAvatarButton.interactable = false;
    }

    public void SetAppearanceByType(LeaderboardItemType leaderboardItemType)
    {
        // Any value outside these five cases leaves the previous color and sprite in place.
        switch (leaderboardItemType)
        {
            case LeaderboardItemType.FIRST:
                BgColorImage.color = Color1st;
                RankBgImage.sprite = Bg1st;
                break;
            case LeaderboardItemType.SECOND:
                BgColorImage.color = Color2nd;
                RankBgImage.sprite = Bg2nd;
                break;
            case LeaderboardItemType.THIRD:
                BgColorImage.color = Color3rd;
                RankBgImage.sprite = Bg3rd;
                break;
            case LeaderboardItemType.YOU:
                BgColorImage.color = ColorYou;
                RankBgImage.sprite = BgYou;
                break;
            case LeaderboardItemType.DEFAULT:
                BgColorImage.color = ColorDefault;
                RankBgImage.sprite = BgDefault;
                break;
        }
    }

    public void SetTexts(LeaderboardEntry le)
    {
        leaderboardPlayerId = le.PlayerId;
        position = le.Position;

        // Position is zero-based, so an entry at position 0 shows as "1.".
        Rank.text = (le.Position + 1) + ".";
        PlayerName.text = le.DisplayName;
        FollowerAmount.text = le.StatValue.ToString();
    }

    public void HideLoadingOverlay()
    {
        LoadingOverlay.SetActive(false);
    }

    public void SetTier(GameObject tier)
    {
        if (tierObject != null)
        {
            tierObject.DestroyAndNotify();
        }

        tierObject = tier;
        // Passing false keeps the tier's local layout values, so it is placed relative to
        // TierParent instead of keeping its old world position.
        tierObject.transform.SetParent(TierParent, false);
    }

    public void SetItemAvatar(LeaderboardAvatarController lac, bool playerSelf)
    {
        // We only want to have one at a time
        // This is useful when we update existing list items
        DestroyAvatarElements();

        avatarObject = lac.gameObject;
        avatarObject.transform.SetParent(AvatarParent, false);

        HideLoadingOverlay();

        // The player's own row never enables the button here, so it stays in whatever state Reset
        // or the prefab left it.
        if (!playerSelf)
        {
            ShowAvatarButton.interactable = true;
        }
    }

    public void ResetProfileImage()
    {
        ProfileImage.sprite = placeholderFBImageSprite;
        ProfileImage.color = placeholderFBImageColor;
    }

    public void SetProfileImage(Texture tex)
    {
        // Drops the placeholder sprite and its tint so the texture is shown untinted.
        ProfileImage.sprite = null;
        ProfileImage.color = Color.white;
        // Copies the current material so that the texture change affects only this row and not
        // every Image that shares the material. The previous copy is destroyed only after the new
        // one has been built from it.
        Material m = new Material(ProfileImage.material);
        m.SetTexture("_MainTex", tex);
        if (profileMaterial != null)
        {
            Destroy(profileMaterial);
        }
        ProfileImage.material = profileMaterial = m;
    }

    public void Destroy()
    {
        // Tears down both child objects this row took over through SetTier and SetItemAvatar.
        if (tierObject != null)
        {
            tierObject.DestroyAndNotify();
        }

        DestroyAvatarElements();
    }

    private void DestroyAvatarElements()
    {
        if (avatarObject != null)
        {
            avatarObject.DestroyAndNotify();
        }
    }
}
