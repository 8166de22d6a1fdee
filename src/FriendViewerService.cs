/*
 * Turns Facebook login and the invited-friend count into a profit multiplier that starts at 1 and
 * is capped at MaxFriendBonusX.
 */
using UniRx;
using UnityEngine;
using Zenject;

public class FriendViewerService
{
    [Inject] FacebookService facebook;
    [Inject] private PlayerData player;
    [Inject] private GameSettings settings;

    public ReactiveProperty<float> CurrentProfitBonus;

    [Inject]
    private void Init()
    {
        // Logged out gives bonus 0, so the multiplier is 1. Logged in with 3 friends and
        // FriendBonusX 0.05 gives 1.15, unless the cap is lower.
        CurrentProfitBonus = Observable.CombineLatest(
                facebook.IsLoggedToFacebook,
                player.FriendsInvited,
                (logged, invited) => ((logged ? 1 : 0) * invited * settings.FriendBonusX)
                ) .Select(bonus => Mathf.Min(1f + bonus, settings.MaxFriendBonusX))
                  .DistinctUntilChanged()
                  .StartWith(1)
                  .ToReactiveProperty();
    }
}
