/*
 * Tracks player goals reactively: each PlayerGoalItem pairs a goal definition (PlayerGoalData)
 * with its mutable progress (PlayerGoalState), and each subclass subscribes in BindConditions to a
 * game service stream that advances State.CurrentAmount. A subclass constructor must call BindGoal
 * or BindGoalLong first, because those create Completed and StopTracking, which the subscriptions
 * rely on through TakeUntil. Completed turns true once CurrentAmount reaches TargetAmount, and
 * StopTracking then fires once, which ends the tracking subscriptions. Every subscription is also
 * tied to the GameObject passed to BindConditions through AddTo, so destroying that object
 * disposes them. The PlayerGoal subclasses carry per-type parameters, and each item reads them by
 * casting Data.Goal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Big;
using UniRx;
using UnityEngine;

public class PlayerGoalItem
{
	/// <summary>
	/// Null until BindGoal or BindGoalLong runs, and after that it emits a single true and then
	/// completes.
	/// </summary>
	public IObservable<bool> StopTracking;
	/// <summary>
	/// Built from Observable.Never, so the property holds no value until something assigns one.
	/// </summary>
	public ReactiveProperty<Avatar> Avatar = Observable.Never<Avatar>().ToReactiveProperty();
	public ReactiveProperty<bool> Completed;

	public PlayerGoalItem(PlayerGoalData data, PlayerGoalState state)
	{
		this.Data = data;
		this.State = state;
	}

	public PlayerGoalState State { get; protected set; }
	public PlayerGoalData Data { get; protected set; }

	/// <summary>
	/// The base version binds nothing. Overrides attach their subscriptions to g, so the tracking
	/// lasts only as long as that GameObject.
	/// </summary>
	public virtual void BindConditions(GameObject g)
	{

	}

	protected void BindGoal()
	{
		// Compares the BigDouble values directly, so fractional progress counts toward completion.
		Completed = State.CurrentAmount.Select( val => val >= State.TargetAmount ).ToReactiveProperty();
		StopTracking = Completed
			.Where( compl => compl )
			.Take(1);
	}

	protected void BindGoalLong()
	{
		// Converts both sides with ToLong before comparing. Subclasses whose progress is a whole
		// count use this version.
		Completed = State.CurrentAmount.Select( val => val.ToLong() >= State.TargetAmount.ToLong() ).ToReactiveProperty();
		StopTracking = Completed
			.Where( compl => compl )
			.Take(1);
	}

	/// <summary>
	/// The Progress overloads add without clamping, so CurrentAmount can rise past TargetAmount.
	/// The Set overloads do clamp.
	/// </summary>
	protected void ProgressCurrentAmount(long val)
	{
		State.CurrentAmount.Value = (State.CurrentAmount.Value + val).RoundSmall(200);	// Small BigDouble accuracy necessary for substories
	}

	protected void ProgressCurrentAmount(BigDouble val)
	{
		State.CurrentAmount.Value += val;
	}

	protected void SetCurrentAmount(long val)
	{
		// Clamps to the target: with a target of 10 and val 14, the stored amount is 10.
		State.CurrentAmount.Value = BigDouble.Min(val, State.TargetAmount).RoundSmall(200);	// Small BigDouble accuracy necessary for substories
	}

	protected void SetCurrentAmount(BigDouble val)
	{
		State.CurrentAmount.Value = BigDouble.Min(val, State.TargetAmount);
	}
}

/// <summary>
/// The mutable progress of one goal. The reactive fields let items and their observers react to
/// changes.
/// </summary>
public class PlayerGoalState
{
	public int id;
	public ReactiveProperty<BigDouble> CurrentAmount;
	public BigDouble TargetAmount;
	public int Slot;
	public ReactiveProperty<float> CooldownTimer;
	public bool Skipped;
	public bool Claimed;
	public bool GoalSeen;
	public bool CompletionTracked;
	public ReactiveProperty<bool> Active;
	public long CreatedTimeStamp;
	public string AgentName;

	/// <summary>
	/// The parameter c is assigned to Claimed and s to Skipped, which is not the order the fields
	/// are declared in.
	/// </summary>
	public PlayerGoalState(int id, BigDouble currentAmount, BigDouble targetAmount, int slot, float cooldown, bool c, bool s, bool seen, bool tr, bool a, long timeStamp, string agent)
	{
		this.id = id;
		CurrentAmount = new ReactiveProperty<BigDouble>(currentAmount);
		TargetAmount = targetAmount;
		Slot = slot;
		CooldownTimer = new ReactiveProperty<float>(cooldown);
		Skipped = s;
		Claimed = c;
		GoalSeen = seen;
		CompletionTracked = tr;
		Active = new ReactiveProperty<bool>(a);
		CreatedTimeStamp = timeStamp;
		AgentName = agent;
	}
}

/// <summary>
/// The goal definition: the goal's parameters (Goal), localisation keys, a weight and an image
/// prefab name.
/// </summary>
public class PlayerGoalData
{
	public int id;
	public PlayerGoal Goal;
	public string DescLocKey;
	public string CommentLocKey;
	public int Weight;
	public string ImagePrefabName;
}

public class PlayerGoalItemCurrencyGain : PlayerGoalItem
{
	RewardService rewards;
	CurrencyGoal cg;

	public PlayerGoalItemCurrencyGain(PlayerGoalData data, PlayerGoalState state, RewardService rwrds) : base(data, state)
	{
		rewards = rwrds;
		cg = Data.Goal as CurrencyGoal;

		// Gem and Follower goals compare as long values. All other currencies compare as
		// BigDouble.
		if( cg.Currency == CurrencyType.Gem || cg.Currency == CurrencyType.Follower ) BindGoalLong();
		else BindGoal();
	}

	public override void BindConditions(GameObject g)
	{
		if( cg.Currency == CurrencyType.Gem || cg.Currency == CurrencyType.Follower ) {
			// For non-Reach actions each matching reward adds to the total. A multiply reward adds
			// the balance change, so Before 100 and After 300 adds 200. Any other reward adds
			// Reward.Amount.
			if( cg.Action != CurrencyActionType.Reach ) {
				rewards.RewardGiven
					.TakeUntil(StopTracking)
					.Where( given => given.Reward.isResourceReward() && given.Currency == cg.Currency )
					.Where( given => given.Source == cg.Source || cg.Source == IncomeType.Any )
					.Select( given => given.Reward.isMultiplyReward() ? (given.After - given.Before).ToLong() : given.Reward.Amount.ToLong() )
					.Subscribe( val => ProgressCurrentAmount(val) )
					.AddTo(g);
			}
			else {
				// For Reach the amount is set to the balance after the reward, and
				// SetCurrentAmount caps it at the target.
				rewards.RewardGiven
					.TakeUntil(StopTracking)
					.Where( given => given.Reward.isResourceReward() && given.Currency == cg.Currency )
					.Where( given => given.Source == cg.Source || cg.Source == IncomeType.Any )
					.Select( given => given.After.ToLong() )
					.Subscribe( val => SetCurrentAmount(val) )
					.AddTo(g);
			}
		}
		else {
			// Same branching as the Gem/Follower case, but the values stay BigDouble and are not
			// converted to long.
			if (cg.Action != CurrencyActionType.Reach)
			{
				rewards.RewardGiven
					.TakeUntil(StopTracking)
					.Where( given => given.Reward.isResourceReward() && given.Currency == cg.Currency )
					.Where( given => given.Source == cg.Source || cg.Source == IncomeType.Any )
					.Select( given => given.Reward.isMultiplyReward() ? given.After - given.Before : given.Reward.Amount )
					.Subscribe( val => ProgressCurrentAmount(val) )
					.AddTo(g);
			}
			else {
				rewards.RewardGiven
					.TakeUntil(StopTracking)
					.Where( given => given.Reward.isResourceReward() && given.Currency == cg.Currency )
					.Where( given => given.Source == cg.Source || cg.Source == IncomeType.Any )
					.Select( given => given.After )
					.Subscribe( val => SetCurrentAmount(val) )
					.AddTo(g);
			}
		}
	}
}

/// <summary>
/// Counts amounts spent in the goal's currency. Every spend event in that currency adds its amount,
/// whatever the spend was for.
/// </summary>
public class PlayerGoalItemCurrencySpend : PlayerGoalItem
{
	GameService game;
	CurrencyGoal cg;

	public PlayerGoalItemCurrencySpend(PlayerGoalData data, PlayerGoalState state, GameService gs) : base(data, state)
	{
		game = gs;
		cg = Data.Goal as CurrencyGoal;

		if( cg.Currency == CurrencyType.Gem || cg.Currency == CurrencyType.Follower ) BindGoalLong();
		else BindGoal();
	}

	public override void BindConditions(GameObject g)
	{
		if( cg.Currency == CurrencyType.Gem || cg.Currency == CurrencyType.Follower ) {
			// Gem and Follower spends are converted to long, which takes the overload that rounds
			// the result.
			game.Spend
				.TakeUntil(StopTracking)
				.Where( spent => spent.currency == cg.Currency )
				.Select( spent => spent.amount.ToLong() )
				.Subscribe( val => ProgressCurrentAmount(val) )
				.AddTo(g);
		}
		else {
			game.Spend
				.TakeUntil(StopTracking)
				.Where( spent => spent.currency == cg.Currency )
				.Select( spent => spent.amount )
				.Subscribe( val => ProgressCurrentAmount(val) )
				.AddTo(g);
		}
	}
}

public class PlayerGoalItemWatchAd : PlayerGoalItem
{
	AdService ads;

	public PlayerGoalItemWatchAd(PlayerGoalData data, PlayerGoalState state, AdService a) : base(data, state)
	{
		ads = a;

		BindGoalLong();
	}

	public override void BindConditions(GameObject g)
	{
		WatchAdGoal wag = Data.Goal as WatchAdGoal;

		// Skip(1) discards the first ad result received after binding. A finished ad counts when
		// its placement is listed, and listing AdPlacement.any accepts every placement.
		ads.AdResults
			.TakeUntil(StopTracking)
			.Skip(1)
			.Where( r => r.result == AdService.V2PShowResult.Finished )
			.Where( w => wag.Placements.Contains(w.placement) || wag.Placements.Contains(AdPlacement.any) )
			.Subscribe( _ => ProgressCurrentAmount(1L) )
			.AddTo(g);
	}
}

public class PlayerGoalItemUIState : PlayerGoalItem
{
	UIState uiState;

	public PlayerGoalItemUIState(PlayerGoalData data, PlayerGoalState state, UIState us) : base(data, state)
	{
		uiState = us;

		BindGoalLong();
	}

	public override void BindConditions(GameObject g)
	{
		UIStateGoal ug = Data.Goal as UIStateGoal;

		// An emission on either menu stream that equals the goal's menu adds one.
		uiState.MenuOpen.Merge( uiState.ParentMenuOpen )
			.TakeUntil(StopTracking)
			.Where( m => m == ug.Menu )
			.Subscribe( _ => ProgressCurrentAmount(1L) )
			.AddTo(g);
	}
}

public class PlayerGoalItemPrestige : PlayerGoalItem
{
	PlayerData player;

	public PlayerGoalItemPrestige(PlayerGoalData data, PlayerGoalState state, PlayerData p) : base(data, state)
	{
		player = p;

		BindGoalLong();
	}

	public override void BindConditions(GameObject g)
	{
		// The goal mirrors the player's prestige count rather than adding to it, capped at the
		// target.
		player.PrestigesDone
			.TakeUntil(StopTracking)
			.Subscribe( pd => SetCurrentAmount(pd) )
			.AddTo(g);
	}
}

public class PlayerGoalItemInvest : PlayerGoalItem
{
	GameService game;
	SlotState slotState;

	public PlayerGoalItemInvest(PlayerGoalData data, PlayerGoalState state, GameService g) : base(data, state)
	{
		game = g;

		BindGoalLong();
	}

	public override void BindConditions(GameObject g)
	{
		slotState = getSlotState();

		BindTracking( g );
	}

	/// <summary>
	/// Resolves the goal's agent to the economy state of the runner holding it. State.AgentName is
	/// first run through the legacy ID conversion.
	/// </summary>
	private SlotState getSlotState()
	{
		State.AgentName = StateLoader.LegacyAgentIDConversion( State.AgentName );
		var agent = game.economies.Agents.Find(a => a.id == State.AgentName);
		// An agent that cannot be found, or that no runner holds, falls back to "Luna", and State
		// is updated so later loads use the fallback.
		if( agent == null || !game.EconomyRunners.Values.Any( r => r.myState.Agent.Value.id == agent.id ) ) {
			agent = game.economies.Agents.Find(a => a.id == "Luna");
			State.AgentName = agent.id;
		}
		// Returns the first runner state whose agent matches, or null if none matches.
		return game.EconomyRunners.Values
			.Where( r => r.myState.Agent.Value.id == agent.id )
			.Select( r => r.myState )
			.FirstOrDefault();
	}

	private void BindTracking(GameObject g)
	{
		// Each investment level change after the first that is above 1 adds one to the progress.
		slotState.InvestmentLevel
			.Skip(1)	// Ignore if already exists
			.Where( amount => amount > 1 )
			.TakeUntil(StopTracking)
			.Subscribe( _ => ProgressCurrentAmount(1L) )
			.AddTo(g);
	}
}

public class PlayerGoalItemBoss : PlayerGoalItem
{
	RewardService rewards;

	public PlayerGoalItemBoss(PlayerGoalData data, PlayerGoalState state, RewardService rwrds) : base(data, state)
	{
		rewards = rwrds;
		BindGoalLong();
	}

	public override void BindConditions(GameObject g)
	{
		// Every reward event whose source is BossCompleted adds one, so one boss completion that
		// gives several rewards counts several times.
		rewards.RewardGiven
			.TakeUntil(StopTracking)
			.Where( rg => rg.Source == IncomeType.BossCompleted )
			.Subscribe( _ => ProgressCurrentAmount(1L) )
			.AddTo(g);
	}
}

public class PlayerGoalItemReachBossFights : PlayerGoalItem
{
	PlayerData player;

	public PlayerGoalItemReachBossFights(PlayerGoalData data, PlayerGoalState state, PlayerData p) : base(data, state)
	{
		player = p;
		BindGoalLong();
	}

	public override void BindConditions(GameObject g)
	{
		// Mirrors the lifetime boss count, capped at the target.
		player.LifeTimeBossesBeat
			.TakeUntil(StopTracking)
			.Subscribe( bosses => SetCurrentAmount(bosses) )
			.AddTo(g);
	}
}

public class PlayerGoalItemUnlocked : PlayerGoalItem
{
	GameService game;
	PlayerData player;

	public PlayerGoalItemUnlocked(PlayerGoalData data, PlayerGoalState state, GameService g, PlayerData p) : base(data, state)
	{

		game = g;
		player = p;
		BindGoalLong();
	}

	public override void BindConditions(GameObject g)
	{
		// reachAgents goals mirror the unlocked-agent total. Every other type adds one for each
		// change to the lifetime unlock count.
		if( Data.Goal.Type == PlayerGoalType.reachAgents ) {
			game.UnlockedAgents
				.TakeUntil(StopTracking)
				.Subscribe( unlocked => SetCurrentAmount(unlocked) )
				.AddTo(g);
		}
		else {
			player.LifetimeAgentsUnlocked
				.Skip(1)	// Ignore starting unlocks
				.TakeUntil(StopTracking)
				.Subscribe( _ => ProgressCurrentAmount(1L) )
				.AddTo(g);
		}
	}
}

public class PlayerGoalItemUpgrade : PlayerGoalItem
{
	RewardService rewards;

	public PlayerGoalItemUpgrade(PlayerGoalData data, PlayerGoalState state, RewardService rwrds) : base(data, state)
	{
		rewards = rwrds;
		BindGoalLong();
	}

	public override void BindConditions(GameObject g)
	{
		UpgradeGoal b = Data.Goal as UpgradeGoal;

		// Only gem upgrades are tracked. For any other UpgradeCurrency nothing is subscribed, so
		// this item never progresses.
		if( b.UpgradeCurrency == CurrencyType.Gem ) {
			rewards.RewardGiven
				.TakeUntil(StopTracking)
				.Select( rg => rg.Source == IncomeType.GemShopPurchase )
				.Where( gemUpg => gemUpg )
				.Subscribe( _ => ProgressCurrentAmount(1L) )
				.AddTo(g);
		}
	}
}

public class PlayerGoalItemObjectClick : PlayerGoalItem
{
	GameService game;
	UIState uiState;

	public PlayerGoalItemObjectClick(PlayerGoalData data, PlayerGoalState state, GameService g, UIState us) : base(data, state)
	{
		game = g;
		uiState = us;
		BindGoalLong();
	}

	public override void BindConditions(GameObject g)
	{
		ObjectClickGoal og = Data.Goal as ObjectClickGoal;

		// For sound and music targets each toggle after the first value counts once, whether it
		// turns the setting on or off.
		if( og.ClickTarget == ClickTarget.Sounds ) {
			game.Player.SoundsOn
				.Skip(1)
				.TakeUntil(StopTracking)
				.Subscribe( _ => ProgressCurrentAmount(1L) )
				.AddTo(g);
		}
		else if( og.ClickTarget == ClickTarget.Music ) {
			game.Player.MusicOn
				.Skip(1)
				.TakeUntil(StopTracking)
				.Subscribe( _ => ProgressCurrentAmount(1L) )
				.AddTo(g);
		}
		else {
			// Matches by substring: a click counts when the clicked object's name contains the
			// ClickTarget name.
			uiState.ObjectClicks
				.TakeUntil(StopTracking)
				.Where( objName => objName.Contains(og.ClickTarget.ToString()) )
				.Subscribe( _ => ProgressCurrentAmount(1L) )
				.AddTo(g);
		}
	}
}

public class PlayerGoalItemAppointment : PlayerGoalItem
{
	public PlayerGoalItemAppointment(PlayerGoalData data, PlayerGoalState state) : base(data, state)
	{
		BindGoalLong();
	}

	public override void BindConditions(GameObject g)
	{
		// Waits for the first positive amount and starts the timer once. Take(1) stops further
		// amount changes from starting more timers.
		State.CurrentAmount
			.Where( ca => ca > 0L )
			.Take(1)
			.Subscribe( _ => bindAppointmentTimer(g) )
			.AddTo(g);
	}

	private void bindAppointmentTimer(GameObject g)
	{
		// Adds 10000000 every second until completion. With a target of 30000000 and a starting
		// amount of 1, the third tick gives 30000001 and completes the goal.
		Observable.Interval(TimeSpan.FromSeconds(1))
			.TakeUntil(StopTracking)
			.Subscribe( _ => ProgressCurrentAmount(10000000L) )
			.AddTo(g);
	}
}

public class PlayerGoalItemVisit : PlayerGoalItem
{
	PlayerData player;

	public PlayerGoalItemVisit(PlayerGoalData data, PlayerGoalState state, PlayerData p) : base(data, state)
	{
		player = p;
		BindGoalLong();
	}

	public override void BindConditions(GameObject g)
	{
		VisitGoal vg = Data.Goal as VisitGoal;
		// Skips the first location value. Each later location whose text contains the goal's
		// location adds one.
		player.Location
			.Skip(1)
			.TakeUntil(StopTracking)
			.Where( l => l.Contains(vg.Location) )
			.Subscribe( _ => ProgressCurrentAmount(1L) )
			.AddTo(g);
	}
}

public class PlayerGoalItemUnlockTier : PlayerGoalItem
{
	FollowersLeaderboardService leaderboards;

	public PlayerGoalItemUnlockTier(PlayerGoalData data, PlayerGoalState state, FollowersLeaderboardService l) : base(data, state)
	{
		leaderboards = l;
		BindGoalLong();
	}

	public override void BindConditions(GameObject g)
	{
		// Each leaderboard tier change after the first value adds one.
		leaderboards.CurrentLeaderboardTier
			.Skip(1)
			.TakeUntil(StopTracking)
			.Subscribe( _ => ProgressCurrentAmount(1L) )
			.AddTo( g );
	}
}

public class PlayerGoalItemCloth : PlayerGoalItem
{
	RewardService rewards;

	public PlayerGoalItemCloth(PlayerGoalData data, PlayerGoalState state, RewardService rwrds) : base(data, state)
	{
		rewards = rwrds;
		BindGoalLong();
	}

	public override void BindConditions(GameObject g)
	{
		// Counts every reward event whose reward type is addToCloth. The filter runs before
		// TakeUntil, but completion still ends the stream.
		rewards.RewardGiven
			.Where( r => r.Reward.Type == RewardType.addToCloth)
			.TakeUntil(StopTracking)
			.Subscribe( _ => ProgressCurrentAmount(1L) )
			.AddTo( g );
	}
}


public class PlayerGoal
{
	public PlayerGoalType Type;
	public BigDouble Amount;

	/// <summary>
	/// A shared static instance of type none with amount 0, used as a placeholder goal.
	/// </summary>
	public static PlayerGoal NOT_IMPLEMENTED = new PlayerGoal{ Type = PlayerGoalType.none, Amount = 0L };
}

/// <summary>
/// Parameters for currency gain and spend goals. Action decides between accumulating gains and
/// matching a balance, and Source filters by income type, where Any accepts every source.
/// </summary>
public class CurrencyGoal : PlayerGoal
{
	public CurrencyActionType Action;
	public CurrencyType Currency;
	public IncomeType Source;
}

/// <summary>
/// Only UpgradeCurrency is read by PlayerGoalItemUpgrade here.
/// </summary>
public class UpgradeGoal : PlayerGoal
{
	public CurrencyType UpgradeCurrency;
	public int MinTarget;
	public int MaxTarget;
}

/// <summary>
/// ClickTarget selects between the sound toggle, the music toggle and object-name matching.
/// </summary>
public class ObjectClickGoal : PlayerGoal
{
	public ClickTarget ClickTarget;
	public int MinTarget;
	public int MaxTarget;
}

/// <summary>
/// Placements lists the placements whose finished ads count toward the goal.
/// </summary>
public class WatchAdGoal : PlayerGoal
{
	public List<AdPlacement> Placements;
}

public class RandomTargetGoal : PlayerGoal
{
	public int MinTarget;
	public int MaxTarget;
}

/// <summary>
/// The location text must appear within the player's location for a visit to count.
/// </summary>
public class VisitGoal : PlayerGoal
{
	public string Location;
}

/// <summary>
/// The menu whose openings count toward the goal.
/// </summary>
public class UIStateGoal : PlayerGoal
{
	public Menu Menu;
}
