/*
 * Runs the settings popup. During injection, Init fills in the labels and shows only the Google
 * achievements button. It keeps the inverted sound and music toggles in step with the player's
 * settings and switches the Facebook logout and cloud sync buttons with login state. It also opens
 * the cloud sync popup when an account conflict is raised. The public methods are button handlers
 * that write to the player settings or call the services.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine.UI;
using Zenject;

public class SettingsPopupManager : UnityEngine.MonoBehaviour
{
	[Inject]
	AchievementService achis;
    [Inject]
    GameService game;
    [Inject]
    FacebookService facebook;
    [Inject]
    IAPService iaps;
    [Inject]
    LocalizationService loc;
    [Inject]
    AccountLinkService accountLink;
    [Inject]
    UIState uiState;

    public Toggle SoundToggle;
    public Toggle MusicToggle;
    public Text AchievementButtonText;
    public Text PlayerIdText;
    public Text VersionText;
    public UnityEngine.GameObject iOSAchiButton;
    public UnityEngine.GameObject RestorePurchasesButton;
    public UnityEngine.GameObject GoogleAchiButton;
    public UnityEngine.GameObject FacebookLogOutButton;
    public UnityEngine.GameObject CloudSyncButton;
    public UnityEngine.GameObject CloudSyncButtonOffline;
    public UnityEngine.GameObject TutorialCloudSyncButton;
    public UnityEngine.GameObject TutorialCloudSyncButtonOffline;

    [Inject]
    void Init()
    {
        this.PlayerIdText.text = "id: " + game.Player.playerId;
        this.VersionText.text = loc.Text("SettingsPopup.content.versionNumber", UnityEngine.Application.version);
        iOSAchiButton.SetActive(false);
        GoogleAchiButton.SetActive(true);
        RestorePurchasesButton.SetActive(false);

        // on global value changed
        game.Player.SoundsOn.Where(isOn => isOn == this.SoundToggle.isOn)
        .Subscribe(isOn => SoundToggle.isOn = !isOn)
        .AddTo(this);
        game.Player.MusicOn.Where(isOn => isOn == this.MusicToggle.isOn)
            .Subscribe(isOn => MusicToggle.isOn = !isOn)
            .AddTo(this);
		
        //on facebook login/logout
        facebook.IsLoggedToFacebook
            .Subscribe(logged => 
            {
                FacebookLogOutButton.SetActive(logged);
                // The online cloud sync button is shown only while logged in to Facebook, and the
                // offline one otherwise.
                ToggleCloudSyncButtons(logged);
            })
            .AddTo(this);

        // A cloud sync that finds the Facebook user linked to another player offers both saves.
        accountLink.SocialAccountConflict
            .Subscribe(_ => uiState.OpenMenu(Menu.CloudSyncPopup))
            .AddTo(this);
    }

    public void ToggleCloudSyncButtons(bool loggedToFacebook)
    {
        if (loggedToFacebook)
        {
            CloudSyncButton.SetActive(true);
            CloudSyncButtonOffline.SetActive(false);
        }
        else
        {
            CloudSyncButton.SetActive(false);
            CloudSyncButtonOffline.SetActive(true);
        }
    }

	public void ShowAchievementUI()
	{
		achis.ShowAchievementsUI();
	}

    public void ToggleSounds()
    {
        // The same inversion as the subscription above: a checked toggle stores sounds off.
        game.Player.SoundsOn.Value = !SoundToggle.isOn;
    }
    public void ToggleMusic()
    {
        game.Player.MusicOn.Value = !MusicToggle.isOn;
    }
    public void FacebookLogOut()
    {
        facebook.Logout();
    }
    public void RestorePurchases()
    {
        this.iaps.RestorePurchases();
    }
    public void CloudSync()
    {
        // Raises the player's CloudSyncConflict flag instead of syncing here.
        game.Player.CloudSyncConflict.Value = true;
    }
}
