/*
 * Binds player, leaderboard, game and PlayFab state to the profile and prestige screen using UniRx
 * subscriptions. Start runs each bind method once, and every subscription is released with this
 * component through AddTo(this). Prestige readiness is computed in several places by comparing the
 * PrestigeBosses count with GameSettings.PRESTIGE_BOSS_REQ. That check gates the prestige button,
 * the new-followers bar, the tutorial finger and the notification indicator. Creating a name and
 * renaming both call playfab.UpdateUserDisplayName. On failure the input field goes back to the
 * stored display name, and on success the DisplayName from the response is written to the player
 * avatar.
 */
using System;
using Big;
using Zenject;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;

public class FametubeManager : MonoBehaviour {
	[SerializeField] AvatarManager avatarMgr;
	[Inject] FacebookService facebook;
	[Inject] PlayerData player;
	[Inject] GameSettings settings;
	[Inject] FollowersLeaderboardService leaderboardService;
	[Inject] UIState uiState;
	[Inject] GameInstantiator instantiator;
	[Inject] PlayFabClient playfab;
	[Inject] FametubeService fametubeService;
	[Inject] GameService game;
	[Inject] TimeService timeService;
	[Inject] LocalizationService loc;
	[Inject] ApplicationStateService applicationStateService;
	[Inject] BossRunner bossRunner;
	[Inject] StoryService storyService;

	[SerializeField] InputField NameInputField;
	[SerializeField] GameObject CheckingNicknameOverlay;
	[SerializeField] Button CreateAccountButton;

	[SerializeField] InputField FameTubeAccountName;
	[SerializeField] Text FollowerAmountText;
	[SerializeField] GameObject ProfileAvatar;
	[SerializeField] GameObject ProfilePicBg;
	[SerializeField] Text PrestigeLikeText;
	[SerializeField] Button PrestigeButton;

	[SerializeField] Transform FametierImageNode;
	[SerializeField] Transform NextFametierImageNode;
	/// <summary>
	/// Keeps the tier images currently instantiated so SetupLeaderboardTierImages can destroy them
	/// before creating replacements.
	/// </summary>
	GameObject leaderboardTierImage;
	GameObject nextLeaderboardTierImage;

	[SerializeField] GameObject CommentAvatarPrefab;
	[SerializeField] Transform CommentRight;

	//Avatar
	ReactiveProperty<LeaderboardAvatarController>  ProfileAvatarController = Observable.Never<LeaderboardAvatarController>().ToReactiveProperty();
	[SerializeField] GameObject FemaleItemAvatarPrefab;
	[SerializeField] GameObject MaleItemAvatarPrefab;

	[SerializeField] GameObject ConnectToFacebookOverlay;

	[SerializeField] Slider FollowersProgressBar;
	[SerializeField] Slider NewFollowersProgressBar;
	[SerializeField] Text FollowersProgressBarText;
	[SerializeField] Text FollowerAmountPrestigeButtonText;

	[SerializeField] Text PrestigeLikeBoostText;

	[SerializeField] Transform LocationIconNode;
	[SerializeField] Text LocationText;

	[SerializeField] GameObject PrestigeHistoryItemPrefab;
	[SerializeField] Transform PrestigeHistoryContainer;

	[SerializeField] GameObject TutorialPrestigeInfo;

	[SerializeField] GameObject TutorialFirstPrestigeFinger;
	[SerializeField] Button TutorialFirstPrestigeContinue;

	[Header("Star Challenge Req variables")]
	[SerializeField] Text StarChallengesCompletedText;
	[SerializeField] Slider StarChallengeSlider;

	[Header("Prestige confirmation popup variables")]
	[SerializeField] Text LikeAmountText;
	[SerializeField] Text NewFollowersAmountText;
	[SerializeField] GameObject Indicator;

	[Header("Follower popup variables")]
	[SerializeField] Text Follower_AmountText;
	[SerializeField] Text Follower_LikeBoostText;

	void Start() {
		bindProfileAvatar();
		bindProfilePic();
		bindAccountName();
		bindFollowersAndLikes();
		bindFameTier();
		bindPrestige();
		bindPrestigeConfirmation();
		bindFacebookOverlay();
		bindRenameButtonCooldown();
		bindFollowersProgressbars();
		bindFollowerpopup();
		bindStarChallengeReq();
		bindLocationInfo();
		bindPrestigeHistory();
	}

