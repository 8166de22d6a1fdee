/*
 * Builds one slot's economy as a reactive graph: Initialize finds the slot's state, agent, economy
 * data and milestones, then derives invest price, cycle length, round profit and earnings per
 * second, which update as investment level, coin upgrades, milestones and shared multipliers
 * change. AgentState must be set before bindUnlock runs, and bindUnlock before the
 * unlock-or-invest price is built, because each reads the previous step's values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Big;
using UnityEngine;
using UniRx;
using Zenject;
using static MilestonesExt;

public class SlotEconomyRunner : IInitializable {
	[Inject] private PlayerData player;
	[Inject] private PlayerUpgrades upgrades;
	[Inject] private Economies economies;
	[Inject] private CatAdRunner catRunner;
	[Inject] private ClothStarsService cloths;
	[Inject] private SkillRunner skillRunner;
	[Inject] private FriendViewerService friendViewerService;
	[Inject] private GameSettings settings;
	
	public ReactiveProperty<bool> UnlockEnabled = new ReactiveProperty<bool>();
	public SlotState myState;
	public AgentEconomy Economy;
	public ReadOnlyReactiveProperty<AgentState> AgentState;
	public CycledMilestone Milestones;
	public IObservable<IEnumerable<MilestoneLevel>> AcquiredMilestones;
	public ReactiveProperty<long> fullRoundLength;
	public ReactiveProperty<BigDouble> currentRoundProfit;
	public ReactiveProperty<BigDouble> CurrentInvestPrice;
	public IObservable<BigDouble> CurrentUnlockOrInvestPrice;
	public IObservable<float> MilestoneProfitMultiplier, MilestoneTimeMultiplier;
	private IObservable<float> CoStarMultiplier;
	private IObservable<float> ProductionTimeMultiplier;
	public IObservable<float> TimeMultiplier;
	public IObservable<BigDouble> ProfitMultiplier;
	public IObservable<float> CutTimeProfitMultiplier;
	public ReadOnlyReactiveProperty<BigDouble> EarningsPerSecond;
	public ReadOnlyReactiveProperty<BigDouble> EarningsPerSecondIncreaseFromNextInvest;
	public ReactiveProperty<BigDouble> UnlockPrice;
	public ReadOnlyReactiveProperty<MilestoneLevel> LatestMilestone;
	/// <summary>
	/// Shortest allowed production cycle, in seconds.
	/// </summary>
	public const float MinimumCycleLength = 0.05f;
	private float MinimumCycleTimeMultiplier;
	public int Slot;
	
	
	public SlotEconomyRunner(int slot) {
		Slot = slot;
	}
	
	public void Initialize() {
		// data binding

		myState = player.SlotStates.Find(s => s.Slot == Slot);
		AgentState = myState.Agent
			.Select(a => player.AgentStates.First(agentState => agentState.Agent == a))
			.ToReadOnlyReactiveProperty();
		// An undiscovered agent starts from investment level 0.
		if (!AgentState.Value.Discovered.Value)
			myState.InvestmentLevel.Value = 0;
		Economy = economies.AgentEconomies.Find(b => b.slot == Slot);
		Milestones = economies.Milestones[Slot];
		bindUnlock();
		CurrentInvestPrice = myState.InvestmentLevel
			.Select(l => investPrice(Economy, l))
			.Select(m => m.RoundSmall(200))
			.ToReactiveProperty();
		// DistinctUntilChanged stops every timer tick from re-emitting the same multiplier; it
		// emits only when the boost switches on or off.
		CoStarMultiplier = player.CoStarTimer
			.Select(t => t > Mathf.Epsilon ? settings.CoStarActiveMultiplier : 1f)
			.DistinctUntilChanged();
		// Filtering by count means downstream multipliers recompute only when a new milestone is
		// crossed, not on every level change.
		AcquiredMilestones = myState.InvestmentLevel
			.Select(lvl => Milestones.milestoneLevels().owned(lvl))
			.DistinctUntilChanged(ms => ms.Count());
		LatestMilestone = AcquiredMilestones
  			.Select(ms => ms.LastOr(() => MilestoneLevel.ZERO_LEVEL))
  			.ToReadOnlyReactiveProperty();
		MilestoneProfitMultiplier = acquiredMultiplier(AcquiredMilestones, BoosterType.profit);
		MilestoneTimeMultiplier = acquiredMultiplier(AcquiredMilestones, BoosterType.cutTime);
		ProfitMultiplier = player.CoinUpgrades
			.Select(lvl => AcquiredProfitMultiplier(Slot, economies.CoinUpgrades.upgradeItems().owned(lvl)));
		ProductionTimeMultiplier = player.CoinUpgrades
			.Select(lvl => AcquiredProductionTimeMultiplier(Slot, economies.CoinUpgrades.upgradeItems().owned(lvl)))
			.CombineLatest(MilestoneTimeMultiplier, (a, b) => a * b);
		// Example: initialTime 2 s gives 0.05 / 2 = 0.025. A combined multiplier of 0.01 is
		// clamped to 0.025 in TimeMultiplier, while CutTimeProfitMultiplier becomes max(1, 0.025 /
		// 0.01) = 2.5, so time cuts below the floor turn into extra profit.
		MinimumCycleTimeMultiplier = MinimumCycleLength / Economy.initialTime;
		TimeMultiplier = ProductionTimeMultiplier
			.Select(multiplier => Mathf.Max(multiplier, MinimumCycleTimeMultiplier));
		CutTimeProfitMultiplier = ProductionTimeMultiplier
			.Select(multiplier => Mathf.Max(1, MinimumCycleTimeMultiplier / multiplier));
		// Cycle length in ticks; multiplier 1 with initialTime 2 s gives 20,000,000 ticks.
		fullRoundLength = TimeMultiplier
			.Select(m => m * Economy.initialTime * TimeSpan.TicksPerSecond)
			.Select(f => (long)f)
			.ToReactiveProperty();
        // Profit per round is initialProfit × investment level × every multiplier, so level 0
        // yields 0; CombineLatest emits only after every source has produced a value.
        currentRoundProfit = myState.InvestmentLevel
			.CombineLatest(MilestoneProfitMultiplier, (a, b) => Economy.initialProfit * a * b)
			.CombineLatest(ProfitMultiplier, (a, b) => a * b)
			.CombineLatest(CutTimeProfitMultiplier, (a, b) => a * b)
			.CombineLatest(upgrades.CurrentFollowersMultiplier, (a, b) => a * b)
			.CombineLatest(cloths.TotalLikeboostMultiplier, (a, b) => a * b)
			.CombineLatest(skillRunner.SkillLPSMultiplier, (a, b) => a * b)
			.CombineLatest(CoStarMultiplier, (a, b) => a * b)
			.CombineLatest(friendViewerService.CurrentProfitBonus, (a, b) => a * b)
			.Select(m => m.RoundSmall(200))
			.ToReactiveProperty();
		
		// Repeats the profit chain for level + 1 to preview what the next investment would earn.
		var nextMilestones = myState.InvestmentLevel
			.Select(lvl => Milestones.milestoneLevels().owned(lvl + 1))
			.DistinctUntilChanged(ms => ms.Count());
		var nextRoundMilestoneMultiplier = acquiredMultiplier(nextMilestones, BoosterType.profit);
		var nextRoundProfit = myState.InvestmentLevel
			.Select(lvl => lvl + 1)
			.CombineLatest(nextRoundMilestoneMultiplier, (a, b) => Economy.initialProfit * a * b)
			.CombineLatest(ProfitMultiplier, (a, b) => a * b)
			.CombineLatest(CutTimeProfitMultiplier, (a, b) => a * b)
			.CombineLatest(upgrades.CurrentFollowersMultiplier, (a, b) => a * b)
			.CombineLatest(cloths.TotalLikeboostMultiplier, (a, b) => a * b)
			.CombineLatest(skillRunner.SkillLPSMultiplier, (a, b) => a * b)
			.CombineLatest(CoStarMultiplier, (a, b) => a * b)
			.CombineLatest(friendViewerService.CurrentProfitBonus, (a, b) => a * b)
			.Select(m => m.RoundSmall(200))
			.ToReactiveProperty();
		
		// Switch drops the old inner stream when Active toggles, so an inactive slot emits 0.
		// Example: profit 100 over 20,000,000 ticks is 100 / 20,000,000 × 10,000,000 = 50 per
		// second.
		EarningsPerSecond = myState.Active
			.Select(active => !active ? Observable.Return<BigDouble>(0) : currentRoundProfit.CombineLatest(
		  		fullRoundLength, (profit, length) => (profit / length)))
			.Switch()
			.Select(t => t * TimeSpan.TicksPerSecond)
			.ToReadOnlyReactiveProperty();
		var EarningsPerSecondIfThisInvestLanded = myState.Active
			.Select(active => !active ? Observable.Return<BigDouble>(0) : nextRoundProfit.CombineLatest(
		  		fullRoundLength, (profit, length) => (profit / length)))
			.Switch()
			.Select(t => t * TimeSpan.TicksPerSecond);
		EarningsPerSecondIncreaseFromNextInvest = EarningsPerSecondIfThisInvestLanded
			.CombineLatest(EarningsPerSecond, (a, b) => a - b)
			.Where(increase => increase > 0)
			.ToReadOnlyReactiveProperty();
		// While the slot is inactive this shows UnlockPrice, read at the moment of emission; once
		// active, it shows the invest price.
		CurrentUnlockOrInvestPrice = UnlockEnabled
			.CombineLatest(myState.Active, (_, a) => a)
			.CombineLatest(CurrentInvestPrice, (a, b) => !a ? UnlockPrice.Value : b);
	}
	
	/// <summary>
	/// Replaces the UnlockEnabled instance created at construction, so consumers must read it after
	/// Initialize.
	/// </summary>
	private void bindUnlock() {
  		// discovered/unlock binding
  		UnlockEnabled = AgentState.Value.Discovered
  			.DistinctUntilChanged()
  			.ToReactiveProperty();
  		UnlockPrice = UnlockEnabled
  			.Select(u => !u ? BigDouble.MaxDouble : Economy.unlockCost)
  			.ToReactiveProperty();
  	}
	
	
	// calcs
	
	private BigDouble investPrice(AgentEconomy e, long level) => e.investInitialCost
		* BigDouble.Pow(e.investCostMultiplier, level);
	
	/// <summary>
	/// Items with slot 0 apply to every slot. Seeding with 1 makes an empty set give multiplier 1.
	/// </summary>
	private BigDouble AcquiredProfitMultiplier(int slot, IEnumerable<UpgradeItem> items) => items
		.Where(i => (i.slot == 0 || i.slot == slot) && i.booster.Type == BoosterType.profit)
		.Select(i => i.booster.Multiplier)
		.Aggregate((BigDouble)1, (a, b) => a * b);
	
	/// <summary>
	/// Same filtering as the profit version, but for cutTime boosters, multiplied as floats.
	/// </summary>
	private float AcquiredProductionTimeMultiplier(int slot, IEnumerable<UpgradeItem> items) => items
		.Where(i => (i.slot == 0 || i.slot == slot) && i.booster.Type == BoosterType.cutTime)
		.Select(i => i.booster.Multiplier)
		.Aggregate((float)1, (a, b) => a * b);
	
	/// <summary>
	/// Multiplies the boosters of one type across the given milestones, starting from 1.
	/// </summary>
	private ReactiveProperty<float> acquiredMultiplier(
		IObservable<IEnumerable<MilestoneLevel>> acquiredMilestones, BoosterType type) => acquiredMilestones
		.Select(aq => aq
			.ofType(type)
			.Select(l => l.booster.Multiplier)
			.Aggregate((float)1, (a, b) => a * b))
		.ToReactiveProperty();
		

	
	public TierID economySlotToTierIDReq(int slot) {
		switch (slot) {
            // Slots 1 and 2 both need W1; any slot outside 1–6 throws.
            case 1: return TierID.W1;
            case 2: return TierID.W1;
            case 3: return TierID.D1;
            case 4: return TierID.C1;
            case 5: return TierID.B1;
            case 6: return TierID.A1;
            default: throw new SystemException("Invalid economy slot " + slot + " in UnlockManager");
        }
	}
}
