/*
 * Wraps the Facebook API service behind one internal event stream. API callbacks and local checks
 * push (event, payload) pairs into fbEventsInternal, and the subscription made in Initialize sends
 * each pair to a handler, which may push further events. A login runs from Login, through the
 * logged-in flag, to OnLoggedIn, a LOGIN event, a data request, and then the friend list merged
 * into the player's FBPlayers dictionary. Friend loads, gift sends and gift consumption each make
 * their API calls one at a time and signal through reactive properties or subjects when the last
 * callback arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class FacebookService : IInitializable
{
	[Inject] private readonly FacebookAPIService fbAPI;
	[Inject(Id = "Root")] private readonly GameObject root;
	[Inject] private readonly GameService game;
	[Inject] private readonly ConnectivityService connectivityService;
	[Inject] private readonly SaveLoad saveLoad;
	[Inject] private readonly LocalizationService localization;
	[Inject] private readonly UIState uiState;

	/// <summary>
	/// Assigned in Init from the API service's login flag, so it is null until injection has
	/// finished.
	/// </summary>
	public ReactiveProperty<bool> IsLoggedToFacebook;
	public ReactiveProperty<bool> PlayerDataFetched = new ReactiveProperty<bool>();
	public ReactiveProperty<bool> GiftsFetched = new ReactiveProperty<bool>();
	public ReactiveProperty<bool> GiftsSent = new ReactiveProperty<bool>();
	public ReactiveProperty<string> GiftsSentIDs = new ReactiveProperty<string>();
	public ReactiveProperty<bool> GiftsConsumed = new ReactiveProperty<bool>();
	/// <summary>
	/// Both invite markers start as "none". The attempt marker becomes "FB_Request" when the
	/// selector opens, and the success marker holds the raw response once a result with recipients
	/// comes back.
	/// </summary>
	public ReactiveProperty<string> FBAppInviteAttempt = new ReactiveProperty<string>("none");
	public ReactiveProperty<string> FBAppInviteSuccess = new ReactiveProperty<string>("none");
	/// <summary>
	/// Built from Observable.Never, so subscribers receive nothing until HandleMyFBData sets the
	/// player's own picture.
	/// </summary>
	public ReactiveProperty<Texture> ProfilePicTex = Observable.Never<Texture>().ToReactiveProperty();
	/// <summary>
	/// Fires once a batch of friend loads ends, or at once when there are no new friends to load.
	/// Initialize reacts only to its first signal.
	/// </summary>
	public Subject<bool> friendDataSynced = new Subject<bool>();

	public IObservable<Tuple<FacebookEvent, object>> FacebookEvents;

	private Subject<Tuple<FacebookEvent, object>> fbEventsInternal = new Subject<Tuple<FacebookEvent, object>>();

	private List<object> m_friends = new List<object>();
	public List<object> m_gifts = new List<object>();

	/// <summary>
	/// Zenject runs this after field injection, so fbAPI is already set. It must run before
	/// Initialize, which subscribes to FacebookEvents.
	/// </summary>
	[Inject]
	private void Init()
	{
		IsLoggedToFacebook = fbAPI.IsLoggedToFB.ToReactiveProperty();
		FacebookEvents = fbEventsInternal.AsObservable();
	}

	public void Initialize()
	{
		// Central dispatcher for every event pushed into fbEventsInternal. AddTo(root) disposes
		// the subscription when the root GameObject is destroyed.
		FacebookEvents.Subscribe(e =>
		                         {
			                         switch (e.Item1)
			                         {
				                         case FacebookEvent.LOGIN_ATTEMPT:
					                         HandleLoginAttempt((ILoginResult) e.Item2);
					                         break;
				                         case FacebookEvent.LOGIN:
					                         RequestFBData();
					                         break;
				                         case FacebookEvent.LOGIN_CANCELLED:
				                         case FacebookEvent.LOGIN_FAILED:
					                         uiState.Notifications.OnNext(
						                         new NotificationBanner(localization.Text("CODE.Facebook.LoginFailed.Text")));
					                         break;
				                         case FacebookEvent.MY_DATA:
					                         uiState.Notifications.OnNext(
						                         new NotificationBanner(localization.Text("CODE.Facebook.LoggedIn.Text")));
					                         HandleMyFBData((MyFacebookData) e.Item2);
					                         break;
				                         case FacebookEvent.FRIEND_DATA:
					                         HandleFriendFBData((FBPlayer) e.Item2);
					                         break;
				                         case FacebookEvent.ALL_REQUESTS:
					                         HandleAllRequests((IGraphResult) e.Item2);
					                         break;
				                         case FacebookEvent.ADD_FRIEND_REQUEST_ERROR:
					                         uiState.Notifications.OnNext(
						                         new NotificationBanner(localization.Text("CODE.Facebook.AddFriendToCityFailed.Text")));
					                         break;
				                         case FacebookEvent.APP_REQUEST_RESULT:
					                         HandleAppRequestResult((IAppRequestResult) e.Item2);
					                         break;
				                         case FacebookEvent.FRIEND_REQUEST_RESULT:
					                         HandleFBFriendAppRequest((FBPlayer) e.Item2);
					                         break;
			                         }
		                         }).AddTo(root);

		// A successful login is detected here, when the logged-in flag turns true, rather than
		// from the login result itself.
		IsLoggedToFacebook.Where(logged => logged == true).Subscribe(_ => { OnLoggedIn(); })
		                  .AddTo(root);

		// Ten frames after the first sync, loads again any friend with no cached "<id>.png"
		// picture file. With no such friends, FetchFriendData gets an empty list and makes no
		// requests.
		friendDataSynced.DelayFrame(10).Take(1).TakeUntilDestroy(root).Subscribe(_ =>
		                                                                         {
			                                                                         List<FBPlayer> uncachedFriends = game.Player.FBPlayers.Values.Where(fbf => !saveLoad.FileExists(fbf.Id + ".png")).ToList();
			                                                                         FetchFriendData(uncachedFriends);
		                                                                         }).AddTo(root);
	}

	/// <summary>
	/// With no network, LOGIN_FAILED is pushed at once and the API is never called.
	/// </summary>
	public void Login(string LogLocation)
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			fbEventsInternal.OnNext(Tuple.Create(FacebookEvent.LOGIN_FAILED, new object()));
		}
		else
		{
			fbAPI.Login(result => { fbEventsInternal.OnNext(Tuple.Create(FacebookEvent.LOGIN_ATTEMPT, (object) result)); });
		}
	}

	/// <summary>
	/// Only cancelled and error results raise an event here. Any other non-empty result emits
	/// nothing, and the login proceeds through the IsLoggedToFacebook subscription.
	/// </summary>
	private void HandleLoginAttempt(ILoginResult result)
	{
		if (result != null && !string.IsNullOrEmpty(result.RawResult))
		{
			var dictionary = result.ResultDictionary;
			if (dictionary.ContainsKey("cancelled"))
			{
				fbEventsInternal.OnNext(Tuple.Create(FacebookEvent.LOGIN_CANCELLED, new object()));
			}
			else if (dictionary.ContainsKey("error"))
			{
				fbEventsInternal.OnNext(Tuple.Create(FacebookEvent.LOGIN_FAILED, new object()));
			}
		}
	}

	/// <summary>
	/// When the token's user differs from the stored FBId, the friends stored for the previous
	/// account are cleared before the new id is stored. The LOGIN event is pushed after that, and
	/// it triggers RequestFBData.
	/// </summary>
	private void OnLoggedIn()
	{
		if (game.settings.DebugBuild)
		{
			Debuggable.debug(this, "FBService.OnLoggedIn. " + AccessToken.CurrentAccessToken.UserId);
		}

		if (game.Player.FBId.Value != AccessToken.CurrentAccessToken.UserId)
		{
			if (game.Player.FBPlayers.Count > 0)
			{
				if (game.settings.DebugBuild)
				{
					Debuggable.debug(this, "Different FB ID. Deleting existing friend players.");
				}
				game.Player.FBPlayers.Clear();
			}
			game.Player.FBId.Value = AccessToken.CurrentAccessToken.UserId;
		}

		fbEventsInternal.OnNext(Tuple.Create(FacebookEvent.LOGIN, (object) AccessToken.CurrentAccessToken));
	}

	private void RequestFBData()
	{
		// Waits for the first moment the connection is available, then makes a single data
		// request.
		connectivityService.InternetConnectionAvailable.Where(available => available).Take(1)
		                  .Subscribe(_ =>
		                             {
			                             fbAPI.RequestMyFBData(
				                             (f, friends) =>
					                             fbEventsInternal.OnNext(
						                             Tuple.Create(FacebookEvent.MY_DATA, (object) new MyFacebookData(f, friends))));
		                             }).AddTo(root);
	}

	public void Logout()
	{
		// The notification appears only when LogOut reports success. Both fetched flags are reset
		// in every case.
		if (fbAPI.LogOut())
		{
			uiState.Notifications.OnNext(new NotificationBanner(localization.Text("CODE.Facebook.LoggedOut.Text")));
		}
		PlayerDataFetched.Value = false;
		GiftsFetched.Value = false;
	}

	/// <summary>
	/// Adds the player to FBPlayers if absent, then walks the raw friend dictionaries. Friends
	/// already known are marked Playing in place, and unknown ids become new FBPlayer objects that
	/// are queued for loading. For example, friend ids {a, b} with only a stored mark a as Playing
	/// and fetch b. PlayerDataFetched is set last, after the friend load has been started.
	/// </summary>
	private void HandleMyFBData(MyFacebookData fbData)
	{
		FBPlayer player = fbData.player;
		List<object> friends = fbData.friends;

		if (game.settings.DebugBuild)
		{
			Debuggable.debug(this, "FBService - MyFBDataCallback : " + player.Id + " " + player.Name);
		}

		if (!game.Player.FBPlayers.ContainsKey(player.Id))
		{
			game.Player.FBPlayers[fbData.player.Id] = player;
		}

		ProfilePicTex.Value = player.ProfilePicture;

		var friendsPlaying = new List<FBPlayer>();
		for (int i = 0; i < friends.Count; i++)
		{
			// Each friend entry must be a Dictionary<string, object>. Entries without an "id" key
			// are skipped.
			Dictionary<string, object> dict = (Dictionary<string, object>) friends[i];
			if (dict.ContainsKey("id"))
			{
				string id = (string) dict["id"];
				if (game.Player.FBPlayers.ContainsKey(id))
				{
					game.Player.FBPlayers[id].Playing = true;
				}
				else
				{
					var fbf = new FBPlayer(id);
					fbf.Playing = true;
					friendsPlaying.Add(fbf);
				}
			}
		}

		if (friendsPlaying.Count > 0)
		{
			FetchFriendData(friendsPlaying);
		}
		else
		{
			friendDataSynced.OnNext(true);
		}

		PlayerDataFetched.Value = true;
	}

	private void HandleFriendFBData(FBPlayer friend)
	{
		if (game.settings.DebugBuild)
		{
			Debuggable.debug(this, "FBService - FBFriendCallback: " + friend.Id + " - " + friend.Name);
		}

		// The picture is written to "<id>.png" and its texture is destroyed, so
		// friend.ProfilePicture should not be used after this call.
		SaveProfilePictureToFile(friend.ProfilePicture, friend.Id);
		if (!game.Player.FBPlayers.ContainsKey(friend.Id))
		{
			game.Player.FBPlayers.Add(friend.Id, friend);
		}
	}

	/// <summary>
	/// Zip pairs each friend with one signal from queries. Because StartWith supplies only the
	/// first signal and each callback sends the next, exactly one LoadFriendAPI call is in flight
	/// at a time. The counter reaches zero on the last callback, failed loads included, and then
	/// friendDataSynced fires. With an empty list the counter never changes, so nothing fires.
	/// </summary>
	private void FetchFriendData(List<FBPlayer> friends)
	{
		var counter = friends.Count;
		var friendsData = friends.ToObservable();
		var queries = new Subject<bool>();
		friendsData
			.Zip(queries.StartWith(true), (fbf, b) => fbf)
			.Subscribe(
			fbf =>
				fbAPI.LoadFriendAPI(fbf,
				                    (f, success) =>
				                    {
					                    if (success)
					                    {
						                    fbEventsInternal.OnNext(Tuple.Create(FacebookEvent.FRIEND_DATA, (object) f));
					                    }
					                    counter--;
					                    queries.OnNext(true);
					                    if (counter == 0)
					                    {
						                    friendDataSynced.OnNext(true);
					                    }
				                    })
			).AddTo(root);
	}

	/// <summary>
	/// Clears the flag and starts a fresh gift list before the request, and HandleAllRequests fills
	/// that list when the result arrives.
	/// </summary>
	public void GetAllRequests()
	{
		GiftsFetched.Value = false;

		if (m_gifts != null)
		{
			m_gifts.Clear();
		}

		m_gifts = new List<object>();
		fbAPI.GetAllRequests(result => { fbEventsInternal.OnNext(Tuple.Create(FacebookEvent.ALL_REQUESTS, (object) result)); });
	}

	/// <summary>
	/// Keeps only requests whose inner "data" value is "surprisegift". GiftsFetched becomes true
	/// even when the raw result is empty and nothing was added.
	/// </summary>
	public void HandleAllRequests(IGraphResult result)
	{
		if (!string.IsNullOrEmpty(result.RawResult))
		{
			if (game.settings.DebugBuild)
			{
				Debuggable.debug(this, "GiftCallback  " + result.RawResult.ToString());
			}

			var dict = result.ResultDictionary;
			List<object> requests;
			if (dict.TryGetValue("data", out requests))
			{
				foreach (Dictionary<string, object> current in requests)
				{
					object value;
					if (current.TryGetValue("data", out value))
					{
						if ((string) value == "surprisegift")
						{
							m_gifts.Add(current);
						}
					}
				}
			}
		}

		GiftsFetched.Value = true;
	}

	public void SendAppRequestFriendSelector(string msg, string title)
	{
		// Saves the player under "fb_add_friend" before the friend selector opens.
		saveLoad.Save(game.Player, "fb_add_friend");

		FBAppInviteAttempt.Value = "FB_Request";
		var success = fbAPI.CallAppRequestAsFriendSelector(msg, title,
		                                                   result =>
		                                                   {
			                                                   fbEventsInternal.OnNext(Tuple.Create(FacebookEvent.APP_REQUEST_RESULT,
			                                                                                        (object) result));
		                                                   });
		// A false return means the selector call was not made, so the error banner is shown and no
		// result event will follow.
		if (!success)
		{
			fbEventsInternal.OnNext(Tuple.Create(FacebookEvent.ADD_FRIEND_REQUEST_ERROR, new object()));
		}
	}

	/// <summary>
	/// The banner counts every id returned. Known ids are marked Invited and counted here at once.
	/// Unknown ids are loaded first and counted in HandleFBFriendAppRequest, but only when their
	/// load succeeds.
	/// </summary>
	public void HandleAppRequestResult(IAppRequestResult result)
	{
		if (game.settings.DebugBuild)
		{
			Debuggable.debug(this, "FBService - AppRequestCallback");
		}

		if (result == null || result.To == null)
		{
			return;
		}

		if (!string.IsNullOrEmpty(result.RawResult))
		{
			FBAppInviteSuccess.Value = "Success Response:" + result.RawResult;
		}

		var fbids = new List<string>(result.To);

		uiState.Notifications.OnNext(
			new NotificationBanner(localization.Text("CODE.Facebook.AddedFriendsNotification", fbids.Count)));

		foreach (string fbid in fbids)
		{
			if (!game.Player.FBPlayers.ContainsKey(fbid))
			{
				var fbf = new FBPlayer(fbid);
				fbAPI.LoadFriendAPI(fbf,
				                    (friendInvited, success) =>
				                    {
					                    if (success)
					                    {
						                    fbEventsInternal.OnNext(Tuple.Create(FacebookEvent.FRIEND_REQUEST_RESULT,
						                                                         (object) friendInvited));
					                    }
				                    });
				continue;
			}

			game.Player.FBPlayers[fbid].Invited = true;
			game.Player.FriendsInvited.Value++;
		}
	}

	/// <summary>
	/// Marks the newly loaded friend as invited before HandleFriendFBData stores it and caches its
	/// picture.
	/// </summary>
	public void HandleFBFriendAppRequest(FBPlayer f)
	{
		f.Invited = true;
		HandleFriendFBData(f);
		game.Player.FriendsInvited.Value++;
	}

	public void GiftWithDirectRequest(string to, string message = "Surprise Gift", string title = "Surprise Gift!")
	{
		string giftObjectID = "YOUR_FB_GIFT_OBJECT_ID";
		// Splits the comma-separated ids into groups by index / 49, so each batch holds at most 49
		// ids. For example, 100 ids give batches of 49, 49 and 2, and counter is 3.
		var batches = to.Split(",".ToCharArray()).Select((value, index) => new {value, index}).GroupBy(i => i.index / 49).Select(i =>
		                                                                                                                         string.Join(",", i.Select(p => p.value).ToArray()));
		int counter = batches.ToList().Count;
		bool success = false;
		string successIDs = string.Empty;

		var idBatches = batches.ToObservable();
		var queries = new Subject<bool>();
		// Sends the batches one after another using the same Zip-and-signal pattern as
		// FetchFriendData. The overall result is true if any batch succeeded. GiftsSentIDs
		// collects the ids of successful batches, each followed by a trailing comma, and both
		// values are force-notified so that repeated identical values still reach subscribers.
		idBatches
			.Zip(queries.StartWith(true), (ids, b) => ids)
			.Subscribe(
			ids => fbAPI.GiftWithDirectRequest(ids, giftObjectID, message, title,
			                                   res =>
			                                   {
				                                   bool b = GiftRequestCallback(res);
				                                   success = success ? true : b;
				                                   if (b)
				                                   {
					                                   successIDs = successIDs + ids + ",";
				                                   }
				                                   counter--;
				                                   queries.OnNext(true);
				                                   if (counter == 0)
				                                   {
					                                   GiftsSentIDs.SetValueAndForceNotify(successIDs);
					                                   GiftsSent.SetValueAndForceNotify(success);
				                                   }
			                                   })
			)
			.AddTo(root);
	}

	/// <summary>
	/// True only for a non-null result with no error, not cancelled, and a non-empty raw result.
	/// </summary>
	public bool GiftRequestCallback(IAppRequestResult result)
	{
		if (result == null || (result != null && !string.IsNullOrEmpty(result.Error)) || (result != null && result.Cancelled))
		{
			return false;
		}

		if (!string.IsNullOrEmpty(result.RawResult))
		{
			if (game.settings.DebugBuild)
			{
				Debuggable.debug(this, "GiftWithDirectRequest CALLBACK " + result.RawResult.ToString());
			}
			return true;
		}

		return false;
	}

	/// <summary>
	/// Consumes the gifts one at a time and reports true only if every call succeeds. Once success
	/// turns false, later results are not checked. With an empty list GiftsConsumed is never set.
	/// </summary>
	public void ConsumeGifts(List<string> requestObjectIDs)
	{
		var counter = requestObjectIDs.Count;
		var idsGifts = requestObjectIDs.ToObservable();
		var queries = new Subject<bool>();
		bool success = true;
		idsGifts
			.Zip(queries.StartWith(true), (id, b) => id)
			.Subscribe(
			id => fbAPI.ConsumeGift(id,
			                        res =>
			                        {
				                        counter--;
				                        success = success ? ConsumeGiftsCallback(res) : false;
				                        queries.OnNext(true);
				                        if (counter == 0)
				                        {
					                        GiftsConsumed.SetValueAndForceNotify(success);
				                        }
			                        })
			)
			.AddTo(root);
	}

	/// <summary>
	/// Besides having no error and a non-empty raw result, the response must carry a "success"
	/// entry that is true.
	/// </summary>
	public bool ConsumeGiftsCallback(IGraphResult result)
	{
		if (result == null || (result != null && !string.IsNullOrEmpty(result.Error)))
		{
			return false;
		}

		if (!string.IsNullOrEmpty(result.RawResult) && (bool) result.ResultDictionary["success"])
		{
			if (game.settings.DebugBuild)
			{
				Debuggable.debug(this, "A gift consumed from a player " + result.RawResult.ToString());
			}
			return true;
		}

		return false;
	}

	/// <summary>
	/// Failures while saving or destroying the texture are logged and not rethrown, so friend
	/// loading goes on.
	/// </summary>
	private void SaveProfilePictureToFile(Texture2D tex, string FBID)
	{
		try
		{
			saveLoad.SaveTexture2DAsPNG(tex, FBID + ".png");
			UnityEngine.Object.Destroy(tex);
		}
		catch (Exception e)
		{
			Debuggable.debug(this,
			                 "Caught exception " + e.Message + " while trying to save and release profile picture texture for " + FBID);
		}
	}

	/// <summary>
	/// Nothing in this class adds to m_friends, so this returns the empty list it was created with.
	/// </summary>
	public List<object> GetFriendsPlayingGame()
	{
		return m_friends;
	}

	public List<object> GetGifts()
	{
		return m_gifts;
	}
}

/// <summary>
/// Bundles the player and the raw friend list from one API callback into a single MY_DATA payload.
/// </summary>
public class MyFacebookData
{
	public FBPlayer player;
	public List<object> friends;

	public MyFacebookData(FBPlayer player, List<object> friends)
	{
		this.player = player;
		this.friends = friends;
	}
}
