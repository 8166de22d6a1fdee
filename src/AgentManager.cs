/*
 * Hands this manager's economy slot on to the slot managers of the invest and unlock containers
 * when its subscriptions are bound.
 */
using UnityEngine;
using Zenject;

public class AgentManager : SlotSpecificManager {
	public Transform InvestContainer;
	public Transform UnlockContainer;

	protected override void bindSubscriptions () {
		InvestContainer.GetComponent<SlotSpecificManager> ().Init (economy.slot);
		UnlockContainer.GetComponent<SlotSpecificManager> ().Init (economy.slot);
	}
}
