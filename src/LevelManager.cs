/*
 * Runs the stage screen: the like progress bar, a timeline of level items ending in a boss item,
 * the like-stream particles and the stage-completion coins. Start subscribes to reactive values
 * from the injected runners and services. Three of those bindings wait until the player's tutorial
 * step reaches a threshold, and each is then set up once. The timeline is rebuilt when a boss
 * level is passed, after a prestige, or when the location changes. The boss item's texture arrives
 * later through a callback from the avatar render service. Subscriptions are tied to this
 * component or to the item they drive through AddTo.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Zenject;
using System;
using UniRx;
using DG.Tweening;

using Big;
using TimelineProgression;

public class LevelManager : MonoBehaviour {

	[Inject]LevelRunner levelRunner;
	[Inject]BossRunner bossRunner;
	[Inject]SkillRunner skillRunner;
	[Inject]GameInstantiator instantiator;
	[Inject]PlayerData player;
	[Inject]TutorialService tut;
	[Inject]GameService game;
	[Inject]UIState uiState;
	[Inject]TappingService tappingService;
	[Inject]LocalizationService loc;
	[Inject]RewardService rewards;
	[Inject]FollowersLeaderboardService followersLeaderboardService;
	[Inject]AvatarRenderService avatarRenderService;

	[SerializeField]ParticleSystem LikeStreamParticles;
	[SerializeField]GameObject CommentPrefab;
	[SerializeField]Transform CommentNode;

	[SerializeField]Slider LevelProgressBar;
	[SerializeField]GameObject FastProgressBarFill;
	[SerializeField]GameObject NormalProgressBarFill;

	[SerializeField]GameObject LevelNode;
	[SerializeField]GameObject BossNode;

	[SerializeField]GameObject LevelItemPrefab;
	[SerializeField]GameObject BossItemPrefab;

	[SerializeField]Transform TimeLineNode;
	[SerializeField]Transform BossLevelNode;

	[SerializeField]GameObject TimelineTutorialBossImage;
	[SerializeField]GameObject[] StageProgressBlockingGameObjects;

	[SerializeField]ParticleSystem StageFinishedCoinParticles;

	[SerializeField]BossInitManager bossInitManager;

	List<GameObject> m_currentTimeLineObjects = new List<GameObject>();

	[SerializeField] Animator LikeBarController;
	GameObject m_comment = null;
	Material m_tutorialBossMaterial = null;

	/// <summary>
	/// Zenject calls this after injecting the fields, handing scene objects to levelRunner so it
	/// can drive them itself.
	/// </summary>
	[Inject]
	void Init() {
		levelRunner.StageProgressBlockingGameObjects = StageProgressBlockingGameObjects;
		levelRunner.LikeBarController = LikeBarController;
	}

	void Start () {
		bindProgressbar();

		bindActive();

		// Take(1) means each tutorial-gated binding is created only once, the first time the step
		// is at or past its threshold.
		player.TutorialStep.Where(step => step >= TutorialService.SHOWLIKESTREAMSTEP).Take(1).Subscribe(_ => {
			bindLikeStream();
		}).AddTo(this);

		player.TutorialStep.Where(step => step >= TutorialService.SHOWTIMELINESTEP).Take(1).Subscribe(_ => {
			bindLevelObjects();
		}).AddTo(this);
		
		player.TutorialStep.Where(step => step >= TutorialService.ALLOWSTAGECOMPLETESTEP).Take(1).Subscribe(_ => {
			bindCompleteStage();
		}).AddTo(this);

		// The coin particle object is active only while no critical skill is active, and
		// bindCompleteStage emits coins only while that object is active.
		skillRunner.CriticalSkillActive
			.Select(cs => !cs)
			.SubscribeToActive(StageFinishedCoinParticles.gameObject)
			.AddTo(this);
	}

	void bindLevelObjects() {
		long level = levelRunner.CurrentData.Value.Level;
		// Stages are blocks of 20 levels; this maps a level to the first level of its block. For
		// level 45: 45 - 44 % 20 = 41. A multiple of 20 is its block's boss, e.g. 40 gives 21.
		long firstLevelOfStage = level - (level - 1) % GameSettings.BOSS_LEVEL_INTERVAL;
		LevelData firstLevelOfStageData = levelRunner.LevelDatas.Data(firstLevelOfStage);

		// Pairwise needs two values before it emits, so StartWith supplies the first build from
		// the stage's first level. After that, a rebuild happens only when the previous level was
		// a boss and the level went up, that is, on entering the next stage.
		levelRunner.CurrentData
			.Pairwise()
			.Where(p => p.Previous.Type == LevelType.boss && p.Current.Level > p.Previous.Level)
			.Select(p => p.Current)
			.StartWith(firstLevelOfStageData)
			.Subscribe((LevelData ld) => {
				SetupLevelObjects(ld);
			}).AddTo(this);

		// Skip(1) drops the first value emitted, so only later prestige or location changes
		// rebuild the timeline; the initial build comes from the StartWith above.
		player.PrestigesDone
			.Skip(1)
			.Select(_ => levelRunner.CurrentData.Value)
			.Subscribe((LevelData ld) => {
				SetupLevelObjects(ld);
			}).AddTo(this);
		player.Location
			.Skip(1)
			.Select(_ => levelRunner.CurrentData.Value)
			.Subscribe((LevelData ld) => {
				SetupLevelObjects(ld);
			}).AddTo(this);
	}

	void bindCompleteStage() {
		rewards.RewardGiven
			.Where(_ => StageFinishedCoinParticles.gameObject.activeInHierarchy)
			.Where(rg => rg.Source == IncomeType.StageCompleted || rg.Source == IncomeType.BossCompleted)
			.Subscribe((RewardGiven rg) => {
				EmitStageCompleteCoins(rg.Reward.Amount, rg.Source);
			}).AddTo(this);
	}

	void bindActive() {
		bossRunner.BossLevelActive
			.SubscribeToActive(BossNode)
			.AddTo(this);
		bossRunner.BossLevelActive
			.Select(a => !a)
			.SubscribeToActive(LevelNode)
			.AddTo(this);
	}

	void bindProgressbar() {
		// The fast fill shows when the likes needed for the stage, divided by earnings per second,
		// is at most 0.2. For example, 100 likes at 1000 per second gives 0.1, so the fast fill is
		// shown.
		var fastProgress = game.TotalEarningsPerSecond
			.CombineLatest(
				levelRunner.CurrentData,
				(lps, ld) => ld.LikesToCompleteStage / lps <= 0.2f
			)
			.DistinctUntilChanged();
		fastProgress
			.SubscribeToActive(FastProgressBarFill)
			.AddTo(this);
		fastProgress
			.Select(f => !f)
			.SubscribeToActive(NormalProgressBarFill)
			.AddTo(this);

		// Values above 999999 pass unchanged and smaller ones go through Floor(6) and a long cast.
		// DistinctUntilChanged then drops repeats, so the bar recomputes only when that value
		// changes. Progress is buffered likes over likes needed: 250 of 1000 gives 0.25. It is
		// emitted only while the stage is activated, and CompletedStage resets the bar to 0.
		player.PrestigeLikes
			.Select(pl => pl > 999999 ? pl : (BigDouble)(long)pl.Floor(6).ToInt())
			.DistinctUntilChanged()
			.CombineLatest(
				levelRunner.CurrentData,
				(_, ld) => (player.BufferedLikes.Value / ld.LikesToCompleteStage).ToFloat()
			)
			.Where(_ => levelRunner.StageActivated.Value)
			.Merge(
				levelRunner.CompletedStage.Select(s => 0f)
			)
			.DistinctUntilChanged()
			.Subscribe(progress => {
				LevelProgressBar.value = progress;
			}).AddTo(this);
	}

	void SetupLevelObjects(LevelData ld) {
		
		// Old items are destroyed first, so only one stage's timeline exists at a time.
		for (var i = 0; i < m_currentTimeLineObjects.Count; i++) {
			m_currentTimeLineObjects[i].DestroyAndNotify();
		}
		m_currentTimeLineObjects.Clear();

		// Whatever level ld holds, the timeline is built from the first level of its stage.
		long firstLevelOfStage = ld.Level - (ld.Level - 1) % GameSettings.BOSS_LEVEL_INTERVAL;
		ld = levelRunner.LevelDatas.Data(firstLevelOfStage);
		// Creates one item fewer than the interval, so with 20 it makes 19 level items. Advancing
		// ld each pass leaves it on the stage's boss level after the loop.
		for (var i = (long)1; i < GameSettings.BOSS_LEVEL_INTERVAL; i++) {
			var go = instantiator.Instantiate(LevelItemPrefab);
			go.transform.SetParent(TimeLineNode, false);
			go.GetComponent<LevelItem>().SetupLevelItem(ld, player, uiState, loc);
			m_currentTimeLineObjects.Add(go);
			ld = levelRunner.LevelDatas.next(ld.Level);
		}
		GameObject bossGo = instantiator.Instantiate(BossItemPrefab);
		bossGo.transform.SetParent(BossLevelNode, false);
		SetupBossItem(bossGo, ld, 1);
		m_currentTimeLineObjects.Add(bossGo);
	}

	void SetupBossItem(GameObject item, LevelData ld, int delayRenderFrames = 0) {
		// The item stays hidden until SetBossItemTexture's texture callback activates it.
		item.SetActive(false);

		(delayRenderFrames <= 0 ? Observable.Return(0L) : Observable.TimerFrame(delayRenderFrames))
			.Subscribe(_ => {
				// The boss for this level may not exist yet. In that case the ObserveAdd
				// subscription below fills it in once it is set.
				if (bossRunner.LevelBosses.ContainsKey(ld.Level)) {
					SetBossItemTexture(item, ld);
				}
			}).AddTo(item);

		// Reruns the texture setup when this level's boss entry is added or replaced. AddTo(item)
		// ends the subscription when the next rebuild destroys the item.
		bossRunner.LevelBosses
			.ObserveReplace()
			.Select(entry => entry.Key)
			.Merge(bossRunner.LevelBosses.ObserveAdd().Select(entry => entry.Key))
			.Where(level => level == ld.Level)
			.Subscribe(entry => {
				SetBossItemTexture(item, ld);
			}).AddTo(item);
	}
	void SetBossItemTexture(GameObject item, LevelData ld) {
		var boss = bossRunner.LevelBosses[ld.Level];
		// NextBoss, the tier images and CurrentBossAvatar are set right away, while the item is
		// set up and shown only once the texture arrives.
		player.NextBoss = boss;
		bossInitManager.SetupTierImages(boss.leaderboardTier, followersLeaderboardService.CurrentLeaderboardTier.Value.Id);
		avatarRenderService.GetTextureForAvatarAsync(boss.avatar, null, (Texture tex) => {
			item.GetComponent<BossLevelItem>().SetupBossLevelItem(ld, tex, player, levelRunner, boss.avatar.DisplayName.Value);
			item.SetActive(true);
			// During the initial tutorial, the tutorial image gets a copy of its material carrying
			// the boss texture. The previous copy is destroyed so repeated calls don't pile up
			// materials.
			if (!tut.InitialTutorialComplete.Value) {
				Image img = TimelineTutorialBossImage.GetComponent<Image>();
				Material mat = new Material(img.material);
				mat.SetTexture("_MainTex", tex);
				if (m_tutorialBossMaterial != null)
					Destroy(m_tutorialBossMaterial);
				img.material = m_tutorialBossMaterial = mat;
			}
		});
		bossRunner.CurrentBossAvatar.Value = boss.avatar;
	}
	void InstantiateComment()
	{
		// Only one comment is shown at a time; a new one replaces the old.
		if(m_comment != null)
			m_comment.DestroyAndNotify();
		var go = instantiator.Instantiate (CommentPrefab);
		m_comment = go;
		m_comment.transform.SetParent (CommentNode, false);
		// Keys numbered 3 or lower get the ".parameterX1" suffix. Numbers 1 and 2 fill the
		// parameter with the likes needed for the stage, 3 fills it with a fixed name, and any
		// other number takes no arguments.
		var rndInt = GameService.RandomNumber (1, 22);
		var commentLocKey = "core.comment" + rndInt;
		var commentText = string.Empty;
		if (rndInt <= 3) {
			commentLocKey += ".parameterX1";
		} 
		if(rndInt <= 2){
			commentText = loc.Text(commentLocKey, new object[]{BigString.ToString(levelRunner.CurrentData.Value.LikesToCompleteStage, 2)});
		}else if(rndInt == 3){
			commentText = loc.Text(commentLocKey, new string[]{"n00b1337"});
		}else{
			commentText = loc.Text(commentLocKey);
		}
		m_comment.GetComponent<CommentItem> ().SetupComment (commentText);
		// The null check skips comments that are already gone; each timer removes only its own
		// comment.
		Observable.Timer(TimeSpan.FromSeconds(3))
            .Where(_ => go != null)
			.Subscribe(_ => {
				go.DestroyAndNotify();
			}).AddTo (this);
	}

	void EmitStageCompleteCoins(BigDouble coins, IncomeType it) {
		// At most 6 coins are emitted for a boss reward and 3 otherwise, fewer when the reward is
		// smaller: a stage reward of 2 emits 2.
		int coinsToEmit = BigDouble.Min(it == IncomeType.BossCompleted ? 6 : 3, coins).ToInt();
        StageFinishedCoinParticles.Emit(coinsToEmit);
    }

	string LikeProgressText(BigDouble c, BigDouble toComplete) {
		// The current value is capped at the target, so 150 of 100 shows the target on both sides
		// of the slash.
		return BigString.ToString((c >= toComplete ? toComplete : c).Floor(2), 2) + "/" + BigString.ToString(toComplete.Floor(2), 2);
	}

	void bindLikeStream() {
		game.TotalEarningsPerSecond
			.Where(eps => eps < Mathf.Epsilon)
			.Subscribe(_ => {
				var em = this.LikeStreamParticles.emission;
				// Earnings at or near zero stop the timed emission entirely.
				em.rateOverTime = 0f;
			}).AddTo(this);
		game.TotalEarningsPerSecond
			.Where(eps => eps > Mathf.Epsilon)
			.Select(eps => BigDouble.Min(1, GameSettings.LIKESTREAM_PARTICLE_EMISSION_COEFFICIENT * eps).ToFloat())
			.Subscribe(emissionFactor => {
				var em = this.LikeStreamParticles.emission;
				// The factor is capped at 1, so the rate runs from 0.5 to 2.7, then is multiplied
				// by 4 while any skill is active. A factor of 0.5 gives 1.6.
				em.rateOverTime = (0.5f + emissionFactor * 2.2f) * (skillRunner.AnySkillActive.Value ? 4 : 1);
			}).AddTo(this);
		// Combining with AnySkillActive reapplies the speeds when a skill starts or stops. At
		// intensity 1 with no skill, particles start at a speed between 0.4 and 2.0, and that
		// range is multiplied by 6 during a skill.
		tappingService.TappingIntensityCurve
			.CombineLatest(skillRunner.AnySkillActive, (ti, skill) => ti)
			.Subscribe(ti => {
				float skillFactor = skillRunner.AnySkillActive.Value ? 6 : 1;
				var m = LikeStreamParticles.main;
				var speed = m.startSpeed;
				speed.constantMin = skillFactor * (0.1f + ti * 0.3f);
				speed.constantMax = skillFactor * (0.3f + ti * 1.7f);
				m.startSpeed = speed;
			}).AddTo(this);
		// Buffer(9) emits one particle for every nine taps counted while earnings are positive.
		tappingService.Taps
			.Where(_ => game.TotalEarningsPerSecond.Value > 0)
			.Buffer(9)
			.Subscribe(_ => {
				LikeStreamParticles.Emit(1);
			}).AddTo(this);
		// With zero earnings, each change in the displayed prestige likes emits one particle
		// instead.
		player.PrestigeLikes
			.Where(_ => game.TotalEarningsPerSecond.Value == 0)
			.Select(pl => pl > 999999 ? pl : (BigDouble)(long)pl.Floor(6).ToInt())
			.DistinctUntilChanged()
			.Subscribe(_ => {
				LikeStreamParticles.Emit(1);
			}).AddTo(this);
	}

	string createFeedbackText(string activity) {
		// Values 1–2 pick a generic key, 3 picks a generic key for the streaming theme, and 4
		// picks a key for the given activity, each with a second random suffix. Any other value
		// leaves the bare prefix as the key.
		int feedbackNumber = GameService.RandomNumber(1, 5);
		var feedbackStr = "StageFinishedFeedback.";
		if(feedbackNumber <= 2){
			feedbackNumber = GameService.RandomNumber(1, 6);
			feedbackStr += "Generic" + feedbackNumber;
		}else if(feedbackNumber == 3){
			feedbackNumber = GameService.RandomNumber(1, 4);
			feedbackStr += "Generic." + player.StreamingTheme.Value + feedbackNumber;
		}else if(feedbackNumber == 4){
			feedbackNumber = GameService.RandomNumber(1, 4);
			feedbackStr += activity + feedbackNumber;
		}

		return loc.Text(feedbackStr);
	}
}
