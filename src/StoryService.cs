/*
 * Runs the game's story sequences: it loads tiered NPC stories and one-off intro stories, builds
 * reactive views of which stories are open, current and where they are, and starts sequences when
 * progress, location or prestige events call for them. Zenject calls Init at injection; it parses
 * config, patches old saves, prepares talk animations and builds the derived streams. Initialize
 * runs later and wires the triggers that read those streams. Only one chain plays at a time,
 * tracked by the step and main fields. StoryEnded clears them and adds the finished id to
 * StoriesSeen, which in turn changes what is available.
 */
using UnityEngine;
using Zenject;
using System;
using System.Linq;
using System.Collections.Generic;
using UniRx;

public class StoryService : IInitializable {
	/// <summary>
	/// Fires for every step that starts, including continuation steps of a chained story, so a
	/// three-step chain produces three events.
	/// </summary>
	public Subject<StorySequence> StoryStarted = new Subject<StorySequence>();
	/// <summary>
	/// Carries the first sequence of a finished chain, or StorySequence.EMPTY when a prestige phase
	/// has nothing to show; bindUIStates acts only on non-EMPTY values.
	/// </summary>
	public Subject<StorySequence> StoryEnded = new Subject<StorySequence>();
	public Subject<string> NPCDiscovered = new Subject<string>();
	public Subject<bool> SuperstarMapIntroTrigger = new Subject<bool>();
	[Inject]UIState uiState;
	[Inject(Id="Root")] GameObject root;
	[Inject]LocalizationService loc;
	[Inject]PlayerData player;
	[Inject]SkillRunner skillRunner;
	[Inject]FametubeService fametubeService;
	[Inject]GameSettings settings;
	[Inject]LevelRunner levelRunner;
	[Inject]ApplicationStateService applicationStateService;
	[Inject]TimeService timeService;
	/// <summary>
	/// Keyed by story tier; each tier holds the NPC stories that can be played while
	/// player.StoryTier equals that key.
	/// </summary>
	public Dictionary<int, List<NPCStorySequence>> NPCStories;
	public Dictionary<string, StorySequence> IntroStories;
	/// <summary>
	/// Uncompleted NPC stories of the current tier; tiers missing from NPCStories are filtered out,
	/// so the list keeps its last value.
	/// </summary>
	public ReactiveProperty<List<NPCStorySequence>> CurrentAvailableStories;
	public const string FIRST_AGENT_UNLOCK = "Story.hireluna.1";
	public const string FIRST_AGENT_HIRESTEP = "Story.hireluna.2";
	public const string EMILY_UNLOCK_STORY = "Emily.Story_1.M.1";
	public const string BEACH_GYM_STORY_AFTER_PRESTIGE = "Emily.Story_1.S.1";
	public const string PRESTIGE_INTRO_STORY = "Story.prestigeintro";
	public const string PRESTIGE_AVAIL_STORY = "Story.prestigeavailable";
	public const string SKILL_INTRO_STORY = "Story.skillintro";
	public const string PRESTIGE_AFTER_FIRST_BREAKDOWN = "Story.firstprestigedone.1";

	/// <summary>
	/// The open story at the player's location whose first Start step is already in StoriesSeen, or
	/// NPCStorySequence.EMPTY.
	/// </summary>
	public ReactiveProperty<NPCStorySequence> CurrentNPCStory;
	public IObservable<List<NPCStorySequence>> StoriesOnOtherLocations;
	public IObservable<List<NPCStorySequence>> StoriesOnThisLocation;
	public ReactiveProperty<bool> StoryCooldownOn;

	/// <summary>
	/// Sequence currently on screen; EMPTY here means nothing is running, which both start methods
	/// require before beginning a new chain.
	/// </summary>
	StorySequence m_currentStorySequenceStep = StorySequence.EMPTY;
	/// <summary>
	/// First sequence of the running chain; it stays fixed while continuation steps replace the
	/// step field and is what StoryEnded reports.
	/// </summary>
	StorySequence m_currentStorySequenceMain = StorySequence.EMPTY;
	public Subject<bool> DBGSKIP = new Subject<bool>();

