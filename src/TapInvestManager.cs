/*
 * Drives the tap-investment panel by binding reactive values from the tapping service and player
 * data to labels, a progress slider, milestone stars and a hold-to-buy button. Start runs the
 * bindings in a fixed order, and bindPriceAndLevel must come first because later bindings read
 * Price and LifeTimeInvested, which stay null until it runs. Purchases go through the game
 * service, whose callback raises the investment level. Each subscription is tied to this component
 * with AddTo(this).
 */
using System;
using System.Linq;
using Big;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class TapInvestManager : MonoBehaviour {
	[Inject]
	protected PlayerData player;
	[Inject] private UIState uiState;
	[Inject] private LocalizationService loc;
	[Inject] private GameService gameService;
	[Inject] private GameSettings gameSettings;
	[Inject] private TappingService tappingService;

	[SerializeField] private Text CurrentLevelText;
	[SerializeField] private Slider LevelSlider;
	[SerializeField] private Text CurrentPriceText;
	[SerializeField] private Text CurrentMilestoneLevelText;
	[SerializeField] private Button AddButton;
	[SerializeField] private ParticleSystem Particles;
	[SerializeField] private Color TierOneMilestoneColor;
	[SerializeField] private Color TierTwoMilestoneColor;
	[SerializeField] private Color TierThreeMilestoneColor;
	[SerializeField] private GameObject[] MilestoneStars;
	[SerializeField] private Image[] MilestoneStarsImages;
	[SerializeField] private Text EarningsPerSecondText;
	[SerializeField] private Text EarningsPerSecondIncreaseText;

	[SerializeField] private AnimationCurve PlantingCurve = AnimationCurve.Linear(0, 5, 10, 1000);

	protected ReactiveProperty<BigDouble> Price;
	protected IntReactiveProperty LifeTimeInvested;

	protected string plantingAudioEventName;

	protected void Start () {
		bindPriceAndLevel();
		bindCurrentPrice();
		bindTapEarnings();
		bindCurrentLevel();
		bindCurrentMilestoneLevel();
		bindAction();
		bindEnabled();
		bindSlider();
		bindMilestoneNotification();
		bindMilestoneStars();
	}

	protected void bindPriceAndLevel() {
		plantingAudioEventName = "AgentLevelUp";
		// Modify the price to truncate to 200 leading digits.
		// High precision prices here can cause lag as it requires more operations to do the calculation.
		// 200 should be enough precision for display to user while not causing lag issues.
		Price = tappingService.InvestPrice
			.Select(m => m.RoundSmall(200))
			.ToReactiveProperty();
		
		LifeTimeInvested = player.LifeTimeInvested;
	}

	/// <summary>
	/// Derives star colour and visibility from the count of acquired milestones; the colour is tier
	/// one up to 5, tier two from 6 to 10 and tier three above 10.
	/// </summary>
	private void bindMilestoneStars() {
		var acqMilestones = tappingService.AcquiredMilestones
			.Select(Enumerable.Count);
		
		acqMilestones.Select(lvl =>
				lvl > 5 ? lvl > 10 ? TierThreeMilestoneColor : TierTwoMilestoneColor : TierOneMilestoneColor)
			.DistinctUntilChanged()
			.Subscribe(clr => {
				MilestoneStarsImages[0].color = clr;
				MilestoneStarsImages[1].color = clr;
				MilestoneStarsImages[2].color = clr;
				MilestoneStarsImages[3].color = clr;
				MilestoneStarsImages[4].color = clr;
			})
			.AddTo(this);
		
		// Stars fill in groups of five, so the pattern restarts after each multiple of five and
		// all five stay lit above 15; for example 7 lights stars 0 and 1 (7 % 5 = 2), 10 lights
		// all five, and 11 lights only star 0.
		acqMilestones.Select(lvl => lvl > 0)
			.DistinctUntilChanged()
			.SubscribeToActive(MilestoneStars[0])
			.AddTo(this);

		acqMilestones.Select(lvl => lvl > 1 && ( lvl % 5 > 1 || lvl % 5 == 0 || lvl > 15 ))
			.DistinctUntilChanged()
			.SubscribeToActive(MilestoneStars[1])
			.AddTo(this);

		acqMilestones.Select(lvl => lvl > 2 && ( lvl % 5 > 2 || lvl % 5 == 0 || lvl > 15 ))
			.DistinctUntilChanged()
			.SubscribeToActive(MilestoneStars[2])
			.AddTo(this);

		acqMilestones.Select(lvl => lvl > 3 && ( lvl % 5 > 3 || lvl % 5 == 0 || lvl > 15 ))
			.DistinctUntilChanged()
			.SubscribeToActive(MilestoneStars[3])
			.AddTo(this);

		acqMilestones.Select(lvl => lvl > 4 && ( lvl % 5 == 0 || lvl > 15 ))
			.DistinctUntilChanged()
			.SubscribeToActive(MilestoneStars[4])
			.AddTo(this);
	}

	protected void bindTapEarnings() {
		tappingService.CurrentLikesPerTap
			.Select(TappingService.FormatLikesPerTap)
			.SubscribeToText(EarningsPerSecondText)
			.AddTo(this);

		tappingService.NextLikesPerTapIncrease
			.Select(TappingService.FormatLikesPerTap)
			.Select(es => "+" + es)
			.SubscribeToText(EarningsPerSecondIncreaseText)
			.AddTo(this);
	}

	/// <summary>
	/// Skip(1) drops the first emission, so only later changes announce a milestone; empty
	/// collections are filtered out and the newest milestone, the last element, supplies the
	/// booster text.
	/// </summary>
	protected void bindMilestoneNotification() {
		tappingService.AcquiredMilestones.Skip(1)
			.Where(m => m.FirstOrDefault() != null)
			.Select(m => m.Last())
			.Select(m => LocalizeBoosterNofit(m.booster))
			.Subscribe(message => {
				uiState.Notifications.OnNext(new NotificationBanner(message, null));
				
				Particles.Emit(10);
				uiState.MilestoneReached.OnNext(true);

				AudioController.Instance.QueueEvent(new AudioEvent("AgentMilestone", AUDIOEVENTACTION.Play));
			})
			.AddTo(this);
	}

	/// <summary>
	/// Only profit boosters have a localisation key; any other type throws, which would surface
	/// inside the notification subscription.
	/// </summary>
	private string LocalizeBoosterNofit(Booster b) {
		if (b.Type == BoosterType.profit) {
			return loc.Text("Agents.tapmultiplier.milestone", b.Multiplier);
		}
		throw new SystemException("Don't know loc key for  " + b.Type);
	}

	protected void bindCurrentLevel() {
		player.TapInvestmentLevel
			.SubscribeToText(CurrentLevelText)
			.AddTo(this);
	}

	protected void bindCurrentMilestoneLevel() {
		tappingService.AcquiredMilestones
			.Select(Enumerable.Count)
			.SubscribeToText(CurrentMilestoneLevelText)
			.AddTo(this);
	}

	protected void bindCurrentPrice() {
		Price
			.Select(p => BigString.ToString(p, 2))
			.SubscribeToText(CurrentPriceText)
			.AddTo(this);
	}

	/// <summary>
	/// Each down or hold event buys the curve-derived amount if the player can afford it, otherwise
	/// just one; with Price 10, 50 coins and amount 8, 80 exceeds 50 so 1 is bought.
	/// </summary>
	protected void bindAction() {
		var holdStream = AddButton.OnButtonHeldEventsAsObservable(f => f.AnimationCurveObservable(PlantingCurve));
		holdStream.Where(e => e.isDownOrHold())
			.Select(e => e.Amount)
			.Select(amount => !((BigDouble) amount * Price.Value > player.Coins.Value) ? amount : 1L)
			.Subscribe(amount => {
				// Level and lifetime totals change only in the success callback, so a failed
				// purchase leaves them untouched.
				gameService.BuyWithGold((BigDouble) amount * Price.Value, "invest", () => {
					player.TapInvestmentLevel.Value += amount;
					LifeTimeInvested.Value += (int)amount;
					AudioController.Instance.QueueEvent(new AudioEvent(plantingAudioEventName, AUDIOEVENTACTION.Play));
				});
			})
			.AddTo(this);
		
		// Raises the planting pitch by 0.05 per hold event (four holds give 0.2); on release a 0
		// resets it, and Repeat resubscribes so the next hold's Scan starts again from zero.
		var increment = 0.05f;
		
		holdStream.Where(h => h.Type == ButtonHoldType.Hold)
			.Scan(0f, (a, b) => a + increment)
			.TakeUntil(holdStream.Where(end => end.Type == ButtonHoldType.Up))
			.Concat(Observable.Return(0f))
			.Repeat()
			.Select(p => new AudioEvent("pitch_planting", p, null))
			.Subscribe(e => {
				AudioController.Instance.QueueEvent(e);
			})
			.AddTo(this);
		
	}

	/// <summary>
	/// The add button is interactable only while coins are at least the current price.
	/// </summary>
	protected void bindEnabled() {
		player.Coins.CombineLatest(Price, (m, p) => m >= p)
			.DistinctUntilChanged()
			.SubscribeToInteractable(AddButton)
			.AddTo(this);
	}

	/// <summary>
	/// Maps the level to progress between the previous and next milestone levels, using 0 as the
	/// lower bound when none is owned; level 30 between 25 and 50 gives 5 / 25 = 0.2.
	/// </summary>
	protected void bindSlider() {
		player.TapInvestmentLevel
			.Select(l => {
				var nextLevel = tappingService.Milestones.milestoneLevels().next(l).level;
				var previousLevel = tappingService.Milestones.milestoneLevels().owned(l).Count() <= 0
					? 0
					: tappingService.Milestones.milestoneLevels().previous(l).level;
				return (float) (l - previousLevel) / (float) (nextLevel - previousLevel);
			})
			.Subscribe(v => {
				LevelSlider.value = v;
			})
			.AddTo(this);
	}
}
