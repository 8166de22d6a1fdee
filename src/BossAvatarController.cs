/*
 * Drives the boss character's Spine animations during a boss fight, reacting to UI level state and
 * the boss timer. StartBossFight first collects the clips whose names start with the location plus
 * SWIPE_SUFFIX, then plays an entry clip followed two seconds later by VS_2. After that, each
 * completed clip whose name does not start with "Boss_" cues a random clip from the collected
 * list, unless the level is already completed or failed. Those two end states play the boss win or
 * loss clip.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Spine.Unity;
using UniRx;
using UnityEngine;
using Zenject;

[RequireComponent(typeof(SkeletonRenderer))]
public class BossAvatarController : AbstractAvatarController
{
    [Inject] private GameSettings settings;
    [Inject] private GameService game;
    [Inject] private LevelRunner levelRunner;
    [Inject] private BossRunner bossRunner;
    [Inject] private UIState uiState;
    private int animationLevel = 1;
    /// <summary>
    /// Filled by StartBossFight; CueNextAnimation picks from it, and indexing an empty list throws.
    /// </summary>
    private List<string> BossAnimationClipNames = new List<string>();

    private System.Random random = new System.Random();
    private string currentActivityClip = String.Empty;

    private void Start()
    {
        this.animationController.CompletedClips.Where(
            te =>
                (!te.Animation.Name.StartsWith("Boss_") &&
                 this.uiState.LevelState.Value != UILevelState.BOSS_LEVEL_COMPLETED &&
                 this.uiState.LevelState.Value != UILevelState.BOSS_LEVEL_FAILED)
            ).Subscribe(this.CueNextAnimation).AddTo(this);
        // Maps remaining time t to a level from 1 to 3; with a duration of 60: t = 60 gives 1, t =
        // 30 gives 2, t = 0 gives 1 + 3 = 4, clamped to 3.
        this.bossRunner.BossTimer.Select(t => Math.Min(3,
                (int) (1 + 3 * (this.settings.BossLevelDurationSeconds - t) / this.settings.BossLevelDurationSeconds)))
            .Subscribe((int level) => this.animationLevel = level).AddTo(this);
        // A failed level counts as a win for the boss, and a completed level as a loss.
        this.uiState.LevelState.Where(l => l == UILevelState.BOSS_LEVEL_FAILED)
            .Subscribe(_ => AnimateBossWin())
            .AddTo(this);
        this.uiState.LevelState.Where(l => l == UILevelState.BOSS_LEVEL_COMPLETED)
            .Subscribe(_ => AnimateBossLoss())
            .AddTo(this);
    }

    public void SetAvatar(Avatar avatar)
    {
        this.BindToAvatar(avatar, false);
    }

    public void StartBossFight(string location)
    {
        this.BossAnimationClipNames =
            this.animationController.AnimationClipNames.Where(a => a.StartsWith(location + SWIPE_SUFFIX)).ToList();
        this.animationController.PlayClip("Boss_Entry");
        Observable.Timer(TimeSpan.FromSeconds(2)).Subscribe((_) =>
        {
            var entry = animationController.PlayClip("VS_2");
            entry.MixDuration = 0;
        }).AddTo(this);
    }

    public void AnimateBossWin()
    {
        this.animationController.PlayClip("Boss_Win");
    }

    public void AnimateBossLoss()
    {
        this.animationController.PlayClip("Boss_Lose");
    }

    private void CueNextAnimation(Spine.TrackEntry previous)
    {
        var nextClip = this.BossAnimationClipNames[this.random.Next(this.BossAnimationClipNames.Count)];
        // When the random pick repeats the clip that just finished, nothing new is played.
        if (previous.Animation.Name == nextClip)
        {
            return;
        }

        var next = this.animationController.PlayClip(nextClip, int.MaxValue, 0f, true);
        // After a VS clip the bones are reset and the mix is zeroed, so the next clip starts from
        // the setup pose without blending out of the VS pose.
        if (previous.Animation.Name.StartsWith("VS"))
        {
            this.skeletonRenderer.Skeleton.SetBonesToSetupPose();
            next.mixDuration = 0f;
        }
    }
}
