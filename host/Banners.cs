// The host's view of what the game puts on screen besides the scene: the menu and the tab that open, the
// in-game banners (UIState notifications) and the failed-ad popups, printed as they come.
using UniRx;
using UnityEngine;
using Zenject;

public class Banners : MonoBehaviour
{
    [Inject] UIState uiState;

    void Start()
    {
        // The menu on screen once a change has settled (a change may open another menu at once).
        uiState.MenuOpen.Select(_ => uiState.MenuOpen.Value).DistinctUntilChanged().Subscribe(m => System.Console.WriteLine("[Menu] " + m)).AddTo(this);
        // The tab (parent menu) on screen, as it changes.
        uiState.ParentMenuOpen.DistinctUntilChanged().Skip(1).Subscribe(m => System.Console.WriteLine("[Tab] " + m)).AddTo(this);
        uiState.Notifications.Subscribe(n => System.Console.WriteLine("[Banner] " + n.NotificationText)).AddTo(this);
        uiState.FailedAds.Subscribe(r => System.Console.WriteLine("[Ad popup] " + r)).AddTo(this);
    }
}
