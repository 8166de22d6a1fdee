/*
 * Builds and refreshes two leaderboard lists, global and friends, from pooled item views, driven
 * by UniRx streams from the injected services. Each new list first clears the old items, then adds
 * one entry per frame; a busy flag drops lists that arrive while a rebuild is still running. Two
 * dictionaries keyed by player id track the live items so that avatars, tiers and profile pictures
 * can be attached when player data arrives later. Profile pictures are applied only after a
 * Facebook login and a finished friends build, and a logout clears the friends list and all
 * pictures.
 */
using UnityEngine;
using System.Collections.Generic;
using UniRx;
using System.Linq;
using System;
using Zenject;

public class FollowersLeaderboardManager : MonoBehaviour
{
	[SerializeField] private Transform LeaderboardGlobalParent;
	[SerializeField] private Transform LeaderboardFriendsParent;
	[SerializeField] private GameObject FemaleItemAvatarPrefab;
	[SerializeField] private GameObject MaleItemAvatarPrefab;
	[SerializeField] private GameObject LeaderboardSeparator;
	[SerializeField] private GameObject LeaderboardItemPrefab;
	[SerializeField] private LeaderboardAvatarPopupManager lbAvatarPopup;
	[SerializeField] private Transform LeaderboardPoolParent;
	private GameObject globalLeaderboardSeparator;
	private GameObjectPool<LeaderboardItem> LeaderboardItemPool;
	public const int LEADERBOARD_ENTRIES_WITH_AVATARS = 3;
	[Inject] FollowersLeaderboardService leaderboardService;
	[Inject] GameInstantiator instantiator;
	[Inject] SocialPlatformService socialPlatformService;
	[Inject] PlayerData player;
	[Inject] GameSettings settings;
	[Inject] FacebookService facebook;
	[Inject] TimeService timeService;
	[Inject] UIState uiState;
	/// <summary>
	/// Created from Observable.Never, so it has no value until a friends build finishes; this keeps
	/// the picture stream in Start waiting until then.
	/// </summary>
	private ReactiveProperty<bool> FriendLeaderboardSetup = Observable.Never<bool>().ToReactiveProperty();
	private bool UpdatingGlobalLeaderboard;
	private bool UpdatingFriendLeaderboard;
	private Dictionary<string, LeaderboardItem> LeaderboardItemsByPlayerId = new Dictionary<string, LeaderboardItem>();
	private Dictionary<string, LeaderboardItem> FriendLeaderboardItemsByPlayerId = new Dictionary<string, LeaderboardItem>();

	void Start()
	{
		// The pool must exist before any subscription below fires, because every build step takes
		// its items from it.
		this.LeaderboardItemPool = new GameObjectPool<LeaderboardItem>(LeaderboardItemPrefab, 100, instantiator, LeaderboardPoolParent);

		leaderboardService.GlobalLeaderboardPlayers.Subscribe(ps => this.SetupLeaderboard(ps, LeaderboardGlobalParent)).AddTo(this);
		// Player data can arrive after an item is built, so each newly added player gets an avatar
		// in both lists if an item with that id already exists.
		socialPlatformService.AvailablePlayers.ObserveAdd().Subscribe(entry => 	{ SetupPlayerAvatar(entry.Value, LeaderboardItemsByPlayerId); SetupPlayerAvatar(entry.Value, FriendLeaderboardItemsByPlayerId); }).AddTo(this);;
		
		leaderboardService.FriendLeaderboard.Subscribe(fl => this.SetupFriendLeaderboard(fl, LeaderboardFriendsParent)).AddTo(this);
		// Each CombineLatest waits for a value from every source and then fires again on any
		// change, so pictures are reapplied when the id map or the profile texture changes after
		// login.
		facebook.IsLoggedToFacebook.Where(l => l)
			.CombineLatest(FriendLeaderboardSetup.Where(s => s), (l, s) => l)
			.CombineLatest(player.PlayFabToFBIds, (l, ids) => ids) 
			.CombineLatest(facebook.ProfilePicTex, (ids, profileTex) => new
				{
					Ids = ids,
					ProfileTex = profileTex
				})			
			.Subscribe(t => this.SetupFBPictures(t.Ids, t.ProfileTex)).AddTo(this);
		facebook.IsLoggedToFacebook.Where(l => !l).Subscribe(_ => {
			this.ResetFBPictures();
			this.ClearFriends(); 
			// Forcing false makes the Where(s => s) filter wait for the next completed friends
			// build before pictures are applied again.
			this.FriendLeaderboardSetup.SetValueAndForceNotify(false); 
		}).AddTo(this); // on log out
	}

