/*
 * Chooses which backdrop location is shown and plays its Spine in, idle and out clips.
 * ResolvedLocation combines the player's location, tutorial step and level data, replacing the
 * location with a tutorial backdrop while the tutorial lasts. It is applied only while no menu,
 * Agents or StorySequence is open. The Wardrobe menu swaps in the "Wardrobe" backdrop and back.
 * Boss-fight menu states switch the current backdrop clips between their _BossFight and _Idle
 * clips. ActivateLocation replaces the shared currentLocation and currentAnimations state.
 */
using System;
using System.Linq;
using Spine.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class BackdropController : MonoBehaviour
{
	[Inject]
	PlayerData player;
	[Inject]
	UIState uiState;
	[Inject]
	LevelRunner levelRunner;
	
	[SerializeField]
	Animator sceneContentAnimator;

	[SerializeField]
	Animator sceneAgentsAnimator;
	
	string currentLocation;
	/// <summary>
	/// Starts empty, which marks the first activation in ActivateLocation.
	/// </summary>
	SkeletonAnimation[] currentAnimations = new SkeletonAnimation[]{};

	public ReadOnlyReactiveProperty<string> ResolvedLocation;
	
	void Start()
	{
		ResolvedLocation = Observable.CombineLatest(player.Location, player.TutorialStep, levelRunner.CurrentData, ResolveLocation).ToReadOnlyReactiveProperty();
		
		ResolvedLocation.Where(_ => uiState.ParentMenuOpen.Value == Menu.None || uiState.ParentMenuOpen.Value == Menu.Agents || uiState.ParentMenuOpen.Value == Menu.StorySequence).Subscribe(loc => { ActivateLocation(loc, true); }).AddTo(this);
		// Pairwise emits only from the second menu value on, comparing the previous and current
		// menus.
		uiState.ParentMenuOpen.Pairwise().Where(p => p.Current == Menu.Wardrobe && (p.Previous == Menu.None || p.Previous == Menu.Agents || currentLocation != "Wardrobe")).Select(_ => "Wardrobe").Subscribe(loc => { sceneContentAnimator.SetTrigger("WardrobeEnter"); ActivateLocation(loc); }).AddTo(this);
		// Leaving the wardrobe restores the resolved location and replays the agents' entrance.
		uiState.ParentMenuOpen.Pairwise().Where(p => (p.Current == Menu.None || p.Current == Menu.Agents) && currentLocation == "Wardrobe").Subscribe(_ => { sceneContentAnimator.SetTrigger("WardrobeExit"); ActivateLocation(ResolvedLocation.Value, true); }).AddTo(this);
		
		uiState.MenuOpen.Where(m => m == Menu.BossActive).Subscribe(_ => { ActivateBossFight(); }).AddTo(this);
		// Leaving BossComplete or BossLevelFail for any menu, or BossActive for None, returns
		// backdrops to idle.
		uiState.MenuOpen.Pairwise().Where(p => p.Previous == Menu.BossComplete || p.Previous == Menu.BossLevelFail || (p.Previous == Menu.BossActive && p.Current == Menu.None)).Subscribe(_ => { DectivateBossFight(); }).AddTo(this);
	}

	string ResolveLocation(string location, int tutorialStep, LevelData cd)
	{
		// Example: step 0 gives TutorialCreateCharacter; steps 2 up to INSIDECLUB-1 give the
		// entrance; later steps below level 20 with no prestige give the lobby; otherwise the
		// player's location is kept.
		string resolvedLocation = location;
		
		// Tutorial backdrop
		if (tutorialStep <= 1)
		{
			resolvedLocation = "TutorialCreateCharacter";
		}
		else if (tutorialStep > 1 && tutorialStep < TutorialService.INSIDECLUB)
		{
			resolvedLocation = "TutorialNightclubEntrance";
		}
		else if (tutorialStep >= TutorialService.INSIDECLUB && cd.Level < 20 && player.PrestigesDone.Value == 0)
		{
			resolvedLocation = "TutorialLobby";
		}

		return resolvedLocation;
	}
	
	void ActivateBossFight()
	{
		foreach (var anim in currentAnimations)
		{
		    // Backdrops without a _BossFight clip keep their current clip.
		    var bossFight = FindClipWithSuffix(anim, "_BossFight");
		    if (bossFight != null)
		    {
		        anim.state.SetAnimation(0, bossFight, true);
		    }
		}
	}

	void DectivateBossFight()
	{
		foreach (var anim in currentAnimations)
		{
		    var idle = FindIdleClip(anim);
		    if (idle != null)
		    {
		        anim.state.SetAnimation(0, idle, true);
		    }
		}
	}

	void ActivateLocation(string location, bool agentsEnter = false)
	{
		// Repeated emissions of the same location do nothing.
		if (location == currentLocation)
		{
			return;
		}

		if (currentAnimations.Length > 0)
		{
			// Play out
			foreach (var anim in currentAnimations)
			{
				var outClip = FindOutClip(anim);
				var currentAnim = anim;
				var out_ = anim.state.SetAnimation(0, outClip, false);
				// By the time the out clip completes, currentAnimations holds the new location's
				// set; an object reused by that set stays active.
				out_.Complete += entry => {
					if (!currentAnimations.Contains(currentAnim))
					{
						currentAnim.gameObject.SetActive(false);	
					}
				};
			}
		}

		// Captured before currentAnimations is replaced, to detect the very first activation.
		bool anyActive = currentAnimations.Length > 0;
		currentLocation = location;
		currentAnimations = GetAnimation(location);
		foreach (var anim in currentAnimations)
		{
			anim.gameObject.SetActive(true);
		
			var inClip = FindInClip(anim);
			var idle = FindIdleClip(anim);
		
			var in_ = anim.state.SetAnimation(0, inClip, false);
			// A zero mix makes the in clip start without blending from the out clip.
			in_.mixDuration = 0f;
			
			// Idle is queued to loop right after the in clip ends.
			anim.state.AddAnimation(0, idle, true, 0);
			
			if (!anyActive)
			{
				// On the first activation the in clip jumps to its end, so the backdrop appears
				// already settled.
				in_.TrackTime = in_.Animation.Duration;
			}
		}

		if (agentsEnter)
		{
			sceneAgentsAnimator.SetTrigger("AgentsEnter");
		}
	}

	SkeletonAnimation[] GetAnimation(string location)
	{
		var resource = "BG_" + location;
		var bgRoot = transform.Find(resource);
		// Only descendants of the "BG_" + location node whose names contain the location are used,
		// including inactive ones.
		return bgRoot.GetComponentsInChildren<SkeletonAnimation>(true).Where(a => a.name.Contains(location)).ToArray();
	}
	
	string FindInClip(SkeletonAnimation animation)
	{
		return FindClipWithSuffix(animation, "_In");
	}
	
	string FindIdleClip(SkeletonAnimation animation)
	{
		return FindClipWithSuffix(animation, "_Idle");
	}
	
	string FindOutClip(SkeletonAnimation animation)
	{
		return FindClipWithSuffix(animation, "_Out");
	}

	string FindClipWithSuffix(SkeletonAnimation animation, string suffix)
	{
		// Returns the first clip name ending with the suffix, or null if there is none.
		return animation.Skeleton.Data.Animations.Select(a => a.Name).Where(a => a.EndsWith(suffix)).FirstOrDefault();
	}
}
