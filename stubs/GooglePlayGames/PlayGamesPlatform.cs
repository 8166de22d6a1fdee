// Stand-in for the Google Play Games plugin (GooglePlayGames): the platform behind UnityEngine.Social
// once activated; its player signs in at once and its achievement progress is recorded (see
// UnityEngine.SocialPlatforms.Local).
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : Local
    {
        static PlayGamesPlatform instance;

        PlayGamesPlatform() { }

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance => instance ?? (instance = new PlayGamesPlatform());

        public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration) { }

        /// <summary>Makes this the platform of UnityEngine.Social.</summary>
        public static void Activate() => Social.Active = Instance;

        public void SignOut() => SignOutUser();
    }

    /// <summary>A client for server auth tokens; not used here.</summary>
    public interface TokenClient { }
}

namespace GooglePlayGames.BasicApi
{
    /// <summary>The sign-in options (OAuth scopes...): they change nothing here.</summary>
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder AddOauthScope(string scope) => this;

            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }

    public enum CommonStatusCodes { }

    public enum ResponseStatus { }

    public class PlayerStats { }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Invitation { }

    public class TurnBasedMatch { }
}

namespace GooglePlayGames.Native.PInvoke
{
    public class PlatformConfiguration { }
}
