/*
 * Forces a Spine SkeletonAnimator to pose its skeleton at once, on Start and on every later
 * re-enable.
 */
using UnityEngine;
using Spine.Unity;

public class SkeletonAnimatorApplyOnEnable : MonoBehaviour {

    public SkeletonAnimator skeletonAnimator;

    bool initialized = false;

    void Start() {
        TriggerAnimation();
    }

    void OnEnable() {
        // The flag skips the first OnEnable, which runs before Start.
        if (initialized) {
            TriggerAnimation();
        }
    }

    void TriggerAnimation() {
        initialized = true;
        skeletonAnimator.Translator.Apply(skeletonAnimator.Skeleton);
        skeletonAnimator.Update();
        skeletonAnimator.LateUpdate();
    }
}
