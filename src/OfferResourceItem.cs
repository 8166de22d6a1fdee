/*
 * Puts an offer's reward text into a UI Text: a fixed description when no reward is given, or a
 * live amount recomputed whenever the player's coins or prestige likes change. A reward of any
 * other type leaves the text unchanged. Setup must store the player data and settings before the
 * bindings read them, and each subscription ends with this component.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class OfferResourceItem : MonoBehaviour
{
  [SerializeField]
  Text DescText;

  PlayerData player;
  GameSettings settings;

  public void Setup(PlayerData pd, GameSettings gs, string desc, Reward reward = null)
  {
    player = pd;
    settings = gs;

    if (reward != null)
    {
      if (reward.Type == RewardType.multiplyCoins)
      {
        bindCoinsToText(reward.Amount.ToFloat());
      }
      else if (reward.Type == RewardType.multiplyPrestigeLikes)
      {
        bindPrestigeLikesText(reward.Amount.ToFloat());
      }
    }
    else
    {
      DescText.text = desc;
    }
  }

  private void bindCoinsToText(float multiplier)
  {
    // Example: multiplier 3, 100 coins and GoalMinCoins 10 give 100 * 2 + 10 = 210 before
    // formatting.
    player.Coins
      .Select(m => m * (multiplier - 1) + settings.GoalMinCoins)
      .Select(reward => Big.BigString.ToString(reward, 2))
      .DistinctUntilChanged()
      .SubscribeToText(DescText)
      .AddTo(this);
  }

  private void bindPrestigeLikesText(float multiplier)
  {
    player.PrestigeLikes
      .Select(p => p * (multiplier - 1) + settings.GoalMinLikes)
      .Select(reward => Big.BigString.ToString(reward, 2))
      .DistinctUntilChanged()
      .SubscribeToText(DescText)
      .AddTo(this);
  }
}