	private LeaderboardItem GetLeaderboardItemInstance()
	{
		return LeaderboardItemPool.GetInstance();
	}

	private void ReleaseLeaderboardItemInstance(LeaderboardItem item)
	{
		// Reset runs before the item goes back to the pool, so a reused item keeps no text, tier
		// or image from its last player.
		item.Reset();
		LeaderboardItemPool.ReleaseInstance(item);
	}
	
	private void SetupFBPictures(Dictionary<string, string> playFabToFBIds, Texture profileTex)
	{
		foreach (KeyValuePair<string, LeaderboardItem> entry in LeaderboardItemsByPlayerId)
		{		
			SetupFBPicture(entry.Key, entry.Value, playFabToFBIds, profileTex);
		}
		
		foreach (KeyValuePair<string, LeaderboardItem> entry in FriendLeaderboardItemsByPlayerId)
		{		
			SetupFBPicture(entry.Key, entry.Value, playFabToFBIds, profileTex);
		}
	}
	
	private void SetupFBPicture(string playFabId, LeaderboardItem lbItem, Dictionary<string, string> playFabToFBIds, Texture profileTex)
	{
		// A mapped player's picture is read from a PNG saved under the Facebook id and loaded at
		// 120 by 120; a null load leaves the item's current image.
		if (playFabToFBIds.ContainsKey(playFabId))
		{
			string FBId = playFabToFBIds[playFabId];
			var profileTex2D = SaveLoad.LoadPNGAsTexture2D(FBId + ".png", 120, 120);
			if (profileTex2D != null)
				lbItem.SetProfileImage(profileTex2D);
		}
		else if (playFabId == player.playerId) {
			lbItem.SetProfileImage(profileTex);
		}
	}
	
	private void ResetFBPictures()
	{
		foreach (LeaderboardItem liItem in LeaderboardItemsByPlayerId.Values.Concat(FriendLeaderboardItemsByPlayerId.Values))
		{		
			liItem.ResetProfileImage();
		}
	}

	private void SetupLeaderboard (List<LeaderboardEntry> ls, Transform container)
	{
		if (UpdatingGlobalLeaderboard)
			return;

		this.UpdatingGlobalLeaderboard = true;
		// Concat starts the build only after the clear completes, and LastOrDefault turns the
		// whole sequence into one final value, so Finally resets the flag once, whether the work
		// completes or fails.
		ClearGlobalLeaderboard().Concat( 
			SetupLeaderboardEntries(ls, container) 
			).LastOrDefault()
		 	.Finally(() => {
				this.UpdatingGlobalLeaderboard = false;
			})
			.Subscribe().AddTo(this);
	}

	private IObservable<bool> ClearGlobalLeaderboard()
	{
		// The separator is destroyed right away, while items are released one per frame below.
		if (this.globalLeaderboardSeparator != null) {
			globalLeaderboardSeparator.DestroyAndNotify ();
			globalLeaderboardSeparator = null;
		}

		if (LeaderboardItemsByPlayerId.Values.Count() == 0)
		{
			// An empty board returns one value at once so the Concat in SetupLeaderboard can move
			// on to the build.
			return Observable.Return(true);
		}


		var LIs = LeaderboardItemsByPlayerId.Values.ToObservable();
		// Zipping with EveryUpdate pairs each item with one frame, spreading the release work over
		// several frames.
		return Observable.EveryUpdate().Zip(LIs, (_,li) => li)
			.Do(li =>	
			{
				this.ReleaseLeaderboardItemInstance(li);
				LeaderboardItemsByPlayerId.Remove(li.LeaderboardPlayerId);
			})
			.Select(_ => true);							 	
	}
	
	private IObservable<bool> SetupLeaderboardEntries (List<LeaderboardEntry> ls, Transform container)
	{
		// Holds the position of the previous entry so the next one can detect a gap; for the first
		// entry it is 0.
		int prevPos = 0;
		return Observable.EveryUpdate()
			.Zip(ls.ToObservable(), (_,le) => le)
			.Do(le => {
				SetupLeaderboardEntry(le, container, prevPos);
				prevPos = le.Position;
			})
			.Select(_ => true);
	}
	
