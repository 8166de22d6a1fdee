/*
 * Runs the boss-fight screen from reactive streams that are all bound once in Start and disposed
 * with this component. Menus change through uiState.MenuOpen: the intro, then the active fight
 * four seconds later, then a complete or fail screen depending on PassedBoss. Names, like counts,
 * sliders, viewer text and the particle stream are mirrored from bossRunner, levelRunner and game.
 * Both result screens close through methods that share m_closingBossComplete and then end in
 * ExitBossUIState. Once the tutorial reaches step 11, pausing the app during an active fight
 * leaves the boss level.
 */
using System;
using Big;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class BossLevelManager : MonoBehaviour
{
	// Injected
	[Inject]
	private LevelRunner levelRunner;
	[Inject]
	private BossRunner bossRunner;
	[Inject]
	private PlayerData player;
	[Inject]
	private UIState uiState;
	[Inject]
	private ApplicationStateService applicationStateService;
	[Inject]
	private GameSettings settings;
	[Inject]
	private GameService game;
	[Inject]
	private LocalizationService locService;

	// Serialized
	[SerializeField]
	private Slider PlayerSlider;
	[SerializeField]
	private Slider OpponentSlider;
	[SerializeField]
	private ParticleSystem BossStream;
	[SerializeField]
	private Text IntroPlayerNameText;
	[SerializeField]
	private Text IntroOpponentNameText;
	[SerializeField]
	private Text PlayerLikeAmountText;
	[SerializeField]
	private Text OpponentLikeAmountText;
	[SerializeField]
	private Text PlayerNameText;
	[SerializeField]
	private Text OpponentNameText;
	[SerializeField]
	private Text DBGBossDifficultyText;
	[SerializeField]
	private Text ViewerText;
	[SerializeField]
	private Animator SceneContentAnimator;
	[SerializeField]
	private Animator BossCompleteAnimator;
	[SerializeField]
	private Animator BossFailedAnimator;
	[SerializeField]
	private Animator VignetteAnimator;

	  [SerializeField]
    private Text CompleteCommentText;
    [SerializeField]
    private Text FailCommentText;
    [SerializeField]
    private Text FailAdviceText;

	// Cached
	IObservable<string> OpponentName;

	/// <summary>
	/// Reset to false whenever a result screen opens and set on the first close request, so the
	/// 5-second timer and a manual close cannot both run the exit animations.
	/// </summary>
	private bool m_closingBossComplete = false;

	private void Start()
	{
		DBGBossDifficultyText.gameObject.SetActive(settings.DebugBuild);

		if (settings.DebugBuild)
		{
			bossRunner.NextBossLevelData.CombineLatest(
					game.TotalEarningsPerSecond,
					(bld, lps) => bossRunner.getBossDifficulty(bld.LikesToCompleteStage, lps).ToString()
				)
				.Select(difficulty => "Boss: " + difficulty)
				.SubscribeToText(DBGBossDifficultyText)
				.AddTo(this);
		}

		this.player.Avatar.DisplayName
			.SubscribeToText(PlayerNameText)
			.AddTo(this);

		this.player.Avatar.DisplayName
			.SubscribeToText(IntroPlayerNameText)
			.AddTo(this);

		// Each BOSS_LEVEL_INIT opens the intro menu and starts its own 4-second timer to switch to
		// BossActive.
		uiState.LevelState
			.Where(ls => ls == UILevelState.BOSS_LEVEL_INIT)
			.Do(_ => 
			{
				uiState.MenuOpen.Value = Menu.BossInit;
			})
			.SelectMany(_ => Observable.Timer(TimeSpan.FromSeconds(4)))
			.Subscribe(_ => 
			{
				uiState.MenuOpen.Value = Menu.BossActive;
			}).AddTo(this);

		// Emits only for levels that have a registered boss. The display name is read at emission
		// time, so a later rename is not shown until new level data arrives.
		OpponentName = 
			bossRunner.BossLevelData
			.Where(ld => bossRunner.LevelBosses.ContainsKey(ld.Level))
			.Select(ld => bossRunner.LevelBosses[ld.Level].avatar.DisplayName.Value);

		OpponentName
			.SubscribeToText(OpponentNameText)
			.AddTo(this);

		OpponentName
			.SubscribeToText(IntroOpponentNameText)
			.AddTo(this);

		// update like amounts
		bossRunner.BossLikesCollected
		    .Select(l => l.Floor(2).ToString(2))
			.SubscribeToText(PlayerLikeAmountText)
			.AddTo(this);

		// Opponent fraction = (duration - t) / duration. For example, a 30-second duration with t
		// = 12 gives 0.6, and the opponent's likes show 0.6 of the current level's
		// LikesToCompleteStage.
		bossRunner.BossTimer
			.Select(t => ((float)settings.BossLevelDurationSeconds - t)/((float)settings.BossLevelDurationSeconds))
			.Subscribe(val => 
			{
				OpponentSlider.value = val;
				OpponentLikeAmountText.text = (val * levelRunner.CurrentData.Value.LikesToCompleteStage).Floor(2).ToString(2);
			}).AddTo(this);

		// Player progress is recomputed whenever either the collected likes or the current level
		// changes. For example, 500 of 2000 likes gives 0.25.
		bossRunner.BossLikesCollected
			.CombineLatest(
				levelRunner.CurrentData, 
				(bc, cd) => bc / cd.LikesToCompleteStage)
			.Subscribe(progress => 
			{
				PlayerSlider.value = progress.ToFloat();
			}).AddTo(this);

		//We want the opponent LPS to feed into the particle system rate. 
		bossRunner.BossLevelData
			.Select(bld => bld.LikesToCompleteStage/((long)settings.BossLevelDurationSeconds))
			.Select(opponentLPS => BigDouble.Min(1, GameSettings.LIKESTREAM_PARTICLE_EMISSION_COEFFICIENT*opponentLPS).ToFloat())
			.Subscribe(emissionFactor => 
			{
				var emission = BossStream.emission;
				emission.rateOverTime = 1+emissionFactor*6;
			}).AddTo(this);

		// PASSED BOSS LOGIC
		bossRunner.PassedBoss
			.Where(p => p)
			.Do(p => 
			{
				uiState.MenuOpen.Value = Menu.BossComplete;
				m_closingBossComplete = false;
			})
			.SelectMany(_ => Observable.Timer(TimeSpan.FromSeconds(5)))
			.Subscribe(_ => 
			{
				this.SkipBossCompleteSequence();
			})
			.AddTo(this);

		// Read once in Start; it selects audio event names such as "FemaleLaugh" or "MaleOkay".
		string genderPrefix = player.Avatar.gender == Avatar.Gender.FEMALE ? "Female" : "Male";

		bossRunner.PassedBoss
			.Where(p => p)
			.Subscribe(_ => 
			{
				AudioController.Instance.QueueEvent(new AudioEvent(genderPrefix + "Laugh", AUDIOEVENTACTION.Play));
			}).AddTo(this);

		bossRunner.PassedBoss
			.Where(p => !p)
			.Subscribe(_ => 
			{
				AudioController.Instance.QueueEvent(new AudioEvent(genderPrefix + "Okay", AUDIOEVENTACTION.Play));
			}).AddTo(this);

		// The fail screen is skipped when LeftBossFight is set, so a fight left by losing focus
		// shows no fail dialog.
		bossRunner.PassedBoss
			.Where(p => !p && !levelRunner.LeftBossFight.Value)
			.Do(p => 
			{
				uiState.MenuOpen.Value = Menu.BossLevelFail;
				m_closingBossComplete = false;
			})
			.SelectMany(_ => Observable.Timer(TimeSpan.FromSeconds(5)))
			.Subscribe(_ => 
			{
				this.CloseBossFailDialog();
			})
			.AddTo(this);

		// keep the viewers in check.
		game.Viewers
			.Select(viewers => viewers.Floor(2).ToString(2))
			.DistinctUntilChanged()
			.SubscribeToText(ViewerText)
			.AddTo(this);

		// Take(1) registers the pause binding only once, the first time the tutorial step reaches
		// 11.
		player.TutorialStep
			.Where(ts => ts >= 11)
			.Take(1)
			.Subscribe(_ => 
			{
				bindExitingBossLevelFromFocusLost();
			}).AddTo(this);

		// Random.Range with int bounds excludes the upper bound, so this picks comment1 through
		// comment5.
		this.bossRunner
			.PassedBoss
			.Where(p => p)
			.Select(_ => this.locService.Text("Bossfight.Win.comment" + UnityEngine.Random.Range(1, 6)))
			.SubscribeToText(this.CompleteCommentText)
			.AddTo(this);

		this.bossRunner
			.PassedBoss
			.Where(p => !p)
			.Select(_ => this.locService.Text("Bossfight.Advice.comment" + UnityEngine.Random.Range(1, 6)))
			.SubscribeToText(this.FailAdviceText)
			.AddTo(this);

		this.bossRunner
			.PassedBoss
			.Where(p => !p)
			.Select(_ => this.locService.Text("Bossfight.Lose.comment1"))
			.SubscribeToText(this.FailCommentText)
			.AddTo(this);
	}

	private void bindExitingBossLevelFromFocusLost()
	{
		// Reacts only to transitions into PAUSED while the active-fight menu is open.
		this.applicationStateService.StateTransition
			.Where(t => this.uiState.MenuOpen.Value == Menu.BossActive)
			.Where(t => t.newState == ApplicationStateTransition.State.PAUSED)
			.Subscribe(_ => {
				this.ExitBossLevelFocusLost();
			}).AddTo(this);
	}
	private void ExitBossLevelFocusLost()
	{
		// Set before leaving so that a later PassedBoss false is filtered out of the fail-screen
		// subscription.
		levelRunner.LeftBossFight.Value = true;
		this.GoBackFromBossLevel();
	}

	public void ExitBossLevel()
	{
		// With the timer at 0, the opponent fraction becomes (duration - 0) / duration = 1, so the
		// opponent slider fills completely.
		bossRunner.BossTimer.Value = 0;
	}

	public void SkipBossCompleteSequence() 
	{
		if (!this.m_closingBossComplete) {
			this.m_closingBossComplete = true;
			this.BossCompleteAnimator.SetTrigger("BossCompleteExit");
			this.VignetteAnimator.SetTrigger("BGVignetteExit");
			Observable
				.Timer(TimeSpan.FromSeconds(0.5))
				.Subscribe(_ => {
					this.ExitBossUIState();
				}).AddTo(this);
		}
	}

	public void CloseBossFailDialog() 
	{
		if (!this.m_closingBossComplete) {
			this.m_closingBossComplete = true;
			this.BossFailedAnimator.SetTrigger("BossFailedExit");
			this.VignetteAnimator.SetTrigger("BGVignetteExit");
			Observable
				.Timer(TimeSpan.FromSeconds(0.5))
				.Subscribe(_ => {
					// Returns to the previous level only if the current level is still a boss
					// level when the 0.5-second exit animation ends.
					if (levelRunner.CurrentData.Value.Type == LevelType.boss) {
						this.GoBackFromBossLevel();
					}
				}).AddTo(this);
		}
	}

	private void GoBackFromBossLevel()
	{
		this.ExitBossUIState();
		levelRunner.goBackToEndOfPreviousLevelFromBoss();
		levelRunner.StageActivated.Value = true;
	}

	private void ExitBossUIState()
	{
		// Shared by both result paths and by the focus-loss exit; it idles the scene and closes
		// every menu.
		this.SceneContentAnimator.SetTrigger("SceneIdle");
		uiState.MenuOpen.Value = Menu.None;
	}
}
