/*
 * Holds one agent slot's unlock, investment, profit and timing values.
 */
using Big;

public class AgentEconomy
{
	public int slot;
	public BigDouble unlockCost;
	public BigDouble investInitialCost;
	public float investCostMultiplier;
	public BigDouble initialProfit;
	public long initialTime;
}
