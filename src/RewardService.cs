/*
 * Applies rewards to player state and reports each one on the RewardGiven subject. GiveReward and
 * completed in-app purchases both send a Reward to AddResourceReward for currency types, which
 * snapshots the balance before and after the change. All other types go to AddReward, which
 * records no amounts. Consumable purchases grant on every completion; durable ones grant only
 * while their product ID is not yet owned, and the ID is recorded afterwards. Reward parses
 * "typeXamount" strings, and RewardExt sorts types into resource, multiply and other groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using Zenject;
using UnityEngine;
using Big;

//------------------------------------------------------

public class RewardService
{
	//------------------------------------------------------
	// Dependencies
	[Inject] GameService game;
	[Inject(Id = "Root")] GameObject root;
	[Inject] IAPService IAPs;
	[Inject] GameSettings settings;

	//------------------------------------------------------
	// Public Data
	
	public Subject<RewardGiven> RewardGiven = new Subject<RewardGiven>();
	
	//------------------------------------------------------
	// Initialiser
	
	[Inject]
	void Init()
	{
		// Give out rewards

		IAPs.IAPCompleted.Where(iap => iap.Item.IAPType == IAPType.consumable).Subscribe((iap) => {
			AddIAPReward(iap.Item, IncomeType.Iap);
		}).AddTo(root);

		// AddIAPReward records the product ID after granting, so later completion events for the
		// same durable product are filtered out here.
		IAPs.IAPCompleted.Where(iap => iap.Item.IAPType == IAPType.durable)
            .Where(iap => !game.Player.OwnedDurableBundleIDs.Contains(iap.Item.ProductID))
            .Subscribe((iap) => {
			AddIAPReward(iap.Item, IncomeType.Iap);
		}).AddTo(root);
	}

	//------------------------------------------------------
	// Rewards

	public RewardGiven GiveReward(Reward reward, IncomeType incomeType)
	{
		// Unlike the purchase path, this also hands the result back to the caller.
		var result = reward.isResourceReward() ? AddResourceReward(reward, incomeType) : AddReward(reward, incomeType);
		RewardGiven.OnNext (result);

		return result;
	}

	void AddIAPReward(IAPItem item, IncomeType incomeType)
	{
		AddOneIAPReward(item.Reward, incomeType);
		// Each extra reward is emitted on its own, so one purchase can raise several RewardGiven
		// events.
		foreach (Reward reward in item.ExtraRewards) {
			// Empty extra-reward slots, null or with type none, are skipped.
			if (reward == null || reward.Type == RewardType.none) { continue; } 
			AddOneIAPReward(reward, incomeType);
		}
		if (item.IAPType == IAPType.durable && !game.Player.OwnedDurableBundleIDs.Contains (item.ProductID)) {
			game.Player.OwnedDurableBundleIDs.Add (item.ProductID);
		}
	}

	void AddOneIAPReward(Reward reward, IncomeType incomeType) 
	{
		var result = (reward.isResourceReward()) ? AddResourceReward (reward, incomeType) : AddReward (reward, incomeType);
		RewardGiven.OnNext (result);
	}

	RewardGiven AddResourceReward(Reward reward, IncomeType incomeType)
	{
		switch (reward.Type) {
		case RewardType.addToLikes:
			return AddResourceReward (reward, incomeType, 
				CurrencyType.Like, 
				() => game.Player.PrestigeLikes.Value, 
				() => game.AddFundsBufferedLikes (reward.Amount, incomeType.ToString ()));

		case RewardType.addToPrestigeLikes:
			return AddResourceReward (reward, incomeType, 
				CurrencyType.Like, 
				() => game.Player.PrestigeLikes.Value, 
				() => game.AddFundsPrestigeLikes (reward.Amount, incomeType.ToString ()));

		case RewardType.multiplyPrestigeLikes:
			return AddResourceReward (reward, incomeType, 
				CurrencyType.Like, 
				() => game.Player.PrestigeLikes.Value, 
				() => {
					BigDouble minLikes = settings.GoalMinLikes;
					// Grants max(min, min + (Amount − 1) × current), then RoundSmall(200). For
					// example, min 100, Amount 3 and 1000 current adds 2100, leaving 3100.
					game.AddFundsPrestigeLikes (BigDouble.Max (minLikes, 
						minLikes + (reward.Amount - 1) * game.Player.PrestigeLikes.Value).RoundSmall (200),
						incomeType.ToString ());
				});

		case RewardType.addToCoins:
			return AddResourceReward (reward, incomeType, 
				CurrencyType.Coin, 
				() => game.Player.Coins.Value, 
				() => game.AddFundsCoins (reward.Amount, incomeType.ToString ()));
				
		case RewardType.multiplyCoins:
			return AddResourceReward (reward, incomeType, 
				CurrencyType.Coin, 
				() => game.Player.Coins.Value, 
				() => {
					BigDouble minCoins = settings.GoalMinCoins;
					game.AddFundsCoins (BigDouble.Max (minCoins, 
						minCoins + (reward.Amount - 1) * game.Player.Coins.Value).RoundSmall (200),
					incomeType.ToString ());		
				});

		case RewardType.addToFollowers:
			return AddResourceReward (reward, incomeType, 
				CurrencyType.Follower, () => game.Player.Followers.Value * 1.0, 
				() => game.AddFundsFollowers (reward.Amount.ToInt (), incomeType.ToString ()));

		case RewardType.addToGems:
			return AddResourceReward (reward, incomeType, 
				CurrencyType.Gem, () => game.Player.Gems.Value * 1.0, 
				() => game.AddFundsGems (reward.IntAmount (), incomeType.ToString ()));

		default:
			// Every type isResourceReward accepts has a case above, so GiveReward only reaches
			// this when the type changes between checks.
			throw new System.SystemException ("Don't know what to do with reward: " + reward.Type);
		}
	}
	
	RewardGiven AddReward(Reward reward, IncomeType incomeType) 
	{
		switch (reward.Type) {
		case RewardType.multiplyCat:
			return AddReward (reward, incomeType, () => 
			{ 
				// Overwrites the multiplier rather than multiplying the stored value.
				game.Player.DurableCatMultiplier.Value = reward.Amount.ToFloat (); 
			});

		case RewardType.addToCloth:
			return AddReward (reward, incomeType, () => 
			{ 
				game.AddCloth(reward.Parameter); 
			});

		case RewardType.increaseSkillCount:
			return AddReward (reward, incomeType, () => 
			{ 
				var states = game.Player.SkillStates.Values.ToArray();
				for(int i = 0; i < states.Length; i++) {
					// Only add if they unlocked the skill!
					if(game.Player.Level.LevelNumber.Value >= settings.SkillUnlockLevels[i]) {
						// Charges are capped at 4; 3 charges plus an amount of 2 gives 4.
						states[i].ChargedRounds.Value = Math.Min(states[i].ChargedRounds.Value + reward.Amount.ToInt(), 4);
					}
				}
			});

		default:
			// The none type lands here, so giving NOT_IMPLEMENTED throws. Purchases skip none only
			// among extra rewards, not for the main reward.
			throw new System.SystemException ("Don't know what to do with reward: " + reward.Type);
		}
	}
	
	RewardGiven AddResourceReward(Reward reward, IncomeType incomeType, CurrencyType currency,
		Func<BigDouble> getter, Action rewardAction) 
	{
		// After − Before is the actual change, including any rounding or buffering done inside the
		// game calls.
		var before = getter.Invoke();
		rewardAction.Invoke();
		var after = getter.Invoke();

		return new RewardGiven 
		{ 
			Reward = reward,
			Before = before,
			After = after,
			Source = incomeType, 
			Currency = currency
		};
	}

	RewardGiven AddReward(Reward reward, IncomeType incomeType, Action rewardAction) 
	{
		rewardAction.Invoke();

		// Before, After and Currency keep their defaults for non-resource rewards.
		return new RewardGiven { Reward = reward, Source = incomeType };
	}
}

//------------------------

public class RewardGiven 
{
	public BigDouble Before;
	public BigDouble After;
	
	public Reward Reward;
	public IncomeType Source;
	public CurrencyType Currency;

	public Dictionary<string, string> asDictionary()
	{
		// Reports the configured Amount, not the After − Before difference.
		return new Dictionary<string, string> 
		{
			{ "Amount", this.Reward.Amount.ToString() },
			{ "Currency", this.Currency.ToString() },
			{ "IncomeType", this.Source.ToString() },
		};
	}
}

//------------------------

public class Reward 
{
	public RewardType Type;
	public BigDouble Amount;
	public string Parameter;

	public static Reward parseReward(string raw) 
	{
		// Splits on 'X': "addToCoinsX500" yields type addToCoins and amount 500. Parameter is
		// never set here, so a parsed addToCloth reward passes null to AddCloth.
		string[] parts = raw.Split("X".ToCharArray());
		var rewardType = TSVExtracting.asEnum<RewardType>(parts, 0, TSVExtracting.toError<RewardType>(parts));
		var rewardAmount = TSVExtracting.asBigDouble(parts, 1, TSVExtracting.toError<BigDouble>(parts));
		return new Reward { Type = rewardType, Amount = rewardAmount };
	}

	/// <summary>
	/// One shared instance with public, writable fields.
	/// </summary>
	public static Reward NOT_IMPLEMENTED = new Reward { Type = RewardType.none, Amount = 0 };

	public Dictionary<string, string> asDictionary()
	{
		var result = new Dictionary<string, string> 
		{
			{ "Type", this.Type.ToString() },
			{ "Amount", this.Amount.ToString() }
		};
		
		if (!string.IsNullOrEmpty (Parameter)) { result.Add ("Parameter", Parameter); }
		return result;
	}
}

//------------------------

public static class RewardExt
{
	/// <summary>
	/// Both types are also resource types; being a multiply reward does not exclude being a
	/// resource reward.
	/// </summary>
	public static bool isMultiplyReward(this Reward reward)
	{
		switch (reward.Type) {
		case RewardType.multiplyCoins:
		case RewardType.multiplyPrestigeLikes:
			return true;
		default:
			return false;
		}
	}
		
	public static bool isOtherReward(this Reward reward)
	{
		switch (reward.Type) {
		case RewardType.multiplyCat:
		case RewardType.addToCloth:
		case RewardType.increaseSkillCount:
			return true;
		default:
			return false;
		}
	}

	public static bool isResourceReward(this Reward reward)
	{
		switch (reward.Type) {
		case RewardType.addToGems:
		case RewardType.addToCoins:
		case RewardType.multiplyCoins:
		case RewardType.addToLikes:
		case RewardType.addToPrestigeLikes:
		case RewardType.multiplyPrestigeLikes:
		case RewardType.addToFollowers:
			return true;
		default:
			return false;
		}
	}

	public static int IntAmount(this Reward reward) {
		return reward.Amount.ToInt();
	}
}
