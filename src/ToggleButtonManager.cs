/*
 * Sets the animator's TogglePress flag on enable if the toggle is on, and flips it on each
 * main-button click.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleButtonManager : MonoBehaviour {

	public Toggle Toggle;
	public Animator CurrAnimator;

	void OnEnable ()
	{
		if (Toggle.isOn) {
			CurrAnimator.SetBool ("TogglePress", true);
		}
	}

	public void MainButtonClicked() {
		CurrAnimator.SetBool ("TogglePress", !CurrAnimator.GetBool ("TogglePress"));
	}
}
