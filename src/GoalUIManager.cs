/*
 * Drives the goals menu: it creates a menu item for each goal added to the active goal collection,
 * shows the completed-goals and new-goals icons, and plays banners, sounds and particle effects
 * when mini or mega goal rewards are given. Init runs at injection time and wires only goal item
 * creation and the debug buttons. Start wires everything else, including the mega reward box and
 * the cooldown display, which is bound only after the tutorial goals are claimed and at least two
 * rewards are claimed. ShowNewGoalsIcon is shared state: new unseen active goals and the "ftue"
 * menu state set it, and closing the goals menu clears it. m_newCloth holds the currently shown
 * clothing reward and is destroyed when a newer cloth reward arrives or the menu closes.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Spine.Unity;
using UniRx;
using UniRx.Triggers;
using Zenject;


public class GoalUIManager : MonoBehaviour
{

    [Inject] PlayerGoals goals;
    [Inject] GameInstantiator instantiator;
    [Inject] LocalizationService loc;
	[Inject] UIState uiState;
    [Inject] RewardService rewards;
	[Inject] FollowersLeaderboardService leaderboardService;
	[Inject] SocialPlatformService socialPlatformService;
	[Inject] AvatarAssetManager avatarAssetManager;
    [Inject] GameSettings settings;
    [Inject] PlayerData player;
    [Inject] SkillRunner skillRunner;

	[SerializeField] GameObject GoalPrefab = null;
	[SerializeField] Transform GoalNode = null;
    [SerializeField] SlerpManager GemSlerps = null;
	[SerializeField] SlerpManager CoinSlerps = null;
	[SerializeField] GameObject GoalsCompletedIcon = null;
    [SerializeField] GameObject NewGoalsIcon = null;

	// Menus
    [SerializeField] GameObject GoalMenu = null;
    [SerializeField] Button MegaRewardButton = null;
    [SerializeField] Text MegaRewardProgressText = null;
    [SerializeField] GameObject MegaRewardGreenBg = null;

    // MiniReward Animations
    [SerializeField] Animator MiniRewardAnimatorOne = null;
	[SerializeField] Animator MiniRewardAnimatorTwo = null;
    [SerializeField] GameObject FemaleItemAvatarPrefab = null;
    [SerializeField] GameObject MaleItemAvatarPrefab = null;

    // Reward GameObject Prefabs
    [SerializeField] GameObject ClothingRewardPrefab = null;

	[SerializeField] GameObject DebugCompleteGoalsButton = null;
	[SerializeField] GameObject DebugSkipTutorialGoalsButton = null;
	[SerializeField] GameObject GoalContainer = null;
	[SerializeField] Text DBGButtonText = null;

	[SerializeField] Transform RewardNode = null;

	[SerializeField] GameObject CooldownNode = null;
	[SerializeField] Text CooldownText = null;

	[SerializeField] SkeletonGraphic RewardBoxAnimator = null;
    /// <summary>
    /// Pairs of Spine animation name and loop flag. The entry bounce plays once, and the available
    /// double bounce loops until a mega reward claim turns the loop off.
    /// </summary>
    Tuple<string, bool> m_boxEntryAnimation = new Tuple<string, bool>("GB_Bounce", false);
    Tuple<string, bool> m_boxAvailAnimation = new Tuple<string, bool>("GB_DoubleBounce", true);

	/// <summary>
	/// Built in Start from the unclaimed goal count and the mega reward flag, so it is null until
	/// Start has run.
	/// </summary>
	ReactiveProperty<bool> ShowGoalsCompletedIcon;
	/// <summary>
	/// Subscribers OR new values into this flag, so once it is set it stays set until
	/// MarkCurrentGoalsAsSeen clears it.
	/// </summary>
	ReactiveProperty<bool> ShowNewGoalsIcon = new ReactiveProperty<bool>();

	[SerializeField] GameObject[] MegaRewardSteps;

	GameObject m_newActivity, m_newCloth;

	/// <summary>
	/// Runs after Zenject has filled the injected fields, so settings, player and goals can be used
	/// here.
	/// </summary>
	[Inject]
	void Init()
    {
		DebugCompleteGoalsButton.SetActive(settings.DebugBuild);
		DebugSkipTutorialGoalsButton.SetActive(settings.DebugBuild);
		if(settings.DebugBuild)
        {
			// The debug button text shows the completed and claimed counts and is rebuilt whenever
			// either count changes.
			player.PlayerGoalsCompleted.CombineLatest(player.PlayerGoalsClaimed, (a, b) => $"Complete \n Completed: {a}\n Claimed: {b}").SubscribeToText(DBGButtonText).AddTo(this);
			// Hides the skip button the first time the completed count reaches the tutorial
			// threshold. Take(1) then ends the subscription, so a later drop below the threshold
			// does not show the button again.
			player.PlayerGoalsCompleted.Where(pgc => pgc >= TutorialService.TUTORIALPLAYERGOALS).Take(1).Subscribe(_ => DebugSkipTutorialGoalsButton.SetActive(false)).AddTo(this);
		}

        // Only additions are observed. Each added goal gets its menu item one frame after the add
        // event.
        goals.CurrentActiveGoals
            .ObserveAdd()
            .Select(addEvent => addEvent)
            .DelayFrame(1)
            .Subscribe(newGoal =>
            {
                InstantiateGoalMenuItem(newGoal.Value);
            }).AddTo(this);
    }

	public void Start()
    {
        // The coin effect object is hidden while a critical skill runs. VisualizeReward checks
        // this state before it spawns coins.
        skillRunner.CriticalSkillActive
            .Select(cs => !cs)
            .SubscribeToActive(CoinSlerps.gameObject)
            .AddTo(this);

        goals.UnClaimedMegaReward
            .SubscribeToActive(MegaRewardGreenBg)
            .AddTo(this);

		goals.GoalCompleted
			.Subscribe(itm =>
			{
				uiState.Notifications.OnNext(new NotificationBanner(loc.Text("Goals.Notification.GoalComplete")));
			}).AddTo(this);

        // For mini goal rewards, the banner text comes from getRewardNotificationText. That method
        // also queues a sound for gems and coins and throws for any other reward type.
        rewards.RewardGiven
            .Where(rg => rg.Source == IncomeType.MiniGoalReward)
            .Subscribe(rg =>
            {
                uiState.Notifications.OnNext(new NotificationBanner(loc.Text("Goals.Notification.RewardClaimed") + " " + getRewardNotificationText(rg.Reward)));
            }).AddTo(this);

        rewards.RewardGiven
            .Where(rg => rg.Source == IncomeType.MiniGoalReward)
            .Subscribe(rg =>
            {
                VisualizeReward(rg);
            }).AddTo(this);

        // A mega reward hides the goal list for 1.5 seconds. TakeUntilDestroy stops the re-enable
        // if this object is destroyed first.
        rewards.RewardGiven
            .Where(rg => rg.Source == IncomeType.MegaGoalReward)
            .Subscribe(_ =>
            {
                GoalContainer.SetActive(false);
                Observable.Return(true)
                    .Delay(TimeSpan.FromSeconds(1.5))
                    .TakeUntilDestroy(this)
                    .Subscribe(__ => GoalContainer.SetActive(true))
                    .AddTo(this);
            }).AddTo(this);
			

        // True when any goal is unclaimed, otherwise follows the mega reward flag. For example, 2
        // unclaimed goals give true, and 0 unclaimed goals with no mega reward give false.
        ShowGoalsCompletedIcon = goals.UnClaimedGoals
            .CombineLatest(goals.UnClaimedMegaReward, (g, r) => g > 0 ? true : r)
            .ToReactiveProperty();
            

        ShowGoalsCompletedIcon
            .SubscribeToActive(GoalsCompletedIcon)
            .AddTo(this);

        // The new-goals icon shows only when the flag is set, the completed icon is hidden and the
        // menu state is not "none". With new=true and completed=true the icon stays hidden,
        // because the completed icon takes precedence.
        ShowNewGoalsIcon
            .CombineLatest(ShowGoalsCompletedIcon, (newGoals, compGoals) => newGoals && !compGoals)
            .CombineLatest(player.PlayerGoalMenuState, (showGoals, menuState) => showGoals && menuState != "none")
            .SubscribeToActive(NewGoalsIcon)
            .AddTo(this);

        // This subscription and the next both fire when the goals menu is disabled in the "goals"
        // state. In the "ftue" state, closing the menu neither marks goals seen nor clears reward
        // objects.
        GoalMenu
            .OnDisableAsObservable()
            .Where(_ => player.PlayerGoalMenuState.Value == "goals")
            .Subscribe(_ =>
            {
                MarkCurrentGoalsAsSeen();
            }).AddTo(this);

        GoalMenu
            .OnDisableAsObservable()
            .Where(_ => player.PlayerGoalMenuState.Value == "goals")
            .Subscribe(_ =>
            {
                ClearRewardGameObjects();
            }).AddTo(this);

		// Entering the "ftue" state forces the new-goals flag on. Other states leave the flag
		// unchanged.
		player.PlayerGoalMenuState
            .Subscribe(state =>
            {
                ShowNewGoalsIcon.Value = ShowNewGoalsIcon.Value || state == "ftue";
            }).AddTo(this);

        // Opening the goals menu while still in the "ftue" state opens the tutorial menu as well.
        // MarkFTUESeen moves the state on to "goals".
        uiState.ParentMenuOpen
            .Where(m => m == Menu.Goals)
            .Where(_ => player.PlayerGoalMenuState.Value == "ftue")
            .Subscribe(_ =>
            {
                uiState.OpenMenu(Menu.TutorialFirstTimeInGoalsMenu);
            }).AddTo(this);

        // Track megaprogress text
        player.PlayerGoalsMegaRewardStep
            .Subscribe(step =>
            {
                // Shows the current step over PlayerGoals.MEGAREWARDSTEPS and updates on every
                // step change.
                MegaRewardProgressText.text = $"{step}/{PlayerGoals.MEGAREWARDSTEPS}";

            }).AddTo(this);

        bindMiniRewardAnimatorTriggers();

        bindMegarewardBoxAnimator();

        bindMegaRewardSteps();

        // Mega reward will reshuffle all goals and may just rearrange the first goal so it will be immediately complete. Wait for both that to happen and yet another frame to make sure subscriptions work as expected.
        player.PlayerGoalsRewardsClaimed.Where(claimed => claimed >= 2).Where(_ => player.PlayerGoalsClaimed.Value >= TutorialService.TUTORIALPLAYERGOALS).DelayFrame(2).Take(1).Subscribe(_ => bindCooldownNode()).AddTo(this);          
    }
    
    /// <summary>
    /// A claimed mini reward index of 1 triggers the first animator, and any other index triggers
    /// the second. When the menu is enabled, the triggers are sent again from the mega step: steps
    /// 3 to 5 mark only the first reward, and step 6 or higher marks both.
    /// </summary>
    void bindMiniRewardAnimatorTriggers()
    {
        // Mark the claimed mini reward
        goals.MiniRewardClaimed
            .Subscribe(i =>
            {
                Animator animator = i == 1 ? MiniRewardAnimatorOne : MiniRewardAnimatorTwo;
                animator.SetTrigger("RewardClaimed");
            }).AddTo(this);

        GoalMenu
			.OnEnableAsObservable()
			.Where(_ => player.PlayerGoalsMegaRewardStep.Value >= 3)
			.Subscribe(_ =>
			{
				if(player.PlayerGoalsMegaRewardStep.Value < 6)
				{
                    MiniRewardAnimatorOne.SetTrigger("RewardClaimed");
				}
				else
				{
                    MiniRewardAnimatorOne.SetTrigger("RewardClaimed");
                    MiniRewardAnimatorTwo.SetTrigger("RewardClaimed");
                }
			}).AddTo(this);
    }

    /// <summary>
    /// Cooldown counts as on when no goals are active. DistinctUntilChanged keeps repeated zero
    /// counts from rebinding the timer, and values reach subscribers one frame late. Each time
    /// cooldown turns on, the goal with the smallest cooldown timer is chosen, and its formatted
    /// timer drives CooldownText until cooldown turns off. Each subscription to cooldownOn builds
    /// its own pipeline from CurrentActiveAmount.
    /// </summary>
    void bindCooldownNode()
    {
        IObservable<bool> cooldownOn = goals.CurrentActiveAmount.Select(ca => ca == 0).DistinctUntilChanged().DelayFrame(1);
		cooldownOn.Where(cdOn => cdOn).Subscribe(_ =>
		{
            var soonestItem = goals.CurrentActiveGoals.OrderBy(cag => cag.State.CooldownTimer.Value).First();
			soonestItem.State.CooldownTimer.Select(cdt => HudManager.formatSeconds(cdt)).TakeUntil(cooldownOn.Where(cd => !cd)).SubscribeToText(CooldownText).AddTo(this);
		}).AddTo(this);
		cooldownOn.SubscribeToActive(CooldownNode).AddTo(this);
    }

    void bindMegaRewardSteps()
    {
		// Step icons get a 1-based index: array element 0 is step 1. Every element needs a
		// MegaRewardStepIcon component.
		for (var i = 1; i <= MegaRewardSteps.Count(); i++)
        {
            var step = MegaRewardSteps[i - 1];
            step.GetComponent<MegaRewardStepIcon>().Init(i, player);
        }
    }

    void bindMegarewardBoxAnimator()
    {        
        // Set the box animation whenever the menu is opened
        MegaRewardButton.gameObject
            .OnEnableAsObservable()
            .Select(_ => goals.UnClaimedMegaReward.Value ? m_boxAvailAnimation : m_boxEntryAnimation)
            .Subscribe(anim =>
            {
                RewardBoxAnimator.AnimationState.SetAnimation(0, anim.Item1, anim.Item2);
            }).AddTo(this);
        
        // Switches to the looping animation when a mega reward becomes available while the menu is
        // visible. When the menu is hidden, the enable handler above picks the animation instead.
        goals.UnClaimedMegaReward
            .Where(unclaimed => unclaimed)
			.Where(_ => GoalMenu.activeInHierarchy)
			.Subscribe(_ => RewardBoxAnimator.AnimationState.SetAnimation(0, m_boxAvailAnimation.Item1, m_boxAvailAnimation.Item2)).AddTo(this);

        // Clearing Loop on the current track lets the double bounce finish its cycle and stop
        // instead of repeating.
        goals.MegaRewardClaimed
            .Subscribe(_ => RewardBoxAnimator.AnimationState.GetCurrent(0).Loop = false).AddTo(this);

        // Clicking claims the mega reward when one is available. Otherwise the click only replays
        // the entry bounce.
        MegaRewardButton
            .OnClickAsObservable()
            .Select(_ => goals.UnClaimedMegaReward.Value)
            .Subscribe(avail =>
            {
                if (avail)
                    claimMegaReward();
                else
                    RewardBoxAnimator.AnimationState.SetAnimation(0, m_boxEntryAnimation.Item1, m_boxEntryAnimation.Item2);
            }).AddTo(this);
    }

	public void MarkFTUESeen()
    {
        // Pressed close on ftue reward screen, always safe to set state:
        player.PlayerGoalMenuState.SetValueAndForceNotify("goals");
    }

    void claimMegaReward()
    {
        // Both mini reward animator objects are switched off now and back on next frame, before
        // the claim is emitted and the gift box popup opens.
        MiniRewardAnimatorOne.gameObject.SetActive(false);
        MiniRewardAnimatorTwo.gameObject.SetActive(false);
        Observable.NextFrame()
            .Subscribe(_ =>
            {
                MiniRewardAnimatorOne.gameObject.SetActive(true);
                MiniRewardAnimatorTwo.gameObject.SetActive(true);

            }).AddTo(this);

        goals.MegaRewardClaimed.OnNext(true);
        uiState.MenuOpen.Value = Menu.GoalsGiftBoxPopup;
		
	}    

	public void DBGCompleteAllGoals()
    {
		if(settings.DebugBuild)
		{
			// Debug only: calls DBGCOmplete on every GoalMenuItem found under GoalNode.
			var goalItems = GoalNode.GetComponentsInChildren<GoalMenuItem>().ToList();
			for(int i = 0; i < goalItems.Count; i++) goalItems[i].DBGCOmplete();
		}		
	}

    public void DBGSkipAllTutorialGoals()
    {
		if(settings.DebugBuild)
		{
			var goalItems = GoalNode.GetComponentsInChildren<GoalMenuItem>().ToList();
			for(int i = 0; i < goalItems.Count; i++) goalItems[i].DBGCOmplete();
		}
		// The completed count is set now, and the claimed count is set to the same tutorial value
		// one second later by a timer.
		player.PlayerGoalsCompleted.Value = TutorialService.TUTORIALPLAYERGOALS;

        Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ => player.PlayerGoalsClaimed.Value = TutorialService.TUTORIALPLAYERGOALS).AddTo(this);
    }

	/// <summary>
	/// The effect start point depends on the reward source. Mega rewards start at the mega button.
	/// Mini rewards start at the first marker below mega step 6 and at the second marker from step
	/// 6 on. For example, step 4 uses the first marker. The gender-based cheer sound is queued
	/// before the reward type is checked, so it also plays for types that later throw.
	/// </summary>
	void VisualizeReward(RewardGiven rg)
    {
        var pos = new Vector3();
        if(rg.Source == IncomeType.MegaGoalReward)
        {
            pos = new Vector3(MegaRewardButton.transform.position.x, MegaRewardButton.transform.position.y, MegaRewardButton.transform.position.z);
        }
        else if(player.PlayerGoalsMegaRewardStep.Value < 6)
        {
            pos = new Vector3(MiniRewardAnimatorOne.transform.position.x, MiniRewardAnimatorOne.transform.position.y, MiniRewardAnimatorOne.transform.position.z);
        }
        else
        {
            pos = new Vector3(MiniRewardAnimatorTwo.transform.position.x, MiniRewardAnimatorTwo.transform.position.y, MiniRewardAnimatorTwo.transform.position.z);
        }


		string wowoSoundName = player.Avatar.gender == Avatar.Gender.MALE ? "MaleWohoo" : "FemaleWohoo";
        AudioController.Instance.QueueEvent(new AudioEvent (wowoSoundName, AUDIOEVENTACTION.Play));

        switch (rg.Reward.Type)
        {
            //------------ GEMS ------------//
            case RewardType.addToGems:
                // Random.Next(1, 3) returns 1 or 2 because the upper bound is exclusive. The
                // effect count is capped at 30: 120 gems give 30 slerps spaced 1 or 2 frames
                // apart, and 12 gems give 12.
                var gemSlerpInterval = PlayerGoals.rnd.Next(1, 3);
                var gemSlerpAmount =  rg.Reward.Amount >= 30 ? 30 : rg.Reward.IntAmount();
                Observable.IntervalFrame(gemSlerpInterval).Take(gemSlerpAmount).Subscribe(_ =>
                    GemSlerps.SlerpFromHud(pos)
                ).AddTo(this);
                break;
            
            //------------ CASH ------------//
            case RewardType.addToCoins:
                var cashSlerpInterval = PlayerGoals.rnd.Next(1, 3);
                var cashSlerpAmount = rg.Reward.Amount >= 30 ? 30 : rg.Reward.IntAmount();
                // Take runs before the active check, so ticks while the coin object is hidden
                // still count toward the total. If the object is hidden for 5 of 30 ticks, 25
                // coins fly.
                Observable.IntervalFrame(cashSlerpInterval).Take(cashSlerpAmount)
                    .Where(_ => CoinSlerps.gameObject.activeInHierarchy)
                    .Subscribe(_ => CoinSlerps.SlerpFromHud(pos))
                    .AddTo(this);
                break;

            //------------ CLOTH ------------//
            case RewardType.addToCloth:
				// Destroy old if needed to avoid conflicts with Goal Menu Item GameObjects
				if (m_newCloth !=  null ) m_newCloth.DestroyAndNotify();
				
				string componentId = rg.Reward.Parameter;
                // The cloth prefab and its icon are both created inactive. The next frame,
                // RewardIcon.Setup receives the icon and the prefab is shown. The null check skips
                // that step if the object was destroyed in between, because Unity destroyed
                // objects compare equal to null.
                m_newCloth = instantiator.Instantiate(ClothingRewardPrefab);
                m_newCloth.transform.SetParent(RewardNode, false);
				var icon = avatarAssetManager.CreateItemIcon(componentId, player.Avatar);
				icon.SetActive(false);
				// Looks up the item under componentId in the player's equippable items. Its name
				// forms the localization key "Cloths." plus that name.
				var clothId = avatarAssetManager.GetPlayerEquippableItems(player.Avatar)[componentId].name;
                string clothName = loc.Text("Cloths." + clothId);
                m_newCloth.SetActive(false);
                Observable.NextFrame().Subscribe(_ =>
                {
					if (m_newCloth !=  null ) {
						m_newCloth.GetComponent<RewardIcon>().Setup(icon, clothName);
						m_newCloth.SetActive(true);
					}
                }).AddTo(this);

				break;
				
            //--- DEFAULT ---//
            default:
				// Reward types other than gems, coins and cloth throw here, after the cheer sound
				// has already been queued.
				throw new SystemException($"Don't know what to do with reward: {rg.Reward.Type}");
        }
    }

	/// <summary>
	/// The item is parented with worldPositionStays false, so it takes GoalNode's layout space. The
	/// first time the goal becomes active, the new-goals flag is set if the goal is unseen.
	/// AddTo(newGoal) ends that subscription when the menu item is destroyed.
	/// </summary>
	private void InstantiateGoalMenuItem(PlayerGoalItem itm)
    {
		var newGoal = instantiator.Instantiate(GoalPrefab);
        GoalMenuItem goalMenuItem = newGoal.GetComponent<GoalMenuItem>();
        goalMenuItem.SetupGoal(itm,
								player,
								socialPlatformService,
								leaderboardService,
								MaleItemAvatarPrefab,
								FemaleItemAvatarPrefab,
								GemSlerps
								);
        newGoal.transform.SetParent(GoalNode, false);

        itm.State.Active
            .Where(a => a)
            .Take(1)
            .Subscribe(_ => ShowNewGoalsIcon.Value = ShowNewGoalsIcon.Value || !itm.State.GoalSeen)
            .AddTo(newGoal);
    }

	/// <summary>
	/// Marks every current active goal as seen before clearing the flag. This keeps
	/// InstantiateGoalMenuItem from setting the flag again for these goals if they become active
	/// later.
	/// </summary>
	void MarkCurrentGoalsAsSeen()
    {
        foreach(PlayerGoalItem goal in goals.CurrentActiveGoals)
        {
            goal.State.GoalSeen = true;
        }
        ShowNewGoalsIcon.Value = false;
    }

    void ClearRewardGameObjects()
    {
        if (m_newActivity !=  null ) m_newActivity.DestroyAndNotify();
        if (m_newCloth !=  null ) m_newCloth.DestroyAndNotify();
    }

	/// <summary>
	/// Amounts below 99999 show as whole numbers, so 500 gems show "500" plus the localized
	/// currency word. Larger amounts use BigString with 2 as its second argument. Gem and coin
	/// rewards also queue the "GemsAppear" sound, and cloth rewards get "!" after the localized
	/// item name.
	/// </summary>
	string getRewardNotificationText(Reward r)
    {
        switch(r.Type)
        {
            case RewardType.addToCloth:
                var cloth = avatarAssetManager.GetPlayerEquippableItems(player.Avatar)[r.Parameter];
                return loc.Text("Cloths." + cloth.name) + "!";
            case RewardType.addToGems:
				AudioController.Instance.QueueEvent (new AudioEvent ("GemsAppear", AUDIOEVENTACTION.Play));
                return ((r.Amount < (Big.BigDouble)99999 ? r.IntAmount().ToString() : Big.BigString.ToString(r.Amount,2)) + " " + loc.Text("Currency.Gems"));
            case RewardType.addToCoins:
                AudioController.Instance.QueueEvent (new AudioEvent ("GemsAppear", AUDIOEVENTACTION.Play));
                return ((r.Amount < (Big.BigDouble)99999 ? r.IntAmount().ToString() : Big.BigString.ToString(r.Amount,2)) + " " + loc.Text("Currency.Coins"));
			default:
                throw new SystemException($"Don't know what to do with reward: {r.Type}");
		}
    }


	
}