	/// <summary>
	/// Order matters: checkLegacySavefile may add ids and raise StoryTier before the derived
	/// streams take their first values.
	/// </summary>
	[Inject] void Init() {
		NPCStories = StoryConfigParser.parse();
		IntroStories = StoryConfigParser.parseOneOffs();
		checkLegacySavefile();
		setupTalkAnimations();
		// DistinctUntilChanged makes this emit only when the cooldown crosses zero, not on every
		// per-second decrement such as 120 to 119.
		StoryCooldownOn = player.StoryCooldown.Select(t => t > 0).DistinctUntilChanged().ToReactiveProperty();
		// Recomputed on any change to the StoriesSeen count or to the tier; StartWith gives
		// subscribers an empty list before the first real value.
		CurrentAvailableStories = (
			player.StoriesSeen.ObserveCountChanged(true).Merge(player.StoryTier).Where(_ => NPCStories.ContainsKey(player.StoryTier.Value))
		.Select(_ => NPCStories[player.StoryTier.Value].Where(npcStr => !npcStr.Completed(player.StoriesSeen)))
		).Select(Enumerable.ToList).StartWith(new List<NPCStorySequence>()).ToReactiveProperty();
		StoriesOnOtherLocations = CurrentAvailableStories.CombineLatest(player.Location, (cas, l) => cas.Where(
			c => !c.Completed(player.StoriesSeen) && l != c.Location).ToList()
			).StartWith(new List<NPCStorySequence>());
		// A story becomes current once its opening step has been seen and the player stands at its
		// location; DistinctUntilChanged stops repeats of the same story.
		CurrentNPCStory = player.StoriesSeen.ObserveCountChanged(true).Select(_ => true)
			.Merge(player.Location.Select(_ => true))
			.CombineLatest(CurrentAvailableStories, (_, cas) => cas.Where(c => !c.Completed(player.StoriesSeen))
				.Where(c => player.StoriesSeen.Contains(c.Start[0].id) && player.Location.Value == c.Location).FirstOr(() => NPCStorySequence.EMPTY))			
			.StartWith(NPCStorySequence.EMPTY).DistinctUntilChanged().ToReactiveProperty();
			
		// Stories here other than the current one, matched by the id of the first Start step.
		StoriesOnThisLocation = CurrentAvailableStories.CombineLatest(player.Location, (cas, l) => cas.Where(
			c => !c.Completed(player.StoriesSeen) && l == c.Location)).CombineLatest(CurrentNPCStory, (avail, curr) => 
				curr == NPCStorySequence.EMPTY ? avail.ToList() : avail.Where(c => c.Start[0].id != curr.Start[0].id).ToList());
	}

	public void Initialize() {		
		// Shortens the tier cooldown to 60 seconds before any binding reads it.
		if(settings.DebugBuild) {
			settings.StoryTierCooldown = 60;
		}
		bindUIStates();
		bindTutorialStoryTriggers();
		bindLocationStoryTrigger();
		bindStoryCooldownTimer();
		bindAgentDiscovered();
		bindStoryTier();
		// Debug only: forces the running chain to end as if its last step had finished.
		if(settings.DebugBuild) DBGSKIP.Where(_ => m_currentStorySequenceMain != StorySequence.EMPTY).Subscribe(_ => StoryEnded.OnNext(m_currentStorySequenceMain)).AddTo(root);
	}

	void bindStoryTier() {
		// Prestige and tier-change bindings wait until tier 1, which the first prestige reaches;
		// Take(1) keeps them from being bound twice.
		player.StoryTier.Where(st => st >= 1).Take(1).Subscribe(_ => {
			bindPrestigeStoryTriggers();		
			bindStoryTierChange();
		}).AddTo(root);
		
		player.PrestigesDone.Where(pr => pr == 1 && player.StoryTier.Value == 0).Take(1).Subscribe(_ => {
			player.StoryTier.Value = 1;
		}).AddTo(root);

		// On resume, subtracts the time spent away from the cooldown, but only if a save exists
		// and a cooldown is running.
		applicationStateService.StateTransition.Where(t => t.IsResuming()).Where(_ => player.LastSaved > 0 && StoryCooldownOn.Value).Subscribe(_ => {
			advanceStoryCooldown();
		}).AddTo(root);

		if(player.LastSaved > 0) {
			advanceStoryCooldown();
		}

		// Deferred one frame so the derived story streams hold their start values before the tier
		// check reads them.
		Observable.NextFrame().Where(_ => player.PrestigesDone.Value > 0).Subscribe(_ => {
			checkForNewStoryTiersAvailable();
		}).AddTo(root);
	}

