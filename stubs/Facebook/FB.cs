// Stand-in for the Facebook SDK for Unity (Facebook.Unity): a local user who signs in at once, keeps
// the session in persistentDataPath as the SDK keeps its token, has no friends and receives no requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

        /// <summary>A Graph API call: "me" (or the user's id) is the local user, its edges (friends, apprequests...) are
        /// empty lists, "me/picture" is a blank picture; any other object does not exist.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            var parts = (query ?? "").Split('?');
            var path = parts[0].Trim('/').Split('/').Where(s => s.Length > 0).ToList();
            var fields = parts.Length > 1
                ? parts[1].Split('&').Where(p => p.StartsWith("fields=")).SelectMany(p => p.Substring(7).Split(',')).ToList()
                : new List<string>();

            GraphResult result;
            if (!IsLoggedIn || path.Count == 0 || (path[0] != "me" && path[0] != LocalUserId))
                result = GraphResult.Failed(!IsLoggedIn ? "An active access token must be used to query information about the current user."
                                                        : "Unsupported " + method.ToString().ToLowerInvariant() + " request.");
            else if (path.Count == 1)
            {
                var me = new Dictionary<string, object> { { "id", LocalUserId }, { "name", LocalUserName } };
                if (fields.Any(f => f.StartsWith("friends"))) me["friends"] = EmptyList();
                result = new GraphResult(me);
            }
            else if (path[1] == "picture")
                result = new GraphResult(new Dictionary<string, object>(), new Texture2D(50, 50));
            else
                result = new GraphResult(EmptyList());
            callback?.Invoke(result);
        }

        /// <summary>An app request goes to the recipients it is given; with none (the friend selector,
        /// which has no friends to show) the user closes the dialog.</summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
                                      IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "",
                                      string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            var recipients = (to ?? Enumerable.Empty<string>()).ToList();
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

        static Dictionary<string, object> EmptyList() =>
            new Dictionary<string, object> { { "data", new List<object>() }, { "summary", new Dictionary<string, object> { { "total_count", 0 } } } };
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
