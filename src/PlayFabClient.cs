using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using PlayFab;
using UniRx;
using Zenject;

/// <summary>
/// The game's client for its PlayFab title. Each call POSTs a JSON request to the Client API
/// (settings.PlayFabUrl + method name, the session ticket as X-Authorization) when its stream is
/// subscribed, and the stream emits the reply's data once. A failed call errors with a
/// PlayFabException made from the reply's errorCode, error and errorMessage.
/// </summary>
public class PlayFabClient
{
    /// <summary>PlayFab's code for a request that never reached the server.</summary>
    private const int CONNECTION_ERROR = 2;
    /// <summary>
    /// The user data key naming the session that claimed the player's data. Saves from other
    /// sessions are refused while the claim is younger than its time to live.
    /// </summary>
    private const string SESSION_KEY = "Session";
    private const long CLAIM_TTL_DAYS = 14;
    /// <summary>The user data groups other players may read (SocialPlatformService reads avatars).</summary>
    private static readonly string[] PUBLIC_KEYS = { "Avatar" };
    /// <summary>Leaderboard entries carry the avatar as the query of this URL.</summary>
    private const string AVATAR_URL = "https://avatar.example/";

    [Inject] private GameSettings settings;
    [Inject] private ExternalTimeService timeService;

    private ReactiveProperty<string> loggedOnPlayerId = new ReactiveProperty<string>(string.Empty);
    private string sessionTicket;

    public IReadOnlyReactiveProperty<string> LoggedOnPlayerId
    {
        get { return loggedOnPlayerId; }
    }

    ///// Login

    /// <summary>Logs in with the device's id, creating the player on first use.</summary>
    public IObservable<JSONObject> LoginAndGetInfo()
    {
        JSONObject request = LoginRequest(true);
        request.AddField("AndroidDeviceId", AndroidDeviceID.GetID());
        return Call("LoginWithAndroidDeviceID", request, null);
    }

    public IObservable<JSONObject> LoginWithCustomIdAndGetInfo(string customId)
    {
        JSONObject request = LoginRequest(true);
        request.AddField("CustomId", customId);
        return Call("LoginWithCustomID", request, null);
    }

    /// <summary>
    /// Logs in to the player linked to the social account, without making it this client's
    /// session: the reply carries that player's SessionTicket.
    /// </summary>
    public IObservable<JSONObject> LoginWithSocialAccount(SocialPlatformAccountId account)
    {
        if (account.platform != SocialPlatform.FACEBOOK)
        {
            return Unsupported(account);
        }
        JSONObject request = LoginRequest(false);
        request.AddField("AccessToken", account.token);
        return Call("LoginWithFacebook", request, null);
    }

    /// <summary>
    /// Makes the logged-in player this client's session, and sets the clock from the server's.
    /// </summary>
    public void PostLoginHandler(JSONObject loginResult)
    {
        sessionTicket = loginResult.asString("SessionTicket");
        loggedOnPlayerId.Value = loginResult.asString("PlayFabId");

        GetTime()
            .CatchIgnore((Exception e) => { })
            .Subscribe(t => timeService.ValidateWithCloudTime(t.Ticks));
    }

    public IObservable<JSONObject> LinkSocialAccount(SocialPlatformAccountId account, bool force)
    {
        if (account.platform != SocialPlatform.FACEBOOK)
        {
            return Unsupported(account);
        }
        JSONObject request = JSONObject.Create();
        request.AddField("AccessToken", account.token);
        request.AddField("ForceLink", force);
        return Call("LinkFacebookAccount", request, sessionTicket);
    }

    ///// Player data

    /// <summary>
    /// Claims the player's data for a session (this client's when sessionTicket is null): from now
    /// on saves from the player's other sessions are refused.
    /// </summary>
    public IObservable<bool> ClaimSession(string sessionTicket)
    {
        string ticket = sessionTicket ?? this.sessionTicket;
        JSONObject data = JSONObject.Create();
        data.AddField(SESSION_KEY, ticket);
        return Call("UpdateUserData", UserDataRequest(data), ticket).Select(_ => true);
    }

