/*
 * Wires the friend-invite panel: one text shows the invited-friend count and another shows the
 * profit bonus as a percentage, both updating through subscriptions that end with the component.
 * The button logs in to Facebook first, or sends an app request if already logged in.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using UniRx;
using Zenject;

public class FriendViewerManager : MonoBehaviour
{
    [Inject] FacebookService facebook;
    [Inject] FriendViewerService fvs;
    [Inject] private PlayerData player;

    [SerializeField] private Button AddFriendAgentButton;
    [SerializeField] private FacebookManager facebookManager;
    [SerializeField] private Text FriendViewerAmountText;
    [SerializeField] private Text FriendBonusAmountText;

    void Start()
    {
        bindAddFriendViewerButton();
        bindFriendViewerAmount();
        bindFriendBonusAmount();
    }

    private void bindFriendBonusAmount()
    {
        // The multiplier becomes a percent gain: 1.25 gives (0.25 * 100) = 25, shown as "+25%".
        fvs.CurrentProfitBonus
            .Select(lb => Convert.ToInt32((lb - 1) * 100))
            .Select(lb => "+" + lb.ToString() + "%")
            .SubscribeToText(FriendBonusAmountText)
            .AddTo(this);
    }

    private void bindFriendViewerAmount()
    {
        player.FriendsInvited
            .Select(fi => fi.ToString())
            .SubscribeToText(FriendViewerAmountText)
            .AddTo(this);
    }

    private void bindAddFriendViewerButton()
    {
        AddFriendAgentButton.OnClickAsObservable().Subscribe (_ => {
            // A tap while logged out only starts login and does not send a request.
            if(!facebook.IsLoggedToFacebook.Value) { facebookManager.Login("AddFriendButton"); } else { facebookManager.Apprequest(); }
        }).AddTo (this);
    }
}
