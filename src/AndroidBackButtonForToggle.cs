/*
 * When Escape is released while the toggle is on and no listed overlay is active in the hierarchy,
 * this closes menus through the shared UI state. A parent-menu toggle closes its parent menu only
 * when no menu is open; any other toggle closes the menus.
 */
using UnityEngine;
using Zenject;
using UnityEngine.UI;

public class AndroidBackButtonForToggle : MonoBehaviour {
	[Inject] UIState uiState;

	public Toggle toggle;
	public bool parentMenu;
	public GameObject[] inputBlockedOverlays;

	void Update(){
		if (!inputBlocked() && Input.GetKeyUp (KeyCode.Escape) && toggle.isOn)
			if (parentMenu) {
				if (uiState.MenuOpen.Value == Menu.None)
					uiState.CloseParentMenu ("android_back_button");
			} else {
				uiState.CloseMenus ("android_back_button");
			}
	}

	bool inputBlocked(){
		for (int i = 0; i < inputBlockedOverlays.Length; i++)
			if (inputBlockedOverlays [i].activeInHierarchy)
				return true;
		return false;
	}
}