	void bindPrestigeHistory() {
		// The prestige info panel is visible only while no prestige has been done yet.
		player.PrestigesDone.Select(pd => pd == 0).SubscribeToActive(TutorialPrestigeInfo).AddTo(this);

		// Existing history entries are built first, and ObserveAdd then handles only entries added
		// later, so no entry is built twice.
		for (var i = 0; i < player.PrestigeHistory.Count; i++) {
			SetupPrestigeHistoryItem(player.PrestigeHistory[i]);
		}

		player.PrestigeHistory.ObserveAdd().Subscribe((item) => {
			SetupPrestigeHistoryItem(item.Value);
		}).AddTo(this);
	}

	void SetupPrestigeHistoryItem(PrestigeEpisode episode) {
		var prestigeHistoryItemPrefab = instantiator.Instantiate(PrestigeHistoryItemPrefab);
		var prestigeHistoryItem = prestigeHistoryItemPrefab.GetComponent<PrestigeHistoryItem>();
		prestigeHistoryItemPrefab.transform.SetParent(PrestigeHistoryContainer, false);
		// Index 1 places each new item right after the container's first child, so later episodes
		// appear above earlier ones.
		prestigeHistoryItemPrefab.transform.SetSiblingIndex(1);

		var locationImage = instantiator.Instantiate("LocationIcons/" + episode.location).transform;
		var likes = episode.likes;
		var followers = episode.followers;

		// Likes above 999 are shortened through BigString with two decimals, otherwise printed as
		// an integer. Followers above 999 are shortened the same way, so 1500 followers is not
		// printed raw.
		prestigeHistoryItem.SetupItem(
			loc.Text("Fametube.episode") + " " + episode.episode,
			loc.Text("Locations." + episode.location),
			locationImage,
			!(likes <= (BigDouble)999L) ? BigString.ToString(likes.Floor(2), 2) : likes.Floor(3).ToInt().ToString(),
			followers > 999 ? BigString.ToString((BigDouble)(long)followers, 2) : followers.ToString()
		);
	}

	void bindLocationInfo() {
		//Bind location text
		player.Location
			.Select(l => loc.Text("Locations." + l))
			.SubscribeToText(LocationText)
			.AddTo(this);

		player.Location
			.Subscribe(SetupLocationIcon)
			.AddTo(this);
	}

	void SetupLocationIcon(string location) {
		//Delete prev. location and all prev. location post card
		foreach (Transform n in LocationIconNode) {
			GameObject.Destroy(n.gameObject);
		}

		var locationPrefab = instantiator.Instantiate("LocationIcons/" + location);
		locationPrefab.transform.SetParent(LocationIconNode, false);
	}


	/// <summary>
	/// ObserveCountChanged(true) also emits the current count on subscribe, so text and slider are
	/// correct immediately. With 2 bosses and a requirement of 4, they would show "2/4" and 0.5.
	/// </summary>
	void bindStarChallengeReq() {
		//Bind Star Challenge Req Text
		player.PrestigeBosses.ObserveCountChanged(true)
			.Select(pb => pb.ToString() + "/" + GameSettings.PRESTIGE_BOSS_REQ.ToString())
			.SubscribeToText(StarChallengesCompletedText)
			.AddTo(this);

		player.PrestigeBosses.ObserveCountChanged(true)
			.Select(pb => pb / (float)GameSettings.PRESTIGE_BOSS_REQ)
			.Subscribe(progress => {
				StarChallengeSlider.value = progress;
			})
			.AddTo(this);
	}

