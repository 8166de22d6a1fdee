/*
 * A cross-promotion button that is visible only while the rotating promoted app matches its own
 * code. Pressing it opens that app if installed, or else its in-game promo menu, and then advances
 * the rotation. Install status is checked at start and on every pause or resume.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class XPromoButton : MonoBehaviour {
	[Inject] private XPromoService xPromoService;
    	[Inject] private UIState uiState;

    [Tooltip("Either 'FA', 'BA', 'CA' or 'SA'")]
    [SerializeField] private string m_xpromoApp;
    private bool m_isInstalled;
    private Menu xPromoMenu;

    [Inject]
    void Init() {
        this.xPromoMenu = GetMenuStateForXPromoApp(m_xpromoApp);
        this.xPromoService.ChangeApp.Select(app => app == this.m_xpromoApp)
        .SubscribeToActive(gameObject)
        .AddTo(this);
    }

    void Start() {
        // StartWith(false) runs one check at once, before any pause event arrives.
        this.EveryApplicationPause()
            .StartWith(false)
            .Subscribe((_) => {
                this.m_isInstalled = XPromoPlugin
                    .checkForExternalApp(m_xpromoApp);
            })
            .AddTo(this);
    }

	void show(bool show) {
		gameObject.SetActive(show);
	}

	public void OnButton() {
		if (m_isInstalled) {
			XPromoPlugin.openAppOnDevice(m_xpromoApp);
        } else if (this.xPromoMenu != Menu.None) {
            this.uiState.MenuOpen.Value = this.xPromoMenu;
        }

		this.xPromoService.SetNextXPromoApp();
	}

    private Menu GetMenuStateForXPromoApp(string xPromoApp) {
        switch (xPromoApp) {
            case "FA": return Menu.FarmAwayXPromo;
            case "BA": return Menu.BuildAwayXPromo;
            case "CA": return Menu.CraftAwayXPromo;
            default:   return Menu.None;
        }
    }

}
