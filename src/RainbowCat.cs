/*
 * Resets the cat to idle each time its rainbow animation finishes another loop.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;

public class RainbowCat : MonoBehaviour
{
    [Inject]
    CatAdRunner catRunner;

    Animator rainbowCatAnimator;
    IObservable<float> rainbowCatLoops;

    void Start()
    {
        rainbowCatAnimator = GetComponent<Animator>();

        // The floored normalizedTime is the loop count, so DistinctUntilChanged emits only when a
        // new loop begins, e.g. a step from 0.9 to 1.1 emits 1.
        rainbowCatLoops = rainbowCatAnimator.GetBehaviour<ObservableStateMachineTrigger>().OnStateUpdateAsObservable()
            .Select(s => Mathf.Floor(s.StateInfo.normalizedTime))
            .DistinctUntilChanged()
            .Skip(1); // Ignore the loop the animation was spawned into.
        
        // ForceNotify publishes even when CatState already holds Idle.
        rainbowCatLoops
            .Subscribe(se => catRunner.CatState.SetValueAndForceNotify(CatAnimationState.Idle))
            .AddTo(this);
    }
}
