/*
 * When Escape is released, no menu or parent menu is open and no blocking object is active, opens
 * the quit popup. Quit hands leaving the app to the main saver.
 */
using UnityEngine;
using Zenject;

public class AndroidQuitButton : MonoBehaviour {
	[Inject] UIState uiState;
	[Inject] MainSaver saver;

	[SerializeField] GameObject[] blockingGameObjects;

	void Update(){
		if (!inputBlocked () && Input.GetKeyUp (KeyCode.Escape) && uiState.MenuOpen.Value == Menu.None && uiState.ParentMenuOpen.Value == Menu.None)
			uiState.MenuOpen.Value = Menu.AndroidQuitPopup;
	}

	public void Quit(){
		saver.QuitApplicationFromAndroidQuitMenu ();
	}

	bool inputBlocked(){
		for (int i = 0; i < blockingGameObjects.Length; i++)
			if (blockingGameObjects [i].activeInHierarchy)
				return true;
		return false;
	}
}