	void checkForNewStoryTiersAvailable() {
		// Example: tier 2 with every story completed, cooldown at 0 and tier 3 configured moves
		// the player to tier 3.
		if(!StoryCooldownOn.Value && CurrentAvailableStories.Value.Count == 0 && NPCStories.ContainsKey(player.StoryTier.Value + 1)) {			
			player.StoryTier.Value++;
		}
	}

	void advanceStoryCooldown(){
		// Treats the tick difference as TimeSpan ticks; with a 300 second cooldown, 120 seconds
		// away leaves 180, and 400 seconds away clamps to 0.
		var delta = (float)TimeSpan.FromTicks(timeService.NowTicks() - player.LastSaved).TotalSeconds;
		player.StoryCooldown.Value = Mathf.Max(0, player.StoryCooldown.Value - delta);
	}

	void bindAgentDiscovered() {
		// After the first prestige, finishing a MIDDLE story marks the agent whose id equals the
		// story's Npc as discovered, once per agent.
		StoryEnded.Where(se => player.PrestigesDone.Value > 0)
		.Where(se => se.Placement == StoryPlacement.MIDDLE)
		.Select(se => player.AgentStates.FirstOrDefault(ags => ags.Agent.id == se.Npc))
		.Where(ags => ags != null && !ags.Discovered.Value)
		.Subscribe(ags => {
			ags.Discovered.Value = true;
			NPCDiscovered.OnNext(ags.Agent.id);
		}).AddTo(root);
	}

	void bindStoryTierChange() {
		// True when every story of the tier is completed; the Aggregate AND starts at true, so a
		// tier with no stories also counts as done.
		var tierCooldown = player.StoriesSeen.ObserveCountChanged(true).CombineLatest(player.StoryTier, (_, t) => 
			NPCStories[t].Select(npcStory => npcStory.Completed(player.StoriesSeen)).Aggregate(true, (c, b) => c && b)
		);
		// Skip(1) drops the value computed on load, so a save with a finished tier does not
		// restart its cooldown.
		tierCooldown.Skip(1).Where(tcd => tcd).Subscribe(_ => {
			player.StoryCooldown.Value = settings.StoryTierCooldown;
		}).AddTo(root);

		// Skip(1) ignores the starting value; when the cooldown ends and a next tier exists, the
		// tier advances.
		StoryCooldownOn.Skip(1).Where(scd => !scd && NPCStories.ContainsKey(player.StoryTier.Value + 1)).Subscribe(_ => player.StoryTier.Value++).AddTo(root);
	}

	void bindStoryCooldownTimer() {
		// Decrements by one each second while the cooldown runs, floored at 0.
		Observable.Interval(TimeSpan.FromSeconds(1)).Where(_ => StoryCooldownOn.Value)
		.Select(_ => Mathf.Max(0, player.StoryCooldown.Value - 1))
		.Subscribe(t => player.StoryCooldown.Value = t).AddTo(root);
	}

