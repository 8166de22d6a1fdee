/*
 * Reactive state for agents and slots, each writing itself to JSON under the keys StateLoader
 * reads back. SlotState derives Active from InvestmentLevel and leaves out null or zero fields
 * when saving.
 */
using System.Linq;
using Big;
using UniRx;
using UnityEngine;

[System.Serializable]
public class AgentState
{
	public Agent Agent;
	public BoolReactiveProperty Discovered;
	public LongReactiveProperty UsedTimes;

	/// <summary>
	/// By default the agent is neither discovered nor used.
	/// </summary>
	public AgentState(Agent a, bool d = false, long u = 0L) {
		Agent = a;
		Discovered = new BoolReactiveProperty(d);
		UsedTimes = new LongReactiveProperty(u);
	}

	public JSONObject toJSON() {
		var json = new JSONObject();
		json.AddField("Agent", Agent.id);
		json.AddField("Discovered", Discovered.Value);
		json.AddField("UsedTimes", UsedTimes.Value);

		return json;
	}
}

[System.Serializable]
public class SlotState
{
	public int Slot;
	/// <summary>
	/// Observable.Never emits nothing, so Agent.Value stays null until it is assigned.
	/// </summary>
	public ReactiveProperty<Agent> Agent = Observable.Never<Agent>().ToReactiveProperty();
	public LongReactiveProperty InvestmentLevel = new LongReactiveProperty(0);
	public ReadOnlyReactiveProperty<bool> Active;
	public LongReactiveProperty UnlockedTimes = new LongReactiveProperty(0);

	public SlotState() {
		// Active turns true once InvestmentLevel exceeds zero, so a change from 0 to 1 switches it
		// on, and repeated values are suppressed.
		Active = InvestmentLevel
			.Select(l => l > 0)
			.DistinctUntilChanged()
			.ToReadOnlyReactiveProperty();
	}

	public JSONObject toJSON() {
		var json = new JSONObject();
		json.AddField("Slot", Slot);
		if(Agent.Value != null)
			json.AddField("Agent", Agent.Value.id);
		if(InvestmentLevel.Value > 0)
			json.AddField("InvestmentLevel", InvestmentLevel.Value);
		if(UnlockedTimes.Value > 0)
			json.AddField("UnlockedTimes", UnlockedTimes.Value);

		return json;
	}
}
