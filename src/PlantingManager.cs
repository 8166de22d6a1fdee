/*
 * Drives one slot's purchase panel. A subclass supplies the reactive price, level, earnings and
 * milestone sources in bindPriceAndLevel, and bindSubscriptions then wires them to texts, a
 * progress slider, milestone stars, an agent model and a hold-to-buy button. bindPriceAndLevel has
 * to run first because every later bind reads the fields it assigns. Buying goes through
 * gameService at the current price, and the purchase callback raises Level, which in turn
 * refreshes the level text, visibility and slider. All subscriptions are tied to this component's
 * lifetime with AddTo.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using System.Collections.Generic;
using Big;

public abstract class PlantingManager : SlotSpecificManager
{
    [Inject]
    protected PlayerData player;
    [Inject]
    UIState uiState;
    [Inject]
    LocalizationService loc;
    [Inject]
    protected GameInstantiator instantiator;

    /// <summary>
    /// The default curve rises linearly from 5 at 0 to 1000 at 10. AnimationCurveObservable uses it
    /// to turn a held button into purchase amounts.
    /// </summary>
    [SerializeField]
    protected AnimationCurve PlantingCurve = AnimationCurve.Linear(0, 5, 10, 1000);
    [SerializeField]
    Text CurrentLevelText;
    [SerializeField]
    Slider LevelSlider;
    [SerializeField]
    Text CurrentPriceText;
    [SerializeField]
    Text EarningsPerSecondText;
    [SerializeField]
    Text EarningsPerSecondIncreaseText;
    [SerializeField]
    Text CurrentMilestoneLevelText;
    [SerializeField]
    Button AddButton;
    [SerializeField]
    ParticleSystem Particles;
    [SerializeField]
    Transform AgentContainer;
    [SerializeField]
    Text AgentNameText;
    [SerializeField]
    Color TierOneMilestoneColor;
    [SerializeField]
    Color TierTwoMilestoneColor;
    [SerializeField]
    Color TierThreeMilestoneColor;
    /// <summary>
    /// Both star arrays are indexed 0 to 4 directly, so each needs at least five entries.
    /// </summary>
    [SerializeField]
    GameObject[] MilestoneStars;
    [SerializeField]
    Image[] MilestoneStarsImages;

    protected string plantingAudioEventName;

    protected ReactiveProperty<BigDouble> Price;
    protected ReadOnlyReactiveProperty<BigDouble> EarningsPerSecond;
    protected ReadOnlyReactiveProperty<BigDouble> EarningsPerSecondIncreaseFromNextInvest;
    protected LongReactiveProperty Level;
    protected IntReactiveProperty LifeTimeInvested;
    protected CycledMilestone Milestones;
    protected IObservable<IEnumerable<MilestoneLevel>> AcquiredMilestones;

    protected override void bindSubscriptions()
    {
        bindPriceAndLevel();
        bindCurrentPrice();
        bindEarningsPerSecond();
        bindCurrentLevel();
        bindCurrentMilestoneLevel();
        bindAction();
        bindVisibility();
        bindEnabled();
        bindSlider();
        bindMilestoneNotification();
        bindAgentCreating();
        bindMilestoneStars();
    }

    private void bindMilestoneStars()
    {
        var milestoneLevelRXProp = AcquiredMilestones
                .Select(m => m.Count());

        // Star color follows the milestone count: up to 5 uses tier one, 6 to 10 uses tier two,
        // and anything above 10 uses tier three.
        milestoneLevelRXProp.Select(
                             lvl => lvl > 5 ? (lvl > 10 ? TierThreeMilestoneColor : TierTwoMilestoneColor) : TierOneMilestoneColor)
                             .DistinctUntilChanged()
                             .Subscribe(clr => {
                                 MilestoneStarsImages[0].color = clr;
                                 MilestoneStarsImages[1].color = clr;
                                 MilestoneStarsImages[2].color = clr;
                                 MilestoneStarsImages[3].color = clr;
                                 MilestoneStarsImages[4].color = clr;
                             })
                             .AddTo(this);

        // Stars are counted in groups of five. A count that is a multiple of 5 or above 15 lights
        // all five; otherwise the count mod 5 decides. For example, 7 leaves 2 and shows stars 0
        // and 1, 3 shows stars 0 to 2, and 10 shows all five.
        milestoneLevelRXProp.Select(lvl => lvl > 0)
                            .DistinctUntilChanged()
                            .SubscribeToActive(MilestoneStars[0])
                            .AddTo(this);

        milestoneLevelRXProp.Select(lvl => lvl > 1 && (lvl % 5 > 1 || lvl % 5 == 0 || lvl > 15))
                            .DistinctUntilChanged()
                            .SubscribeToActive(MilestoneStars[1])
                            .AddTo(this);

        milestoneLevelRXProp.Select(lvl => lvl > 2 && (lvl % 5 > 2 || lvl % 5 == 0 || lvl > 15))
                            .DistinctUntilChanged()
                            .SubscribeToActive(MilestoneStars[2])
                            .AddTo(this);

        milestoneLevelRXProp.Select(lvl => lvl > 3 && (lvl % 5 > 3 || lvl % 5 == 0 || lvl > 15))
                            .DistinctUntilChanged()
                            .SubscribeToActive(MilestoneStars[3])
                            .AddTo(this);

        milestoneLevelRXProp.Select(lvl => lvl > 4 && (lvl % 5 == 0 || lvl > 15))
                            .DistinctUntilChanged()
                            .SubscribeToActive(MilestoneStars[4])
                            .AddTo(this);
    }

    private void bindAgentCreating()
    {
        // Each time the slot turns active, the agent model is rebuilt from the slot's current
        // agent.
        myState.Active
          .Where(a => a)
          .Subscribe(_ => addAgent())
          .AddTo(this);
    }

    GameObject currentAgent;

    private void addAgent()
    {
        var agent = myState.Agent.Value;

        // The previous model is destroyed first, so the container never holds two agents.
        if (currentAgent != null)
        {
            currentAgent.DestroyAndNotify();
        }

        currentAgent = instantiator.Instantiate("Agents/" + agent.id);
        // With worldPositionStays set to false, the prefab keeps its local placement under the
        // container.
        currentAgent.transform.SetParent(AgentContainer, false);
        AgentNameText.text = loc.Text("Agents." + agent.id);

    }

    protected void bindMilestoneNotification()
    {
        // The first emission is skipped, so only later changes raise a banner. The newest
        // milestone is taken as the last item in the sequence.
        AcquiredMilestones
            .Skip(1)
            .Where(m => m.FirstOrDefault() != null)
            .Select(m => m.Last())
            .Select(m => LocalizeBoosterNofit(m.booster))
            .Subscribe(
                message => {
                    uiState.Notifications.OnNext(new NotificationBanner(message, null));
                    Particles.Emit(10);
                    uiState.MilestoneReached.OnNext(true);
                    AudioController.Instance.QueueEvent(new AudioEvent("AgentMilestone", AUDIOEVENTACTION.Play));
                }
            )
            .AddTo(this);
    }

    /// <summary>
    /// A profit booster shows its multiplier and the agent's name. A cut-time booster shows its
    /// multiplier times 100, so 0.25 reads as 25. Any other type throws.
    /// </summary>
    string LocalizeBoosterNofit(Booster b)
    {
        if (b.Type == BoosterType.profit)
        {
            return loc.Text("Agents.Multiplier.Milestone",
                b.Multiplier,
                loc.Text("Agents." + myState.Agent.Value.id)
            );
        }
        else if (b.Type == BoosterType.cutTime)
        {
            return loc.Text("Agents.Speedup.Milestone",
                b.Multiplier * 100
            );
        }

        throw new System.SystemException("Don't know loc key for  " + b.Type);
    }

    protected abstract void bindPriceAndLevel();

    protected void bindCurrentLevel()
    {
        Level.SubscribeToText(CurrentLevelText).AddTo(this);
    }

    protected void bindCurrentMilestoneLevel()
    {
        AcquiredMilestones.Select(m => m.Count()).SubscribeToText(CurrentMilestoneLevelText).AddTo(this);
    }

    protected void bindCurrentPrice()
    {
        Price.Select(p => BigString.ToString(p)).SubscribeToText(CurrentPriceText).AddTo(this);
    }

    protected void bindEarningsPerSecond()
    {
        EarningsPerSecond.Select(e => BigString.ToString(e) + "/s").SubscribeToText(EarningsPerSecondText).AddTo(this);
        // Increases below 1000 go through ToInt as a plain whole number, and larger ones go
        // through BigString formatting. Both get a leading plus and a per-second suffix.
        EarningsPerSecondIncreaseFromNextInvest.Select(e => e >= BigDouble.One * 1000 ? BigString.ToString(e) : e.ToInt().ToString()).Select(es => "+" + es + "/s").SubscribeToText(EarningsPerSecondIncreaseText).AddTo(this);
    }

    protected void bindAction()
    {
        var buttonClicks = AddButton.OnButtonHeldEventsAsObservable(f => RXExt.AnimationCurveObservable(f, PlantingCurve));

        buttonClicks.Where(e => e.isDownOrHold()).Select(e => e.Amount)
                    .Select(amount => amount * Price.Value > player.Coins.Value ? 1 : amount).Subscribe(amount =>
                    {
                        // Level, the lifetime count and the sound change only inside the callback
                        // given to BuyWithGold, not when the click arrives.
                        gameService.BuyWithGold(amount * Price.Value, "invest", () =>
                        {
                            Level.Value += amount;
                            LifeTimeInvested.Value += (int)amount;
                            AudioController.Instance.QueueEvent(
                        new AudioEvent(plantingAudioEventName, AUDIOEVENTACTION.Play));
                });


                    }).AddTo(this);

        var increment = 0.05f;
        // Each Hold event raises the pitch by 0.05 (0.05, 0.10, ...) until an Up event. Then 0 is
        // emitted to reset it, and Repeat resubscribes so the next hold starts again from zero.
        buttonClicks
            .Where(h => h.Type == ButtonHoldType.Hold)
            .Scan(0f, (a, b) => a + increment)
            .TakeUntil(buttonClicks.Where(end => end.Type == ButtonHoldType.Up))
            .Concat(
                Observable.Return(0f))
            .Repeat()
            .Select(p => new AudioEvent("pitch_planting", p))
            .Subscribe(e => AudioController.Instance.QueueEvent(e))
            .AddTo(this);
    }

    protected void bindVisibility()
    {
        // The panel stays hidden until the level is above zero.
        Level.Select(l => l > 0).SubscribeToActive(gameObject).AddTo(this);
    }

    protected void bindEnabled()
    {
        // The button is interactable only while coins are at least the price.
        Price.CombineLatest(player.Coins, (p, m) => m >= p).DistinctUntilChanged().SubscribeToInteractable(AddButton).AddTo(this);
    }

    protected void bindSlider()
    {
        Level.Select(l =>
        {
            var nextMilestone = Milestones.milestoneLevels().next(l);
            // While no milestone is owned yet, the previous boundary is level 0.
            var previousMilestone = Milestones.milestoneLevels().owned(l).Count() > 0 ? Milestones.milestoneLevels().previous(l) : new MilestoneLevel { level = 0 };

            // The slider shows progress between the previous and next milestone. For example,
            // previous 25, next 50 and level 30 give (30-25)/(50-25) = 0.2.
            return (float)(l - previousMilestone.level) / (nextMilestone.level - previousMilestone.level);
        }
        ).Subscribe(v => LevelSlider.value = v).AddTo(this);
    }
}
