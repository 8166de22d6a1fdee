using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// The game's calls to the Facebook SDK: login state, the player's and friends' profiles, app
/// requests and gifts. Every answer comes back through the caller's callback.
/// </summary>
public class FacebookAPIService
{
    public static readonly string[] READ_PERMISSIONS = { "public_profile", "user_friends" };
    public const string GIFT_REQUEST_DATA = "surprisegift";
    public const int PICTURE_SIZE = 120;

    private ReactiveProperty<bool> isLoggedToFB = new ReactiveProperty<bool>(false);

    public IReadOnlyReactiveProperty<bool> IsLoggedToFB
    {
        get { return isLoggedToFB; }
    }

    [Inject]
    private void Init()
    {
        // The SDK keeps its session between runs, so the player may already be logged in.
        FB.Init(() =>
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            isLoggedToFB.Value = FB.IsLoggedIn;
        });
    }

    public void Login(Action<ILoginResult> callback)
    {
        FB.LogInWithReadPermissions(READ_PERMISSIONS, result =>
        {
            isLoggedToFB.Value = FB.IsLoggedIn;
            callback(result);
        });
    }

    public bool LogOut()
    {
        if (!FB.IsLoggedIn)
        {
            return false;
        }
        FB.LogOut();
        isLoggedToFB.Value = false;
        return true;
    }

    /// <summary>
    /// The player's id, name and picture, and the friends who play the game (each a dictionary with
    /// "id" and "name"). Nothing is answered when the request fails.
    /// </summary>
    public void RequestMyFBData(Action<FBPlayer, List<object>> callback)
    {
        FB.API("me?fields=id,name,friends{id,name}", HttpMethod.GET, result =>
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                Debuggable.debug(this, "Facebook: no player data: " + result.Error);
                return;
            }

            var me = new FBPlayer(result.ResultDictionary["id"] as string, result.ResultDictionary["name"] as string, true);
            var friends = new List<object>();
            Dictionary<string, object> friendsEdge;
            if (result.ResultDictionary.TryGetValue("friends", out friendsEdge))
            {
                friendsEdge.TryGetValue("data", out friends);
            }

            LoadPicture(me, _ => callback(me, friends ?? new List<object>()));
        });
    }

    /// <summary>
    /// Fills in a friend's name and picture; success is false when the friend cannot be read.
    /// </summary>
    public void LoadFriendAPI(FBPlayer friend, Action<FBPlayer, bool> callback)
    {
        FB.API(friend.Id + "?fields=id,name", HttpMethod.GET, result =>
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                callback(friend, false);
                return;
            }

            friend.Name = result.ResultDictionary["name"] as string;
            LoadPicture(friend, loaded => callback(friend, loaded));
        });
    }

    public void GetAllRequests(Action<IGraphResult> callback)
    {
        FB.API("me/apprequests?fields=id,from,data", HttpMethod.GET, result => callback(result));
    }

    /// <summary>
    /// Opens the friend selector for an invite. False when it cannot be opened (not logged in).
    /// </summary>
    public bool CallAppRequestAsFriendSelector(string message, string title, Action<IAppRequestResult> callback)
    {
        if (!FB.IsLoggedIn)
        {
            return false;
        }
        FB.AppRequest(message, null, new List<object> { "app_non_users" }, null, null, string.Empty, title, result => callback(result));
        return true;
    }

    /// <summary>
    /// Sends a gift request to the comma separated friend ids; the request carries the gift data
    /// that GetAllRequests' readers look for.
    /// </summary>
    public void GiftWithDirectRequest(string commaSeparatedIds, string giftObjectId, string message, string title, Action<IAppRequestResult> callback)
    {
        var to = commaSeparatedIds.Split(',').Where(id => !string.IsNullOrEmpty(id)).ToList();
        FB.AppRequest(message, to, null, null, null, GIFT_REQUEST_DATA, title, result => callback(result));
    }

    /// <summary>
    /// Deletes a received request once its gift is taken.
    /// </summary>
    public void ConsumeGift(string requestId, Action<IGraphResult> callback)
    {
        FB.API(requestId, HttpMethod.DELETE, result => callback(result));
    }

    private void LoadPicture(FBPlayer fbPlayer, Action<bool> done)
    {
        FB.API(fbPlayer.Id + "/picture?type=square&width=" + PICTURE_SIZE + "&height=" + PICTURE_SIZE, HttpMethod.GET, result =>
        {
            fbPlayer.ProfilePicture = string.IsNullOrEmpty(result.Error) ? result.Texture : null;
            done(fbPlayer.ProfilePicture != null);
        });
    }
}
