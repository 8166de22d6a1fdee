/*
 * Shows the icon's GameObject only while the player's mega-reward step has reached the step given
 * to Init.
 */
using UniRx;

public class MegaRewardStepIcon : UnityEngine.MonoBehaviour
{
	private int step;
	private PlayerData player;

	public void Init(int s, PlayerData pd) {
		step = s;
		player = pd;

		player.PlayerGoalsMegaRewardStep.Select(currentStep => currentStep >= step)
		.SubscribeToActive(gameObject)
		.AddTo(this);
	}
}