	void bindFollowersProgressbars() {
		// The tier above the current one. When there is none it is LeaderboardTier.EMPTY, and both
		// bars are then shown full.
		ReactiveProperty<LeaderboardTier> nextLT = leaderboardService.CurrentLeaderboardTier.Select((LeaderboardTier lt) => lt.nextLeaderboardTier(leaderboardService.LeaderboardTiers)).ToReactiveProperty();

		// nextLT is only read when followers change, so a tier change alone does not refresh this
		// bar.
		player.Followers.Subscribe((int f) => {
		if (nextLT.Value != LeaderboardTier.EMPTY)
		{
		// Clamped at 1. With 150 followers and a limit of 100, the bar is full and the text reads
		// "150/100".
		FollowersProgressBar.value = Mathf.Min(1, (float)f / (float)nextLT.Value.Limit);
		FollowersProgressBarText.text = f.ToString() + "/" + nextLT.Value.Limit.ToString();
		}
		else
		{
		FollowersProgressBar.value = 1;
		FollowersProgressBarText.text = f.ToString();
		}
		}).AddTo(this);
		// Negative earned followers count as 0. The sum previews the follower total after
		// prestiging: 80 followers plus 30 earned fills 110 of the next limit.
		game.EarnedFollowers.Select(e => Math.Max(0, e)).CombineLatest(player.Followers, (earned, f) => earned + f)
			.Subscribe(ef => {
				if (nextLT.Value != LeaderboardTier.EMPTY)
				{
				NewFollowersProgressBar.value = Mathf.Min(1, (float)ef / (float)nextLT.Value.Limit);
				}
				else
				{
				NewFollowersProgressBar.value = 1;
				}
			})
			.AddTo(this);

		//Show the new followers progress bar only when all bosses have been beaten
		player.PrestigeBosses.ObserveCountChanged(true).Select(c => c >= GameSettings.PRESTIGE_BOSS_REQ).SubscribeToActive(NewFollowersProgressBar.gameObject).AddTo(this);
	}

	void bindFollowerpopup() {
		player.Followers.SubscribeToText(Follower_AmountText).AddTo(this);
		// The like boost is the base percentage multiplied by the follower count. With a base of 5
		// and 20 followers, this shows "+100%" (BigString formatting).
		player.Followers.Select(f => settings.PrestigeProfitMultiplierBasePercentage * f).Select(percentage => "+" + BigString.ToString((BigDouble)(double)percentage, 2) + "%").SubscribeToText(Follower_LikeBoostText).AddTo(this);
	}

	void bindFacebookOverlay() {
		// The connect overlay stays visible while the player is not logged in to Facebook.
		facebook.IsLoggedToFacebook.Select(a => !a).SubscribeToActive(ConnectToFacebookOverlay).AddTo(this);
	}

	void bindProfileAvatar() {
		// Take(1) creates the profile avatar only once, at the first tutorial step above zero.
		player.TutorialStep.Where(ts => ts > 0).Take(1).Subscribe(_ => {
			ProfileAvatarController.Value = CreateProfileAvatar();
		}).AddTo(this);
	}

	void bindProfilePic(){
		ProfileAvatarController.Subscribe(profile => {
			SetProfileAvatar(profile);
		}).AddTo(this);
	}

	void bindAccountName() {
		player.Avatar.DisplayName.Subscribe((name) => {
			FameTubeAccountName.text = name;
		}).AddTo(this);
	}

	void bindFollowersAndLikes() {
		player.Followers.SubscribeToText(FollowerAmountText).AddTo(this);

		//new followers
		game.EarnedFollowers.Select(e => Math.Max(0, e)).CombineLatest(player.PrestigeBosses.ObserveCountChanged(true).Select(pl => pl >= GameSettings.PRESTIGE_BOSS_REQ).DistinctUntilChanged(), (ef, pres) => pres ? ef : int.MinValue)
			.Subscribe(f => {
				// int.MinValue marks that the bosses are not all beaten yet, and both texts then
				// show "?". With 20 earned and a base percentage of 5, they show "+20" and
				// "+100%".
				FollowerAmountPrestigeButtonText.text = "+" + (f <= int.MinValue ? "?" : f.ToString());
				PrestigeLikeBoostText.text = "+" + (f <= int.MinValue ? "?" : ((long)(f * settings.PrestigeProfitMultiplierBasePercentage)).ToString()) + "%";
			}).AddTo(this);

		// Likes up to 999999 are shown as a whole number and larger values in shortened form.
		// DistinctUntilChanged skips rewriting identical text.
		player.PrestigeLikes.Select(m => m <= (BigDouble)999999L ? m.Floor(6).ToInt().ToString() : BigString.ToString(m.Floor(2), 2)).DistinctUntilChanged().SubscribeToText(PrestigeLikeText).AddTo(this);
		var hasPrestigeBossBeenDead = player.PrestigeBosses.ObserveCountChanged(true).Select(pl => pl >= GameSettings.PRESTIGE_BOSS_REQ);
		hasPrestigeBossBeenDead.SubscribeToActive(PrestigeButton.gameObject).AddTo(this);

		// Starts false and turns true on the first Continue click. Together with the checks below,
		// the finger shows only when the bosses are beaten, Continue was clicked and no prestige
		// has been done.
		var tutorialPrestigeButtonClick = TutorialFirstPrestigeContinue.OnClickAsObservable()
			.Select(_ => true).StartWith(false).ToReactiveProperty();

		hasPrestigeBossBeenDead
			.CombineLatest(tutorialPrestigeButtonClick, (a, tb) => a && tb)
			.CombineLatest(player.PrestigesDone, (a, pd) => a && pd < 1)
			.SubscribeToActive(TutorialFirstPrestigeFinger).AddTo(this);
	}

