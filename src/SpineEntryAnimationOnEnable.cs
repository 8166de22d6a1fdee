/*
 * Plays the entry animation once, without looping, on track 0 at Start and again on each later
 * enable.
 */
using UnityEngine;
using Spine.Unity;

    public class SpineEntryAnimationOnEnable : MonoBehaviour {
        public string entryAnimation;
        public SkeletonGraphic animator;
        bool initialized;

        void Start() {
            TriggerAnimation();
        }
        void OnEnable () {
            // The flag skips the OnEnable that comes before Start.
            if (initialized)
                TriggerAnimation();
        }
        void TriggerAnimation() {
            initialized = true;
            animator.AnimationState.SetAnimation(0, entryAnimation, false);
            // Applies the new animation's first frame immediately.
            animator.Update(0);
            animator.LateUpdate();
        }
    }