    /// <summary>
    /// Saves each group as a user data key, the statistics, and the avatar URL. Unless forced, the
    /// save is refused when another session holds a claim younger than ttl days; a save renews the
    /// claim for its own session. Emits the user data reply (with DataVersion).
    /// </summary>
    public IObservable<JSONObject> UpdatePlayerData(Dictionary<string, JSONObject> groupedJson, Dictionary<string, int> stats,
        string avatarUrlParams, long ttl = CLAIM_TTL_DAYS, bool force = false, string sessionTicket = null)
    {
        string ticket = sessionTicket ?? this.sessionTicket;

        JSONObject data = JSONObject.Create();
        JSONObject publicData = JSONObject.Create();
        foreach (var group in groupedJson)
        {
            (Array.IndexOf(PUBLIC_KEYS, group.Key) >= 0 ? publicData : data).AddField(group.Key, group.Value.ToString());
        }
        data.AddField(SESSION_KEY, ticket);

        JSONObject statistics = JSONObject.Create(JSONObject.Type.ARRAY);
        foreach (var stat in stats)
        {
            JSONObject statistic = JSONObject.Create();
            statistic.AddField("StatisticName", stat.Key);
            statistic.AddField("Value", stat.Value);
            statistics.Add(statistic);
        }
        JSONObject statisticsRequest = JSONObject.Create();
        statisticsRequest.AddField("Statistics", statistics);

        JSONObject avatarRequest = JSONObject.Create();
        avatarRequest.AddField("ImageUrl", AVATAR_URL + "?" + avatarUrlParams);

        return (force ? Observable.Return(true) : CheckClaim(ticket, ttl))
            .SelectMany(_ => Call("UpdateUserData", UserDataRequest(data), ticket))
            .SelectMany(reply => publicData.Count > 0 ? Call("UpdateUserData", UserDataRequest(publicData, "Public"), ticket) : Observable.Return(reply))
            .SelectMany(result => Call("UpdatePlayerStatistics", statisticsRequest, ticket)
                .SelectMany(_ => Call("UpdateAvatarUrl", avatarRequest, ticket))
                .Select(_ => result));
    }

    /// <summary>Saves each entry as a user data key. Emits the reply (with DataVersion).</summary>
    public IObservable<JSONObject> SaveUserData(Dictionary<string, JSONObject> userData)
    {
        JSONObject data = JSONObject.Create();
        foreach (var entry in userData)
        {
            data.AddField(entry.Key, entry.Value.ToString());
        }
        return Call("UpdateUserData", UserDataRequest(data), sessionTicket);
    }

    /// <summary>
    /// A player's user data (Data: key to Value and LastUpdated), only the given keys; of another
    /// player only what is public.
    /// </summary>
    public IObservable<JSONObject> GetUserData(string playFabId, List<string> keys)
    {
        JSONObject request = UserDataKeysRequest(keys);
        request.AddField("PlayFabId", playFabId);
        return Call("GetUserData", request, sessionTicket);
    }

    /// <summary>Emits the reply, whose DisplayName is the name now set.</summary>
    public IObservable<JSONObject> UpdateUserDisplayName(string name, string sessionTicket = null)
    {
        JSONObject request = JSONObject.Create();
        request.AddField("DisplayName", name);
        return Call("UpdateUserTitleDisplayName", request, sessionTicket ?? this.sessionTicket);
    }

    public IObservable<DateTime> GetTime()
    {
        return Call("GetTime", JSONObject.Create(JSONObject.Type.OBJECT), sessionTicket)
            .Select(r => StringToDateTime(r.asString("Time")));
    }

    ///// Leaderboards

    public IObservable<Leaderboard> GetLeaderboardTop(string statistic, int count)
    {
        JSONObject request = LeaderboardRequest(statistic, count);
        request.AddField("StartPosition", 0);
        return Call("GetLeaderboard", request, sessionTicket).Select(r => ToLeaderboard(statistic, r));
    }

    public IObservable<Leaderboard> GetLeaderboardAroundPlayer(string statistic, int count)
    {
        return Call("GetLeaderboardAroundPlayer", LeaderboardRequest(statistic, count), sessionTicket)
            .Select(r => ToLeaderboard(statistic, r));
    }

    public IObservable<Leaderboard> GetFriendLeaderboard(string statistic, int count)
    {
        JSONObject request = LeaderboardRequest(statistic, count);
        request.AddField("StartPosition", 0);
        request.AddField("IncludeFacebookFriends", true);
        return Call("GetFriendLeaderboard", request, sessionTicket).Select(r => ToLeaderboard(statistic, r));
    }

