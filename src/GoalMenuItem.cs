/*
 * Drives one goal card: it binds a PlayerGoalItem's reactive state to texts, a slider, buttons and
 * an avatar, and turns skip, complete and appointment actions into changes of that state.
 * SetupGoal must run first; it stores the collaborators and binds either only the cooldown or, for
 * an open goal, the cooldown plus tracking and avatar creation on first activation. A one-second
 * interval counts the shared CooldownTimer down, and when it ends for a skipped or claimed goal
 * the card asks PlayerGoals to refill the slot and destroys itself. Skip and complete play an exit
 * animation and finish their bookkeeping after 0.75 seconds.
 */
using System;
using System.Linq;
using Big;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class GoalMenuItem : MonoBehaviour {

  [Inject] private LocalizationService loc;
  [Inject] private PlayerGoals goals;
  [Inject] private GameSettings settings;
  [Inject] private TimeService timeService;

  [SerializeField] private Text CommentText;
  [SerializeField] private Text DescText;
  [SerializeField] private Text GoalCompleteDescText;
  [SerializeField] private Text ProgressText;
  [SerializeField] private GameObject StartAppointment;
  [SerializeField] private Text AppointmentTimerText;
  [SerializeField] private GameObject AppointmentOngoing;
  [SerializeField] private Button CompleteGoalButton;
  [SerializeField] private Button SkipGoalButton;
  [SerializeField] private Slider ProgressSlider;
  [SerializeField] private Animator CardAnimator;
  [SerializeField] private GameObject GoalReady;
  [SerializeField] private RectTransform AvatarParent;
  [SerializeField] private GameObject LoadingOverlay;
  [SerializeField] private Text DisplayName;
  [SerializeField] private Text TimestampText;
  [SerializeField] private Text AppointmentDesc;

  private PlayerGoalItem item;
  private ReactiveProperty<bool> CooldownOn;
  private GameObject avatarObject;
  private SlerpManager gemSlerps;
  private PlayerData player;
  private SocialPlatformService socialPlatformService;
  private FollowersLeaderboardService leaderboardService;
  private GameObject malePrefab;
  private GameObject femalePrefab;

  private string descText;

  /// <summary>
  /// Every other method reads the fields stored here. The card starts hidden and is shown and moved
  /// to the last sibling whenever Active becomes true. Skip(1) ignores the current value, so only a
  /// later change to false hides it, delayed 0.75 seconds to match the exit animation.
  /// </summary>
  public void SetupGoal(PlayerGoalItem itm,
      PlayerData pd,
      SocialPlatformService sps,
      FollowersLeaderboardService fls,
      GameObject m,
      GameObject f,
      SlerpManager gs) {
    // This writes the shared settings object, so the 30 second cooldown applies to every card, not
    // just this one.
    if (settings.DebugBuild) {
      settings.GoalCooldown = 30f;
    }
    item = itm;
    socialPlatformService = sps;
    leaderboardService = fls;
    malePrefab = m;
    femalePrefab = f;
    gemSlerps = gs;
    player = pd;
    name = "Slot_" + item.State.Slot.ToString();
    gameObject.SetActive(false);

    item.State.Active
      .Where(a => a)
      .Subscribe(a => {
        gameObject.SetActive(true);
        gameObject.transform.SetAsLastSibling();
      })
      .AddTo(this);

    item.State.Active
      .Skip(1)
      .Where(a => !a)
      .Delay(TimeSpan.FromSeconds(0.75f))
      .TakeUntilDestroy(this)
      .Subscribe(a => {
        gameObject.SetActive(false);
      })
      .AddTo(this);

    // Goals already skipped or claimed only need the cooldown, and those with id 18 or below get
    // no cooldown binding, matching CompleteGoal, which starts no cooldown for them.
    if (item.State.Skipped || item.State.Claimed) {
      if (item.Data.id > 18) {
        bindCooldown();
      }
    } else {
      bindCooldown();
      // Take(1) binds tracking and avatar once, even if Active toggles later.
      item.State.Active
        .Where(a => a)
        .Take(1)
        .Subscribe(_ => {
          bindTracking();
          bindAvatarCreation();
        })
        .AddTo(this);
    }
  }

  /// <summary>
  /// CooldownOn is true while the timer is above zero. Each second it is on, the timer drops by one
  /// and is clamped at zero, e.g. 2.5 goes to 1.5, 0.5, then 0, which turns CooldownOn false and
  /// stops the countdown.
  /// </summary>
  private void bindCooldown() {
    CooldownOn = item.State.CooldownTimer
      .Select(t => t > 0f)
      .DistinctUntilChanged()
      .ToReactiveProperty();
    Observable
      .Interval(TimeSpan.FromSeconds(1))
      .TakeUntilDestroy(this)
      .Where(_ => CooldownOn.Value)
      .Select(_ => Mathf.Max(0f, item.State.CooldownTimer.Value - 1f))
      .Subscribe(t => {
        item.State.CooldownTimer.Value = t;
      })
      .AddTo(this);

    // The slot is refilled once, and only when the cooldown ends on a skipped or claimed goal.
    CooldownOn
      .Where(cdOn => !cdOn && (item.State.Skipped || item.State.Claimed))
      .Take(1)
      .Subscribe(_ => {
        InstantiateNewGoal();
      })
      .AddTo(this);
  }

  /// <summary>
  /// Needs bindCooldown to have run, because the Completed filters below read CooldownOn.Value.
  /// </summary>
  private void bindTracking() {
    item.BindConditions(this.gameObject);
    DisplayName.gameObject.SetActive(false);
    descText = gievDescLocText();
    CommentText.text = loc.Text(item.Data.CommentLocKey);
    GoalCompleteDescText.text = descText;
    if (item.Data.Goal.Type != PlayerGoalType.appointment) {
      DescText.text = descText;
    } else {
      DescText.text = string.Empty;
      AppointmentDesc.text = descText;
      ProgressSlider.gameObject.SetActive(false);
      // For appointments the amounts are treated as ticks, so the remaining time is TargetAmount
      // minus CurrentAmount converted to seconds and formatted; DistinctUntilChanged avoids
      // rewriting identical text.
      item.State.CurrentAmount
        .Select(ca => TimeSpan.FromTicks((item.State.TargetAmount - ca).ToLong()).TotalSeconds)
        .Select(secs => HudManager.formatSeconds((float) secs))
        .DistinctUntilChanged()
        .SubscribeToText(AppointmentTimerText)
        .AddTo(this);

      // The ongoing marker shows once the amount is above zero and the goal is not complete; the
      // start button shows only while the amount is exactly zero and the goal is not complete.
      item.State.CurrentAmount
        .Select(ca => ca > BigDouble.ZERO)
        .DistinctUntilChanged()
        .CombineLatest(item.Completed, (appOn, compl) => { return appOn && !compl; } )
        .SubscribeToActive(AppointmentOngoing)
        .AddTo(this);
      item.State.CurrentAmount
        .Select(ca => ca == BigDouble.ZERO)
        .DistinctUntilChanged()
        .And(item.Completed.Select(c => !c))
        .SubscribeToActive(StartAppointment)
        .AddTo(this);
    }

    // The skip button appears only after the player has claimed at least the tutorial number of
    // goals, and only while this goal is incomplete.
    player.PlayerGoalsClaimed
      .Select(claimed => claimed >= TutorialService.TUTORIALPLAYERGOALS)
      .CombineLatest(item.Completed, (claim18, compl) => claim18 && !compl)
      .SubscribeToActive(SkipGoalButton.gameObject)
      .AddTo(this);

    if (item.Data.Goal.Type == PlayerGoalType.prestige) {
      // Prestige goals show 0 or 1 out of 1; other goals show current clamped to the target, e.g.
      // 150 of target 100 reads "100 / 100".
      item.State.CurrentAmount
        .Select(current => { return current >= item.State.TargetAmount ? "1" : "0"; })
        .Select(currentText => { return currentText + " / 1"; })
        .SubscribeToText(ProgressText)
        .AddTo(this);
    } else {
      item.State.CurrentAmount
        .Select(current => BigDouble.Min(current, item.State.TargetAmount).RoundSmall())
        .Select(currentVal => (currentVal).ToString(2) + " / " + item.State.TargetAmount.ToString(2) )
        .SubscribeToText(ProgressText)
        .AddTo(this);
    }
    // Clamping keeps the ratio at most 1 for a positive target, e.g. 25 of 100 sets the slider to
    // 0.25.
    item.State.CurrentAmount
      .Select(current => BigDouble.Min(current, item.State.TargetAmount).RoundSmall())
      .Select(currentVal => (currentVal / item.State.TargetAmount).ToFloat() )
      .Subscribe(val => { ProgressSlider.value = val; })
      .AddTo(this);

    // Completion is reported once; CompletionTracked lives on the item state, so a later binding
    // of the same item does not report it again.
    item.Completed
      .Where(compl => compl && !CooldownOn.Value && !item.State.CompletionTracked)
      .Take(1)
      .Subscribe(_ => {
        item.State.CompletionTracked = true;
        goals.GoalCompleted.OnNext(item);
      })
      .AddTo(this);
    item.Completed
      .SubscribeToActive(CompleteGoalButton.gameObject)
      .AddTo(this);
    item.Completed
      .Subscribe(compl => { GoalReady.SetActive(compl); })
      .AddTo(this);
    // Raised once per card when the goal completes outside cooldown; CompleteGoal lowers the
    // counter again.
    item.Completed
      .Where(compl => compl && !CooldownOn.Value && !item.State.Skipped && !item.State.Claimed)
      .Take(1)
      .Subscribe(_ => { goals.UnClaimedGoals.Value += 1; } )
      .AddTo(this);

    CompleteGoalButton.OnClickAsObservable()
      .Subscribe(_ => { CompleteGoal(); })
      .AddTo(this);
    SkipGoalButton.OnClickAsObservable()
      .Subscribe(_ => { SkipGoal(); })
      .AddTo(this);
  }

  /// <summary>
  /// While fewer than three goals have been completed, the avatar comes from GetSuperstarAvatar.
  /// Otherwise it waits until there are at least as many available players as active goals before
  /// picking one.
  /// </summary>
  private void bindAvatarCreation() {
    if (player.PlayerGoalsCompleted.Value < 3) {
      setupAvatarController(socialPlatformService.GetSuperstarAvatar());
      return;
    }
    if (socialPlatformService.AvailablePlayers.Count >= goals.CurrentActiveAmount.Value) {
      setupAvatarController();
    } else {
      socialPlatformService.AvailablePlayers
        .ObserveCountChanged()
        .Where(c => c >= goals.CurrentActiveAmount.Value)
        .Take(1)
        .TakeUntilDestroy(this)
        .Subscribe(_ => {
          setupAvatarController();
        })
        .AddTo(this);  
    }
  }

  /// <summary>
  /// The shared sorting counter on PlayerGoals is incremented so each new avatar gets a higher
  /// order than earlier ones. Without a given avatar, one is picked by a random index into the
  /// available players' values; any gender other than female uses the male prefab.
  /// </summary>
  private void setupAvatarController(Avatar top = null) {
    var newSortingOrder = goals.AvatarSortingOrder += 1;
    var randomChoice = GameService.RandomNumber(0, socialPlatformService.AvailablePlayers.Count);
    var av = top == null ? socialPlatformService.AvailablePlayers.Values.ToList()[randomChoice].avatar : top;
    var avatarPrefab = (av.gender != Avatar.Gender.FEMALE)
        ? malePrefab
        : femalePrefab;
    var lac = leaderboardService.CreateAvatar(
        avatarPrefab,
        av,
        newSortingOrder,
        null);
    lac.MaxRenderY = float.MaxValue;
    setItemAvatar(av, lac);
  }

  /// <summary>
  /// A previous avatar is destroyed first, so the card holds one at a time; the avatar is published
  /// on item.Avatar and the timestamp starts only once an avatar exists.
  /// </summary>
  private void setItemAvatar(Avatar av, LeaderboardAvatarController lac) {
    DestroyAvatarElements();
    avatarObject = lac.gameObject;
    avatarObject.transform.SetParent(AvatarParent, false);
    DisplayName.text = av.DisplayName.Value;
    DisplayName.gameObject.SetActive(true);
    LoadingOverlay.SetActive(false);
    item.Avatar.Value = av;
    bindCreatedTimestamp();
  }

  private void bindCreatedTimestamp() {
    // StartWith fills the text at once; it then refreshes every 60 seconds until the card is
    // destroyed.
    Observable
      .Interval(TimeSpan.FromSeconds(60))
      .TakeUntilDestroy(this)
      .Select(_ => getTimestampString())
      .StartWith(getTimestampString())
      .SubscribeToText(TimestampText)
      .AddTo(this);
  }

  /// <summary>
  /// Age is now minus CreatedTimeStamp in ticks, truncated to whole units: under a minute is "just
  /// now", 150 minutes gives "2h", 3000 minutes gives "2d".
  /// </summary>
  private string getTimestampString() {
    var totalMinutes = TimeSpan.FromTicks(timeService.NowUTC().Ticks - item.State.CreatedTimeStamp).TotalMinutes;
    if (totalMinutes < 1d) {
      return loc.Text("Goals.goalitem.justnow");
    } else if (totalMinutes < 60d) {
      return loc.Text("Goals.goalitem.ago", ((int) totalMinutes).ToString() + "m");
    } else if (totalMinutes < 1440d) {
      return loc.Text("Goals.goalitem.ago", ((int) (totalMinutes / 60d)).ToString() + "h");
    } else {
      return loc.Text("Goals.goalitem.ago", ((int) (totalMinutes / 60d / 24d)).ToString() + "d");
    }
  }

  /// <summary>
  /// Setting the cooldown together with Skipped is what later refills this slot through
  /// bindCooldown when the timer runs out. The button is disabled so a second click cannot skip
  /// twice.
  /// </summary>
  private void SkipGoal() {
    if (settings.DebugBuild) {
      Debuggable.debug(this, "SkipGoal: " + item.State.Slot.ToString());
    }
    item.State.CooldownTimer.Value = settings.GoalCooldown;
    item.State.Skipped = true;
    item.State.Active.Value = false;
    goals.GoalSkipped.OnNext(item);
    SkipGoalButton.interactable = false;
    CardAnimator.SetTrigger("GoalExit");
    Observable
      .Return(true)
      .Delay(TimeSpan.FromSeconds(0.75f))
      .Take(1)
      .TakeUntilDestroy(this)
      .Subscribe(_ => {
        DestroyAvatarElements();
        // Frees an active slot so PlayerGoals can activate another goal.
        goals.CurrentActiveAmount.Value -= 1;
        goals.CheckForActivatingGoal();
      })
      .AddTo(this);
  }

  /// <summary>
  /// Goals with id above 18 enter cooldown and free an active slot after the delay; goals with id
  /// 18 or below are destroyed outright with no cooldown or refill.
  /// </summary>
  private void CompleteGoal() {
    if (settings.DebugBuild) {
      Debuggable.debug(this, "CompleteGoal: " + item.State.Slot.ToString());
    }
    CardAnimator.SetTrigger("GoalExit");
    item.State.Claimed = true;
    item.State.Active.Value = false;
    if (item.Data.id > 18) {
      item.State.CooldownTimer.Value = settings.GoalCooldown;
    }
    goals.GoalClaimed.OnNext(item);
    goals.UnClaimedGoals.Value -= 1;
    CompleteGoalButton.interactable = false;
    Observable
      .Return(true)
      .Delay(TimeSpan.FromSeconds(0.75f))
      .Take(1)
      .TakeUntilDestroy(this)
      .Subscribe(_ => {
        DestroyAvatarElements();
        if (item.Data.id > 18) {
          goals.CurrentActiveAmount.Value -= 1;
          goals.CheckForActivatingGoal();
        } else {
          gameObject.DestroyAndNotify();
        }
      })
      .AddTo(this);
  }

  /// <summary>
  /// In debug builds only: an incomplete goal is filled to its target and claimed on the next
  /// frame, after Completed has updated; an already complete, unclaimed goal is claimed at once.
  /// </summary>
  public void DBGCOmplete() {
    if (settings.DebugBuild
      && item.State.Active.Value
      && !item.State.Skipped) {

      if (!item.Completed.Value) {
        item.State.CurrentAmount.Value = item.State.TargetAmount;
        Observable
          .NextFrame()
          .Subscribe(_ => { CompleteGoal(); })
          .AddTo(this);
      } else if (!item.State.Claimed) {
        CompleteGoal();
      }
    }
  }

  public void StartAppointmentCooldown() {
    if (settings.DebugBuild) {
      Debuggable.debug(this, "StartAppointment");
    }
    // Any amount above zero ends the "not started" state, hiding the start button and showing the
    // ongoing marker.
    item.State.CurrentAmount.Value = (BigDouble) 1L;
    goals.AppointmentStarted.OnNext(item);
  }

  private void DestroyAvatarElements() {
    if (avatarObject != null) {
      avatarObject.DestroyAndNotify();
    }
  }

  /// <summary>
  /// PlayerGoals creates the replacement from this item before this card and its avatar are
  /// destroyed.
  /// </summary>
  private void InstantiateNewGoal() {
    if (settings.DebugBuild) {
      Debuggable.debug(this, "Cooldown went to zero. InstantiateNewGoal to slot " + item.State.Slot.ToString());
    }
    goals.InstantiateNewGoal(item);
    DestroyAvatarElements();
    gameObject.DestroyAndNotify();
  }

  /// <summary>
  /// Invest goals format the agent's localized name and the target into the description; other
  /// types get only the target. A SystemException from the agent lookup or formatting is logged,
  /// and the description falls back to an empty string.
  /// </summary>
  private string gievDescLocText() {
    try {
      switch (item.Data.Goal.Type) {
        case PlayerGoalType.invest:
          var ags = player.AgentStates.First(a => a.Agent.id == item.State.AgentName);
          if (ags != null) {
            var agentName = loc.Text("Agents." + item.State.AgentName);
            return loc.Text(item.Data.DescLocKey, agentName, item.State.TargetAmount.ToString(2));
          }
          break;

        default:
          return loc.Text(item.Data.DescLocKey, item.State.TargetAmount.ToString(2));
      }
    } catch (SystemException se) {
      Debuggable.debug(this, "Localization error with player goal " + item.Data.id + " - " + se.Message);
    }
    return string.Empty;
  }
}