	void checkLegacySavefile() {
		// Saves already past a tutorial's trigger point get that story marked as seen so it does
		// not replay; here the skills intro plays in its place.
		if(player.Level.LevelNumber.Value > 30 && !player.StoriesSeen.Contains(SKILL_INTRO_STORY)) {
			player.StoriesSeen.Add(SKILL_INTRO_STORY);
			bindTriggerSkillIntro();
		}

		if(player.LifeTimeBossesBeat.Value > 1) {
			if(!player.StoriesSeen.Contains(FIRST_AGENT_UNLOCK)) {
				player.StoriesSeen.Add(FIRST_AGENT_UNLOCK);	
			}
			var luna = player.AgentStates.Find(aState => aState.Agent.id == "Luna");
			if(!luna.Discovered.Value) {
				luna.Discovered.Value = true;
			}
		}
		if(player.StoriesSeen.Contains(EMILY_UNLOCK_STORY)) {			
			var emily = player.AgentStates.Find(aState => aState.Agent.id == "Emily");
			if(!emily.Discovered.Value) {
				emily.Discovered.Value = true;
			}
		}
		if(player.LifeTimeBossesBeat.Value > 4 && !player.StoriesSeen.Contains(PRESTIGE_INTRO_STORY)) {			
			player.StoriesSeen.Add(PRESTIGE_INTRO_STORY);
		}
		if(player.LifeTimeBossesBeat.Value > 6 && !player.StoriesSeen.Contains(PRESTIGE_AVAIL_STORY)) {			
			player.StoriesSeen.Add(PRESTIGE_AVAIL_STORY);
		}
		if(player.PrestigesDone.Value >= 1 && !player.StoriesSeen.Contains(PRESTIGE_AFTER_FIRST_BREAKDOWN)) {			
			player.StoriesSeen.Add(PRESTIGE_AFTER_FIRST_BREAKDOWN);
		}
		// Same tier-1 raise as the first-prestige binding, applied to saves that already
		// prestiged.
		if(player.PrestigesDone.Value >= 1 && player.StoryTier.Value == 0) {
			player.StoryTier.Value = 1;
		}
	}
	#region talk animations
	/// <summary>
	/// Localizes and prepares talk animations for every line of the intro stories and for all four
	/// phases of each NPC story.
	/// </summary>
	void setupTalkAnimations() {
		foreach (var e in IntroStories) {
			setupTalkAnimationForStorySequence(e.Value);
		}
		foreach (var e1 in NPCStories) {
			for(int i = 0; i < e1.Value.Count; ++i) {
				var npcStr = e1.Value[i];
				npcStr.LocalizedGreeting = localizeComment(npcStr.GreetingLocID);
				for(int j = 0; j < npcStr.Start.Count; ++j) {
					setupTalkAnimationForStorySequence(npcStr.Start[j]);
				}
				for(int j = 0; j < npcStr.Middle.Count; ++j) {
					setupTalkAnimationForStorySequence(npcStr.Middle[j]);
				}
				for(int j = 0; j < npcStr.Prestige.Count; ++j) {
					setupTalkAnimationForStorySequence(npcStr.Prestige[j]);
				}
				for(int j = 0; j < npcStr.End.Count; ++j) {
					setupTalkAnimationForStorySequence(npcStr.End[j]);
				}
			}
		}
	}

	void setupTalkAnimationForStorySequence(StorySequence ss) {
		// The opening line, both lines of each dialogue option and every end line each get text,
		// duration and sound.
		var s0 = localizeComment(ss.Start.LocID);
		ss.Start.SetupTalkAnimation(s0, getTalkAnimationLength(s0), getTalkAnimationSound(s0));
		for(int i = 0; i < ss.DialogueOptions.Count; ++i) {
			var opt = ss.DialogueOptions[i];
			var opt1Str = localizeComment(opt.Item1.LocID);
			var opt2Str = localizeComment(opt.Item2.LocID);
			opt.Item1.SetupTalkAnimation(opt1Str, getTalkAnimationLength(opt1Str), getTalkAnimationSound(opt1Str));
			opt.Item2.SetupTalkAnimation(opt2Str, getTalkAnimationLength(opt2Str), getTalkAnimationSound(opt2Str));
		}
		for(int i = 0; i < ss.EndDialogue.Count; ++i) {
			var ed = ss.EndDialogue[i];
			var edStr = localizeComment(ed.LocID);
			ed.SetupTalkAnimation(edStr, getTalkAnimationLength(edStr), getTalkAnimationSound(edStr));
		}
	}

	string localizeComment(string s) {
		return loc.Text(s);
	}
	#endregion
	void bindLocationStoryTrigger() {
		// Skip(1) drops the replayed current location, so only a real move cancels a pending
		// middle story.
		var locationChanged = player.Location.Skip(1).Select(_ => true);

		// After a location emission (post-prestige), waits for a level above 80, a current and
		// next level that are not boss levels, and no open menu; it fires at most once per visit
		// and is dropped if the player moves.
		var middleStory = player.Location.Where(_ => player.PrestigesDone.Value > 0)
			.DelayFrame(1, FrameCountType.EndOfFrame)
			.SelectMany(_ => player.Level.LevelNumber
			.CombineLatest(uiState.MenuOpen, (l, m) => l > 80 && levelRunner.CurrentData.Value.Type != LevelType.boss && levelRunner.LevelDatas.next(l).Type != LevelType.boss && m == Menu.None)
				.Where(middle => middle).Select(__ => StoryPlacement.MIDDLE).TakeUntil(locationChanged).Take(1));
		var startLocationStory = 
			player.Location.Where(_ => player.PrestigesDone.Value > 0 && player.Level.LevelNumber.Value == 1).DelayFrame(1, FrameCountType.EndOfFrame).Select(_ => StoryPlacement.START);

		middleStory.Select(_ => getNPCStorySequence())
			.Where(npcss => npcss != NPCStorySequence.EMPTY)
			.Where(npcss => npcss.OkToShow(player.StoriesSeen, StoryPlacement.MIDDLE))
			.Subscribe(npcss =>	startNPCStory(npcss.Middle)).AddTo(root);
		startLocationStory.Select(_ => getNPCStorySequence())
			.Where(npcss => npcss != NPCStorySequence.EMPTY)
			.Where(npcss => npcss.OkToShow(player.StoriesSeen, StoryPlacement.START))
			.Subscribe(npcss => {
				// Set directly so the story counts as current before its opening step lands in
				// StoriesSeen.
				CurrentNPCStory.Value = npcss;
				startNPCStory(npcss.Start);
			}).AddTo(root);
	}

