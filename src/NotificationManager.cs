/*
 * Shows the notification permission popup at set counts of lifetime cats and unlocked agents. It
 * hides the current menu while the popup is up and restores that menu when the player requests
 * permission or closes the popup.
 */
using UniRx;
using UnityEngine;
using Zenject;

public class NotificationManager : MonoBehaviour {
	
	[Inject]
	private NotificationService notifService;
	 
	[Inject]
	private PlayerData player;

    [Inject]
	private GameSettings settings;

    [Inject] private UIState uiState;
    
    [SerializeField]
	private GameObject NotifyCatButton;

    [SerializeField]
	private GameObject NotificationMenu;

    private Menu m_menuToRestore;

    private void Start()
    {
        if (!player.NotificationDecision.Value)
        {
            player.NotificationDecision.Value = true;
        }

        // Skip(1) ignores the value current at subscription. With a
        // DelayInAdsForNotificationPermission of 3, the cat counts 1, 4 and 7 pass.
        player.LifetimeCats.Skip(1)
            .Where(cats => !player.NotificationDecision.Value)
            .Where(cats => cats >= 1) 
            .Where(cats => (cats - 1) % settings.DelayInAdsForNotificationPermission == 0)
            .Subscribe(_ =>
            {
                showNotificationPopup();
            })
            .AddTo(this);

        // With FirstUnlockNumberForReview 5 and DelayInUnlocksForReview 3, the counts 7, 12 and 17
        // pass.
        player.LifetimeAgentsUnlocked.Skip(1)
            .Where(lta => !player.NotificationDecision.Value)
            .Where(lta => lta >= settings.FirstUnlockNumberForReview+2) 
            .Where(lta => (lta - settings.FirstUnlockNumberForReview - 2) % (settings.DelayInUnlocksForReview + 2) == 0)
            .Subscribe(_ =>
            {
                showNotificationPopup();
            })
            .AddTo(this);
    }

	/// <summary>
	/// Unlike CloseNotificationPopup, this method does not deactivate NotificationMenu itself.
	/// </summary>
	public void RequestPermissionForNotifications(){
        notifService.RequestPermissionForNotifications();
        RestoreMenu();
    }
    
    public void CloseNotificationPopup() {
        NotificationMenu.SetActive(false);
        RestoreMenu();
    }
    
    private void RestoreMenu() {
        if (m_menuToRestore != Menu.None)
        {
            uiState.MenuOpen.Value = m_menuToRestore;
        }

        // Resetting to None after restoring stops a later close from reopening an old menu.
        m_menuToRestore = Menu.None;
    }

    /// <summary>
    /// Nothing is shown during a story sequence. Otherwise any open menu is stored and replaced by
    /// None before the popup appears.
    /// </summary>
    private void showNotificationPopup() {
        if (uiState.MenuOpen.Value != Menu.StorySequence) {
            if (uiState.MenuOpen.Value != Menu.None)
            {
                m_menuToRestore = uiState.MenuOpen.Value;

                uiState.MenuOpen.Value = Menu.None;
            }

            NotificationMenu.SetActive(true);
        }
    }
}
