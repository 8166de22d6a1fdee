/*
 * Plays Spine clips for the cat according to CatAdRunner.CatState: a sleeping clip, or a random
 * clip from a randomly chosen level's list. Each time a clip completes, the state is forced back
 * to Idle, so CatAdWorldManager can choose the next state.
 */
using System;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UniRx;
using Zenject;

[RequireComponent(typeof(SkeletonAnimation))]
public class CatAnimationController : MonoBehaviour {
	[Inject] private PlayerData playerData;
    [Inject] private CatAdRunner catRunner;

    private System.Random random = new System.Random();

	/// <summary>
	/// Indexed by cat level; the random level starts at 1, so entry 0 is never picked.
	/// </summary>
	[SerializeField] private List<CatLevelAnimations> catAnimations;

	SkeletonAnimation skeletonAnimation;
	int catAnimationIndex;

	void Start() {
        skeletonAnimation = GetComponent<SkeletonAnimation>();

        // Forcing notify re-emits Idle even when it is already the value; with looping clips this
        // runs at the end of each loop.
        skeletonAnimation.state.Complete += (a) => {
            catRunner.CatState.SetValueAndForceNotify(CatAnimationState.Idle);
        };
        
        catRunner.CatState.Where(s => s == CatAnimationState.Sleeping)
            .Subscribe(s => {
                PlayCatClip("Cat_Sleeping1");
            })
            .AddTo(this);

        // random.Next excludes its upper bound: level 1 picks 1, level 3 picks 1 to 3, level 5
        // picks 1 to 4.
        catRunner.CatState.Where(s => s == CatAnimationState.Active)
            .Subscribe(s => {
                // Select a random cat
                var randomLevel = random.Next(1, System.Math.Min(CatAdRunner.AVAILABLE_REWARD_LEVELS, playerData.CatRewardLevel.Value + 1));
				SetCatLevel(randomLevel);
            })
            .AddTo(this);
	}

	void SetCatLevel(int catLevel) {
		catAnimationIndex = catLevel;
		// Only levels below the last index play, e.g. with 6 entries levels up to 4; otherwise the
		// current clip keeps playing.
		if(catLevel < catAnimations.Count - 1) 
			TriggerCatAnimation();
	}

	void TriggerCatAnimation() {
		if(catAnimations.Count <= catAnimationIndex)
			return;

		CatLevelAnimations currentLevel = catAnimations[catAnimationIndex];
		// The int overload of Range excludes its upper bound, so every entry can be picked.
		CatAnimation anim = currentLevel.animations[UnityEngine.Random.Range(0, currentLevel.animations.Length)];
		PlayCatClip(anim.name);
	}

	void PlayCatClip(string clipName) {
		// Track 0, looping.
		skeletonAnimation.state.SetAnimation(0, clipName, true);

		// Apply the new animation immediately
		skeletonAnimation.Update(0f);
		// Pushes the new pose to the rendered mesh without waiting for the next frame.
		skeletonAnimation.LateUpdate();
	}
}

[Serializable]
public class CatLevelAnimations {
	public CatAnimation[] animations;
}

[Serializable]
public class CatAnimation {
	public string name;
	public int loops;
}