	void bindPrestigeStoryTriggers() {
		// Plays the PRESTIGE phase when a prestige begins, otherwise emits EMPTY so listeners
		// still get an end event for this phase.
		fametubeService.PrestigeOnGoing.Where(pon => pon).Select(_ => getNPCStorySequence())
			.Subscribe(npcss => {
				if(npcss != NPCStorySequence.EMPTY && npcss.OkToShow(player.StoriesSeen, StoryPlacement.PRESTIGE)){
					startNPCStory(npcss.Prestige);
				} else {
					StoryEnded.OnNext(StorySequence.EMPTY);
				}					
			}).AddTo(root);

		// Same pattern for the END phase once the prestige breakdown finishes.
		fametubeService.PrestigeBreakDownCompleted.Select(_ => getNPCStorySequence()).Subscribe(npcss => {
			if(npcss != NPCStorySequence.EMPTY && npcss.OkToShow(player.StoriesSeen, StoryPlacement.END)){
				startNPCStory(npcss.End);
			} else {
				StoryEnded.OnNext(StorySequence.EMPTY);
			}
		}).AddTo(root);
	}

	void bindUIStates() {
		StoryEnded.Where(se => se != StorySequence.EMPTY).Subscribe(ss => {
			// Guarded so a replayed story does not add a duplicate id.
			if(!player.StoriesSeen.Contains(ss.id)){
				player.StoriesSeen.Add(ss.id);		
			} 
			uiState.MenuOpen.Value = Menu.None;
			uiState.ParentMenuOpen.Value = Menu.None;
			// Clearing both fields is what lets the next chain start.
			m_currentStorySequenceStep = StorySequence.EMPTY;
			m_currentStorySequenceMain = StorySequence.EMPTY;
			AudioController.Instance.QueueEvent(new AudioEvent("StorySequenceEnd", AUDIOEVENTACTION.Play));
		}).AddTo(root);

		StoryStarted.Subscribe(_ => {
			uiState.MenuOpen.Value = Menu.None;
			// Parent menu is set to StorySequence while the child menu is cleared.
			uiState.ParentMenuOpen.Value = Menu.StorySequence;
		}).AddTo(root);
	}

