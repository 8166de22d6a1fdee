/*
 * Drives the player's Spine avatar animation from game state: tapping, skill activations, boss
 * level phases, menus, rewards and tutorial clips all write a single playerState property, and
 * listeners on its (previous, current) transitions pick which clip to play. Start builds the clip
 * pools for the current location, then wires the triggers that write the state and the listeners
 * that react to it. CurrentTrackEntry is the one shared handle to the playing clip; clip-complete
 * and loop-done events use it to decide whether to move to the next clip or state. Tapping
 * intensity also sets the playback speed of the tapping and skill clips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Spine;
using Spine.Unity;
using Zenject;

[RequireComponent(typeof(SkeletonRenderer))]
public class PlayerAvatarController : AbstractAvatarController
{
	public const string TO_ACTIVE_ANIMATION = "Tap_Intro";
	public const string TO_IDLE_ANIMATION = "Tap_Outro";
	public const string WARDROBE_REACTION_PREFIX = "Wardrobe_NewShirt";
	public const string GENERIC_IDLE_PREFIX = "Generic_Idle";

	[Inject] private UIState uiState;
	[Inject] private TappingService tappingService;
	[Inject] private SkillRunner skillRunner;
	[Inject] private TimeService timeService;
	[Inject] private RewardService rewardService;

	/// <summary>
	/// Built from playerState in Start, so BindAnimationStateListeners must run after it has been
	/// assigned.
	/// </summary>
	private IObservable<Pair<PlayerAnimationState>> playerStateTransitions;
	private ReactiveProperty<float> AnimationSpeed;
	/// <summary>
	/// The clip this controller last started; completion events for any other clip name are ignored
	/// while it is set.
	/// </summary>
	private TrackEntry CurrentTrackEntry;
	private string CurrentActivityClip;
	/// <summary>
	/// Time of the last PlayNextActivityAnimation call, from timeService; OnLoopDone uses it to
	/// decide when an active clip has run long enough.
	/// </summary>
	private Int64 activityClipActivatedTimestamp;

	private ReactiveProperty<PlayerAnimationState> playerState = new ReactiveProperty<PlayerAnimationState>(PlayerAnimationState.IDLE);
	private ReactiveProperty<PlayerTutorialState> tutorialState = new ReactiveProperty<PlayerTutorialState>(PlayerTutorialState.NONE);

	/// <summary>
	/// The states that tapping and skill changes may override; boss, wardrobe, story, energy drink
	/// and tutorial states are left alone until their own exit events.
	/// </summary>
	private List<PlayerAnimationState> CorePlayerStates = new List<PlayerAnimationState>() {
		PlayerAnimationState.IDLE,
		PlayerAnimationState.ACTIVE,
		PlayerAnimationState.SKILL_BOOST_1,
		PlayerAnimationState.SKILL_BOOST_2,
		PlayerAnimationState.SKILL_BOOST_3,
		PlayerAnimationState.SKILL_BOOST_4
	};
	/// <summary>
	/// Clip names for the current location, rebuilt by SetupLocationAnimations whenever the
	/// location changes.
	/// </summary>
	private List<string> IdleAnimationPool = new List<string>();
	private List<string> SwipeAnimationPool = new List<string>();
	private string Skill1Animation = string.Empty;
	private string Skill2Animation = string.Empty;
	private string Skill3Animation = string.Empty;
	private string Skill4Animation = string.Empty;
	private System.Random random = new System.Random();

	public override void Awake()
	{
		base.Awake();
	}

	private void Start()
	{
		// Subscribing before the first idle clip is picked lets a location delivered on
		// subscription fill the pools; with an empty idle pool PlayRandomIdleClip simply returns.
		player.Location.Subscribe(SetupLocationAnimations).AddTo(this);
		BindToAvatar(player.Avatar);
		PlayRandomIdleClip();

		// The property replays its current state on subscribe, so the first real change already
		// arrives as a (previous, current) pair, and no same-state pair fires at startup.
		playerStateTransitions = playerState.Pairwise();

		// Wardrobe-like menus come from ParentMenuOpen, with CharacterCreation also taken from
		// MenuOpen; DistinctUntilChanged stops the merged stream from repeating one menu.
		uiState.ParentMenuOpen.Merge(uiState.MenuOpen.Where(m => m == Menu.CharacterCreation))
			.DistinctUntilChanged()
			.Subscribe(MenuChange)
			.AddTo(this);

		// Reacts only to clothing rewards received while the avatar is in the wardrobe state.
		rewardService.RewardGiven.Where(r => r.Reward.Type == RewardType.addToCloth && InWardrobe()).Subscribe(_ => TriggerWardrobeItemChangeAnimation()).AddTo(this);

		animationController.EndClip.Subscribe(te =>
		{
			// While a tutorial clip is active, completions go to the tutorial handler, except
			// during boss states, which keep their own clip sequence.
			if(tutorialState.Value == PlayerTutorialState.NONE || InBossAnimation())
			{
				OnClipComplete(te);
			}
			else
			{
				OnTutorialClipComplete(te);
			}
		}).AddTo(this);
		animationController.LoopDone.Subscribe(OnLoopDone).AddTo(this);

		// maintain a reference to the current track entry to reapply time scale adjustments after animation state change
		animationController.skeletonAnimation.state.Dispose += te =>
		{
			if(CurrentTrackEntry == te)
			{
				CurrentTrackEntry = null;
			}
		};

		// Speed is 1 plus tapping intensity, and 1 before any intensity arrives; for example,
		// intensity 0.5 gives 1.5.
		AnimationSpeed = tappingService.TappingIntensity.Select(ti => 1 + ti).StartWith(1).ToReactiveProperty();
		// Changes the speed of the running clip only in the tapping and skill states; idle and
		// every non-core clip keep their own speed.
		AnimationSpeed.Where(_ => (InCoreState() && playerState.Value != PlayerAnimationState.IDLE && CurrentTrackEntry != null))
					  .Subscribe((s) => CurrentTrackEntry.timeScale = s).AddTo(this);

		// Each animation event name is adjusted for the avatar's voice style and queued as a Play
		// audio event.
		animationController.AnimationEvents.Select(ApplyVoiceStyleToAudioEvent)
						   .Subscribe(e => AudioController.Instance.QueueEvent(new AudioEvent(e, AUDIOEVENTACTION.Play))).AddTo(this);

		BindAnimationStateTriggers();
		BindAnimationStateListeners();
	}

	/// <summary>
	/// Wardrobe and CharacterCreation both enter WARDROBE; any other menu returns to the core
	/// state, but only when leaving WARDROBE, so boss or story states are not interrupted.
	/// </summary>
	public void MenuChange(Menu menu)
	{
		switch(menu)
		{
			case Menu.Wardrobe:
			case Menu.CharacterCreation:
				playerState.Value = PlayerAnimationState.WARDROBE;
				break;
			default:
				switch(playerState.Value)
				{
					case PlayerAnimationState.WARDROBE:
						SetCorePlayerState();
						break;
				}
				break;
		}
	}

	/// <summary>
	/// Each CombineLatest discards its values and only re-triggers, so any change to tapping or to
	/// one of the four skill flags re-runs GetCoreState, which reads the current values itself.
	/// </summary>
	public void BindAnimationStateTriggers()
	{
		// Set core player state
		tappingService.IsTapping
					  .CombineLatest(skillRunner.SkillActive(SkillSlot.SKILL_SLOT_ONE), (t, s1) => s1)
					  .CombineLatest(skillRunner.SkillActive(SkillSlot.SKILL_SLOT_TWO), (s1, s2) => s2)
					  .CombineLatest(skillRunner.SkillActive(SkillSlot.SKILL_SLOT_THREE), (s1, s2) => s2)
					  .CombineLatest(skillRunner.SkillActive(SkillSlot.SKILL_SLOT_FOUR), (s1, s2) => s2)
					  .Where(_ => InCoreState())
					  .Subscribe(_ => SetCorePlayerState()).AddTo(this);

		// A completed boss stage plays the win sequence unless the avatar is in the wardrobe.
		levelRunner.CompletedStage.Where(cs => cs.Type == LevelType.boss && !InWardrobe()).Subscribe(_ => playerState.Value = PlayerAnimationState.BOSS_WIN).AddTo(this);
		uiState.LevelState.Where(l => l == UILevelState.BOSS_LEVEL_FAILED).Subscribe(_ =>
		{
			playerState.Value = PlayerAnimationState.BOSS_LOSE;
			// Resetting intensity drops AnimationSpeed back to 1, so the lose clips play at normal
			// speed.
			tappingService.TappingIntensity.Value = 0;
		}).AddTo(this);
		uiState.LevelState.Where(l => l == UILevelState.BOSS_LEVEL_INIT).Subscribe(_ => playerState.Value = PlayerAnimationState.BOSS_INIT_1).AddTo(this);
		uiState.LevelState.Where(l => l == UILevelState.BOSS_LEVEL_ACTIVE).Subscribe(_ =>
		{
			SetCorePlayerState();
			tappingService.TappingIntensity.Value = 0;
		}).AddTo(this);
		// Leaves the win or lose clip only when the stage is completed while one of those two
		// states is still set.
		uiState.LevelState.Where(l => l == UILevelState.CORE_STAGE_COMPLETED &&
									 (playerState.Value == PlayerAnimationState.BOSS_LOSE || playerState.Value == PlayerAnimationState.BOSS_WIN))
				.Subscribe(_ => SetCorePlayerState()).AddTo(this);
		// Each time the story sequence opens, the state is held at STORY_SEQUENCE until the next
		// Menu.None, then the core state is restored.
		uiState.ParentMenuOpen.Where(m => m == Menu.StorySequence)
								.Do(_ => playerState.Value = PlayerAnimationState.STORY_SEQUENCE)
								.SelectMany(_ => uiState.ParentMenuOpen.Where(m_ => m_ == Menu.None).Take(1))
								.Subscribe(_ => SetCorePlayerState()).AddTo(this);

		// A skill recharge interrupts whatever state is current; OnClipComplete returns to the
		// core state when the drink clip ends.
		skillRunner.SkillRecharges.Subscribe(_ => playerState.Value = PlayerAnimationState.ENERGY_DRINK).AddTo(this);
	}

	public void BindAnimationStateListeners()
	{
		playerState.Where(ps => ps == PlayerAnimationState.WARDROBE).Subscribe(_ => TriggerWardrobeIdleAnimation()).AddTo(this);
		// The tap intro plays only when tapping starts from idle; entering ACTIVE from a skill
		// state starts no clip here.
		playerStateTransitions.Where(t => t.Current == PlayerAnimationState.ACTIVE && t.Previous == PlayerAnimationState.IDLE)
							  .Subscribe(_ => PlayTapIntro())
							  .AddTo(this);
		// Any entry into IDLE, from whatever state, plays the tap outro clip.
		playerStateTransitions.Where(t => t.Current == PlayerAnimationState.IDLE).Subscribe(_ => CurrentTrackEntry = animationController.PlayClip(TO_IDLE_ANIMATION)).AddTo(this);

		playerStateTransitions.Where(t => t.Current == PlayerAnimationState.BOSS_INIT_1).Subscribe(_ => PlayVsAnimation()).AddTo(this);
		playerStateTransitions.Where(t => t.Current == PlayerAnimationState.BOSS_INIT_2).Subscribe(_ => CleanupVsAnimation()).AddTo(this);
		playerStateTransitions.Where(t => t.Current == PlayerAnimationState.BOSS_WIN).Subscribe(_ => TriggerBossLevelWin()).AddTo(this);
		playerStateTransitions.Where(t => t.Current == PlayerAnimationState.BOSS_LOSE).Subscribe(_ => TriggerBossLevelLose()).AddTo(this);

		playerStateTransitions.Where(t => t.Current == PlayerAnimationState.SKILL_BOOST_1).Subscribe(_ => TriggerSkillBoost(SkillSlot.SKILL_SLOT_ONE)).AddTo(this);
		playerStateTransitions.Where(t => t.Current == PlayerAnimationState.SKILL_BOOST_2).Subscribe(_ => TriggerSkillBoost(SkillSlot.SKILL_SLOT_TWO)).AddTo(this);
		playerStateTransitions.Where(t => t.Current == PlayerAnimationState.SKILL_BOOST_3).Subscribe(_ => TriggerSkillBoost(SkillSlot.SKILL_SLOT_THREE)).AddTo(this);
		playerStateTransitions.Where(t => t.Current == PlayerAnimationState.SKILL_BOOST_4).Subscribe(_ => TriggerSkillBoost(SkillSlot.SKILL_SLOT_FOUR)).AddTo(this);

		playerStateTransitions.Where(t => t.Current == PlayerAnimationState.ENERGY_DRINK).Subscribe(_ => TriggerEnergyDrink()).AddTo(this);
	}

	private void OnTutorialClipComplete(TrackEntry te)
	{
		tutorialState.Value = PlayerTutorialState.NONE;
		AfterTutorialClip();
	}

	/// <summary>
	/// The name check ignores completions of clips that were replaced before they ended, so a stale
	/// completion cannot advance the state.
	/// </summary>
	private void OnClipComplete(TrackEntry te)
	{
		if(CurrentTrackEntry != null && te.Animation.Name != CurrentTrackEntry.Animation.Name)
		{
			return;
		}
		switch(playerState.Value)
		{
			case PlayerAnimationState.IDLE:
			case PlayerAnimationState.ACTIVE:
				// Tutorial steps 0 and 1 leave the avatar on the finished clip; from step 2 on, a
				// new idle or swipe clip follows.
				if(player.TutorialStep.Value > 1)
				{
					PlayNextActivityAnimation();
				}
				break;
			case PlayerAnimationState.BOSS_INIT_1:
				// Only the end of VS_1 moves the boss intro on; the end of the pause clip before
				// it is ignored.
				if(te.Animation.Name == "VS_1")
				{
					playerState.Value = PlayerAnimationState.BOSS_INIT_2;
				}
				break;
			case PlayerAnimationState.BOSS_INIT_2:
			case PlayerAnimationState.BOSS_WIN:
				// In both BOSS_INIT_2 and BOSS_WIN, only the end of the Boss_Win clip returns to
				// the core state.
				if(te.Animation.Name == "Boss_Win")
				{
					SetCorePlayerState();
				}
				break;
			case PlayerAnimationState.BOSS_LOSE:
				// After the one-shot lose clip ends, a looping lose clip plays until
				// CORE_STAGE_COMPLETED restores the core state.
				TriggerBossLevelLoseLoop();
				break;
			case PlayerAnimationState.WARDROBE:
				TriggerWardrobeIdleAnimation();
				break;
			case PlayerAnimationState.ENERGY_DRINK:
				SetCorePlayerState();
				break;
		}
	}

	/// <summary>
	/// Loop-done events end the blocking part of a tutorial clip and rotate swipe clips while the
	/// player keeps tapping.
	/// </summary>
	private void OnLoopDone(TrackEntry te)
	{
		if (tutorialState.Value != PlayerTutorialState.NONE)
		{
			tutorialState.Value = PlayerTutorialState.NON_BLOCKING;
		}

		if (playerState.Value == PlayerAnimationState.ACTIVE)
		{
			// Next(6, 10) returns 6 to 9 seconds, drawn again on every loop; for example, after 7
			// seconds in a clip the swipe clip changes if 6 was drawn but not if 9 was drawn.
			int secondsActiveAnimation = random.Next(6, 10);
			if (TimeSpan.FromTicks(timeService.NowTicks() - activityClipActivatedTimestamp).TotalSeconds > secondsActiveAnimation)
			{
				PlayNextActivityAnimation();
			}
		}
	}

	/// <summary>
	/// If the avatar is neither in the wardrobe nor past tutorial step 0, the tutorial state and
	/// clip are left as they are.
	/// </summary>
	public void AfterTutorialClip()
	{
		if(InWardrobe())
		{
			tutorialState.Value = PlayerTutorialState.NONE;
			TriggerWardrobeIdleAnimation();
		}
		else if(player.TutorialStep.Value > 0)
		{
			tutorialState.Value = PlayerTutorialState.NONE;
			TriggerCurrentActivityAnimation();
		}
	}

	private void SetupLocationAnimations(string location)
	{
		// The idle pool combines location-specific idle clips with generic idle clips that exist
		// in every location.
		IdleAnimationPool = animationController.AnimationClipNames.Where(a => a.StartsWith(location + PlayerAvatarController.IDLE_SUFFIX) ||
																				a.StartsWith(PlayerAvatarController.GENERIC_IDLE_PREFIX))
												  			  .ToList();

		SwipeAnimationPool = animationController.AnimationClipNames.Where(a => a.StartsWith(location + PlayerAvatarController.SWIPE_SUFFIX)).ToList();
		// A location with no swipe clips plays its idle clips while the player taps.
		SwipeAnimationPool = SwipeAnimationPool.Count > 0 ? SwipeAnimationPool : IdleAnimationPool;

		// Skill clip names are built from the location rather than looked up, so each location
		// needs clips with these exact names.
		Skill1Animation = location + PlayerAvatarController.SKILL_1_SUFFIX;
		Skill2Animation = location + PlayerAvatarController.SKILL_2_SUFFIX;
		Skill3Animation = location + PlayerAvatarController.SKILL_3_SUFFIX;
		Skill4Animation = location + PlayerAvatarController.SKILL_4_SUFFIX;
	}

	/// <summary>
	/// Writes only when the computed state differs, so an unchanged state emits no transition and
	/// restarts no clip.
	/// </summary>
	private void SetCorePlayerState()
	{
		PlayerAnimationState PlayerState = GetCoreState();
		if(PlayerState != playerState.Value)
		{
			playerState.Value = PlayerState;
		}
	}

	private bool InCoreState()
	{
		return CorePlayerStates.Contains(playerState.Value);
	}

	/// <summary>
	/// Priority is the first stacked skill, then tapping, then IDLE; for example, stacked skills
	/// [THREE, ONE] while tapping give SKILL_BOOST_3.
	/// </summary>
	private PlayerAnimationState GetCoreState()
	{
		PlayerAnimationState PlayerState = PlayerAnimationState.IDLE;
		bool IsTapping = tappingService.IsTapping.Value;

		if(skillRunner.StackedSkills.Count > 0)
		{
			switch(skillRunner.StackedSkills[0])
			{
				case SkillSlot.SKILL_SLOT_ONE:
					PlayerState = PlayerAnimationState.SKILL_BOOST_1;
					break;
				case SkillSlot.SKILL_SLOT_TWO:
					PlayerState = PlayerAnimationState.SKILL_BOOST_2;
					break;
				case SkillSlot.SKILL_SLOT_THREE:
					PlayerState = PlayerAnimationState.SKILL_BOOST_3;
					break;
				case SkillSlot.SKILL_SLOT_FOUR:
					PlayerState = PlayerAnimationState.SKILL_BOOST_4;
					break;
			}
		}
		else if(IsTapping)
		{
			PlayerState = PlayerAnimationState.ACTIVE;
		}

		return PlayerState;
	}

	private void PlayTapIntro()
	{
		CurrentTrackEntry = animationController.PlayClip(TO_ACTIVE_ANIMATION);
	}

	/// <summary>
	/// A looping tutorial clip repeats int.MaxValue times and a plain one plays once; either way,
	/// its completion goes through OnTutorialClipComplete.
	/// </summary>
	public void TriggerTutorialClip(string clip, bool loop = false)
	{
		tutorialState.Value = PlayerTutorialState.NON_BLOCKING;
		CurrentTrackEntry = animationController.PlayClip(clip, loop ? int.MaxValue : 1);
	}

	public Avatar GetAvatar()
	{
		return avatar;
	}

	private void PlayVsAnimation()
	{
		animationController.PlayClip("Boss_AvatarPause", 1);
		// The VS_1 clip starts two seconds after the pause clip, with mix duration 0 so it snaps
		// in without blending.
		Observable.Timer(TimeSpan.FromSeconds(2)).Subscribe(_ =>
		{
			CurrentTrackEntry = animationController.PlayClip("VS_1", 1);
			CurrentTrackEntry.mixDuration = 0;
		}).AddTo(this);
	}

	private void CleanupVsAnimation()
	{
		// Live animation transition does not reset animations to their setup pose therefore the manual set
		skeletonRenderer.Skeleton.SetBonesToSetupPose();
		// In BOSS_INIT_2 this plays a random idle clip, and the zero mix duration makes it start
		// without blending from VS_1.
		PlayNextActivityAnimation();
		if(CurrentTrackEntry != null)
		{
			CurrentTrackEntry.mixDuration = 0;
		}
	}

	/// <summary>
	/// In states other than ACTIVE, IDLE and BOSS_INIT_2 only the timestamp is updated and no clip
	/// starts.
	/// </summary>
	private void PlayNextActivityAnimation()
	{
		activityClipActivatedTimestamp = timeService.NowTicks();
		switch(playerState.Value)
		{
			case PlayerAnimationState.ACTIVE:
				TriggerActivityAnimation(NextActivityClip());
				break;
			case PlayerAnimationState.IDLE:
			case PlayerAnimationState.BOSS_INIT_2:
				PlayRandomIdleClip();
				break;
		}
	}

	private string NextActivityClip()
	{
		// If the random pick is the clip already playing, the next index is taken, wrapping
		// around; for example, in a pool of 3, index 2 becomes 0. In a one-clip pool the same clip
		// comes back.
		int idx = random.Next(SwipeAnimationPool.Count);
		if(CurrentTrackEntry != null && CurrentTrackEntry.Animation.Name == SwipeAnimationPool[idx])
		{
			idx = ++idx % SwipeAnimationPool.Count;
		}

		return SwipeAnimationPool[idx];
	}

	private void PlayRandomIdleClip()
	{
		if (IdleAnimationPool.Count == 0)
		{
			return;
		}
		string idleClip = IdleAnimationPool[random.Next(IdleAnimationPool.Count)];
		CurrentTrackEntry = animationController.PlayClipWithOptionalLooping(idleClip);
	}

	private void TriggerCurrentActivityAnimation()
	{
		// Any intensity above Mathf.Epsilon counts as tapping and gets a swipe clip; otherwise an
		// idle clip plays.
		if(tappingService.TappingIntensity.Value > Mathf.Epsilon)
		{
			TriggerActivityAnimation(NextActivityClip());
			return;
		}
		PlayRandomIdleClip();
	}

	private void TriggerActivityAnimation(string clip)
	{
		TriggerAnimation(clip, int.MaxValue);
	}

	private void TriggerAnimation(string clip, int loops)
	{
		if(CurrentTrackEntry != null && CurrentTrackEntry.Animation.Name == clip)
		{
			// This clip is already being played (this is needed let the current activity animations play out til the end)
			return;
		}
		CurrentTrackEntry = animationController.PlayClip(clip, loops);
		// Speed is applied only above 1, so at rest the clip keeps the time scale PlayClip gave
		// it.
		if(AnimationSpeed.Value > 1)
		{
			CurrentTrackEntry.timeScale = AnimationSpeed.Value;
		}
	}

	private bool InWardrobe()
	{
		return playerState.Value == PlayerAnimationState.WARDROBE;
	}

	private bool InBossAnimation()
	{
		return playerState.Value == PlayerAnimationState.BOSS_INIT_1 ||
			   playerState.Value == PlayerAnimationState.BOSS_INIT_2 ||
			   playerState.Value == PlayerAnimationState.BOSS_LOSE ||
			   playerState.Value == PlayerAnimationState.BOSS_WIN;
	}

	private void TriggerBossLevelWin()
	{
		CurrentTrackEntry = animationController.PlayClip("Boss_Win");
	}

	private void TriggerBossLevelLose()
	{
		CurrentTrackEntry = animationController.PlayClip("Boss_Lose");
	}

	private void TriggerSkillBoost(SkillSlot slot)
	{
		string clip = string.Empty;
		switch(slot)
		{
			case SkillSlot.SKILL_SLOT_ONE:
				clip = Skill1Animation;
				break;
			case SkillSlot.SKILL_SLOT_TWO:
				clip = Skill2Animation;
				break;
			case SkillSlot.SKILL_SLOT_THREE:
				clip = Skill3Animation;
				break;
			case SkillSlot.SKILL_SLOT_FOUR:
				clip = Skill4Animation;
				break;
		}
		// Skill clips loop int.MaxValue times and are replaced only when the core state changes.
		CurrentTrackEntry = animationController.PlayClip(clip, int.MaxValue);
	}

	private void TriggerBossLevelLoseLoop()
	{
		CurrentTrackEntry = animationController.PlayClip("Boss_Loser", int.MaxValue);
	}

	private void TriggerWardrobeIdleAnimation()
	{
		CurrentTrackEntry = animationController.PlayRandomClipWithPrefix("Wardrobe_Idle");
	}

	private void TriggerWardrobeItemChangeAnimation()
	{
		// Skips while a reaction clip is still playing, so several rewards in a row do not restart
		// it.
		if(CurrentTrackEntry != null && CurrentTrackEntry.Animation.Name.StartsWith(WARDROBE_REACTION_PREFIX))
		{
			return;
		}
		CurrentTrackEntry = animationController.PlayRandomClipWithPrefix(WARDROBE_REACTION_PREFIX);
	}

	private void TriggerEnergyDrink()
	{
		CurrentTrackEntry = animationController.PlayClip("EnergyDrinkActivate");
	}
}
