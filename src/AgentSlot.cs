/// <summary>
/// Serializable records: an agent with its slot, and a slot's default agent id.
/// </summary>
[System.Serializable]
public class Agent {

	public string id;
	public int slot;

	public Agent(string id, int slot) {
		this.id = id;
		this.slot = slot;
	}
}

[System.Serializable]
public class AgentSlot {
	public int slot;
	public string defaultAgentId;
}
