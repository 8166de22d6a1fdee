/*
 * Keeps a follower-count leaderboard in reactive properties fed from PlayFab, and maps follower
 * counts to tiers loaded from a tab-separated resource. After Zenject injection, Init loads the
 * tiers and derives the player's current tier and own entry. Initialize waits for the tutorial
 * step to pass zero before fetching the global and friend boards. Once the first global board
 * arrives, refreshes come from a timer, a manual trigger and app resume. Readable leaderboard
 * entries feed the social platform service's player data, and CreateAvatar instantiates avatar
 * prefabs with sorting orders derived from position or given overrides.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.Rendering;
using Zenject;
using System.Linq;


public class FollowersLeaderboardService : IInitializable {

	/// <summary>
	/// ThrottleFirst lets the first refresh signal through and drops any others arriving within the
	/// next five seconds.
	/// </summary>
	public const int LEADERBOARD_REFRESH_INTERVAL_S = 60;
	public const int LEADERBOARD_THROTTLE_S = 5;
	
	public const string FOLLOWERS_LEADERBOARD_STATISTIC = "Followers";
	
	public delegate IObservable<Leaderboard> LeaderboardFetcher(LeaderboardTier lt);

	[Inject] private GameSettings settings;
	[Inject] private PlayerData player;
	[Inject] private PlayFabClient playFabClient;
	[Inject] private TimeService timeService;
	[Inject] private SocialPlatformService socialPlatformService;
	[Inject] private FacebookAPIService fbApiService;
	[Inject] private GameInstantiator instantiator;
	[Inject] private PlayFabSaveLoad saveLoad;
	[Inject] private ApplicationStateService applicationStateService;

	[Inject] private UIState uiState;

	[Inject(Id = "Root")] private GameObject root;
	
	public List<LeaderboardTier> LeaderboardTiers;

	public ReactiveProperty<LeaderboardTier> CurrentLeaderboardTier;

	/// <summary>
	/// Built from Observable.Never, so it has no source and notifies no subscriber until
	/// PopulateGlobalLeaderboard assigns Value.
	/// </summary>
	public ReactiveProperty<List<LeaderboardEntry>> GlobalLeaderboardPlayers = Observable.Never<List<LeaderboardEntry>>().ToReactiveProperty();

	public ReactiveProperty<LeaderboardEntry> CurrentPlayerEntry;

	public ReactiveCollection<LeaderboardEntry> RecentPlayers = new ReactiveCollection<LeaderboardEntry>();
	
	public ReactiveProperty<List<LeaderboardEntry>> FriendLeaderboard = Observable.Never<List<LeaderboardEntry>>().ToReactiveProperty();
	
	/// <summary>
	/// Callers use SetValueAndForceNotify so that pushing the same value 1 again still emits and
	/// starts a refresh.
	/// </summary>
	public ReactiveProperty<long> LeaderboardUpdateTrigger = Observable.Never<long>().ToReactiveProperty();

	/// <summary>
	/// Runs during injection, before Zenject calls Initialize, so the tiers and derived properties
	/// exist before any board is fetched.
	/// </summary>
	[Inject]
	void Init() {
		LeaderboardTiers = LeaderboardTierParser.parseLeaderBoardTiers();
		
		// Tiers are shared list instances, so DistinctUntilChanged emits only when the follower
		// count crosses into a different tier.
		CurrentLeaderboardTier = player.Followers
			.Select(f => GetLeaderboardTier(f))
			.DistinctUntilChanged()
			.ToReactiveProperty();

		// Becomes null whenever the player is not among the global entries.
		CurrentPlayerEntry = GlobalLeaderboardPlayers.Select(
				ps => ps
					.Where(p => p.PlayerId == player.playerId)
					.FirstOrDefault()
			)
			.ToReactiveProperty();
	}

	public void Initialize() {
		FriendLeaderboard.Subscribe(fs => {
			foreach (LeaderboardEntry entry in fs) {
				if (!String.IsNullOrEmpty(entry.DisplayName)) {
					FetchPublicDataIfNeeded(entry);
				}
			}
		}).AddTo(root);
	
		// Take(1) makes the boards start only once, on the first tutorial step above zero.
		player.TutorialStep.Where(step => step > 0).Take(1).Subscribe(_ => InitLeaderboards()).AddTo(root);
	}
		
	/// <summary>
	/// Returns the tier with the nearest higher limit, or the same tier at the top; with limits 0,
	/// 100, 1000, tier 100 gives 1000 and tier 1000 gives itself.
	/// </summary>
	public LeaderboardTier GetTierAbove(LeaderboardTier tier) {
		if (LeaderboardTiers.Any(t => t.Limit > tier.Limit)) {
			return LeaderboardTiers
				.Where(t => t.Limit > tier.Limit)
				.OrderBy(t => t.Limit)
				.First();
		}
		return tier;
	}

	public LeaderboardTier GetTierBelow(LeaderboardTier tier) {
		if (LeaderboardTiers.Any(t => t.Limit < tier.Limit)) {
			return LeaderboardTiers
				.Where(t => t.Limit < tier.Limit)
				.OrderByDescending(t => t.Limit)
				.First();
		}
		return tier;
	}

	/// <summary>
	/// Skips the immediate next tier and returns all beyond it, in list order; with limits 0, 100,
	/// 1000, 5000, tier 0 gives 1000 and 5000, while tier 1000 or 5000 gives just 5000.
	/// </summary>
	public IEnumerable<LeaderboardTier> GetUpperTiers(LeaderboardTier tier) {
		LeaderboardTier tierAbove = GetTierAbove(tier);
		IEnumerable<LeaderboardTier> tiersAbove = LeaderboardTiers.Where(t => t.Limit > tierAbove.Limit);
		
		return tiersAbove.Count() > 0 ?
			tiersAbove :
			new List<LeaderboardTier> { tierAbove };
	}
	
	/// <summary>
	/// Mirror of GetUpperTiers; with limits 0, 100, 1000, 5000, tier 5000 gives 0 and 100, and tier
	/// 100 or 0 gives just 0.
	/// </summary>
	public IEnumerable<LeaderboardTier> GetLowerTiers(LeaderboardTier tier) {
		LeaderboardTier tierBelow = GetTierBelow(tier);
		IEnumerable<LeaderboardTier> tiersBelow = LeaderboardTiers.Where(t => t.Limit < tierBelow.Limit);
	
		return tiersBelow.Count() > 0 ? 
			tiersBelow : 
			new List<LeaderboardTier> { tierBelow };
	}
	
	/// <summary>
	/// The periodic refresh is bound only after the first global fetch emits, the friend board is
	/// refetched whenever the Facebook id mapping changes, and a successful prestige save forces a
	/// refresh.
	/// </summary>
	private void InitLeaderboards() {
		PopulateGlobalLeaderboard()
			.Subscribe(_ => {
				BindLeaderboardUpdates();
			})
			.AddTo(root);

		player.PlayFabToFBIds
			.SelectMany(_ => PopulateFriendLeaderboard())
			.Subscribe()
			.AddTo(root);
		
		saveLoad.LastOperationSuccessful
			.Where(s => s && player.LastSavedBy == "prestige")
			.Subscribe(_ => LeaderboardUpdateTrigger.SetValueAndForceNotify(1))
			.AddTo(root);
	}

	private void BindLeaderboardUpdates() {
		// CatchIgnore ends the chain on an error, and RepeatUntilDestroy then resubscribes while
		// root exists, so one failed update does not stop later refreshes.
		Observable.Merge(
				Observable.Interval(TimeSpan.FromSeconds(LEADERBOARD_REFRESH_INTERVAL_S)),
				LeaderboardUpdateTrigger,
				applicationStateService.StateTransition
					.Where(t => t.IsResuming())
					.Select(_ => 1L))
			.ThrottleFirst(TimeSpan.FromSeconds(LEADERBOARD_THROTTLE_S))
			.Delay(TimeSpan.FromSeconds(2)) // Delay slightly so that all the score increments have been sent to playfab
			.Where(_ => uiState.ParentMenuOpen.Value != Menu.Fametube && uiState.MenuOpen.Value != Menu.FametubeCreateAccount)
			.SelectMany(_ => UpdateLeaderboards())
			.CatchIgnore((Exception e) => Debug.LogWarning("Exception updating leaderboards: " + e + "/" + e.Message))
			.RepeatUntilDestroy(root)
			.Subscribe()
			.AddTo(root);
	}

	/// <summary>
	/// The friend board is requested only after the global board has emitted.
	/// </summary>
	private IObservable<Leaderboard> UpdateLeaderboards() {
		return PopulateGlobalLeaderboard()
			.SelectMany(_ => PopulateFriendLeaderboard());
	}
	
	private IObservable<Leaderboard> PopulateGlobalLeaderboard() {
		// A failed request becomes an empty board; that board never contains the player, and
		// AddCurrentPlayerWithNeighbors then leaves it empty because it merges only into a
		// non-empty board.
		return playFabClient.GetLeaderboardTop(FOLLOWERS_LEADERBOARD_STATISTIC, settings.DisplayedLeaderboardEntries)
			.Catch((Exception e) => Observable.Return(new Leaderboard(FOLLOWERS_LEADERBOARD_STATISTIC, 0, new List<LeaderboardEntry>())))
			.SelectMany(lb => 
				lb.Entries.Any(le => le.PlayerId == player.playerId) ? 
					Observable.Return(lb) : 
					AddCurrentPlayerWithNeighbors(lb)
			).Do(lb => {
				GlobalLeaderboardPlayers.Value = lb.Entries;
	
				// Only the displayed top entries are resolved, skipping the player and entries
				// without a display name.
				foreach (LeaderboardEntry entry in lb.Entries.Take(settings.DisplayedLeaderboardEntries)) {
					if (entry.PlayerId != player.playerId && !String.IsNullOrEmpty(entry.DisplayName)) {
						FetchPublicDataIfNeeded(entry);
					}
				}
			});
	}
	
	private IObservable<Leaderboard> PopulateFriendLeaderboard() {
		// When not logged in to Facebook, an empty board is returned and FriendLeaderboard keeps
		// its previous value.
		return fbApiService.IsLoggedToFB.Value == false ?
			Observable.Return(new Leaderboard(FOLLOWERS_LEADERBOARD_STATISTIC, 0, new List<LeaderboardEntry>())) :
			playFabClient.GetFriendLeaderboard(FOLLOWERS_LEADERBOARD_STATISTIC, settings.DisplayedLeaderboardEntries)
				.Catch((Exception e) => Observable.Return(new Leaderboard(FOLLOWERS_LEADERBOARD_STATISTIC, 0, new List<LeaderboardEntry>())))
				.Do(lb => FriendLeaderboard.Value = lb.Entries);
	}
	
	IObservable<List<LeaderboardEntry>> FetchRecentPlayers() {
		// Takes the top three by login time and drops the player, so it can return up to three
		// entries; errors give an empty list.
		return playFabClient.GetLeaderboardTop("LoginTimeSeconds", 3).Select(ps => ps.Entries.Where(le => le.PlayerId != player.playerId).ToList())
			.Catch((Exception e) => Observable.Return(new List<LeaderboardEntry>()));
	}

	private IObservable<Leaderboard> AddCurrentPlayerWithNeighbors(Leaderboard lb) {
		// Requests the player's neighbourhood on the followers statistic and resolves each
		// neighbour's public data before merging.
		return playFabClient.GetLeaderboardAroundPlayer(FOLLOWERS_LEADERBOARD_STATISTIC, 3)
			.Catch((Exception e) => Observable.Return(new Leaderboard(FOLLOWERS_LEADERBOARD_STATISTIC, 0, new List<LeaderboardEntry>())))
			.Do(nlb => {
				foreach (LeaderboardEntry entry in nlb.Entries) {
					FetchPublicDataIfNeeded(entry);
				}
			})
			.Select(nlb => {
				// Neighbours already in the top list are skipped; each new one at or below the
				// next free position is moved to it. Example: top positions 0 to 9 give pos 10, so
				// neighbours at 10 and 11 keep 10 and 11, while one at 40 stays 40.
				if (nlb.Entries.Count > 0 && lb.Entries.Count > 0) {
					List<string> lbIds = lb.Entries.Select(e => e.PlayerId).ToList();
					int pos = lb.Entries.Max(e => e.Position) + 1;
					IEnumerable<LeaderboardEntry> newEntries = nlb.Entries.Where(e => !lbIds.Contains(e.PlayerId));
					foreach (LeaderboardEntry playerEntry in newEntries) {
						if (playerEntry.Position <= pos) playerEntry.Position = pos++;
					}
					lb.Entries.AddRange(newEntries);
				}
				return lb;
			});
	}

	/// <summary>
	/// Negative counts clamp to 0, and the tier with the highest limit not above the count wins;
	/// with limits 0, 100, 1000, 250 gives 100. First throws if no limit is zero or lower.
	/// </summary>
	public LeaderboardTier GetLeaderboardTier(int followers) {
		return LeaderboardTiers
			.Where(lt => Mathf.Max(0, followers) >= lt.Limit)
			.OrderByDescending(lt => lt.Limit)
			.First();
	}

	/// <summary>
	/// First throws when no tier has this id.
	/// </summary>
	public LeaderboardTier GetLeaderboardTier(TierID id) {
		return LeaderboardTiers.Where(lt => lt.Id == id).First();
	}

	/// <summary>
	/// Entries whose avatar can be read from the URL are stored directly; otherwise the platform
	/// service is asked to fetch them, with the tier derived from the entry's stat.
	/// </summary>
	public void FetchPublicDataIfNeeded(LeaderboardEntry le) {
		if (le.PlayerId == player.playerId) {
			return;
		}

		PublicPlayerData pd = GetPublicPlayerData(le);

		if (pd == null) {
			socialPlatformService.FetchPlayerPublicDataById(le.PlayerId, GetLeaderboardTier(le.StatValue).Id, le.DisplayName);
		} else {
			socialPlatformService.AvailablePlayers[le.PlayerId] = pd;
		}

	}
	
	public PublicPlayerData GetPublicPlayerData(LeaderboardEntry lbEntry) {
		// Only the text after the first '?' is parsed as avatar parameters; a URL without '?'
		// yields null.
		string[] strArray = lbEntry.AvatarUrl.Split(new char[]{'?'});
		if (strArray.Length < 2) return null;

		Avatar avatar = Avatar.UrlParameterStringToAvatar(strArray[1], lbEntry.DisplayName);
		// Avatars saved by a newer format than this build supports are rejected, so the caller
		// falls back to a remote fetch.
		if (avatar == null || avatar.SaveFileVersion > GameSettings.AVATAR_VERSION) return null;

		PublicPlayerData pd = new PublicPlayerData();
		pd.playerId = lbEntry.PlayerId;
		pd.avatar = avatar;
		pd.leaderboardTier = GetLeaderboardTier(lbEntry.StatValue).Id;
		pd.timestamp = timeService.NowTicks();
		return pd;
	}

	/// <summary>
	/// Keeps the leaderboard animations by passing overrideAnimations as false.
	/// </summary>
	public LeaderboardAvatarController CreateAvatar(GameObject prefab, Avatar avatar, int position, string sortingLayer = null, int sortingOrder = 0) {
		return CreateAvatar(prefab, avatar, position, false, sortingLayer, sortingOrder);
	}
		
	public LeaderboardAvatarController CreateAvatar(GameObject prefab, Avatar avatar, int position, bool overrideAnimations, string sortingLayer = null, int sortingOrder = 0) {
		LeaderboardAvatarController lac = instantiator.Instantiate(prefab).GetComponent<LeaderboardAvatarController>();
		lac.gameObject.name = lac.gameObject.name + "_" + avatar.DisplayName;

		// The sortingLayer= and sortingOrder arguments are used to override the default sorting layer behavior.
		if (sortingLayer != null) {
			MeshRenderer meshRenderer = lac.GetComponent<MeshRenderer>();
			SortingGroup sortingGroup = lac.GetComponent<SortingGroup>();
			// Set the sorting layer of all avatar renderers to sortingLayer:
			meshRenderer.sortingLayerName = sortingLayer;
			lac.ClearMaskObject.sortingLayerName = sortingLayer;
			// The first layer is for the eat-me spot, which is inside of the head.  So, it will need to be behind
			// the mask which will render the inside of the head:
			lac.ClearMaskObject.sortingOrder = sortingOrder - 1;
			// The second layer is for the entire avatar.  This means that sortingOrder should be greater than the
			// sortingOrder for clearMaskObject.  But, because .sortingOrder is relative to the SortingGroup's sorting
			// order, we will override those sorting orders as well:
			meshRenderer.sortingOrder = sortingOrder;
			sortingGroup.sortingLayerName = sortingLayer;
			sortingGroup.sortingOrder = sortingOrder;
		} else {
			// Each position takes two order slots: position 3 gives 106 for the mask and 107 for
			// the mesh and group, so neighbouring avatars never share an order.
			int sortingLayerBase = LeaderboardAvatarSortingOrder(position);

			lac.ClearMaskObject.sortingOrder = sortingLayerBase;
			lac.GetComponent<MeshRenderer>().sortingOrder = sortingLayerBase + 1;
			lac.GetComponent<SortingGroup>().sortingOrder = sortingLayerBase + 1;
		}

		lac.SetAvatar(avatar);
		// This will override the default animation settings for a side-scrolling game.
		if (!overrideAnimations) {
			lac.SetupLeaderboardAnimations();
		}

		return lac;
	}

	private int LeaderboardAvatarSortingOrder(int position = 0) {
		return 100 + (2 * position);
	}
}

public class LeaderboardTierParser {
	public static List<LeaderboardTier> parseLeaderBoardTiers() {
		// Skip(1) drops the header row; columns are letter, stars, limit and localisation key.
		IEnumerable<string[]> lines = TSVParser.parser.parseResource("leaderboard_tiers").Skip(1);
		return lines.Select(line => {
			LeaderboardTier ret = new LeaderboardTier();
			ret.TierLetter = line.asString(0, line.toError<string>());
			ret.Stars = line.asInt(1, line.toError<int>());
			ret.Limit = line.asInt(2, line.toError<int>());
			ret.LocKey = line.asString(3, line.toError<string>());

			// The id is the enum member named by the letter followed by the star count; Enum.Parse
			// throws when no such member exists.
			ret.Id = (TierID)Enum.Parse(typeof(TierID), ret.TierLetter + ret.Stars);

			return ret;
		}).ToList();
	}
}

public class LeaderboardTier {
	/// <summary>
	/// Returned by the extension lookups when no neighbouring tier exists; its Limit is 0.
	/// </summary>
	public static LeaderboardTier EMPTY = new LeaderboardTier();
	
	public TierID Id;
	public string TierLetter;
	public int Stars;
	public int Limit;
	public string LocKey;
}

public class Leaderboard {
	public string StatisticName;
	public int Version;
	public List<LeaderboardEntry> Entries;

	public Leaderboard(string StatisticName, int version, List<LeaderboardEntry> entries) {
		this.StatisticName = StatisticName;
		this.Version = version;
		this.Entries = entries;
	}

	/// <summary>
	/// Mutates and returns this board. Duplicates by PlayerId keep the first occurrence, so
	/// existing entries win over added ones, and after sorting positions 0, 0, 1 become 0, 1, 2.
	/// </summary>
	public Leaderboard WithEntries(List<LeaderboardEntry> additionalEntries) {
		Entries.AddRange(additionalEntries);
		Entries = Entries.GroupBy(e => e.PlayerId).Select(Enumerable.First).OrderBy(e => e.Position).ToList();
		for (int i = 0; i < Entries.Count; i++) {
			if (Entries[i].Position < i) Entries[i].Position = i;  // position must always be equal or larger than its list index
		}
		return this;
	}
}

public class LeaderboardEntry {
	public string PlayerId;
	public string DisplayName;
	public int StatValue;
	public int Position;
	public string AvatarUrl;
}

public static class LeaderboardTierExt {
	/// <summary>
	/// Unlike GetTierAbove, returns EMPTY instead of the same tier when nothing is higher.
	/// </summary>
	public static LeaderboardTier nextLeaderboardTier(this LeaderboardTier tier, List<LeaderboardTier> tiers) {
		return tiers
			.Where(lt => lt.Limit > tier.Limit)
			.OrderBy(lt => lt.Limit)
			.FirstOr(() => LeaderboardTier.EMPTY);
	}

	public static LeaderboardTier previousLeaderboardTier(this LeaderboardTier tier, List<LeaderboardTier> tiers) {
		return tiers
			.Where(lt => lt.Limit < tier.Limit)
			.OrderByDescending(lt => lt.Limit)
			.FirstOr(() => LeaderboardTier.EMPTY);
	}
}
