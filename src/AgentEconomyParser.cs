/*
 * Reads three tab-separated resources into lists of slot economies, slot-to-default-agent mappings
 * and agents. Each parser skips the first row as a header and maps columns by position, falling
 * back to line.toError when a cell is missing or unreadable.
 */
using System.Linq;
using System.Collections.Generic;

public class AgentEconomyParser {
	public static List<AgentEconomy> parseEconomies() {
		var lines = TSVParser.parser.parseResource("agent_economies").Skip(1);

		return lines.Select(line => {
			var eco = new AgentEconomy();
			// Columns 0 to 5 map in order to slot, unlock cost, initial invest cost, cost
			// multiplier, initial profit and initial time.
			eco.slot = line.asInt(0, line.toError<int>());
			eco.unlockCost = line.asBigDouble(1, line.toError<Big.BigDouble>());
			eco.investInitialCost = line.asBigDouble(2, line.toError<Big.BigDouble>());
			eco.investCostMultiplier = line.asFloat(3, line.toError<float>());
			eco.initialProfit = line.asBigDouble(4, line.toError<Big.BigDouble>());
			eco.initialTime = line.asLong(5, line.toError<long>());
			return eco;
		}).ToList();
	}

	public static List<AgentSlot> parseAgentSlots() {
		var lines = TSVParser.parser.parseResource("agent_mapping").Skip(1);

		return lines.Select(line => {
			var agentSlot = new AgentSlot();
			agentSlot.slot = line.asInt(0, line.toError<int>());
			agentSlot.defaultAgentId = line.asString(1, line.toError<string>());
			return agentSlot;
		}).ToList();	
	}

	public static List<Agent> parseAgents() {
		var lines = TSVParser.parser.parseResource("agent_list");

		// Column 0 is the agent id and column 1 its slot.
		return lines.Skip(1).Select(line => new Agent(
			line.asString(0, line.toError<string>()),
			line.asInt(1, line.toError<int>())
		)).ToList();
	}
}
