/*
 * Shows a welcome-back popup after the player has been away, credits idle coins and likes, and
 * offers a rewarded ad that credits them a second time. Init reacts to the likes-while-away total,
 * Start wires ad readiness and the text bindings, and Update rolls both counters toward their
 * targets. Avatars from active slots and the co-star are spawned into the popup and released when
 * it closes. m_idleEarnings and m_idleLikes hold the pending amounts from the moment the popup
 * opens until the double ad or closing clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

using Big;

public class WelcomeBackManager : MonoBehaviour {
	public const string DEFAULT_ENTOURAGE_NPC = "Luna";

	[Inject] private GameService game;
	[Inject] private RewardService rewards;
	[Inject] private AdService Ads;
	[Inject] private GameSettings settings;
	[Inject] private PlayerData playerData;
	[Inject] private FrequencyCaps AdCaps;
	[Inject] private TimeService timeService;
	[Inject] private FametubeService fametubeService;
	[Inject] private AvatarAssetManager avatarAssetManager;

	[SerializeField] Text GoldEarnedText;
	[SerializeField] Text LikesEarnedText;
	[SerializeField] GameObject DoubleButton;
	[SerializeField] GameObject LetsGoButton;
	[SerializeField] GameObject WelcomebackPopup;

	BigDouble m_textRollSpeed = 1;
    BigDouble m_likeTextRollSpeed = 1;
	bool m_rollText;
    ReactiveProperty<BigDouble> m_profitRollValue = new ReactiveProperty<BigDouble>(0);
    ReactiveProperty<BigDouble> m_maxProfitRollValue = new ReactiveProperty<BigDouble>(0);
    ReactiveProperty<BigDouble> m_likeRollValue = new ReactiveProperty<BigDouble>(0);
    ReactiveProperty<BigDouble> m_maxLikeRollValue = new ReactiveProperty<BigDouble>(0);
    ReactiveProperty<bool> DailyAdReady;

    [SerializeField] List<Transform> EntourageSlots;

	BigDouble m_idleEarnings = 0; 
    BigDouble m_idleLikes = 0; 

	List<OtherAvatarController> entourageAvatars = new List<OtherAvatarController>();
	List<Tween> entourageTweens = new List<Tween>();
	System.Random random = new System.Random();

	[Inject]
	void Init() {
		// This fires only for at least one like, and never while a prestige is running.
		this.game.TotalLikesWhileAway
			.Where(earnings => earnings >= 1 && !fametubeService.PrestigeOnGoing.Value)
			.Subscribe(
				(earnings) => {
					var tsDelta = System.TimeSpan.FromTicks(timeService.NowTicks() - playerData.LastSaved);

					// For example, 10 likes with CoinsPerLike 5 and IdleCoinMultiplier 2 give 100
					// coins and 20 likes.
					var TotalPayout = earnings * settings.CoinsPerLike * settings.IdleCoinMultiplier;
                    var TotalLikes = earnings * settings.IdleCoinMultiplier;

					if (TotalPayout >= 1 && TotalLikes >= 1) {

						// The popup needs more than 600 s away (120 s in debug builds), but the
						// rewards below are given however short the absence was.
						if (tsDelta.TotalSeconds > (settings.DebugBuild ? 120 : 600)) {
							m_idleEarnings = TotalPayout;
		                    m_idleLikes = TotalLikes;

							SetupCoinRollValues(m_idleEarnings);
		                    SetupLikeRollValues(m_idleLikes);
							WelcomebackPopup.SetActive(true); 
                            game.WelcomeBackActive.Value = true;

							TriggerWelcomeBackEntourage();
							StartRollText();
						}

						GiveEarnings(TotalPayout);
	                    GiveIdleLikes(TotalLikes);
					}
				}
			).AddTo(this);
	}

	private void Start() {

		this.Ads.AdsWatched
					.Where((adWatched) => adWatched.placement == AdPlacement.dailydouble)
                    .Subscribe(_ => DoubleEarningsAdWatched())
					.AddTo(this);
		
		// The double button shows only while an ad is ready and the dailydouble placement is not
		// capped; otherwise the Lets Go button shows instead.
		this.DailyAdReady = this.Ads.AdReady
							.CombineLatest(this.AdCaps.placementEnabledByCapping(AdPlacement.dailydouble), (l, r) => l && r)					    
							.TakeUntilDestroy(this)
							.ToReactiveProperty();

		  // Displayed counters are floored to two decimals.
		  this.m_profitRollValue
            .Select(v => v.Floor(2).ToString(2))
            .SubscribeToText(this.GoldEarnedText)
            .AddTo(this);

        this.m_likeRollValue
            .Select(v => v.Floor(2).ToString(2))
            .SubscribeToText(this.LikesEarnedText)
            .AddTo(this);

        this.DailyAdReady.Subscribe(showAd => {
            	this.DoubleButton.SetActive(showAd);
            	this.LetsGoButton.SetActive(!showAd);
            })
            .AddTo(this);
	}

	private void Update() {
		if (this.m_rollText == true) {
			// Both counters advance every frame, but only the coin counter decides when rolling
			// stops; both are then snapped to their targets.
			this.m_profitRollValue.Value += this.m_textRollSpeed * Time.deltaTime;
            this.m_likeRollValue.Value += this.m_likeTextRollSpeed * Time.deltaTime;
            
			if (this.m_profitRollValue.Value >= this.m_maxProfitRollValue.Value) {
				this.m_rollText = false;
				this.m_profitRollValue.Value = this.m_maxProfitRollValue.Value;
                this.m_likeRollValue.Value = this.m_maxLikeRollValue.Value;
			}
		}

	}

	public void DoubleButtonClicked() {
		this.Ads.ShowAd(AdPlacement.dailydouble);
	}

	/// <summary>
	/// This gives the stored amounts again and rolls the display from the single amount to double.
	/// Zeroing afterwards means any further watched ad credits nothing.
	/// </summary>
	private void DoubleEarningsAdWatched() {

		AudioController.Instance.QueueEvent(new AudioEvent("PopupWelcomeBackDoubled", AUDIOEVENTACTION.Play));

		GiveEarnings(m_idleEarnings);
        GiveIdleLikes(m_idleLikes);

        SetupLikeRollValues(m_idleLikes, 2);
        SetupCoinRollValues(m_idleEarnings, 2);

		StartRollText();

        m_idleEarnings = 0;
        m_idleLikes = 0;
	}

	public void WelcomeBack() {
		this.WelcomebackPopup.SetActive(false);
        this.game.WelcomeBackActive.Value = false;

        m_idleEarnings = 0;
        m_idleLikes = 0;

		ReleaseWelcomeBackEntourage();
	}

	private void StartRollText() {
		this.m_rollText = true;
	}

	/// <summary>
	/// The counter starts at earnings and ends at multiplier times earnings, and speed is the
	/// target divided by (2 × multiplier). With multiplier 1 it stops on the first frame; with 2 it
	/// climbs from E to 2E at E/2 per second, which takes two seconds.
	/// </summary>
	private void SetupCoinRollValues(BigDouble earnings, float multiplier = 1) {
		this.m_profitRollValue.Value = earnings;
        this.m_maxProfitRollValue.Value = multiplier * this.m_profitRollValue.Value;
        this.m_textRollSpeed = this.m_maxProfitRollValue.Value / (2 * multiplier);
	}

    private void SetupLikeRollValues(BigDouble earnings, float multiplier = 1) {
        this.m_likeRollValue.Value = earnings;
        this.m_maxLikeRollValue.Value = multiplier * this.m_likeRollValue.Value;
        this.m_likeTextRollSpeed = this.m_maxLikeRollValue.Value / (2 * multiplier);
    }

	private void GiveEarnings(BigDouble earnings) { 
		this.rewards.GiveReward(new Reward {
			Type = RewardType.addToCoins,
			Amount = earnings
		}, IncomeType.WelcomeBack);
	}

    private void GiveIdleLikes(BigDouble earnings) {
        this.rewards.GiveReward(new Reward {
            Type = RewardType.addToPrestigeLikes,
            Amount = earnings
        }, IncomeType.WelcomeBack);
    }

	private void TriggerWelcomeBackEntourage() {
		// If avatars are already shown, the method returns, so a second trigger does not stack
		// them.
		if (this.entourageAvatars.Count > 0) {
			return;
		}

		var agents = playerData.SlotStates
					.Where(ss => ss.Active.HasValue && ss.Active.Value)
					.Select(ss => ss.Agent.Value)
					.ToList();
		
		var avatars = GetEntourageAvatars(agents);
		var clips = GetEntourageClipsInRandomOrder();

		// The loop stops at the shortest of the avatars, slots and matching clips, and the order
		// value passed falls by one per slot from 20.
		for (int i = 0; i < avatars.Count && i < this.EntourageSlots.Count && i < clips.Count; i++) {
			var slot = this.EntourageSlots[i];
			var entourageAvatar = avatarAssetManager.GetNpcAvatar(avatars[i], true, "ScreenOverlay", 20 - i, slot, clips[i], clips[i]);


			this.entourageAvatars.Add(entourageAvatar);

			// The first avatar stays in place. Each later one slides in from 8 local units,
			// scaled, on its side of the world origin, with each start delayed 0.1 s more.
			if (i > 0) {
				var x = entourageAvatar.transform.position.x > 0 ? 8 : -8;
				var tween = entourageAvatar.transform.DOLocalMoveX(
						   x * entourageAvatar.transform.localScale.x,
						   0.4f
					   ).From()
					   .SetEase(Ease.OutSine)
					   .SetDelay((i - 1) * 0.1f);

				this.entourageTweens.Add(tween);
			}
		}
	}

	List<Avatar> GetEntourageAvatars(List<Agent> agents) {
		var avatars = agents
						.Select(a =>  GetAgentAvatar(a))
						.Where(a => a != null)
						.ToList();

		// The co-star is inserted first, so it takes slot 0 and does not slide. With no agents and
		// no co-star, the default NPC is used.
		if (!string.IsNullOrEmpty(this.playerData.CurrentCoStar.Value)) {
			avatars.Insert(0, this.avatarAssetManager.GetAvatarForNpc(this.playerData.CurrentCoStar.Value));
		}

		if (avatars.Count == 0) {
			avatars.Add(this.avatarAssetManager.GetAvatarForNpc(DEFAULT_ENTOURAGE_NPC));
		}

		return avatars;
	}

	Avatar GetAgentAvatar(Agent agent) {
		return this.avatarAssetManager.GetAvatarForNpc(agent.id);
	}

	/// <summary>
	/// Live tweens are killed before their avatars are released, and both lists are cleared so the
	/// next trigger can spawn again.
	/// </summary>
	void ReleaseWelcomeBackEntourage() {
		for (int i = 0 ;i < this.entourageTweens.Count; i++) {
			var oat = this.entourageTweens[i];
			if (oat.IsActive()) oat.Kill();
		}
		this.entourageTweens.Clear();

		for (int i = 0; i < this.entourageAvatars.Count; i++) {
			this.avatarAssetManager.ReleaseAvatar(this.entourageAvatars[i]);
		}
		this.entourageAvatars.Clear();
	}

	List<string> GetEntourageClipsInRandomOrder() {
		// Keeps clips starting with the generic idle prefix or the current location's idle or
		// swipe prefix, and sorting by random keys shuffles them.
		var allowedStartsWiths = new List<string>() { "Generic_Idle", playerData.Location.Value + "_Idle", playerData.Location.Value + "_Swipe" };
		var clips = avatarAssetManager.GetAvailableAvatarAnimationClips()
					.Where(c => allowedStartsWiths.Where(c.StartsWith).Count() != 0)
					.OrderBy(item => random.Next()).ToList();
		return clips;
	}
}
