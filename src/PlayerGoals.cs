/*
 * Tracks the player's goals across numbered slots, keeping each slot's persisted PlayerGoalState
 * in PlayerData and wrapping it in a type-specific PlayerGoalItem listed in CurrentActiveGoals.
 * Zenject calls Init to load goal definitions and normalise the counters, then Initialize to build
 * the slots and wire the reward chain: each claim raises the claim count and a step counter, steps
 * 3 and 6 pay mini rewards, and step 9 waits for MegaRewardClaimed. Slot goals use authored ids
 * (completed count plus slot) until 18 completions, then a weighted random pick that avoids kinds
 * already in play. While under 18 claims and before any prestige, each reward swaps in three fresh
 * tutorial goals; afterwards up to three goals are active at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Big;
using Zenject;

/// <summary>
/// Holds state of player goals. Manages activation of the three goals shown on screen and maintains information about
/// current goal progress. Hands out the mini and mega rewards for claimed goals.
/// </summary>
public class PlayerGoals : IInitializable
{
	[Inject] GameService game;
	[Inject] PlayerData player;
	[Inject] AdService ads;
	[Inject] GameSettings settings;
	[Inject] RewardService rewards;
	[Inject] TimeService timeService;
	[Inject] UIState uiState;
	[Inject(Id = "Root")] protected GameObject root;
	[Inject] FollowersLeaderboardService leaderboards;
	[Inject] AvatarAssetManager avatarAssetManager;
	[Inject] ApplicationStateService applicationStateService;

	/// <summary>
	/// Items for the slots built so far; InstantiateGoals adds them oldest first, and
	/// CurrentBannerGoalItem takes the first match in this order.
	/// </summary>
	public ReactiveCollection<PlayerGoalItem> CurrentActiveGoals = new ReactiveCollection<PlayerGoalItem>();
	/// <summary>
	/// Number of active goals; ActivateNewGoal increments it itself, and the activation checks stop
	/// at 3.
	/// </summary>
	public ReactiveProperty<int> CurrentActiveAmount = new ReactiveProperty<int>();
	public Subject<PlayerGoalItem> GoalCompleted = new Subject<PlayerGoalItem>();
	public Subject<PlayerGoalItem> GoalClaimed = new Subject<PlayerGoalItem>();
	public Subject<PlayerGoalItem> GoalSkipped = new Subject<PlayerGoalItem>();
	public Subject<PlayerGoalItem> AppointmentStarted = new Subject<PlayerGoalItem>();
	public Subject<bool> MegaRewardClaimed = new Subject<bool>();
	public Subject<int> MiniRewardClaimed = new Subject<int>();
	public ReactiveProperty<int> UnClaimedGoals = new ReactiveProperty<int>();
	public ReactiveProperty<bool> UnClaimedMegaReward = new ReactiveProperty<bool>();
	public IObservable<PlayerGoalItem> CurrentBannerGoalItem;
	/// <summary>
	/// Claims per mega reward cycle; twice this (18) ends the tutorial, and random picks only use
	/// ids above it.
	/// </summary>
	public const int MEGAREWARDSTEPS = 9;
	public int AvatarSortingOrder;
	/// <summary>
	/// Shared generator for target rolls, weighted goal picks and agent names.
	/// </summary>
	public static System.Random rnd = new System.Random();

	private Dictionary<int, PlayerGoalData> Items;
	/// <summary>
	/// Reused buffer of cumulative weight ranges, rebuilt on every getRandomGoalID call.
	/// </summary>
	private List<Tuple<Range<int>, int>> m_goalRandomizer = new List<Tuple<Range<int>, int>>();
	/// <summary>
	/// Lets CheckForActivatingGoal force the banner goal to be recomputed.
	/// </summary>
	private Subject<bool> bannerTrigger = new Subject<bool>();

	public PlayerGoals()
	{
	}

	/// <summary>
	/// Keys are slot numbers as text; int.Parse throws on a non-numeric key and Dictionary.Add
	/// throws if two keys parse to the same slot, such as "1" and "01".
	/// </summary>
	public static Dictionary<int, PlayerGoalState> JSONToPlayerGoalStates(JSONObject obj)
	{
		Dictionary<int, PlayerGoalState> playerGoalStates = new Dictionary<int, PlayerGoalState>();
		foreach (string key in obj.keys)
		{
			playerGoalStates.Add(int.Parse(key), PlayerGoals.JSONToPlayerGoalState(obj[key]));
		}
		return playerGoalStates;
	}

    /// <summary>
    /// Fields missing from the JSON fall back to defaults: id -1, slot 1, zero amounts and
    /// cooldown, false flags and an empty agent name.
    /// </summary>
    private static PlayerGoalState JSONToPlayerGoalState(JSONObject goal)
	{
        return new PlayerGoalState(
            JSONExtracting.asInt(goal, "id", () => { return -1; }),
            JSONExtracting.asBigDouble(goal, "CurrentAmount", () => { return 0; }),
            JSONExtracting.asBigDouble(goal, "TargetAmount", () => { return 0; }),
            JSONExtracting.asInt(goal, "Slot", () => { return 1; }),
            JSONExtracting.asFloat(goal, "CooldownTimer", () => { return 0; }),
            JSONExtracting.asBool(goal, "Claimed", () => { return false; }),
            JSONExtracting.asBool(goal, "Skipped", () => { return false; }),
            JSONExtracting.asBool(goal, "GoalSeen", () => { return false; }),
            JSONExtracting.asBool(goal, "CompletionTracked", () => { return false; }),
            JSONExtracting.asBool(goal, "Active", () => { return false; }),
            JSONExtracting.asLong(goal, "CreatedTimeStamp", () => { return 0; }),
            JSONExtracting.asString(goal, "AgentName", () => { return string.Empty; }));
	}

	[Inject]
	private void Init()
	{
		// Runs at injection, before Initialize, so Items is loaded when the slots are built.
		Items = PlayerGoalParser.ParseGoals();
		// -1 marks a step counter that was never stored; it is rebuilt from the claim count, e.g.
		// 20 claims gives 20 % 9 = 2, while 18 gives 0 and is stored as 9 so the finished cycle
		// still shows a mega reward waiting.
		if (player.PlayerGoalsMegaRewardStep.Value == -1)
		{
			if (player.PlayerGoalsClaimed.Value == 0)
			{
				player.PlayerGoalsMegaRewardStep.Value = 0;
			}
			else
			{
				var newstep = player.PlayerGoalsClaimed.Value % MEGAREWARDSTEPS;
				player.PlayerGoalsMegaRewardStep.Value = newstep == 0 ? MEGAREWARDSTEPS : newstep;
			}
		}
		// Fewer than 3 claims resets goal progress: states are dropped and both counters start at
		// 3, so the first authored goals are ids 4, 5 and 6 (3 plus slot).
		if (player.PlayerGoalsClaimed.Value < 3)
		{
			player.PlayerGoalStates.Clear();
			player.PlayerGoalsCompleted.Value = 3;
			player.PlayerGoalsClaimed.Value = 3;
			player.PlayerGoalsMegaRewardStep.Value = 0;
		}
		// Emits the banner goal whenever an item is added (one frame later), a goal completes, an
		// appointment starts or bannerTrigger fires: the first item in list order that is active,
		// not completed, off cooldown and, for appointments, not yet started. FirstOrDefault
		// yields null when none qualify.
		CurrentBannerGoalItem = CurrentActiveGoals.ObserveAdd().DelayFrame(1).Select(_ => true).Merge(bannerTrigger)
			.Merge(GoalCompleted.Select(_ => true)).Merge(AppointmentStarted.Select(_ => true))
			.Select(_ => CurrentActiveGoals.Where(itm => itm.State.Active.Value).Where(itm => !itm.Completed.Value).Where(itm => itm.State.CooldownTimer.Value == 0).Where(itm => itm.Data.Goal.Type != PlayerGoalType.appointment || itm.State.CurrentAmount.Value == 0).FirstOrDefault());
	}

	public void Initialize()
	{
		// Fewer than two mega rewards claimed means the tutorial is still running, so only slots 1
		// to 3 are built.
		if (player.PlayerGoalsRewardsClaimed.Value < 2)
		{
			InstantiateTutorialGoals();
		}
		else
		{
			InstantiateGoals();
		}
		// Subjects call observers in subscription order, so each claim raises PlayerGoalsClaimed
		// before the step counter below moves, and the mini reward is paid before
		// bindTutorialGoalInstantiating reads the claim count.
		GoalCompleted.Subscribe(_ => player.PlayerGoalsCompleted.Value++).AddTo(root);
		GoalClaimed.Subscribe(_ => player.PlayerGoalsClaimed.Value++).AddTo(root);
		// A step of 9 or more flags a mega reward as waiting until MegaRewardClaimed resets the
		// step to 0.
		player.PlayerGoalsMegaRewardStep.Select(step => step >= PlayerGoals.MEGAREWARDSTEPS).Subscribe(rewardReady => UnClaimedMegaReward.Value = rewardReady).AddTo(root);
		// Skip(1) drops the value the property replays on subscribe, so only later changes to step
		// 3 or 6 pay out: step 3 sends reward 1 (coins) and step 6 sends reward 2 (gems).
		player.PlayerGoalsMegaRewardStep.Skip(1).Where(step => step == 3 || step == 6).Select(step => step == 3 ? 1 : 2).Subscribe(rwrd => MiniRewardClaimed.OnNext(rwrd)).AddTo(root);
		// PlayerGoalsRewardsClaimed is raised after GiveMegaRewards, which reads the old count to
		// choose the reward tier.
		MegaRewardClaimed.Subscribe(_ => {
			player.PlayerGoalsMegaRewardStep.Value = 0;
			GiveMegaRewards();
			player.PlayerGoalsRewardsClaimed.Value++;
			}).AddTo(root);
		// The step stops at 9, so claims made while a mega reward waits do not carry into the next
		// cycle.
		GoalClaimed.Subscribe(_ => player.PlayerGoalsMegaRewardStep.Value = Mathf.Min(player.PlayerGoalsMegaRewardStep.Value + 1, PlayerGoals.MEGAREWARDSTEPS) ).AddTo(root);
		MiniRewardClaimed.Subscribe(i => GiveMiniReward(i)).AddTo(root);

		// On each resume, and once at start, offline time since the last save is applied to
		// cooldowns and appointments; both are skipped while LastSaved is 0.
		applicationStateService.StateTransition.Where(t => t.IsResuming()).Where(_ => player.LastSaved > 0).Subscribe(_ => AdvanceGoalTimers()).AddTo(root);

		if (player.LastSaved > 0)
		{
			AdvanceGoalTimers();
		}

		bindTutorialGoalInstantiating();
	}

	private void bindTutorialGoalInstantiating()
	{
		// Handles the tutorial hand-off after each mini or mega reward. From a reset, claims 4 to
		// 6 reach step 3 and claims 7 to 9 step 6, each bringing three new tutorial goals; claim
		// 12 reaches step 9 and waits for MegaRewardClaimed; claims 15 and 18 reach steps 3 and 6
		// again, and at 18 the else branch starts the regular goals. Beyond 18 claims it does
		// nothing.
		MiniRewardClaimed.Select(_ => true).Merge(MegaRewardClaimed).Where(_ => player.PlayerGoalsClaimed.Value <= 18).Subscribe(_ =>
		{
			if (player.PlayerGoalsClaimed.Value < 18 && player.PrestigesDone.Value == 0)
			{
				if (settings.DebugBuild)
				{
					Debuggable.debug(this, "Instantiating next 3 tutorial player goals");
				}
				// The whole set is replaced: each slot's state is recreated from the authored id
				// for the current completed count before its item is built.
				CurrentActiveGoals.Clear();
				CurrentActiveAmount.Value = 0;
				for (int i = 1; i <= 3; i++)
				{
					CreatePlayerGoalStateForSlot(i);
					PlayerGoalItem playerGoalItem = CreateExistingGoalItemForSlot(i);
					CurrentActiveGoals.Add(playerGoalItem);
					playerGoalItem.State.Active.Value = true;
					CurrentActiveAmount.Value++;
				}
			}
			else
			{
				if (settings.DebugBuild)
				{
					Debuggable.debug(this, "Instantiating real player goals after tutorial");
				}
				// Counters are pinned to post-tutorial values, with two mega rewards counted, so a
				// later Initialize takes the InstantiateGoals path and new ids are picked at
				// random.
				player.PlayerGoalsClaimed.Value = 18;
				player.PlayerGoalsCompleted.Value = 18;
				player.PlayerGoalsRewardsClaimed.Value = 2;
				CurrentActiveAmount.Value = 0;
				player.PlayerGoalStates.Clear();
				CurrentActiveGoals.Clear();
				InstantiateGoals();
			}
		}).AddTo(root);
	}

	private void AdvanceGoalTimers()
	{
		// Elapsed time comes from tick counts (10,000,000 ticks per second); e.g. 90 seconds away
		// takes 90 off each cooldown and adds 900,000,000 to each running appointment.
		var timeDiff = new TimeSpan(timeService.NowTicks() - player.LastSaved).TotalSeconds;
		// Walks slot keys 1 through the number of stored states.
		for (var i = 1; i <= player.PlayerGoalStates.Count(); i++)
		{
			var state = player.PlayerGoalStates[i];

			if (state.CooldownTimer.Value > 0)
			{
				state.CooldownTimer.Value = Math.Max(0, state.CooldownTimer.Value - (float)timeDiff);
			}

			if (Items.ContainsKey(state.id))
			{
				PlayerGoalType type = Items[state.id].Goal.Type;

				// Appointments count in ticks, and only ones already started (amount above 0)
				// advance; the sum is capped at the target.
				if (type == PlayerGoalType.appointment && state.CurrentAmount.Value > 0)
				{
					state.CurrentAmount.Value = BigDouble.Min(state.CurrentAmount.Value + ((float)timeDiff * 10000000f), state.TargetAmount);
				}
			}
		}
	}

	/// <summary>
	/// Creates the 3 tutorial goals, creating missing goal states and skipping goals that are already claimed
	/// </summary>
	private void InstantiateTutorialGoals()
	{
		var c = 3;
		for(var i = 1; i <= c; i++){
			// A slot with no state, or whose id has no loaded definition, gets a fresh authored
			// state; claimed slots are left off the list entirely.
			if (!player.PlayerGoalStates.ContainsKey(i) || !Items.ContainsKey(player.PlayerGoalStates[i].id))
			{
				CreatePlayerGoalStateForSlot(i);
				if (player.PlayerGoalStates[i].Claimed)
				{
					continue;
				}
			}
			else if (player.PlayerGoalStates[i].Claimed)
			{
				continue;
			}
			// Tutorial items are switched on directly rather than through ActivateNewGoal, so
			// their targets and timestamps stay as created.
			PlayerGoalItem newItem = CreateExistingGoalItemForSlot(i);
			CurrentActiveGoals.Add(newItem);
			newItem.State.Active.Value = true;
			CurrentActiveAmount.Value++;
		}
	}

    /// <summary>
    /// Creates goals based on the GoalID
    /// begins with a check for any goalstate that doesnt exist yet and creates it, then creates a goal item for every goalstate
    /// ordered by creation time, and finally activates inactive goals until 3 are active.
    /// </summary>
    private void InstantiateGoals()
	{
		// Regular play uses eight slots; each missing or unknown state is replaced in turn, so
		// later random picks see the states created before them.
		var c = 8;
		for (var i = 1; i <= c; i++)
		{
			if (!player.PlayerGoalStates.ContainsKey(i) || !Items.ContainsKey(player.PlayerGoalStates[i].id))
			{
				CreatePlayerGoalStateForSlot(i);
			}
		}
		// Items are listed oldest first so banner selection and activation follow creation order.
		var createdGoalsOrdered = player.PlayerGoalStates.Values.OrderBy(state => state.CreatedTimeStamp).ToList();
		for (var i = 0; i < createdGoalsOrdered.Count; i++)
		{
			var goalState = createdGoalsOrdered[i];
			PlayerGoalItem newItem = CreateExistingGoalItemForSlot(goalState.Slot);
			CurrentActiveGoals.Add(newItem);
			if (newItem.State.Active.Value)
			{
				CurrentActiveAmount.Value++;
			}
		}
		// Eligible slots (inactive, unclaimed, not skipped, off cooldown) are switched on in slot
		// order until three are active.
		if (CurrentActiveAmount.Value < 3)
		{
			for (var i = 1; i <= c; i++)
			{
				var state = player.PlayerGoalStates[i];
				var goal = Items[state.id];
				if (CurrentActiveAmount.Value < 3 && !state.Active.Value && !state.Claimed && !state.Skipped && state.CooldownTimer.Value == 0)
				{
					// ActivateNewGoal increments the count itself; the count passed in also
					// offsets the timestamp by that many ticks so goals activated together keep a
					// fixed order.
					ActivateNewGoal(state, goal, CurrentActiveAmount.Value);
				}
			}
		}
	}

	private void CreatePlayerGoalStateForSlot(int slot, int previousGoal = -1)
	{
		var goalID = -1;
		// Before 18 completions the id is authored (completed plus slot), e.g. 9 completed and
		// slot 2 gives id 11; afterwards it is a weighted random pick that excludes previousGoal.
		if (player.PlayerGoalsCompleted.Value < PlayerGoals.MEGAREWARDSTEPS * 2)
		{
			goalID = getAuthoredGoalID(slot);
		}
		else if (goalID == -1)
		{
			goalID = getRandomGoalID(previousGoal);
		}
		// The Dictionary indexer throws if the chosen id has no definition.
		PlayerGoalData playerGoalData = Items[goalID];
		BigDouble b = getStartAmountForGoal(playerGoalData);
		BigDouble targetAmountForGoal = getTargetAmountForGoal(playerGoalData);
		if (settings.DebugBuild)
		{
			Debuggable.debug(this, "Got goalID " + goalID + " with target of " + targetAmountForGoal.ToString() + " for slot " + slot);
		}
		// The new state is inactive with no cooldown, stamped with the current UTC ticks, and
		// overwrites whatever the slot held.
		player.PlayerGoalStates[slot] = new PlayerGoalState(goalID, b, targetAmountForGoal, slot, 0.0f, false, false, false, false, false, timeService.NowUTC().Ticks, string.Empty);
	}

	private PlayerGoalItem CreateExistingGoalItemForSlot(int slot)
	{
		// The slot must exist in PlayerGoalStates and its id must be in Items, or the indexers
		// throw.
		PlayerGoalState state = player.PlayerGoalStates[slot];
		PlayerGoalData data = Items[state.id];
		if (settings.DebugBuild)
		{
			Debuggable.debug(this, "creating goal item for slot " + slot + " with id " + state.id + " and type " + data.Goal.Type.ToString());
		}
		return CreateGoalItem(data, state);
	}

	private void ActivateNewGoal(PlayerGoalState state, PlayerGoalData data, int delay = 0)
	{
		if (settings.DebugBuild)
		{
			Debuggable.debug(this, "ActivateNewGoal " + state.Slot.ToString());
		}
		// Target and start amount are rolled again here, so Reach goals measure from the balance
		// held at activation and random targets can differ from the roll made at creation.
		CurrentActiveAmount.Value++;
		state.TargetAmount = getTargetAmountForGoal(data);
		state.CurrentAmount.Value = getStartAmountForGoal(data);
		state.Active.Value = true;
		state.CreatedTimeStamp = timeService.NowUTC().Ticks + (long)delay;
	}

	/// <summary>
	/// checks for goalstates that are not active but are under the current limit of active goals. if any are found they become active.
	/// This function has (loose) check for all active states that they're not above the current active cap
	/// </summary>
	public void CheckForActivatingGoal(){
		// Applies only after 18 claims; tutorial slots are switched on by their own builders.
		// Items are checked in list order.
		if (player.PlayerGoalsClaimed.Value >= PlayerGoals.MEGAREWARDSTEPS * 2 && CurrentActiveAmount.Value < 3)
        {
			for (int i = 0; i < CurrentActiveGoals.Count; i++)
			{
				PlayerGoalItem goal = CurrentActiveGoals[i];
				if (!goal.State.Active.Value && !goal.State.Claimed && !goal.State.Skipped && goal.State.CooldownTimer.Value == 0.0f && CurrentActiveAmount.Value < 3)
				{
					ActivateNewGoal(goal.State, goal.Data, CurrentActiveAmount.Value);
				}
			}
        }
		// Fires even when nothing was activated, so the banner goal is always recomputed.
		bannerTrigger.OnNext(true);
	}

	public void InstantiateNewGoal(PlayerGoalItem old)
	{
		// The old id is passed on so the random pick avoids repeating it in the same slot.
		int prevGoalID = old.Data.id;
		int slotNumber = old.State.Slot;
		CreatePlayerGoalStateForSlot(slotNumber, prevGoalID);
		PlayerGoalItem newItem = CreateExistingGoalItemForSlot(slotNumber);
		CurrentActiveGoals.Add(newItem);
		CurrentActiveGoals.Remove(old);
		// The new state starts inactive; one frame later it is switched on only if fewer than
		// three goals are active.
		Observable.NextFrame().Subscribe(_ => CheckForActivatingGoal()).AddTo(root);
	}

	private void GiveMegaRewards()
	{
		int megaRewardsClaimed = player.PlayerGoalsRewardsClaimed.Value;
		int specialRewardNumber = 2;
		// Coins paid are the current balance times a random factor and the settings multiplier,
		// never below GoalMinCoins.
		int randomCoinMultiplier = GameService.RandomNumber(1, 4);
		rewards.GiveReward(new Reward
		{
			Type = RewardType.addToCoins,
			Amount = BigDouble.Max(settings.GoalMinCoins, (player.Coins.Value * randomCoinMultiplier * settings.MegaGoalCoinMultiplierAmount))
		}, IncomeType.MegaGoalReward);
		// The first two mega rewards (counts 0 and 1) add gems plus the authored reward: an
		// unowned cloth item when one exists, otherwise more gems.
		if (megaRewardsClaimed < specialRewardNumber) {
			rewards.GiveReward(new Reward
			{
				Type = RewardType.addToGems,
				Amount = settings.MegaGoalGemRewardAmount
			}, IncomeType.MegaGoalReward);
			rewards.GiveReward(getAuthoredGoalReward(megaRewardsClaimed), IncomeType.MegaGoalReward);
		}
		else {
			// A fresh factor scales the likes reward the same way, never below GoalMinLikes.
			randomCoinMultiplier = GameService.RandomNumber(1, 4);
			rewards.GiveReward(new Reward
			{
				Type = RewardType.addToPrestigeLikes,
				Amount = BigDouble.Max(settings.GoalMinLikes, (player.PrestigeLikes.Value * randomCoinMultiplier * settings.MegaGoalLikeMultiplierAmount))
			}, IncomeType.MegaGoalReward);
			string authoredGoalRewardClothID = getRewardClothID();
			// Cloth is given when one is available and the count past the first two falls on the
			// interval, e.g. an interval of 3 gives cloth at counts 2, 5 and 8; otherwise gems.
			if (!string.IsNullOrEmpty(authoredGoalRewardClothID) && (megaRewardsClaimed - specialRewardNumber) % settings.GoalClothOrActivityRewardInterval == 0)
			{
				rewards.GiveReward(new Reward
				{
					Type = RewardType.addToCloth,
					Amount = 1,
					Parameter = authoredGoalRewardClothID
				}, IncomeType.MegaGoalReward);
			}
			else
			{
				rewards.GiveReward(new Reward
				{
					Type = RewardType.addToGems,
					Amount = settings.MegaGoalGemRewardAmount
				}, IncomeType.MegaGoalReward);
			}
		}
	}

	private void GiveMiniReward(int rwrdID)
	{
		// Reward 1 (step 3) pays coins scaled from the balance and floored at GoalMinCoins; any
		// other id, such as 2 from step 6, pays a fixed gem amount.
		if (rwrdID == 1)
		{
			rewards.GiveReward(new Reward
			{
				Type = RewardType.addToCoins,
				Amount = BigDouble.Max(settings.GoalMinCoins, (player.Coins.Value * settings.MiniGoalCoinMultiplierAmount))
			}, IncomeType.MiniGoalReward);
		}
		else
		{
			rewards.GiveReward(new Reward
			{
				Type = RewardType.addToGems,
				Amount = settings.MiniGoalGemRewardAmount
			}, IncomeType.MiniGoalReward);
		}
	}

	private Reward getAuthoredGoalReward(int c)
	{
		// Cloth when any qualifying unowned item exists, otherwise the mega gem amount.
		if (!string.IsNullOrEmpty(getRewardClothID()))
		{
			return new Reward
			{
				Type = RewardType.addToCloth,
				Amount = 1,
				Parameter = getRewardClothID()
			};
		}
		return new Reward
		{
			Type = RewardType.addToGems,
			Amount = settings.MegaGoalGemRewardAmount
		};
	}

	private string getRewardClothID()
	{
		// Candidates are equippable items for the player's avatar priced 20 to 100 inclusive that
		// are not in OwnedItems; empty string when none remain.
		var list = avatarAssetManager.GetPlayerEquippableItems(player.Avatar);
		var notOwned = list.Values.Where(eid => eid.price >= 20 && eid.price <= 100).Select(eid => eid.id).Except(player.OwnedItems).ToList();
		if (notOwned.Count > 0)
		{
			int randClothIndex = GameService.RandomNumber(0, notOwned.Count);
			return notOwned[randClothIndex];
		}
		return string.Empty;
	}

	private int getAuthoredGoalID(int slot)
	{
		// Authored ids advance with completions, so slots 1 to 3 read three consecutive ids.
		return player.PlayerGoalsCompleted.Value + slot;
	}

	private int getRandomGoalID(int previousID)
	{
		// Read from the slots' states, which InstantiateGoals fills one pick at a time before any
		// goal item exists.
		var availableGoals = player.PlayerGoalStates.Values.Where(state => Items.ContainsKey(state.id)).Select(state => new { State = state, Data = Items[state.id] }).Where(goal => goal.State.CooldownTimer.Value == 0 && goal.State.CurrentAmount.Value < goal.State.TargetAmount && !goal.State.Skipped);
		// The type, currency, upgrade-currency and click-target lists leave out previousID so the
		// goal being replaced does not block its own kind; the id list keeps it.
		List<PlayerGoalType> alreadyExistingGoalTypes = availableGoals.Where(goal => goal.Data.id != previousID).Select(goal => goal.Data.Goal.Type).ToList();
		List<CurrencyType> otherExistingCurrencies = availableGoals.Where(goal => goal.Data.id != previousID && goal.Data.Goal.Type == PlayerGoalType.currency).Select(goal => (goal.Data.Goal as CurrencyGoal).Currency).ToList();
		List<CurrencyType> otherExistingUpgradeCurrencies = availableGoals.Where(goal => goal.Data.id != previousID && goal.Data.Goal.Type == PlayerGoalType.upgrade).Select(goal => (goal.Data.Goal as UpgradeGoal).UpgradeCurrency).ToList();
		List<ClickTarget> otherExistingClickTargets = availableGoals.Where(goal => goal.Data.id != previousID && goal.Data.Goal.Type == PlayerGoalType.objectClick).Select(goal => (goal.Data.Goal as ObjectClickGoal).ClickTarget).ToList();
		List<int> alreadyExistingIDs = availableGoals.Select(goal => goal.Data.id).ToList();
		// Candidates must lie above the authored range (id over 18), be unused and differ from
		// previousID; visit goals need a location the player lacks, follower goals need a
		// prestige, unlockAgent needs agents still locked. A type already in play is allowed only
		// with a different currency, upgrade currency or click target, and unlockAgent/reachAgents
		// and bossfight/reachBossfights each pass only while their partner type is absent.
		var availableEntries = Items.Values
								.Where(itm => itm.id > (PlayerGoals.MEGAREWARDSTEPS * 2))
								.Where(itm => !alreadyExistingIDs.Contains(itm.id))
								.Where(itm => itm.id != previousID)
								.Where(itm => itm.Goal.Type != PlayerGoalType.visit || !(player.Location.Value).Contains((itm.Goal as VisitGoal).Location))
								.Where(itm => itm.Goal.Type != PlayerGoalType.currency || (itm.Goal as CurrencyGoal).Currency != CurrencyType.Follower || game.Player.PrestigesDone.Value > 0)
                                .Where(itm => itm.Goal.Type != PlayerGoalType.unlockAgent || game.MostAgentsUnlocked.Value < game.EconomyRunners.Count)
								.Where(itm => !alreadyExistingGoalTypes.Contains(itm.Goal.Type) || itm.Goal.Type == PlayerGoalType.currency && !otherExistingCurrencies.Contains((itm.Goal as CurrencyGoal).Currency) || itm.Goal.Type == PlayerGoalType.upgrade && !otherExistingUpgradeCurrencies.Contains((itm.Goal as UpgradeGoal).UpgradeCurrency) || itm.Goal.Type == PlayerGoalType.objectClick && !otherExistingClickTargets.Contains((itm.Goal as ObjectClickGoal).ClickTarget) || (itm.Goal.Type == PlayerGoalType.unlockAgent && !alreadyExistingGoalTypes.Contains(PlayerGoalType.reachAgents)) || (itm.Goal.Type == PlayerGoalType.reachAgents && !alreadyExistingGoalTypes.Contains(PlayerGoalType.unlockAgent)) || (itm.Goal.Type == PlayerGoalType.bossfight && !alreadyExistingGoalTypes.Contains(PlayerGoalType.reachBossfights)) || (itm.Goal.Type == PlayerGoalType.reachBossfights && !alreadyExistingGoalTypes.Contains(PlayerGoalType.bossfight))).Select(itm => itm.id).ToList();
		// With no candidate the previous id is reused, or id 1 when there was none.
		int newID = previousID == -1 ? 1 : previousID;
		if (availableEntries.Count > 0)
		{
			m_goalRandomizer.Clear();
			// Weights become back-to-back integer ranges: weights 5 then 3 give 1–6 and 7–10, and
			// the draw below is from 1 to 10 since Next excludes its upper bound of 11.
			for (int i = 0; i < availableEntries.Count; i++)
			{
				PlayerGoalData playerGoalData = Items[availableEntries[i]];
				int newMin = (m_goalRandomizer.Count > 0 ? m_goalRandomizer.Last().Item1.Maximum + 1 : 1);
				int newMax = newMin + playerGoalData.Weight;
				Range<int> newRange = new Range<int>();
				newRange.Minimum = newMin;
				newRange.Maximum = newMax;
				m_goalRandomizer.Add(new Tuple<Range<int>, int>(newRange, playerGoalData.id));
			}
			int totalWeight = m_goalRandomizer.Last().Item1.Maximum + 1;
			int randomWeightedNumber = rnd.Next(1, totalWeight);
			newID = m_goalRandomizer.First(entry => entry.Item1.ContainsValue(randomWeightedNumber)).Item2;
		}
		return newID;
	}

	private PlayerGoalItem CreateGoalItem(PlayerGoalData data, PlayerGoalState state)
	{
		// Maps each goal type to its tracking item; an unknown type asserts and returns null.
		switch (data.Goal.Type)
		{
			case PlayerGoalType.currency:
				var currencyGoal = (CurrencyGoal)data.Goal;
				if (currencyGoal.Action == CurrencyActionType.Spend || currencyGoal.Action == CurrencyActionType.MultiplySpend) {
					return new PlayerGoalItemCurrencySpend(data, state, game);
				}
				return new PlayerGoalItemCurrencyGain(data, state, rewards);
			case PlayerGoalType.watchAd:
				return new PlayerGoalItemWatchAd(data, state, ads);
			case PlayerGoalType.uistate:
				return new PlayerGoalItemUIState(data, state, uiState);
			case PlayerGoalType.prestige:
				return new PlayerGoalItemPrestige(data, state, player);
			case PlayerGoalType.invest:
				// An invest goal's agent is chosen once and saved in the state, so reloading keeps
				// the same agent.
				state.AgentName = (state.AgentName != string.Empty ? state.AgentName :  getRandomUnlockedAgentName());
				return new PlayerGoalItemInvest(data, state, game);
			case PlayerGoalType.bossfight:
				return new PlayerGoalItemBoss(data, state, rewards);
            case PlayerGoalType.reachBossfights:
                return new PlayerGoalItemReachBossFights(data, state, player);
			case PlayerGoalType.unlockAgent:
			case PlayerGoalType.reachAgents:
                return new PlayerGoalItemUnlocked(data, state, game, player);
			case PlayerGoalType.upgrade:
				return new PlayerGoalItemUpgrade(data, state, rewards);
			case PlayerGoalType.objectClick:
				return new PlayerGoalItemObjectClick(data, state, game, uiState);
			case PlayerGoalType.appointment:
				return new PlayerGoalItemAppointment(data, state);
			case PlayerGoalType.visit:
				return new PlayerGoalItemVisit(data, state, player);
			case PlayerGoalType.unlockTier:
				return new PlayerGoalItemUnlockTier(data, state, leaderboards);
			case PlayerGoalType.cloth:
				return new PlayerGoalItemCloth(data, state, rewards);
			default:
				Debug.Assert(false, "PlayerGoalItemFactory - no such player goal task type " + data.Goal.Type.ToString());
				return null;
		}
	}

	private string getRandomUnlockedAgentName()
	{
		// Random agent among active economy runners; a fixed name is returned when none are
		// active.
		var list = game.EconomyRunners.Values.Where(runner => runner.myState.Active.Value).Select(runner => runner.myState.Agent.Value).ToList();
        if (list.Count > 0)
		{
			int randCharacterIndex = rnd.Next(0, list.Count());
            return list[randCharacterIndex].id;
		}
        return "Luna";
	}

	private BigDouble getStartAmountForGoal(PlayerGoalData data)
	{
		// Reach goals for coins, followers, likes or gems start from the current balance; every
		// other goal starts at 0.
		if (data.Goal.Type == PlayerGoalType.currency)
		{
			var goal = (CurrencyGoal)data.Goal;
			if (goal.Action == CurrencyActionType.Reach)
			{
				if (goal.Currency == CurrencyType.Coin)
				{
					return player.Coins.Value;
				}
				if (goal.Currency == CurrencyType.Follower)
				{
					return player.Followers.Value;
				}
				if (goal.Currency == CurrencyType.Like)
				{
					return player.PrestigeLikes.Value;
				}
				if (goal.Currency == CurrencyType.Gem)
				{
					return player.Gems.Value;
				}
			}
		}
		return 0;
	}

	private BigDouble getTargetAmountForGoal(PlayerGoalData data)
	{
		// Random targets use Random.Next, whose upper bound is exclusive: MinTarget 5 and
		// MaxTarget 10 yield 5 to 9.
		switch (data.Goal.Type)
		{
			case PlayerGoalType.currency:
				var currencyGoal = (CurrencyGoal)data.Goal;
				if (currencyGoal.Action == CurrencyActionType.MultiplyGain || currencyGoal.Action == CurrencyActionType.MultiplySpend)
				{
					return getAmountForMultiplyCurrency(currencyGoal);
				}
				return data.Goal.Amount;
			case PlayerGoalType.invest:
				var investGoal = (RandomTargetGoal)data.Goal;
				return rnd.Next(investGoal.MinTarget, investGoal.MaxTarget);
			case PlayerGoalType.upgrade:
				var upgradeGoal = (UpgradeGoal)data.Goal;
				return rnd.Next(upgradeGoal.MinTarget, upgradeGoal.MaxTarget);
			case PlayerGoalType.objectClick:
				var objClickGoal = (ObjectClickGoal)data.Goal;
				BigDouble objClickTargetAmount = rnd.Next(objClickGoal.MinTarget, objClickGoal.MaxTarget);
				// Sound and music click targets are bumped to even, e.g. 7 becomes 8.
				if ((objClickGoal.ClickTarget == ClickTarget.Sounds || objClickGoal.ClickTarget == ClickTarget.Music) && objClickTargetAmount.ToInt() % 2 != 0) {
					objClickTargetAmount += 1;
				}
				return objClickTargetAmount;
			case PlayerGoalType.bossfight:
				var bossFightGoal = (RandomTargetGoal)data.Goal;
				return rnd.Next(bossFightGoal.MinTarget, bossFightGoal.MaxTarget);
			case PlayerGoalType.appointment:
				var appointmentGoal = (RandomTargetGoal)data.Goal;
				// Appointment targets are stored in ticks: release builds read the roll as hours,
				// so 2 becomes 7,200 seconds and 72,000,000,000 ticks; debug builds read it as
				// seconds.
				double seconds = rnd.Next(appointmentGoal.MinTarget, appointmentGoal.MaxTarget);
				if(settings.DebugBuild) {
					return seconds * 10000000f;
				}
				return TimeSpan.FromHours(seconds).TotalSeconds * 10000000f;
			case PlayerGoalType.prestige:
				// Prestige targets count from prestiges already done, e.g. 4 done plus amount 1
				// gives 5.
				return player.PrestigesDone.Value + data.Goal.Amount;
			default:
				return data.Goal.Amount;
		}
	}

	private BigDouble getAmountForMultiplyCurrency(CurrencyGoal cg)
	{
		// The target is the goal amount times the current balance, never below a per-currency
		// floor, then passed through RoundSmall(200); gems use a fixed floor of 100 and likes use
		// GoalMinCoins divided by CoinsPerLike.
		switch (cg.Currency)
		{
			case CurrencyType.Coin:
				BigDouble goalMinCoins = settings.GoalMinCoins;
				return BigDouble.Max(goalMinCoins, cg.Amount * player.Coins.Value).RoundSmall(200);
			case CurrencyType.Follower:
				BigDouble goalMinFollowers = settings.GoalMinFollowers;
				return BigDouble.Max(goalMinFollowers, cg.Amount * player.Followers.Value).RoundSmall(200);
			case CurrencyType.Gem:
				BigDouble goalMinGems = (BigDouble)100;
				return BigDouble.Max(goalMinGems, cg.Amount * player.Gems.Value).RoundSmall(200);
			case CurrencyType.Like:
				BigDouble goalMinClicks = (BigDouble)(settings.GoalMinCoins / settings.CoinsPerLike);
				return BigDouble.Max(goalMinClicks, cg.Amount * player.PrestigeLikes.Value).RoundSmall(200);
			default:
				Debug.Assert(false, "PlayerGoalCurrency - no such currency type " + cg.Currency.ToString());
				return 0;
		}
	}
}
