/*
 * Drives a non-player avatar's look and animation. SetAvatar applies the tint, material overrides
 * and item data. BindAgentAnimations then keeps it playing random clips for a location, picking
 * the idle and swipe pools by clip-name prefix. A new random clip starts once the current one has
 * used up its randomly drawn loop count. Changes in tapping switch between the swipe and idle
 * pools, after a random delay when tapping starts. Calling BindAgentAnimations again replaces both
 * of its subscriptions.
 */
using UnityEngine;
using Zenject;
using System.Collections.Generic;
using System.Linq;
using System;
using Spine.Unity;
using UniRx;

/*
 * This class handles the rendering of an avatar as well as animations.
 * */
public class OtherAvatarController : AbstractAvatarController
{
	[Inject]
	private TappingService tappingService;

	private IDisposable AgentAnimationSubscription;
	private IDisposable TappingAnimationSubscription;

	private int CurrentLoops;

	private bool swipeAnimationActive;

	private List<string> IdleAnimationPool = new List<string>();
	private List<string> SwipeAnimationPool = new List<string>();

	public void SetAvatar(Avatar avatar, bool useStencil, bool superstar, Color? tint = null)
	{
		globalTint = !tint.HasValue ? Color.clear : tint.Value;

		if (useStencil) {
			avatarAssetManager.SetupStencilMaterialOverrides (skeletonRenderer);
		} else {
			skeletonRenderer.CustomMaterialOverride.Clear ();
		}
			
		BindToAvatar (avatar, true, useStencil);

		// An avatar with no equipped items gets a random outfit instead.
		if (avatar.EquippedItems.Count() == 0)
		{
			RandomizeAvatar(true);
		}
    }

	public void TriggerAnimation(string clipName, bool loop = false)
	{
		// A looping trigger plays int.MaxValue times, which in practice never ends.
		animationController.PlayClip (
			clipName,
			loop ? int.MaxValue : 1,
			0.0f,
			true
		);
	}

	public void BindAgentAnimations(string location)
	{
		//Get all animations that would be suited for the current location
		IdleAnimationPool = animationController.AnimationClipNames
			.Where(a => a.StartsWith(location + IDLE_SUFFIX) || a.StartsWith("Generic_Idle")).ToList();

		SwipeAnimationPool = animationController.AnimationClipNames
			.Where(a => a.StartsWith(location + SWIPE_SUFFIX)).ToList();
		
		if (TappingAnimationSubscription != null)
		{
			TappingAnimationSubscription.Dispose ();
		}

		TappingAnimationSubscription = tappingService.IsTapping
			.SelectMany (t => ScheduleSwipeAnimationChange (t))
			.Subscribe()
			.AddTo (this);

		if (AgentAnimationSubscription != null)
		{
			AgentAnimationSubscription.Dispose ();
		}

		//Start a new random clip once the current one has finished its loops.
		AgentAnimationSubscription = animationController.CompletedClips
			.Subscribe ((t) => {
				// CurrentLoops counts down the playthroughs that StartRandomClip queued, one per
				// completion event.
				CurrentLoops--;

				if (CurrentLoops <= 0)
				{
					StartRandomClip(UnityEngine.Random.Range(0f, 0.5f), tappingService.IsTapping.Value);
				}
			})
			.AddTo (this);

		//Start with a random clip at a random offset
		StartRandomClip (UnityEngine.Random.Range (0f, 0.5f), tappingService.IsTapping.Value);
	}

	private IObservable<long> ScheduleSwipeAnimationChange(bool swiping)
	{
		if (!swiping) {
			// Stopping switches back at once, while starting waits a random 0 to 5 seconds;
			// MaybeStartSwipingClip reads IsTapping again, so a tap that has ended in the meantime
			// changes nothing.
			return Observable.Return (1L).Do(_ => MaybeStartSwipingClip ());
		} else {
			return Observable.Timer (TimeSpan.FromSeconds (UnityEngine.Random.Range (0f, 5f))).Do(__ => MaybeStartSwipingClip());
		}
	}

	private void MaybeStartSwipingClip() {
		// swipeAnimationActive keeps repeated events from restarting a clip that already matches
		// the tapping state.
		if (tappingService.IsTapping.Value && !swipeAnimationActive)
		{
			swipeAnimationActive = true;
			StartRandomClip (UnityEngine.Random.Range (0f, 0.5f), true);
		}
		else if (!tappingService.IsTapping.Value && swipeAnimationActive) {
			swipeAnimationActive = false;
			StartRandomClip (UnityEngine.Random.Range (0f, 0.5f), false);
		}
	}

	private void StartRandomClip (float relativeOffset = 0f, bool swipeClip = false)
	{
		// Draws 1 to 3 loops, since the int overload of Random.Range leaves out its upper bound.
		CurrentLoops = UnityEngine.Random.Range (1, 4);

		// A location with no swipe clips plays its idle clips while the player taps.
		var pool = swipeClip && SwipeAnimationPool.Count > 0 ? SwipeAnimationPool : IdleAnimationPool;
		var randomClip = pool [UnityEngine.Random.Range(0, pool.Count)];

		var track = animationController.PlayClip (randomClip, CurrentLoops, relativeOffset, true);
		// Blends from the previous clip over 0.2 seconds.
		track.MixDuration = 0.2f;
	}
}
