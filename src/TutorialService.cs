/*
 * Turns the player's saved tutorial step and goal count into reactive flags and per-step items.
 * Zenject calls the injected Init during injection, before Initialize; Init builds TutorialItem
 * and the completion flags from PlayerData, and Initialize relies on them. Steps are indices into
 * TutorialData. NextTutorialStep advances them one at a time and caps them at the last index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;
using UnityEngine;
using UniRx;
public class TutorialService : IInitializable
{
	[Inject(Id = "Root")]
	private GameObject root;
	[Inject] private PlayerData player;
	[Inject] private UIState m_uiState;

	public ReactiveProperty<bool> InitialTutorialComplete;
	public ReactiveProperty<bool> PlayerGoalsTutorialComplete;
	public ReactiveProperty<bool> TutorialComplete;

	public const int STARTGENERATINGLIKESFROMAGENTSSTEP = 20;

	public const int SHOWTIMELINESTEP = 18;
	public const int SHOWLIKESTREAMSTEP = 9;
	public const int ALLOWSTAGECOMPLETESTEP = 11;
	public const int INSIDECLUB = 6;
    /// <summary>
    /// Must equal the number of TutorialData entries; the last valid step is TUTORIALSTEPS - 1, and
    /// reaching it marks the initial tutorial complete.
    /// </summary>
    public const int TUTORIALSTEPS = 23;
    public const int TUTORIALPLAYERGOALS = 18;
    // Step ids, in the order of TutorialData below.
    public const int createCharacter = 0, goLive = 1, firstInteractionWithSuperstar = 2, enterWardrobe = 3, buyClothes = 4, exitWardrobe = 5,
        megaStarIntro = 6, enterFametube = 7, createFametubeAccount = 8, startStream1 = 9, firstLikesComment = 10, enoughLikes = 11,
        enoughCoins = 12, tapInvestCommentPrompt = 13, enterAgentsMenu = 14, investInTap = 15, empty = 16, afterTapInvest = 17,
        timeLineIntro = 18, lunaDiscovered = 19, agentUnlocked = 20, skillActive = 21, end = 22;
    public ReadOnlyReactiveProperty<TutorialItem> TutorialItem;

    //These are all the tutorial steps the player goes through
    public List<string> TutorialData = new List<string>
    {
        "1_WaitForCreateCharacter", //step 0
        "2_WaitForSelectLocation", //step 1
        "3_WaitforSuperstarGems", //step 2
        "4_WaitForEnterWardrobe", //step 3
        "5_WaitForBuyClothes", //step 4
        "6_WaitForExitWardrobe", //step 5
        "7_WaitForMegaStarIntro", //step 6
        "8_WaitForEnterFametube", //step 7
        "9_WaitForCreateFametubeAccount", //step 8
        "10_WaitForStartStream", //step 9
        "11_WaitForLikesComment", //step 10
        "12_WaitForEnoughLikes", //step 11
        "13_WaitForEnoughCoins", //step 12
        "14_WaitForTapInvestComment", //step 13
        "15_WaitForEnterAgentsMenu", //step 14
        "16_WaitForTapInvestment", //step 15
        "17_EmptyStep", //step 16
        "18_WaitForLikesAfterTapInvest", //step 17
        "19_WaitForTimeLineIntro", //step 18
        "20_WaitForLunaDiscovered", //step 19
        "21_WaitForAgentUnlock", //step 20
        "22_WaitForActivateSkill", //step 21
	    "23_InitialCompleted", //step 22

	};

	public ReactiveProperty<bool> SkippedTutorial = new ReactiveProperty<bool>(false);

	[Inject]
	public void Init()
	{
		// A fresh TutorialItem is built on each in-range step change and captures the current
		// step, so its Completed fires once the step moves past it.
		TutorialItem =
			player.TutorialStep.Where(step => step >= 0 && step < TUTORIALSTEPS).Select(_ => new TutorialItem(player.TutorialStep))
				.ToReadOnlyReactiveProperty();

		InitialTutorialComplete = player.TutorialStep.Select(s => s >= TUTORIALSTEPS - 1).DistinctUntilChanged().ToReactiveProperty();

		PlayerGoalsTutorialComplete = player.PlayerGoalsCompleted.Select(g => g >= TUTORIALPLAYERGOALS).DistinctUntilChanged().ToReactiveProperty();

		// True only when both the step sequence and the player goals are finished;
		// DistinctUntilChanged stops repeated values from notifying again.
		TutorialComplete = InitialTutorialComplete.CombineLatest(PlayerGoalsTutorialComplete, (f, p) => f && p).DistinctUntilChanged().ToReactiveProperty();
	}

	public void Initialize()
	{
		// Each completion is held back while the empty sequence popup is open; the popup check
		// reads MenuOpen at the moment the completion arrives.
		var TutorialCompleted =
			TutorialItem.SelectMany(item => item.Completed).SelectMany(comp => {
					return m_uiState.MenuOpen.Value == Menu.EmptySequencePopup ? 
						m_uiState.MenuOpen.Where(menu => menu != Menu.EmptySequencePopup).Take(1).Select(_ => comp) : //if the empty sequence popup is open then wait for it to close before going forward
						Observable.Return(comp); //otherwise just return
				});
	}

	public void NextTutorialStep()
	{
		// Clamped, so calling this on the last step keeps it at 22 instead of moving out of range.
		player.TutorialStep.Value = Math.Min(TUTORIALSTEPS-1, player.TutorialStep.Value + 1);
	}

	public void SkipAllTutorials()
	{
		// Forced notify, so subscribers react even if the value is already true.
		SkippedTutorial.SetValueAndForceNotify(true);
	}
}

public class TutorialItem
{
	public IObservable<bool> Completed;
	public int m_stepRequirement;

	/// <summary>
	/// Example: step 9 gives a requirement of 10; once TutorialStep reaches 10 or more, Completed
	/// emits a single true one frame later.
	/// </summary>
	public TutorialItem(ReactiveProperty<int> step)
	{
		m_stepRequirement = step.Value + 1;
		Completed = step.Where(s => s >= m_stepRequirement).Select(_ => true).Take(1).DelayFrame(1);
	}
}