    /// <summary>Reads PlayFab's UTC timestamps, such as "2018-03-07T16:21:05.123Z".</summary>
    public static DateTime StringToDateTime(string time)
    {
        return DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
    }

    ///// Requests

    private JSONObject LoginRequest(bool createAccount)
    {
        JSONObject info = JSONObject.Create();
        info.AddField("GetUserAccountInfo", true);
        info.AddField("GetUserData", true);
        info.AddField("GetTitleData", true);

        JSONObject request = JSONObject.Create();
        request.AddField("TitleId", settings.PlayFabTitleId);
        request.AddField("CreateAccount", createAccount);
        request.AddField("InfoRequestParameters", info);
        return request;
    }

    private static JSONObject UserDataRequest(JSONObject data, string permission = "Private")
    {
        JSONObject request = JSONObject.Create();
        request.AddField("Data", data);
        request.AddField("Permission", permission);
        return request;
    }

    private static JSONObject UserDataKeysRequest(IEnumerable<string> keys)
    {
        JSONObject keyList = JSONObject.Create(JSONObject.Type.ARRAY);
        foreach (string key in keys)
        {
            keyList.Add(JSONObject.CreateStringObject(key));
        }
        JSONObject request = JSONObject.Create();
        request.AddField("Keys", keyList);
        return request;
    }

    private static JSONObject LeaderboardRequest(string statistic, int count)
    {
        JSONObject profile = JSONObject.Create();
        profile.AddField("ShowDisplayName", true);
        profile.AddField("ShowAvatarUrl", true);

        JSONObject request = JSONObject.Create();
        request.AddField("StatisticName", statistic);
        request.AddField("MaxResultsCount", count);
        request.AddField("ProfileConstraints", profile);
        return request;
    }

    private static Leaderboard ToLeaderboard(string statistic, JSONObject reply)
    {
        var entries = new List<LeaderboardEntry>();
        foreach (JSONObject item in reply.asJSONObject("Leaderboard", JSONObject.Type.ARRAY).list)
        {
            entries.Add(new LeaderboardEntry {
                PlayerId = item.asString("PlayFabId"),
                DisplayName = item.asString("DisplayName", () => string.Empty),
                StatValue = item.asInt("StatValue"),
                Position = item.asInt("Position"),
                AvatarUrl = item.asJSONObject("Profile").asString("AvatarUrl", () => string.Empty)
            });
        }
        return new Leaderboard(statistic, reply.asInt("Version"), entries);
    }

    /// <summary>Errors unless the user data key SESSION_KEY is this session's or its claim has lapsed.</summary>
    private IObservable<bool> CheckClaim(string ticket, long ttlDays)
    {
        return Call("GetUserData", UserDataKeysRequest(new[] { SESSION_KEY }), ticket).Select(r => {
            JSONObject claim = r.asJSONObject("Data").asJSONObject(SESSION_KEY);
            string claimant = claim.asString("Value");
            if (claimant != null && claimant != ticket
                && timeService.NowUTC() - StringToDateTime(claim.asString("LastUpdated")) < TimeSpan.FromDays(ttlDays))
            {
                throw new PlayFabException(PlayFabError.NOT_AUTHENTICATED, "SessionClaimed", "Another session has claimed this player's data");
            }
            return true;
        });
    }

    private IObservable<JSONObject> Unsupported(SocialPlatformAccountId account)
    {
        return Observable.Return(account).Select<SocialPlatformAccountId, JSONObject>(a => {
            throw new PlayFabException(PlayFabError.UNKNOWN, "InvalidParams", "No PlayFab login for " + a.platform);
        });
    }

    private IObservable<JSONObject> Call(string method, JSONObject request, string ticket)
    {
        return Observable.Return(request).Select(r => Send(method, r, ticket));
    }

    private JSONObject Send(string method, JSONObject request, string ticket)
    {
        JSONObject reply;
        try
        {
            reply = JSONObject.Create(PlayFabServer.Post(settings.PlayFabUrl + method, request.ToString(), ticket));
        }
        catch (HttpRequestException e)
        {
            throw new PlayFabException(CONNECTION_ERROR, "ConnectionError", e.Message);
        }

        if (reply.asInt("code") != 200)
        {
            throw new PlayFabException(reply.asInt("errorCode"), reply.asString("error"), reply.asString("errorMessage"));
        }
        return reply.asJSONObject("data", JSONObject.Type.OBJECT);
    }
}