	void bindFameTier() {
		leaderboardService.CurrentLeaderboardTier.Subscribe(lt => {
			SetupLeaderboardTierImages(lt);
		}).AddTo(this);
	}

	void bindPrestige() {
		// Emits when the parent menu moves away from Fametube, ending any wait started on opening
		// it.
		var fameTubeClosed = uiState.ParentMenuOpen.Pairwise()
			.Where(m => m.Previous == Menu.Fametube && m.Current != Menu.Fametube)
			.Select(_ => true);

		// Each time Fametube opens with zero followers, this waits for enough bosses and opens the
		// tutorial popup once. The goals check is read only when the boss count emits, so claiming
		// the third goal later while the menu stays open does not trigger it.
		uiState.ParentMenuOpen.Where(m => m == Menu.Fametube).Where(_ => player.Followers.Value == 0).SelectMany(_ => player.PrestigeBosses.ObserveCountChanged(true)
			.Where(pl => pl >= GameSettings.PRESTIGE_BOSS_REQ)
			.Where(__ => player.PlayerGoalsClaimed.Value >= 3)
			.Take(1)
			.TakeUntil(fameTubeClosed))
		.Subscribe(_ => {
			uiState.OpenMenu(Menu.TutorialFirstPrestigePopup);
		}).AddTo(this);

		// Set up only if no prestige was done when this bind ran. Take(1) lights the indicator at
		// most once.
		if (player.PrestigesDone.Value == 0) {
			// Show notification icon if last goal completed AND last prestige boss defeated
			player.PrestigeBosses.ObserveCountChanged(true)
				.Select(pl => pl >= GameSettings.PRESTIGE_BOSS_REQ)
				.CombineLatest(player.PlayerGoalsClaimed, (a, b) => a && !(b < 3) )
				.Where(showIndicator => showIndicator && player.PrestigesDone.Value == 0)
				.Where( show => show)
				.Take(1)
				.Subscribe(_ => {
					Indicator.SetActive(true);
				}).AddTo(this);
		}

		// Show notification icon if can prestige
		applicationStateService.StateTransition.Where(t => t.IsResuming()).Where(_ => player.PrestigesDone.Value > 0 && game.EarnedFollowers.Value >= 0.1 * player.Followers.Value)
			.Select(_ => player.PrestigeBosses.Count >= GameSettings.PRESTIGE_BOSS_REQ).Where(canPrestige => canPrestige).Subscribe(_ => {
				// On resume, the indicator shows when the player has prestiged before, the bosses
				// are beaten and earned followers reach 10% of current followers. For example, 20
				// earned against 200 followers qualifies.
				Indicator.SetActive(true);
			}).AddTo(this);
		//Clear the indicator when fametube is opened
		uiState.ParentMenuOpen.Where(m => m == Menu.Fametube).Subscribe((m) => { Indicator.SetActive(false); }).AddTo(this);

		//Prestige Entry sequence
		uiState.MenuOpen.Where(m => m == Menu.PrestigeEntry).Subscribe((m) => prestigeEntrySequence()).AddTo(this);

	}

