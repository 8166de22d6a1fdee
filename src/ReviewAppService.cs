using System;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Asking the player for a store review. The answer is kept in the player's ReviewState: "none"
/// until asked, the source of the review once given, NEEDS_IMPROVEMENT when the player declined.
/// Ready only while the player has neither reviewed nor declined.
/// </summary>
public class ReviewAppService
{
    public const string NOT_ASKED = "none";
    public const string NEEDS_IMPROVEMENT = "needs_improvement";

    [Inject] private PlayerData player;
    [Inject] private GameSettings settings;

    public IObservable<bool> ReadyForReview;

    [Inject]
    private void Init()
    {
        ReadyForReview = player.HasReviewed.CombineLatest(player.ReviewState, (reviewed, state) => !reviewed && state == NOT_ASKED);
    }

    /// <summary>
    /// Opens the game's store page; source names where the player said yes.
    /// </summary>
    public void ReviewGame(string source)
    {
        player.ReviewState.Value = source;
        player.HasReviewed.Value = true;
        Application.OpenURL(settings.AndroidUpdateUrl);
    }

    public void NeedsImprovement()
    {
        player.ReviewState.Value = NEEDS_IMPROVEMENT;
    }
}