	private void SetupLeaderboardEntry (LeaderboardEntry le, Transform container, int previousPosition)
	{	
		LeaderboardTier lt = leaderboardService.GetLeaderboardTier(le.StatValue);
		// A gap of more than one position adds one separator; with positions 0, 1, 2, 57 it goes
		// in just before 57, and only one is made per build because the field is then set.
		if (le.Position - previousPosition > 1 && globalLeaderboardSeparator == null)
		{
			globalLeaderboardSeparator = instantiator.Instantiate(LeaderboardSeparator);
			globalLeaderboardSeparator.transform.SetParent(container, false);
		}

		bool friend = FriendLeaderboardItemsByPlayerId.Keys.Contains(le.PlayerId);
		LeaderboardItem li = CreateLeaderboardItem(le, container, friend, false);
		
		SetupLeaderboardEntry(li, lt, le, LeaderboardItemsByPlayerId, false);

		// Registering after setup is what lets SetupAvatarIfAvailable below find this item by
		// player id.
		LeaderboardItemsByPlayerId[le.PlayerId] = li;

		if (EligibleForAvatar(li))
			SetupAvatarIfAvailable(le, LeaderboardItemsByPlayerId);
		else
			li.HideLoadingOverlay();
	}
	
	private void SetupFriendLeaderboard (List<LeaderboardEntry> ls, Transform container)
	{
		if (UpdatingFriendLeaderboard)
			return;

		this.UpdatingFriendLeaderboard = true;
		// Friends are cleared at once, not one per frame as on the global board.
		ClearFriends();
		SetupFriendLeaderboardEntries(ls, container)
			.LastOrDefault()
			.Finally(() => {
				this.UpdatingFriendLeaderboard = false;
			})
			.Subscribe(_ => {
				// LastOrDefault also emits for an empty list, so the flag is still set to true
				// when there are no friends.
				this.FriendLeaderboardSetup.SetValueAndForceNotify(true);
			}).AddTo(this);
	}
	
	private void ClearFriends() 
	{
		if (FriendLeaderboardItemsByPlayerId.Values.Count() == 0)
		{
			return;
		}

		// ToList copies the values so removing entries inside the loop doesn't change the
		// collection being enumerated.
		foreach (LeaderboardItem li in FriendLeaderboardItemsByPlayerId.Values.ToList())
		{
			this.ReleaseLeaderboardItemInstance(li);
			FriendLeaderboardItemsByPlayerId.Remove(li.LeaderboardPlayerId);
		}
	}
	
	private IObservable<bool> SetupFriendLeaderboardEntries (List<LeaderboardEntry> ls, Transform container)
	{
		return Observable.EveryUpdate()
			.Zip(ls.ToObservable(), (_,le) => le)
			.Do(le => SetupFriendLeaderboardEntry(le, container))
			.Select(_ => true);
	}
	
	private void SetupFriendLeaderboardEntry (LeaderboardEntry le, Transform container)
	{
		LeaderboardTier lt = leaderboardService.GetLeaderboardTier(le.StatValue);
		LeaderboardItem li = CreateLeaderboardItem(le, container, le.PlayerId != player.playerId, true);
		
		SetupLeaderboardEntry(li, lt, le, FriendLeaderboardItemsByPlayerId, true);

		FriendLeaderboardItemsByPlayerId[le.PlayerId] = li;

		SetupAvatarIfAvailable(le, FriendLeaderboardItemsByPlayerId);
	}

	private void SetupAvatarIfAvailable (LeaderboardEntry le, Dictionary<string, LeaderboardItem> lbItems)
	{	
		if (socialPlatformService.AvailablePlayers.ContainsKey(le.PlayerId) || le.PlayerId == player.playerId)
		{
			// The local player may be missing from AvailablePlayers, so their public data is built
			// from local data and the current time.
			var publicPlayerData = le.PlayerId == player.playerId ? new PublicPlayerData
            {
                playerId = player.playerId,
                avatar = player.Avatar,
                leaderboardTier = leaderboardService.GetLeaderboardTier(le.StatValue).Id,
                timestamp = timeService.NowTicks()
            } : socialPlatformService.AvailablePlayers[le.PlayerId];

			SetupPlayerAvatar(publicPlayerData, lbItems);
		}
	}