	void bindPrestigeConfirmation() {
		player.PrestigeLikes.Select(pl => BigString.ToString(pl.Floor(2), 2)).SubscribeToText(LikeAmountText).AddTo(this);
		game.EarnedFollowers.Select(ef => "+" + ef.ToString()).SubscribeToText(NewFollowersAmountText).AddTo(this);
	}

	void bindRenameButtonCooldown() {
		// Clicking the disabled name field shows the cooldown notice at most once per two seconds.
		FameTubeAccountName.OnPointerClickAsObservable()
			.Where(_ => FameTubeAccountName.interactable == false)
			.ThrottleFirst(TimeSpan.FromSeconds(2))
			.Subscribe(_ => NotifyWaitToRename())
			.AddTo(this);

		// StartWith evaluates immediately, then once per minute and whenever the timestamp
		// changes. The comparison uses ticks, so the cooldown minutes are converted with
		// TicksPerMinute.
		Observable.Interval(TimeSpan.FromMinutes(1)).StartWith(1L)
			.CombineLatest(player.LastNameChangeTimestamp, (_, last) => last)
			.Select(last => timeService.NowTicks() - last > settings.RenameAvatarCooldownMinutes * TimeSpan.TicksPerMinute)
			.Subscribe(canRename => {
				FameTubeAccountName.interactable = canRename;
			}).AddTo(this);
	}

	void NotifyWaitToRename() {
		// Remaining time is rounded up to whole hours, so 90 minutes left reads as 2.
		double hoursleft = Math.Ceiling(TimeSpan.FromTicks(player.LastNameChangeTimestamp.Value + settings.RenameAvatarCooldownMinutes * TimeSpan.TicksPerMinute - timeService.NowTicks()).TotalHours);
		uiState.Notifications.OnNext(new NotificationBanner(loc.Text("CODE.Fametube.AccountNameCooldown", hoursleft)));
	}

	/// <summary>
	/// Subscribes to StoryEnded before setting PrestigeOnGoing, so the breakdown menu opens after
	/// the next story ends. Each entry adds its own one-shot subscription.
	/// </summary>
	void prestigeEntrySequence() {
		//PrestigeEntry sequence start
		storyService.StoryEnded.Take(1).Subscribe(_ => {
			uiState.OpenMenu(Menu.PrestigeBreakdown);
		}).AddTo(this);

		fametubeService.PrestigeOnGoing.Value = true;
	}

	/// <summary>
	/// Both images are replaced on every tier change.
	/// </summary>
	void SetupLeaderboardTierImages(LeaderboardTier lt) {
		if (leaderboardTierImage != null) {
			Destroy(leaderboardTierImage);
		}

		leaderboardTierImage = instantiator.Instantiate("FameTiers/FameTier_" + lt.Id);
		leaderboardTierImage.transform.SetParent(FametierImageNode, false);

		if (nextLeaderboardTierImage != null) {
			Destroy(nextLeaderboardTierImage);
		}

		// When GetTierAbove returns lt itself, the next-tier slot is left empty.
		LeaderboardTier nextLT = leaderboardService.GetTierAbove(lt);
		if (nextLT != lt) {
			nextLeaderboardTierImage = instantiator.Instantiate("FameTiers/FameTier_" + nextLT.Id);
			nextLeaderboardTierImage.transform.SetParent(NextFametierImageNode, false);
		}
	}

	void SetProfileAvatar(LeaderboardAvatarController profileAvatar) 
	{
		ProfileAvatar.SetActive(true);

		// Shows the controller held in ProfileAvatarController, guarded by HasValue because it has
		// no value until CreateProfileAvatar runs.
		if(ProfileAvatarController.HasValue)
			ProfileAvatarController.Value.gameObject.SetActive(true);
	}

	LeaderboardAvatarController CreateProfileAvatar() {
		// The gender picks which avatar prefab is used as the default picture.
		GameObject defaultPic = player.Avatar.gender == Avatar.Gender.MALE ? MaleItemAvatarPrefab : FemaleItemAvatarPrefab;
		LeaderboardAvatarController avatar = leaderboardService.CreateAvatar(defaultPic, player.Avatar, -1, null);
		avatar.transform.SetParent(ProfileAvatar.transform, false);
		avatar.MaxRenderY = float.MaxValue;
		return avatar;
	}

