/*
 * Rebuilds slot and agent state lists from saved JSON arrays, resolving saved agent ids against
 * the Economies catalogue after legacy names are rewritten. Entries whose agent can't be resolved
 * are dropped. Every configured slot and agent missing from the save gets a fresh default state,
 * so each one appears in the result.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;
using Zenject;

public class StateLoader
{
	[Inject]
	private Economies economies;

	public List<SlotState> LoadSlotStates(JSONObject json) {
		// Kept as a lazy query, so each enumeration below parses the JSON again and builds new
		// SlotState objects.
		var actives = json.list
			.Select(js => parseSlotState(js))
			.Where(ss => ss.Agent.Value != null)
			.Where(ss => ss.Slot <= economies.AgentSlots.Count);	// throw away ones that exceed slot count

		var inactives = economies.AgentSlots
			.Where(b => actives.FirstOrDefault(a => a.Slot == b.slot) == null)	// Only slots that are not in slotStates
			.Select(b => new SlotState {
				Slot = b.slot,
				Agent = new ReactiveProperty<Agent>(agent(b.defaultAgentId))
		}).ToList();

		return actives.Concat(inactives).ToList();
    }

    public List<AgentState> LoadAgentStates(JSONObject json) {
		var actives = json.list
			.Select(agentState => parseAgentState(agentState))
			.Where(aState => aState.Agent != null)
			.GroupBy(a => a.Agent.id)
			.Select(Enumerable.First)
			.ToList();

		var inactives = economies.Agents
		    .Where(a => actives.FirstOrDefault(ac => ac.Agent.id == a.id) == null)
			.Select(a => new AgentState(a))
			.ToList();

		return actives.Concat(inactives).ToList();
	}

	public SlotState parseSlotState(JSONObject json, SlotState state = null) {
		// Passing an existing state fills it in place instead of allocating a new one.
		state = state == null ? new SlotState() : state;
		state.Slot = json.asInt("Slot", json.toError<int>());
		state.Agent.Value = json.asCustom("Agent", (JSONObject f) => 
			agent(f.str), json.toError<Agent>());
		state.InvestmentLevel.Value = json.asLong("InvestmentLevel", () => 0L);
		state.UnlockedTimes.Value = json.asLong("UnlockedTimes", () => 0L);

		return state;
	}

	public AgentState parseAgentState(JSONObject json) {
		// The agent is saved as an id string; f.str is resolved through agent(), which yields null
		// for an unknown id.
		var a = json.asCustom<Agent>("Agent", (JSONObject f) => agent(f.str), json.toError<Agent>());
		var d = json.asBool("Discovered", json.toError<bool>());
		var u = json.asLong("UsedTimes", json.toError<long>());

		return new AgentState(a, d, u);
	}

	public Agent agent(string id) {
		id = LegacyAgentIDConversion(id);

		return economies.Agents.Find(s => s.id == id);
	}

	/// <summary>
	/// Maps older agent names to current ones through five numbered groups, and passes null and
	/// unknown ids through unchanged. For example, Jeff maps to 1, which becomes Emily.
	/// </summary>
	public static string LegacyAgentIDConversion(string id) {
		if(id != null) {
			var mapping = new Dictionary<string, int>() {
				{"Stylist", 0},
				{"Mom", 0},
				{"PersonalTrainer", 1},
				{"FinancialAdvisor", 1},
				{"Jeff", 1},
				{"HairStylist", 2},
				{"Sidekick", 2},
				{"Agent", 3},
				{"Torben", 3},
				{"DietInstructor", 4}
			};

			int slot;
			if(mapping.TryGetValue(id, out slot)) {
				switch(slot) {
				case 0: id = "Luna";
					break;
				case 1: id = "Emily";
					break;
				case 2: id = "Jordan";
					break;
				case 3: id = "Cole";
					break;
				case 4: id = "Anna";
					break;
				}
			}
		}
		return id;
	}
}
