// Stand-in for the Facebook SDK's result types (Facebook.Unity.IResult and its kinds) and the SDK's
// TryGetValue helper on result dictionaries.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    /// <summary>
    /// Declares no members here, while the Facebook SDK's ILoginResult also exposes the login's
    /// AccessToken.
    /// </summary>
    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    /// <summary>
    /// The SDK's IAppRequestResult also gives RequestID; only To is declared here.
    /// </summary>
    public interface IAppRequestResult : IResult
    {
        IEnumerable<string> To { get; }
    }

    /// <summary>A result made from the answer's dictionary; RawResult is that dictionary as JSON.</summary>
    class Result : IResult
    {
        public Result(IDictionary<string, object> result, string error = null)
        {
            ResultDictionary = result;
            Error = error;
            RawResult = JsonSerializer.Serialize(result);
            Cancelled = result.ContainsKey("cancelled");
        }

        public string Error { get; }
        public IDictionary<string, object> ResultDictionary { get; }
        public string RawResult { get; }
        public bool Cancelled { get; }
    }

    sealed class LoginResult : Result, ILoginResult
    {
        public LoginResult(IDictionary<string, object> result) : base(result) { }
    }

    sealed class GraphResult : Result, IGraphResult
    {
        public GraphResult(IDictionary<string, object> result, Texture2D texture = null, string error = null) : base(result, error)
        {
            Texture = texture;
        }

        public static GraphResult Failed(string message) =>
            new GraphResult(new Dictionary<string, object>
            {
                { "error", new Dictionary<string, object> { { "message", message }, { "type", "OAuthException" }, { "code", 100 } } }
            }, null, message);

        public Texture2D Texture { get; }
    }

    sealed class AppRequestResult : Result, IAppRequestResult
    {
        public AppRequestResult(IDictionary<string, object> result, IEnumerable<string> to) : base(result)
        {
            To = to?.ToList();
        }

        public IEnumerable<string> To { get; }
    }

    public static class Utilities
    {
        /// <summary>The value under key when it is a T.</summary>
        public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
        {
            if (dictionary.TryGetValue(key, out object found) && found is T typed)
            {
                value = typed;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
