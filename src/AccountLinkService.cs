using System;
using Zenject;
using UniRx;
using UnityEngine;

public class AccountLinkService
{
    [Inject]
    PlayerData player;
    [Inject]
    TimeService timeService;
    [Inject]
    PlayFabSaveLoad saveLoad;
    [Inject]
    PlayFabClient playFabClient;
    [Inject]
    GameSettings settings;
    [Inject(Id = "Root")] // Subscriptions are cleaned by the Root Game Object
    GameObject root;

    // Binds
    public ReactiveProperty<AccountPair> SocialAccountConflict = Observable.Never<AccountPair>().ToReactiveProperty();
    public ReactiveProperty<JSONObject> ResolvedAccount = Observable.Never<JSONObject>().ToReactiveProperty();

    /// <summary>
    /// On a conflict, emits the social account's player data and publishes both saves through
    /// SocialAccountConflict; otherwise it resolves to the device player.
    /// </summary>
    public IObservable<JSONObject> ResolveWithSocialAccount(JSONObject devicePlayer, SocialPlatformAccountId socialAccount)
    {
        PlayFabAccountIds deviceAccounts = new PlayFabAccountIds(devicePlayer);

        return CheckSocialPlatformLink(deviceAccounts, socialAccount)
            .SelectMany(conflict => {
                if (conflict) {
                    return playFabClient.LoginWithSocialAccount(socialAccount)
                        .Do(socialPlayer => { SocialAccountConflict.SetValueAndForceNotify(new AccountPair(devicePlayer, socialPlayer)); });
                }
                else
                {
                    ResolvedAccount.SetValueAndForceNotify(devicePlayer);
                    return Observable.Return(devicePlayer);
                }
            });
    }

    IObservable<bool> CheckSocialPlatformLink(PlayFabAccountIds deviceAccounts, SocialPlatformAccountId account) {
        // Only the Facebook id stored on the device account is compared against the incoming
        // social account.
        string currentSocialAccount = deviceAccounts.FacebookId;

        // Abort conditions
        if (account.id == currentSocialAccount || account.platform == SocialPlatform.NONE) // Do we even need to link?
            return Observable.Return(false); // "We don't need to link, so no conflicts" response.
        if (currentSocialAccount != null && currentSocialAccount.Length > 0) // Can we link? (Device already has a Social ID linked)
            return Observable.Return(true); // "Conflict exists" response.

        // The link call failing with a PlayFabException is treated as the account already
        // belonging to another player.
        return playFabClient.LinkSocialAccount(account, false)
            .Select(_ => false) // No Conflict
            .Catch((PlayFabException pfe) => Observable.Return(true)); // Conflict
    }
    public void AuthToSocialPlatform()
    {
        // Init and Activate run only when the user granted permission or the asked marker is
        // "none".
        if (ShouldTryAuthFromBoot()) {
            Debuggable.debug(this, "Authenticating to " + Social.Active + ".");
            if (settings.DebugBuild)
                GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;

            var config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
                .AddOauthScope("profile")
                .Build();
            GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
            // Activate the Google Play Games platform
            GooglePlayGames.PlayGamesPlatform.Activate();

            Social.localUser.Authenticate(ProcessAuthentication);
        }
    }

    public void ProcessAuthentication(bool success, string reason)
    {
        if (success) // In ideal senarios this is triggered always.
        {
            Debuggable.debug(this, "Authenticated to " + Social.Active + ". Checking achievements.");
            player.SocialPlatformPermissionState = true; // Shows the user's choice as loginned
            player.SocialPlatformPermissionAskedVersion = "none";
        }
        else
        {
            // Authentication failed. We don't know why we failed
            player.SocialPlatformPermissionAskedVersion = Application.version;
        }
    }

    /// <summary>
    /// Resets the stored choice before re-authenticating; ProcessAuthentication then sets it to the
    /// actual result.
    /// </summary>
    public void EnsureSocialAuth() {
        if (!Social.localUser.authenticated) {
            player.SocialPlatformPermissionState = false;
            player.SocialPlatformPermissionAskedVersion = "none";
            Social.localUser.Authenticate(ProcessAuthentication);
        }
    }

    bool ShouldTryAuthFromBoot()
    {
        bool permissionGranted = player.SocialPlatformPermissionState; // what player's choises are.
        string serverVersion = player.SocialPlatformPermissionAskedVersion; // we need this for scenario where
        // player calls off support -> updates -> tries to enable GameServices -> gets turned off again.
        bool socialAuthAsked = serverVersion == "none";

        if (permissionGranted || socialAuthAsked)
            return true;
        else
            return false;
    }

}

public class AccountPair {
    public JSONObject LocalData;
    public JSONObject SocialData;

    public AccountPair(JSONObject local, JSONObject social) {
        LocalData = local;
        SocialData = social;
    }
}
