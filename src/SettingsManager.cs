/*
 * Runs the settings screen. Start fills in the version and player ID, shows the Play Games button
 * and hides the Game Center one. It binds Facebook login state so that exactly one of the login
 * and logout objects is visible. The sound, music and power-save toggles are inverted, so a toggle
 * that is on means the setting is off. They are read once at start, and each Toggle method writes
 * the inverted toggle state back to the player.
 */
using Zenject;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class SettingsManager : MonoBehaviour {
    [Inject] AchievementService achis;
    [Inject] PlayerData player;
    [Inject] FacebookService facebook;
    [Inject] LocalizationService loc;

    [SerializeField] GameObject GameCenterButton;

    [SerializeField] GameObject PlayGamesButton;

    [SerializeField] GameObject FacebookLogin;
    [SerializeField] GameObject FacebookLogout;

    [SerializeField] Text PlayerIdText;
    [SerializeField] Text VersionText;
    [SerializeField] Toggle SoundToggle;
    [SerializeField] Toggle MusicToggle;
    [SerializeField] Toggle PowerSaveOn;

    void Start () {
        VersionText.text = loc.Text ("SettingsPopup.content.versionNumber", Application.version);
        PlayGamesButton.SetActive (true);
        GameCenterButton.SetActive (false);
        PlayerIdText.text = player.playerId;

        facebook.IsLoggedToFacebook
            .SubscribeToActive (FacebookLogout)
            .AddTo (this);

        // Negating the login state keeps the login object visible only while logged out.
        facebook.IsLoggedToFacebook
            .Select (isLogged => !isLogged)
            .SubscribeToActive (FacebookLogin)
            .AddTo (this);

        // Take(1) sets only the starting state, so later changes to the setting from elsewhere do
        // not move this toggle.
        player.SoundsOn
            .Take (1)
            .Subscribe (soundsOn => SoundToggle.isOn = !soundsOn)
            .AddTo (this);

        player.MusicOn
            .Take (1)
            .Subscribe (musicOn => MusicToggle.isOn = !musicOn)
            .AddTo (this);

        player.PowerSaveOn
            .Take (1)
            .Subscribe (ps => PowerSaveOn.isOn = !ps)
            .AddTo (this);

    }

    public void ShowAchievementUI () {
        Debuggable.debug (this, "Show achievement UI");
        achis.ShowAchievementsUI ();
    }

    public void ToggleSounds () {
        // A checked toggle turns sounds off: isOn true stores SoundsOn false.
        player.SoundsOn.Value = !SoundToggle.isOn;
        
    }
    public void ToggleMusic () {
        player.MusicOn.Value = !MusicToggle.isOn;
        
    }

    public void TogglePowerSaveUI () {
        player.PowerSaveOn.Value = !PowerSaveOn.isOn;
    }
}