	private LeaderboardItem CreateLeaderboardItem(LeaderboardEntry le, Transform container, bool friend = false, bool friendLeaderboard = false)
	{	
		// The local player is always YOU; friends-list items and global positions 3 and up are
		// DEFAULT; global positions 0 to 2 are cast straight to the item type, so position 1
		// becomes (LeaderboardItemType)1.
		LeaderboardItemType lbType = (le.PlayerId == player.playerId) ? LeaderboardItemType.YOU : friendLeaderboard ? LeaderboardItemType.DEFAULT : (le.Position >= LEADERBOARD_ENTRIES_WITH_AVATARS) ? LeaderboardItemType.DEFAULT : (LeaderboardItemType)le.Position;
				
		LeaderboardItem liInstance = GetLeaderboardItemInstance();
		// The scale is reset after reparenting so the item appears at its normal size in the new
		// container.
		liInstance.transform.SetParent(container);
		liInstance.transform.localScale = Vector3.one;
		var li = liInstance.GetComponent<LeaderboardItem>();
		li.SetAppearanceByType(lbType);
							
		if (le.PlayerId == player.playerId)
		{
			li.BindToPlayerName(player.Avatar.DisplayName);
		}
		else
		{
			// Other players' items get a button that opens the avatar popup; the local player's
			// item shows their display name instead.
			li.BindShowAvatarButton(uiState, lbAvatarPopup);
		}

		return li;
	}

	private void SetupLeaderboardEntry(LeaderboardItem item, LeaderboardTier lt, LeaderboardEntry le, Dictionary<string, LeaderboardItem> itemsById, bool friend)
	{
		item.SetTexts(le);

		// The tier is looked up again from the stat value and is used here in place of the lt
		// argument.
		LeaderboardTier leaderboardTier = leaderboardService.GetLeaderboardTier(le.StatValue);
		SetItemTier(item, leaderboardTier);
		if (socialPlatformService.AvailablePlayers.ContainsKey(le.PlayerId))
		{
			SetupPlayerAvatar(socialPlatformService.AvailablePlayers[le.PlayerId], itemsById);
		}
	}

	private void SetItemTier(LeaderboardItem item, LeaderboardTier lt)
	{
		// The tier visual is loaded by a path built from the tier id, so a tier with id 4 loads
		// "FameTiers/FameTier_4".
		string largeTierPath = "FameTiers/FameTier_" + lt.Id;
		GameObject tierGo = instantiator.Instantiate(largeTierPath);
		item.SetTier(tierGo);
	}

	private void SetupPlayerAvatar(PublicPlayerData lbPlayer, Dictionary<string, LeaderboardItem> itemsById)
	{
		if (itemsById.ContainsKey(lbPlayer.playerId))
		{
			LeaderboardItem item = itemsById[lbPlayer.playerId];

			// Items that don't qualify still hide their loading overlay, so none stays stuck in a
			// loading state.
			if (EligibleForAvatar(item))
				SetupAvatar(item, lbPlayer);
			else
				item.HideLoadingOverlay();
		}
	}

	private bool EligibleForAvatar(LeaderboardItem li) 
	{
		// A full avatar is shown for the local player, Facebook-linked players, positions 0 to 2,
		// and the two neighbours of the local player; with the player at position 10, items at 9
		// and 11 qualify.
		return li.LeaderboardPlayerId == player.playerId || 
			(player.PlayFabToFBIds.HasValue && player.PlayFabToFBIds.Value.ContainsKey(li.LeaderboardPlayerId)) ||
			! (li.Position >= LEADERBOARD_ENTRIES_WITH_AVATARS) ||
			(leaderboardService.CurrentPlayerEntry != null && leaderboardService.CurrentPlayerEntry.HasValue && leaderboardService.CurrentPlayerEntry.Value != null && Math.Abs(li.Position - leaderboardService.CurrentPlayerEntry.Value.Position) == 1);
	}
	
	private void SetupAvatar(LeaderboardItem item, PublicPlayerData lbPlayer)
	{
		// Any gender other than FEMALE uses the male prefab.
		GameObject avatarPrefab = lbPlayer.avatar.gender == Avatar.Gender.FEMALE ? FemaleItemAvatarPrefab : MaleItemAvatarPrefab;
		LeaderboardAvatarController avatar = leaderboardService.CreateAvatar (avatarPrefab, lbPlayer.avatar, item.Position, null);
		
		// avatar button
		item.SetItemAvatar(avatar, lbPlayer.playerId == player.playerId);
	}
}
