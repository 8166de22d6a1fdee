/*
 * Plays a falling-cookie Spine animation that matches the player's cat reward level, and keeps the
 * object inactive while the level is 0 or below. Each new level is paired with the one before it,
 * so a drop in level jumps to the animation's last frame instead of replaying the fall.
 */
using UnityEngine;
using Zenject;
using Spine.Unity;
using Spine;
using UniRx;

[RequireComponent (typeof(SkeletonAnimation))]
public class CookieAnimationController : MonoBehaviour {
  [Inject] private PlayerData playerData;
  
  private SkeletonAnimation skeletonAnimation;

  
  void Start() {
    skeletonAnimation = GetComponent<SkeletonAnimation>();
      
    playerData.CatRewardLevel.Select(l => l > 0).SubscribeToActive(gameObject).AddTo(this);
    // StartWith(0) gives the first value a previous level of 0, so it plays from the start.
    playerData.CatRewardLevel.StartWith(0).Pairwise().Subscribe(p => TriggerCookieAnimation(p.Current, p.Previous)).AddTo(this);
  }

  private void TriggerCookieAnimation(int currentCatLevel, int previousCatLevel) {
    if (currentCatLevel < 1) {
      return;
    }
    
    TrackEntry trackEntry = skeletonAnimation.AnimationState.SetAnimation(0, "UI_CookieFall_" + currentCatLevel, false);
    trackEntry.mixDuration = 0;
    if (currentCatLevel < previousCatLevel) {
      trackEntry.TrackTime = trackEntry.Animation.Duration;
    }
  }
}
