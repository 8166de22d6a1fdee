// Stand-in for the game's server, PlayFab's Client API (https://<title>.playfabapi.com/Client/<Method>):
// an in-process server that answers a POSTed JSON request with PlayFab's JSON answer
// ({"code":200,"status":"OK","data":{…}} or {"code":400,…,"error":…,"errorCode":…,"errorMessage":…}).
// Accounts, sessions, user data, statistics, display names and avatar URLs are kept in
// playfab_store.json under Application.persistentDataPath; leaderboards are computed from every stored
// account's statistics; server time is the simulated clock (Time.UtcNow), never earlier than a time already
// stamped in the store (a session that ran its clock ahead leaves later stamps). Title data is the JSON object in
// the file named by environment variable PLAYFAB_TITLE_DATA_FILE ({} when unset). With Fail set (or
// PLAYFAB_FAIL=1) every call fails as a connection error. Facebook logins and links are checked against
// the Facebook stand-in's current access token.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace PlayFab
{
    public static class PlayFabServer
    {
        public const string StoreFileName = "playfab_store.json";

        static readonly object gate = new object();
        static readonly System.Random random = new System.Random();

        /// <summary>Makes every call fail as a connection error (as does PLAYFAB_FAIL=1).</summary>
        public static bool Fail { get; set; }

        public static string StorePath => Path.Combine(Application.persistentDataPath, StoreFileName);

        /// <summary>
        /// One HTTP POST to the Client API: the URL names the method, body is the JSON request,
        /// sessionTicket is the X-Authorization header (null for logins). Returns the JSON answer;
        /// throws HttpRequestException when the server cannot be reached.
        /// </summary>
        public static string Post(string url, string body, string sessionTicket)
        {
            if (Fail || Environment.GetEnvironmentVariable("PLAYFAB_FAIL") == "1")
                throw new HttpRequestException("Connection to " + url + " failed: the server cannot be reached.");

            int slash = url.LastIndexOf('/');
            if (slash < 0 || !url.Substring(0, slash).EndsWith(".playfabapi.com/Client"))
                return Error(404, "NotFound", 1000, "InvalidParams", "No such API endpoint: " + url);

            JsonObject request;
            try
            {
                request = JsonNode.Parse(string.IsNullOrEmpty(body) ? "{}" : body) as JsonObject;
            }
            catch (JsonException)
            {
                request = null;
            }
            if (request == null)
                return Error(400, "BadRequest", 1000, "InvalidParams", "The request body is not a JSON object.");

            lock (gate)
            {
                var store = Load();
                try
                {
                    var data = Dispatch(url.Substring(slash + 1), request, sessionTicket, store);
                    return new JsonObject { ["code"] = 200, ["status"] = "OK", ["data"] = data }.ToJsonString();
                }
                catch (ApiError e)
                {
                    return Error(e.Code, e.Status, e.ErrorCode, e.Error, e.Message);
                }
                catch (Exception e) when (e is InvalidOperationException || e is FormatException)
                {
                    // A field of the wrong kind, such as a fractional statistic value.
                    return Error(400, "BadRequest", 1000, "InvalidParams", e.Message);
                }
            }
        }

        // ---- the API ----

        static JsonObject Dispatch(string method, JsonObject request, string ticket, JsonObject store)
        {
            switch (method)
            {
                case "LoginWithCustomID":
                    return Login(store, request, "CustomId", Required(request, "CustomId"));
                case "LoginWithAndroidDeviceID":
                    return Login(store, request, "AndroidDeviceId", Required(request, "AndroidDeviceId"));
                case "LoginWithFacebook":
                    return Login(store, request, "FacebookId", FacebookUserId(request));
            }

            var player = Authenticated(store, ticket);
            switch (method)
            {
                case "GetTime":
                    return new JsonObject { ["Time"] = Format(Now(store)) };
                case "GetPlayerCombinedInfo":
                    {
                        var target = Account(store, Str(request, "PlayFabId") ?? Str(player, "PlayFabId"));
                        return new JsonObject
                        {
                            ["PlayFabId"] = Str(target, "PlayFabId"),
                            ["InfoResultPayload"] = InfoPayload(target, request["InfoRequestParameters"] as JsonObject, target == player)
                        };
                    }
                case "GetUserData":
                    {
                        var target = Account(store, Str(request, "PlayFabId") ?? Str(player, "PlayFabId"));
                        return new JsonObject
                        {
                            ["PlayFabId"] = Str(target, "PlayFabId"),
                            ["DataVersion"] = Long(target, "DataVersion"),
                            ["Data"] = UserData(target, Strings(request["Keys"]), target == player)
                        };
                    }
                case "UpdateUserData":
                    return UpdateUserData(store, player, request);
                case "UpdatePlayerStatistics":
                    return UpdateStatistics(store, player, request);
                case "UpdateAvatarUrl":
                    player["AvatarUrl"] = Required(request, "ImageUrl");
                    Save(store);
                    return new JsonObject();
                case "UpdateUserTitleDisplayName":
                    return UpdateDisplayName(store, player, request);
                case "LinkFacebookAccount":
                    return LinkFacebook(store, player, request);
                case "GetLeaderboard":
                    return Leaderboard(Ranking(store, Required(request, "StatisticName")), request,
                        ranked => Window(ranked.Count, Int(request, "StartPosition", 0), Int(request, "MaxResultsCount", 10)));
                case "GetLeaderboardAroundPlayer":
                    {
                        var target = Account(store, Str(request, "PlayFabId") ?? Str(player, "PlayFabId"));
                        var ranked = Ranking(store, Required(request, "StatisticName"));
                        int at = ranked.FindIndex(r => r.Account == target);
                        if (at < 0)
                        {
                            // A player without the statistic stands at the end with 0.
                            ranked.Add(new Ranked(target, 0));
                            at = ranked.Count - 1;
                        }
                        int count = Int(request, "MaxResultsCount", 10);
                        int start = Math.Max(0, Math.Min(at - (count - 1) / 2, ranked.Count - count));
                        return Leaderboard(ranked, request, _ => Window(ranked.Count, start, count));
                    }
                case "GetFriendLeaderboard":
                    {
                        // The player and the accounts on the player's friend list.
                        var circle = new HashSet<string>(Strings(player["Friends"])) { Str(player, "PlayFabId") };
                        var ranked = Ranking(store, Required(request, "StatisticName"))
                            .Where(r => circle.Contains(Str(r.Account, "PlayFabId")))
                            .ToList();
                        return Leaderboard(ranked, request,
                            _ => Window(ranked.Count, Int(request, "StartPosition", 0), Int(request, "MaxResultsCount", 10)));
                    }
                default:
                    throw new ApiError(404, "NotFound", 1000, "InvalidParams", "Unknown API method: " + method);
            }
        }

        static JsonObject Login(JsonObject store, JsonObject request, string idField, string id)
        {
            var accounts = Accounts(store);
            var account = accounts.Select(kv => kv.Value as JsonObject).FirstOrDefault(a => Str(a, idField) == id);
            bool created = false;
            if (account == null)
            {
                if (!Flag(request, "CreateAccount"))
                    throw new ApiError(400, "BadRequest", 1001, "AccountNotFound", "User not found");
                string playFabId;
                do playFabId = RandomHex(16); while (accounts.ContainsKey(playFabId));
                account = new JsonObject
                {
                    ["PlayFabId"] = playFabId,
                    ["Created"] = Format(Now(store)),
                    ["DataVersion"] = 0,
                    ["UserData"] = new JsonObject(),
                    ["Statistics"] = new JsonObject(),
                    ["Friends"] = new JsonArray(),
                    [idField] = id
                };
                accounts[playFabId] = account;
                created = true;
            }

            string ticket = Str(account, "PlayFabId") + "-" + RandomHex(16) + "-" + RandomHex(32);
            Sessions(store)[ticket] = Str(account, "PlayFabId");
            string lastLogin = Str(account, "LastLogin");
            account["LastLogin"] = Format(Now(store));
            Save(store);

            var result = new JsonObject
            {
                ["SessionTicket"] = ticket,
                ["PlayFabId"] = Str(account, "PlayFabId"),
                ["NewlyCreated"] = created,
                ["InfoResultPayload"] = InfoPayload(account, request["InfoRequestParameters"] as JsonObject, true)
            };
            if (lastLogin != null) result["LastLoginTime"] = lastLogin;
            return result;
        }

        static JsonObject InfoPayload(JsonObject account, JsonObject parameters, bool own)
        {
            var payload = new JsonObject();
            // Only four request flags are served here; others that PlayFab accepts, such as
            // GetPlayerProfile or GetUserInventory, add nothing to the payload.
            if (parameters == null) return payload;
            if (Flag(parameters, "GetUserAccountInfo"))
            {
                // isBanned is always false here, while PlayFab reports a banned player as banned.
                var info = new JsonObject
                {
                    ["PlayFabId"] = Str(account, "PlayFabId"),
                    ["Created"] = Str(account, "Created"),
                    ["TitleInfo"] = new JsonObject
                    {
                        ["DisplayName"] = Str(account, "DisplayName"),
                        ["Created"] = Str(account, "Created"),
                        ["LastLogin"] = Str(account, "LastLogin"),
                        ["isBanned"] = false,
                        ["AvatarUrl"] = Str(account, "AvatarUrl")
                    }
                };
                if (Str(account, "CustomId") != null) info["CustomIdInfo"] = new JsonObject { ["CustomId"] = Str(account, "CustomId") };
                if (Str(account, "AndroidDeviceId") != null) info["AndroidDeviceInfo"] = new JsonObject { ["AndroidDeviceId"] = Str(account, "AndroidDeviceId") };
                if (Str(account, "FacebookId") != null) info["FacebookInfo"] = new JsonObject { ["FacebookId"] = Str(account, "FacebookId") };
                payload["AccountInfo"] = info;
            }
            if (Flag(parameters, "GetUserData"))
            {
                payload["UserData"] = UserData(account, Strings(parameters["UserDataKeys"]), own);
                payload["UserDataVersion"] = Long(account, "DataVersion");
            }
            if (Flag(parameters, "GetTitleData"))
            {
                var keys = Strings(parameters["TitleDataKeys"]);
                var titleData = new JsonObject();
                foreach (var kv in TitleData())
                    if (keys.Count == 0 || keys.Contains(kv.Key)) titleData[kv.Key] = kv.Value;
                payload["TitleData"] = titleData;
            }
            if (Flag(parameters, "GetPlayerStatistics"))
            {
                var names = Strings(parameters["PlayerStatisticNames"]);
                var statistics = new JsonArray();
                foreach (var kv in (JsonObject)account["Statistics"])
                    if (names.Count == 0 || names.Contains(kv.Key))
                        statistics.Add(new JsonObject
                        {
                            ["StatisticName"] = kv.Key,
                            ["Value"] = Long((JsonObject)kv.Value, "Value"),
                            ["Version"] = Long((JsonObject)kv.Value, "Version")
                        });
                payload["PlayerStatistics"] = statistics;
            }
            return payload;
        }

        /// <summary>The account's user data records; another player sees only the Public ones.</summary>
        static JsonObject UserData(JsonObject account, List<string> keys, bool own)
        {
            var data = new JsonObject();
            foreach (var kv in (JsonObject)account["UserData"])
            {
                var record = (JsonObject)kv.Value;
                if (keys.Count > 0 && !keys.Contains(kv.Key)) continue;
                if (!own && Str(record, "Permission") != "Public") continue;
                data[kv.Key] = record.DeepClone();
            }
            return data;
        }

        static JsonObject UpdateUserData(JsonObject store, JsonObject player, JsonObject request)
        {
            var userData = (JsonObject)player["UserData"];
            string permission = Str(request, "Permission") ?? "Private";
            if (permission != "Private" && permission != "Public")
                throw new ApiError(400, "BadRequest", 1000, "InvalidParams", "Invalid Permission: " + permission);
            string now = Format(Now(store));
            if (request["Data"] is JsonObject data)
            {
                foreach (var kv in data)
                {
                    if (kv.Value == null) userData.Remove(kv.Key);
                    else if (kv.Value.GetValueKind() != JsonValueKind.String)
                        throw new ApiError(400, "BadRequest", 1000, "InvalidParams", "Data values must be strings: " + kv.Key);
                    else userData[kv.Key] = new JsonObject
                    {
                        ["Value"] = kv.Value.GetValue<string>(),
                        ["LastUpdated"] = now,
                        ["Permission"] = permission
                    };
                }
            }
            foreach (var key in Strings(request["KeysToRemove"])) userData.Remove(key);
            long version = Long(player, "DataVersion") + 1;
            player["DataVersion"] = version;
            Save(store);
            return new JsonObject { ["DataVersion"] = version };
        }

        static JsonObject UpdateStatistics(JsonObject store, JsonObject player, JsonObject request)
        {
            var statistics = (JsonObject)player["Statistics"];
            foreach (var item in request["Statistics"] as JsonArray ?? new JsonArray())
            {
                var update = item as JsonObject;
                string name = update == null ? null : Str(update, "StatisticName");
                if (string.IsNullOrEmpty(name) || update["Value"]?.GetValueKind() != JsonValueKind.Number)
                    throw new ApiError(400, "BadRequest", 1000, "InvalidParams", "A statistic needs StatisticName and Value.");
                long value = Long(update, "Value");
                if (value < int.MinValue || value > int.MaxValue)
                    throw new ApiError(400, "BadRequest", 1000, "InvalidParams", "Statistic value out of range: " + name);
                // Each update replaces the stored value and sets Version 0, while PlayFab applies
                // the statistic's configured aggregation (last, minimum, maximum or sum) and
                // raises its version on each reset.
                statistics[name] = new JsonObject { ["Value"] = value, ["Version"] = 0 };
            }
            Save(store);
            return new JsonObject();
        }

        static JsonObject UpdateDisplayName(JsonObject store, JsonObject player, JsonObject request)
        {
            string name = Required(request, "DisplayName");
            if (name.Length < 3 || name.Length > 25)
                throw new ApiError(400, "BadRequest", 1000, "InvalidParams", "DisplayName must be between 3 and 25 characters.");
            bool taken = Accounts(store).Select(kv => kv.Value as JsonObject)
                .Any(a => a != player && string.Equals(Str(a, "DisplayName"), name, StringComparison.OrdinalIgnoreCase));
            if (taken)
                throw new ApiError(400, "BadRequest", 1009, "NameNotAvailable", "Name not available");
            player["DisplayName"] = name;
            Save(store);
            return new JsonObject { ["DisplayName"] = name };
        }

        static JsonObject LinkFacebook(JsonObject store, JsonObject player, JsonObject request)
        {
            string facebookId = FacebookUserId(request);
            bool force = Flag(request, "ForceLink");
            string linked = Str(player, "FacebookId");
            if (linked == facebookId) return new JsonObject();
            if (linked != null)
                throw new ApiError(400, "BadRequest", 1011, "AccountAlreadyLinked", "This player already has a Facebook account linked.");
            var owner = Accounts(store).Select(kv => kv.Value as JsonObject).FirstOrDefault(a => Str(a, "FacebookId") == facebookId);
            if (owner != null)
            {
                if (!force)
                    throw new ApiError(400, "BadRequest", 1012, "LinkedAccountAlreadyClaimed", "This Facebook account is already linked to another player.");
                owner.Remove("FacebookId");
            }
            player["FacebookId"] = facebookId;
            Save(store);
            return new JsonObject();
        }

        // ---- leaderboards ----

        class Ranked
        {
            public readonly JsonObject Account;
            public readonly long Value;

            public Ranked(JsonObject account, long value)
            {
                Account = account;
                Value = value;
            }
        }

        /// <summary>Every account holding the statistic, highest value first.</summary>
        static List<Ranked> Ranking(JsonObject store, string statistic)
        {
            return Accounts(store).Select(kv => kv.Value as JsonObject)
                .Where(a => ((JsonObject)a["Statistics"])[statistic] is JsonObject)
                .Select(a => new Ranked(a, Long((JsonObject)((JsonObject)a["Statistics"])[statistic], "Value")))
                .OrderByDescending(r => r.Value)
                .ThenBy(r => Str(r.Account, "PlayFabId"), StringComparer.Ordinal)
                .ToList();
        }

        static IEnumerable<int> Window(int total, int start, int count)
        {
            return Enumerable.Range(Math.Max(0, start), Math.Max(0, Math.Min(count, total - Math.Max(0, start))));
        }

        static JsonObject Leaderboard(List<Ranked> ranked, JsonObject request, Func<List<Ranked>, IEnumerable<int>> positions)
        {
            var constraints = request["ProfileConstraints"] as JsonObject;
            var entries = new JsonArray();
            foreach (int position in positions(ranked))
            {
                var account = ranked[position].Account;
                var profile = new JsonObject
                {
                    ["PlayerId"] = Str(account, "PlayFabId"),
                    ["DisplayName"] = Str(account, "DisplayName")
                };
                if (constraints != null && Flag(constraints, "ShowAvatarUrl")) profile["AvatarUrl"] = Str(account, "AvatarUrl");
                entries.Add(new JsonObject
                {
                    ["PlayFabId"] = Str(account, "PlayFabId"),
                    ["DisplayName"] = Str(account, "DisplayName"),
                    ["StatValue"] = ranked[position].Value,
                    ["Position"] = position,
                    ["Profile"] = profile
                });
            }
            // Version is always 0 here, while PlayFab returns the statistic's current version.
            return new JsonObject { ["Leaderboard"] = entries, ["Version"] = 0 };
        }

        // ---- identity ----

        static JsonObject Authenticated(JsonObject store, string ticket)
        {
            string playFabId = ticket == null ? null : Str(Sessions(store), ticket);
            var account = playFabId == null ? null : Accounts(store)[playFabId] as JsonObject;
            if (account == null)
                throw new ApiError(401, "Unauthorized", 1074, "NotAuthenticated", "This API method does not allow anonymous callers.");
            return account;
        }

        static JsonObject Account(JsonObject store, string playFabId)
        {
            if (Accounts(store)[playFabId] is JsonObject account) return account;
            throw new ApiError(400, "BadRequest", 1001, "AccountNotFound", "User not found");
        }

        /// <summary>The Facebook user an access token belongs to, asked of the Facebook stand-in.</summary>
        static string FacebookUserId(JsonObject request)
        {
            string token = Required(request, "AccessToken");
            var current = Facebook.Unity.AccessToken.CurrentAccessToken;
            if (current == null || current.TokenString != token)
                throw new ApiError(400, "BadRequest", 1013, "InvalidFacebookToken", "Invalid Facebook token");
            return current.UserId;
        }

        // ---- title data ----

        static Dictionary<string, string> TitleData()
        {
            var result = new Dictionary<string, string>();
            string file = Environment.GetEnvironmentVariable("PLAYFAB_TITLE_DATA_FILE");
            if (string.IsNullOrEmpty(file)) return result;
            if (JsonNode.Parse(File.ReadAllText(file)) is JsonObject titleData)
                foreach (var kv in titleData)
                    result[kv.Key] = kv.Value == null ? null
                        : kv.Value.GetValueKind() == JsonValueKind.String ? kv.Value.GetValue<string>() : kv.Value.ToJsonString();
            return result;
        }

        // ---- store ----

        static JsonObject Load()
        {
            JsonObject store = null;
            if (File.Exists(StorePath)) store = JsonNode.Parse(File.ReadAllText(StorePath)) as JsonObject;
            store = store ?? new JsonObject();
            if (!(store["Accounts"] is JsonObject)) store["Accounts"] = new JsonObject();
            if (!(store["Sessions"] is JsonObject)) store["Sessions"] = new JsonObject();
            foreach (var kv in (JsonObject)store["Accounts"])
            {
                var account = (JsonObject)kv.Value;
                account["PlayFabId"] = kv.Key;
                if (!(account["UserData"] is JsonObject)) account["UserData"] = new JsonObject();
                if (!(account["Statistics"] is JsonObject)) account["Statistics"] = new JsonObject();
                if (!(account["Friends"] is JsonArray)) account["Friends"] = new JsonArray();
            }
            return store;
        }

        static void Save(JsonObject store)
        {
            File.WriteAllText(StorePath, store.ToJsonString(new JsonSerializerOptions
            {
                WriteIndented = true,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            }));
        }

        static JsonObject Accounts(JsonObject store) => (JsonObject)store["Accounts"];

        static JsonObject Sessions(JsonObject store) => (JsonObject)store["Sessions"];

        // ---- helpers ----

        class ApiError : Exception
        {
            public readonly int Code;
            public readonly string Status;
            public readonly int ErrorCode;
            public readonly string Error;

            public ApiError(int code, string status, int errorCode, string error, string message) : base(message)
            {
                Code = code;
                Status = status;
                ErrorCode = errorCode;
                Error = error;
            }
        }

        static string Error(int code, string status, int errorCode, string error, string message)
        {
            return new JsonObject
            {
                ["code"] = code,
                ["status"] = status,
                ["error"] = error,
                ["errorCode"] = errorCode,
                ["errorMessage"] = message
            }.ToJsonString();
        }

        static TimeSpan ahead;

        /// <summary>The server's time: the simulated clock, moved on (for good) past the latest login or user data
        /// stamp in the store, as a real server's clock never runs back behind its own stamps.</summary>
        static DateTime Now(JsonObject store)
        {
            var latest = Accounts(store).Select(a => (JsonObject)a.Value)
                .SelectMany(a => ((JsonObject)a["UserData"]).Select(d => Str((JsonObject)d.Value, "LastUpdated")).Append(Str(a, "LastLogin")))
                .Where(t => t != null).Select(t => DateTime.Parse(t, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal))
                .DefaultIfEmpty(DateTime.MinValue).Max();
            if (Time.UtcNow + ahead < latest) ahead = latest - Time.UtcNow;
            return Time.UtcNow + ahead;
        }

        static string Format(DateTime utc) => utc.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

        static string Str(JsonObject o, string key)
        {
            var node = o[key];
            return node != null && node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : null;
        }

        static long Long(JsonObject o, string key)
        {
            var node = o[key];
            return node != null && node.GetValueKind() == JsonValueKind.Number ? long.Parse(node.ToJsonString(), CultureInfo.InvariantCulture) : 0;
        }

        static int Int(JsonObject o, string key, int fallback)
        {
            var node = o[key];
            return node != null && node.GetValueKind() == JsonValueKind.Number ? int.Parse(node.ToJsonString(), CultureInfo.InvariantCulture) : fallback;
        }

        static bool Flag(JsonObject o, string key)
        {
            var node = o[key];
            return node != null && node.GetValueKind() == JsonValueKind.True;
        }

        static string Required(JsonObject request, string key)
        {
            string value = Str(request, key);
            if (string.IsNullOrEmpty(value))
                throw new ApiError(400, "BadRequest", 1000, "InvalidParams", key + " is required.");
            return value;
        }

        static List<string> Strings(JsonNode node)
        {
            return node is JsonArray array
                ? array.Where(n => n != null && n.GetValueKind() == JsonValueKind.String).Select(n => n.GetValue<string>()).ToList()
                : new List<string>();
        }

        static string RandomHex(int length)
        {
            var chars = new char[length];
            lock (random)
                for (int i = 0; i < length; i++) chars[i] = "0123456789ABCDEF"[random.Next(16)];
            return new string(chars);
        }
    }
}
