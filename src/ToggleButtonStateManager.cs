/*
 * Shows exactly one of two state objects, the pressed one when the target toggle is on and the
 * normal one otherwise, syncing at Start and on each call to OnTargetToggleIsOnChanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleButtonStateManager : MonoBehaviour {

	public Toggle targetToggle;
	public GameObject buttonPressedState;
	public GameObject buttonNormalState;

	protected void Start()
	{
		OnTargetToggleIsOnChanged();
	}

	public void OnTargetToggleIsOnChanged () 
	{
		if (targetToggle.isOn)
		{
			buttonPressedState.SetActive(true);
			buttonNormalState.SetActive(false);
		}
		else
		{
			buttonPressedState.SetActive(false);
			buttonNormalState.SetActive(true);
		}
	}
}
