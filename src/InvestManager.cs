/*
 * Specializes the planting panel for investing by pointing its shared reactive fields at the
 * economy runner's invest price, earnings and milestones, the slot's investment level and the
 * player's lifetime investments.
 */
using Big;
using UniRx;

public class InvestManager : PlantingManager
{
    protected override void bindPriceAndLevel()
    {
        plantingAudioEventName = "AgentLevelUp";
        Price = economyRunner.CurrentInvestPrice;
        EarningsPerSecond = economyRunner.EarningsPerSecond;
        EarningsPerSecondIncreaseFromNextInvest = economyRunner.EarningsPerSecondIncreaseFromNextInvest;
        Level = myState.InvestmentLevel;
        Milestones = economyRunner.Milestones;
        AcquiredMilestones = economyRunner.AcquiredMilestones;
        LifeTimeInvested = player.LifeTimeInvested;
    }
}