	void bindTutorialStoryTriggers() {
		if(!player.StoriesSeen.Contains(FIRST_AGENT_UNLOCK)) {
			// The id is checked again inside the filter because it may be marked seen after
			// binding. The intro then waits until no menu is open (parent none or Agents), plus
			// one more frame.
			player.LifeTimeBossesBeat.Where(l => l >= 1 && !player.StoriesSeen.Contains(FIRST_AGENT_UNLOCK) && player.PrestigesDone.Value == 0).Take(1).SelectMany(_ => 
				uiState.MenuOpen.CombineLatest(uiState.ParentMenuOpen, (m, pm) => m == Menu.None && (pm == Menu.None || pm == Menu.Agents))
				.Where(nones => nones)
				.DelayFrame(1, FrameCountType.EndOfFrame)
				.Take(1))
			.Subscribe(_ => {
				startIntroStory(FIRST_AGENT_UNLOCK);
				// Reacts to the next StoryEnded, which is the end of this intro chain, and then
				// reveals Luna.
				StoryEnded.Take(1).TakeUntilDestroy(root).Subscribe(__ => {
					var luna = player.AgentStates.Find(aState => aState.Agent.id == "Luna");
					luna.Discovered.Value = true;
					NPCDiscovered.OnNext("Luna");
				}).AddTo(root);
			}).AddTo(root);
		}

		if(!player.StoriesSeen.Contains(SKILL_INTRO_STORY)) {
			// Fires on reaching the first skill unlock level before any prestige.
			player.Level.LevelNumber.Where(l => l >= settings.SkillUnlockLevels[0] && !player.StoriesSeen.Contains(SKILL_INTRO_STORY) && player.PrestigesDone.Value == 0).Take(1)
			.SelectMany(_ => uiState.MenuOpen.CombineLatest(uiState.ParentMenuOpen, (m, pm) => m == Menu.None && (pm == Menu.None || pm == Menu.Agents))
				.Where(nones => nones)
				.DelayFrame(1, FrameCountType.EndOfFrame)
				.Take(1))
			.Subscribe(_ => {
					startIntroStory(SKILL_INTRO_STORY);
					StoryEnded.Take(1).TakeUntilDestroy(root).Subscribe(__ => {
						skillRunner.TutorialSkillUnlock.OnNext(true);
					}).AddTo(root);
			}).AddTo(root);
		}

		if(!player.StoriesSeen.Contains(PRESTIGE_INTRO_STORY)) {			
			// Matches exactly four bosses beaten, so passing the count by more than one at once
			// does not trigger it.
			player.LifeTimeBossesBeat.Where(ltb => ltb == 4 && !player.StoriesSeen.Contains(PRESTIGE_INTRO_STORY) && player.PrestigesDone.Value == 0).Take(1)
			.SelectMany(_ => uiState.MenuOpen.CombineLatest(uiState.ParentMenuOpen, (m, pm) => m == Menu.None && (pm == Menu.None || pm == Menu.Agents))
				.Where(nones => nones)
				.DelayFrame(1, FrameCountType.EndOfFrame)
				.Take(1))
			.Subscribe(_ => {
				startIntroStory(PRESTIGE_INTRO_STORY);
			}).AddTo(root);
		}

		if(!player.StoriesSeen.Contains(PRESTIGE_AVAIL_STORY)) {			
			player.LifeTimeBossesBeat.Where(ltb => ltb == 6 && !player.StoriesSeen.Contains(PRESTIGE_AVAIL_STORY) && player.PrestigesDone.Value == 0).Take(1)
			.SelectMany(_ => uiState.MenuOpen.CombineLatest(uiState.ParentMenuOpen, (m, pm) => m == Menu.None && (pm == Menu.None || pm == Menu.Agents))
				.Where(nones => nones)
				.DelayFrame(1, FrameCountType.EndOfFrame)
				.Take(1))
			.Subscribe(_ => {
				startIntroStory(PRESTIGE_AVAIL_STORY);
			}).AddTo(root);
		}

		if(!player.StoriesSeen.Contains(PRESTIGE_AFTER_FIRST_BREAKDOWN)) {
			// The first prestige has no prestige-phase story; EMPTY is emitted in its place.
			fametubeService.PrestigeOnGoing.Where(pon => pon && player.PrestigesDone.Value == 0).Take(1).Subscribe(_ => {
				StoryEnded.OnNext(StorySequence.EMPTY);
			}).AddTo(root);
			// After the first breakdown the intro plays, and its end signals the superstar map
			// intro.
			fametubeService.PrestigeBreakDownCompleted.Where(_ => player.PrestigesDone.Value == 0).Take(1).Subscribe(npcss => {
				startIntroStory(PRESTIGE_AFTER_FIRST_BREAKDOWN);
				StoryEnded.Take(1).TakeUntilDestroy(root).Subscribe(__ => {					
					SuperstarMapIntroTrigger.OnNext(true);
				}).AddTo(root);
			}).AddTo(root);
		}
		if(!player.StoriesSeen.Contains(BEACH_GYM_STORY_AFTER_PRESTIGE)) {
			// One second after the beach gym story ends, the first-prestige-complete tutorial menu
			// opens.
			StoryEnded.Where(se => se.id == BEACH_GYM_STORY_AFTER_PRESTIGE).Take(1).Delay(TimeSpan.FromSeconds(1)).TakeUntilDestroy(root).Subscribe(__ => {					
				uiState.MenuOpen.Value = Menu.TutorialFirstPrestigeComplete;
			}).AddTo(root);
		}
	}
	
	void bindTriggerSkillIntro() {
		// Deferred to the end of the next frame instead of firing during Init.
		Observable.Return(true).DelayFrame(1, FrameCountType.EndOfFrame).Subscribe(_ => {
			skillRunner.PlaySkillsIntro.OnNext(true);
		}).AddTo(root);
	}

