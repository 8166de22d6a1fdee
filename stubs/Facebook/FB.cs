// Stand-in for the Facebook SDK for Unity (Facebook.Unity): a local user who signs in at once, keeps
// the session in persistentDataPath as the SDK keeps its token, has the friends listed in the JSON file
// FACEBOOK_FRIENDS_FILE (none without it) and receives no requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, DELETE }

    public sealed class FB
    {
        // The local user: the same on every run.
        const string LocalUserId = "100000000000001";
        const string LocalUserName = "Local Player";

        static int requestCount;

        FB() { }

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(InitDelegate onInitComplete)
        {
            IsInitialized = true;
            AccessToken.CurrentAccessToken = File.Exists(SessionFile) ? NewToken() : null;
            onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            var granted = permissions.ToArray();
            File.WriteAllText(SessionFile, string.Join(",", granted));
            AccessToken.CurrentAccessToken = NewToken();
            var token = AccessToken.CurrentAccessToken;
            callback?.Invoke(new LoginResult(new Dictionary<string, object>
            {
                { "user_id", token.UserId },
                { "access_token", token.TokenString },
                { "permissions", string.Join(",", granted) },
                { "granted_permissions", string.Join(",", granted) },
                { "declined_permissions", "" },
            }));
        }

        public static void LogOut()
        {
            File.Delete(SessionFile);
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>A Graph API call: "me" (or the user's id) is the local user, its friends field lists the friends who
        /// play, its other edges (apprequests...) are empty lists; a friend's id is that friend; "me/picture" (or a
        /// friend's) is a blank picture; any other object does not exist.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            var parts = (query ?? "").Split('?');
            var path = parts[0].Trim('/').Split('/').Where(s => s.Length > 0).ToList();
            var fields = parts.Length > 1
                ? parts[1].Split('&').Where(p => p.StartsWith("fields=")).SelectMany(p => p.Substring(7).Split(',')).ToList()
                : new List<string>();

            var friend = path.Count > 0 ? Friends().FirstOrDefault(f => (string)f["id"] == path[0]) : null;
            GraphResult result;
            if (!IsLoggedIn || path.Count == 0 || (path[0] != "me" && path[0] != LocalUserId && friend == null))
                result = GraphResult.Failed(!IsLoggedIn ? "An active access token must be used to query information about the current user."
                                                        : "Unsupported " + method.ToString().ToLowerInvariant() + " request.");
            else if (path.Count == 1 && friend != null)
                result = new GraphResult(Profile(friend));
            else if (path.Count == 1)
            {
                var me = new Dictionary<string, object> { { "id", LocalUserId }, { "name", LocalUserName } };
                if (fields.Any(f => f.StartsWith("friends"))) me["friends"] = ListOf(Friends().Where(Installed).Select(Profile));
                result = new GraphResult(me);
            }
            else if (path[1] == "picture")
                result = new GraphResult(new Dictionary<string, object>(), new Texture2D(50, 50));
            else
                result = new GraphResult(ListOf(Enumerable.Empty<object>()));
            callback?.Invoke(result);
        }

        /// <summary>An app request goes to the recipients it is given; the friend selector for "app_non_users"
        /// offers the friends who don't play and the user picks them all; with none the user closes the dialog.</summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
                                      IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "",
                                      string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            var recipients = (to ?? Enumerable.Empty<string>()).ToList();
            if (recipients.Count == 0 && filters != null && filters.Contains("app_non_users"))
                recipients = Friends().Where(f => !Installed(f)).Select(f => (string)f["id"]).ToList();
            Console.Error.WriteLine("[Facebook] app request '" + title + "': " + message + " to [" + string.Join(",", recipients) + "]");
            if (recipients.Count == 0)
            {
                callback?.Invoke(new AppRequestResult(new Dictionary<string, object> { { "cancelled", true } }, null));
                return;
            }
            var id = (++requestCount).ToString();
            callback?.Invoke(new AppRequestResult(new Dictionary<string, object> { { "request", id }, { "to", recipients } }, recipients));
        }

        public static void ActivateApp() { }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null) { }

        static string SessionFile => Path.Combine(Application.persistentDataPath, "facebook_session");

        static AccessToken NewToken() => new AccessToken("standin-token-" + LocalUserId, LocalUserId);

        static Dictionary<string, object> ListOf(IEnumerable<object> items)
        {
            var data = items.ToList();
            return new Dictionary<string, object> { { "data", data }, { "summary", new Dictionary<string, object> { { "total_count", data.Count } } } };
        }

        /// <summary>The friends in FACEBOOK_FRIENDS_FILE: [{"id": "...", "name": "...", "installed": false}, ...].</summary>
        static List<JsonNode> Friends()
        {
            var file = Environment.GetEnvironmentVariable("FACEBOOK_FRIENDS_FILE");
            return string.IsNullOrEmpty(file) ? new List<JsonNode>() : JsonNode.Parse(File.ReadAllText(file)).AsArray().ToList();
        }

        static bool Installed(JsonNode friend) => (bool?)friend["installed"] == true;

        static Dictionary<string, object> Profile(JsonNode friend) =>
            new Dictionary<string, object> { { "id", (string)friend["id"] }, { "name", (string)friend["name"] } };
    }

    public class AccessToken
    {
        public AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; }
        public string UserId { get; }
    }
}