	public void FilterNameField() {
		NameInputField.text = Avatar.FilterDisplayName(NameInputField.text);
	}

	public void FilterRenameField() {
		FameTubeAccountName.text = Avatar.FilterDisplayName(FameTubeAccountName.text);
	}

	/// <summary>
	/// Filters the typed name, then submits it for account creation.
	/// </summary>
	public void CheckNameField() {
		NameInputField.text = Avatar.FilterDisplayName(NameInputField.text);
		SetAccountName();
	}

	/// <summary>
	/// Blocks resubmitting the same name. It stays set after a failed attempt, so retrying that
	/// exact name does nothing until a different one is tried.
	/// </summary>
	string latestNameAttempt;

	void SetAccountName() {
		if (string.IsNullOrEmpty(NameInputField.text)) {
			return;
		}

		var name = NameInputField.text.Trim();
		// Names shorter than three characters after trimming are not sent.
		if (name.Length < 3 || latestNameAttempt == name) {
			return;
		}

		latestNameAttempt = name;

		// The overlay covers the request and is hidden by Finally whether the call succeeds or
		// fails.
		CheckingNicknameOverlay.SetActive(true);
		// Do runs only on success. The PlayFab-specific handler comes first; an unacceptable name
		// adds a banner, and both handlers restore the field to the stored name.
		playfab.UpdateUserDisplayName(name)
			.Do(_ => CreateAccountButton.interactable = true)
			.CatchIgnore((PlayFabException pfe) => {
				if (pfe.error == PlayFabError.NICKNAME_NOT_AVAILABLE || pfe.error == PlayFabError.PROFANE_DISPLAY_NAME) {
					uiState.Notifications.OnNext(new NotificationBanner(loc.Text("CODE.Fametube.AccountNameUnacceptable")));
				}
				NameInputField.text = player.Avatar.DisplayName.Value;
			})
			.CatchIgnore((Exception e) => {
				NameInputField.text = player.Avatar.DisplayName.Value;
			})
			.Finally(() => CheckingNicknameOverlay.SetActive(false))
			.Subscribe((res) => {
				// Uses the name PlayFab returns, or an empty string if DisplayName is missing.
				player.Avatar.DisplayName.Value = res.asString("DisplayName", () => String.Empty);
			}).AddTo(this);
	}

	/// <summary>
	/// Trims the edited name. Names too short get a banner and a restored field, and unchanged
	/// names are not sent. Success stamps LastNameChangeTimestamp, which starts the cooldown
	/// handled in bindRenameButtonCooldown.
	/// </summary>
	public void RenameAccount() {
		if (string.IsNullOrEmpty(FameTubeAccountName.text)) {
			return;
		}

		FameTubeAccountName.text = FameTubeAccountName.text.Trim();
		if (FameTubeAccountName.text.Length < 3) {
			uiState.Notifications.OnNext(new NotificationBanner(loc.Text("CODE.Fametube.AccountNameTooShort")));
			FameTubeAccountName.text = player.Avatar.DisplayName.Value;
			return;
		}

		if (player.Avatar.DisplayName.Value == FameTubeAccountName.text) { return; }

		playfab.UpdateUserDisplayName(FameTubeAccountName.text)
			.Do(_ => player.LastNameChangeTimestamp.Value = timeService.NowTicks())
			.CatchIgnore((PlayFabException pfe) => {
				if (pfe.error == PlayFabError.NICKNAME_NOT_AVAILABLE || pfe.error == PlayFabError.PROFANE_DISPLAY_NAME) {
					uiState.Notifications.OnNext(new NotificationBanner(loc.Text("CODE.Fametube.AccountNameUnacceptable")));
				}
				FameTubeAccountName.text = player.Avatar.DisplayName.Value;
			})
			.CatchIgnore((Exception e) => {
				FameTubeAccountName.text = player.Avatar.DisplayName.Value;
			})
			.Subscribe(res => {
				player.Avatar.DisplayName.Value = res.asString("DisplayName", () => String.Empty);
			}).AddTo(this);
	}
}