	/// <summary>
	/// First story of the current tier at the player's location, completed or not; callers filter
	/// with OkToShow. Returns EMPTY if the tier is missing.
	/// </summary>
	NPCStorySequence getNPCStorySequence() {
		var npc = NPCStorySequence.EMPTY;

		if(NPCStories.ContainsKey(player.StoryTier.Value)) {
			npc = NPCStories[player.StoryTier.Value].Where(ss => ss.Location == player.Location.Value).FirstOr(()=>NPCStorySequence.EMPTY);
		}
		
		return npc;
	}

	/// <summary>
	/// Unknown ids are ignored. A new chain starts only when nothing is running; continueStory lets
	/// a chain advance and keeps the main field as is.
	/// </summary>
	void startIntroStory(string id, bool continueStory = false) {
		if(IntroStories.ContainsKey(id)) {
			if(m_currentStorySequenceStep == StorySequence.EMPTY || continueStory) {
				m_currentStorySequenceStep = IntroStories[id];
				if(!continueStory) {
					m_currentStorySequenceMain = m_currentStorySequenceStep;
				}
				m_currentStorySequenceStep.StartSequence();
				StoryStarted.OnNext(m_currentStorySequenceStep);

				// When a step returns to NONE, the chain moves on: "Story.hireluna.1" looks for
				// "Story.hireluna.2" and ends if it is not configured.
				m_currentStorySequenceStep.Step.Where(step => step.State == StorySequenceState.NONE)
					.Take(1).Subscribe(_ => {
						var nextId = getNextStorySequenceID(m_currentStorySequenceStep.id);
						var hasNextStep = !string.IsNullOrEmpty(nextId) && IntroStories.ContainsKey(nextId);
						if(hasNextStep){
							startIntroStory(nextId, true);
						} else {
							StoryEnded.OnNext(m_currentStorySequenceMain);
						}
						
					}).AddTo(root);
			}
		}
	}

	/// <summary>
	/// Plays npcStory[i] and recurses on completion; index 0 needs an idle service and sets the
	/// main field.
	/// </summary>
	void startNPCStory(List<StorySequence> npcStory, int i = 0) {
		if(m_currentStorySequenceStep == StorySequence.EMPTY || i > 0) {
			m_currentStorySequenceStep = npcStory[i];
			if(i == 0) {
				m_currentStorySequenceMain = m_currentStorySequenceStep;
			}
			m_currentStorySequenceStep.StartSequence();
			StoryStarted.OnNext(m_currentStorySequenceStep);
			m_currentStorySequenceStep.Step.Where(step => step.State == StorySequenceState.NONE)
				.Take(1).Subscribe(_ => {
					var ii = i+1;
					// With three sequences, steps 0, 1 and 2 play, then ii reaches 3 and the chain
					// ends.
					var reallyDone = ii == npcStory.Count;
					if(reallyDone) {
						StoryEnded.OnNext(m_currentStorySequenceMain);					
					} else {
						startNPCStory(npcStory, ii);					
					}
				}).AddTo(root);
		}
	}

	/// <summary>
	/// Increments a positive numeric last segment: "Emily.Story_1.M.1" becomes "Emily.Story_1.M.2".
	/// A non-numeric or non-positive last part, as in "Story.prestigeintro", yields an empty
	/// string.
	/// </summary>
	string getNextStorySequenceID(string id) {
		var parts = id.Split(".".ToCharArray());
		var i = -1;
		var nid = string.Empty;
		if(parts.nonEmpty(parts.Count()-1) && int.TryParse(parts[parts.Count()-1], out i) && i > 0) {
			nid = parts[0];
			for(int j = 1; j < (parts.Count()-1); ++j) {
				nid += "." + parts[j];
			}
			nid += "." + (i + 1);
		}
		return nid;
	}
	
	float getTalkAnimationLength(string s) {
		// Twenty characters per second with a 0.5 second floor: 60 characters gives 3.0 s, 6
		// characters gives 0.5 s.
		return Math.Max(0.5f, s.Length / 20f);
	}

	string getTalkAnimationSound(string s) {
		var l = s.Length;
		// Lines under 35 characters use the short sound.
		if (l < 35) {
			return "GibberishShort";
		} else {
			return "GibberishLong";
		}
	}
}
