/*
 * Resets a run for prestige. It saves the current earnings per second and puts each slot back to
 * zero investment with its default agent. It pays out followers, any unowned clothes, gems and
 * starting coins through the reward service, then appends the run to a capped history. Last, it
 * clears likes, bosses and skill timers, sends the level back to stage one, clears PrestigeOnGoing
 * and increments the prestige counter, which the history entry counts on.
 */
using Big;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using System;
using UniRx;




public class FametubeService
{
    [Inject] PlayerData player;
    [Inject] GameSettings settings;
    [Inject] GameService game;
    [Inject] Economies economies;
    [Inject] StateLoader stateLoader;
    [Inject] RewardService rewards;
    [Inject] LevelRunner levelRunner;
    [Inject] SkillRunner skillRunner;

    public ReactiveProperty<bool> PrestigeOnGoing = new ReactiveProperty<bool>();
    public Subject<bool> PrestigeBreakDownCompleted = new Subject<bool>();

    public void Prestige(List<string> clothRewards, int gemRwrd)
    {
        player.TEPSN = Convert.ToSingle(game.TotalEarningsPerSecond.Value.numerator);
        player.TEPSX = game.TotalEarningsPerSecond.Value.exponent;
        player.SlotStates.ForEach(slotState =>
        {
            // Slot is 1-based, so slot 1 reads AgentSlots[0]. UnlockedTimes is carried over and
            // everything else starts fresh; the new state goes in as JSON alongside the existing
            // slotState.
            stateLoader.parseSlotState(
                new SlotState
                {
                    InvestmentLevel = new LongReactiveProperty(0L),
                    Agent = new ReactiveProperty<Agent>(economies.Agents.Find(a => economies.AgentSlots[slotState.Slot - 1].defaultAgentId == a.id)),
                    Slot = slotState.Slot,
                    UnlockedTimes = new LongReactiveProperty(slotState.UnlockedTimes.Value),
                }.toJSON(),
                slotState
                );
        });

        player.CurrentCoStar.Value = string.Empty;
        // A negative follower count is clamped to 0, so prestige never takes followers away.
        var followersEarned = Math.Max(0, game.EarnedFollowers.Value);
        rewards.GiveReward(new Reward {Type = RewardType.addToFollowers, Amount=followersEarned}, IncomeType.Prestige);

        for(int i = 0; i < clothRewards.Count; i++) {
            // Clothes the player already owns are skipped rather than granted twice.
            if(!player.OwnedItems.Contains(clothRewards[i])) {
                rewards.GiveReward(new Reward { Type = RewardType.addToCloth, Amount = 1, Parameter = clothRewards[i]}, IncomeType.Prestige);
            }
        }

        if (gemRwrd > 0)
        {
            rewards.GiveReward(new Reward { Type = RewardType.addToGems, Amount = gemRwrd}, IncomeType.Prestige);
        }
        // Cleanup state
        levelRunner.LeftBossFight.Value = false;
        // Coins are zeroed first so that the following reward leaves exactly
        // InitialCoinsAfterPrestige.
        player.Coins.Value = new BigDouble(0);
        rewards.GiveReward(new Reward { Type = RewardType.addToCoins, Amount = settings.InitialCoinsAfterPrestige }, IncomeType.Prestige);
        player.CoinUpgrades.Value = 0;

        // Update PrestigeHistory
        player.LPLN = player.PrestigeLikes.Value.numerator;
        player.LPLX = player.PrestigeLikes.Value.exponent;
        // PrestigesDone is only incremented at the end, so +1 numbers this episode; after 4
        // prestiges it is episode 5.
        var d = new PrestigeEpisode
        {
            episode = player.PrestigesDone.Value + 1,
            location = player.Location.Value,
            likes = player.PrestigeLikes.Value,
            followers = followersEarned
        };

        player.PrestigeHistory.Add(d);
        // Oldest entries are dropped from the front, so only the latest PRESTIGE_HISTORY_LENGTH
        // runs are kept.
        while (player.PrestigeHistory.Count > GameSettings.PRESTIGE_HISTORY_LENGTH)
        {
            player.PrestigeHistory.RemoveAt(0);
        }

        // Setup defaults
        player.PrestigeLikes.Value = new BigDouble(0);
        player.PrestigeBosses.Clear();
        player.BufferedLikes.Value = new BigDouble(0);
        skillRunner.ResetSkillTimers();
        skillRunner.RechargeSkills(true);

        // A reactive property skips an equal value, so a level already at 1 is bumped to 2 first
        // to make setting it to 1 notify subscribers.
        if (player.Level.LevelNumber.Value == 1)
        {
			player.Level.LevelNumber.Value = 2;
        }

        player.Level.LevelNumber.Value = 1;
        // Forces notification even when the stage is already 1.
        player.Level.StageNumber.SetValueAndForceNotify(1);
        player.TapInvestmentLevel.Value = 1;
        player.CoStarTimer.Value = 0;

        PrestigeOnGoing.Value = false;

        player.PrestigesDone.Value++;
    }
}
