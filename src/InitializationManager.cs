/*
 * Runs the loading scene: once Google Play Services is available it logs in to PlayFab,
 * initializes player data, applies localization and device settings, refreshes config from
 * Firebase Remote Config, checks the client version, warms Spine skeleton data and loads the Main
 * scene, advancing the progress slider along the way. Load runs as a coroutine wrapped in an
 * observable, and failures it reports through that observer become dialogs in TryLoad. The
 * connection-error dialog retries TryLoad when closed. The force-update dialog opens the update
 * URL and reopens itself, leaving no way back to loading.
 */
using Firebase.Analytics;
using System.Collections.Generic;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;
using Spine.Unity;
using System.IO;
using Firebase.RemoteConfig;
using Facebook.Unity;

public class InitializationManager : MonoBehaviour
{
    // use this since its not possible to capture these object in callbacks
    public static bool EncounteredNetworkError;

    [Inject] PlayerData playerData;
    [Inject] StringCache configCache;
    [Inject] ConfigLoader configLoader;
    [Inject] GameSettings settings;
    [Inject] LocalizationService loc;
    [Inject] PlayerDataInitializer playerDataInitializer;
    [Inject] AccountLinkService accountLinkService;
    [Inject] SaveLoad saveLoad;
    [Inject] PlayFabClient playFabClient;
    [Inject] Encryptor encryptor;

    [SerializeField] Slider ProgressSlider;
    [SerializeField] List<SkeletonDataAsset> skeletonDataAssets = new List<SkeletonDataAsset>();

    protected void Start()
    {
        if (GooglePlayServicesChecker.GooglePlayServicesEnabled())
        {
            TryLoad();
        }
        else
        {
            // Waits for the app to resume with the services now enabled, and loads only once
            // because of Take(1).
            Observable.EveryApplicationPause().Where(p => (p == false) && GooglePlayServicesChecker.GooglePlayServicesEnabled()).Take(1).Subscribe(_ => TryLoad()).AddTo(this);
        }
    }

    private void TryLoad()
    {
        if (EncounteredNetworkError)
        {
            EncounteredNetworkError = false;
            ShowConnectionErrorDialog();
        }
        else
        {
            // Each Catch handles only its own exception type, turning it into a dialog and a
            // single false result.
            Observable
            .FromCoroutine(obs => Load(obs))
            .Catch<bool, VersionMismatchException>(vme => 
            {
                ShowForceUpdateDialog();
                return Observable.Return(false);
            })
            .Catch<bool, PlayFabException>(pfe => 
            {
                ShowConnectionErrorDialog();
                return Observable.Return(false);
            })
            .Subscribe().AddTo(this);
        }
    }

    System.Collections.IEnumerator Load(IObserver<bool> observer)
    {
        // Need to grab this saved info before playfab login, because the login call may fail for a valid reason
        JSONObject customInfo = GetCustomInfo();

        IObservable<JSONObject> login = customInfo.HasField("CustomId")
            ? playFabClient.LoginWithCustomIdAndGetInfo(customInfo.asString("CustomId"))
            : playFabClient.LoginAndGetInfo();
           

        ProgressSlider.value = 20;

        JSONObject deviceLogin = null;
        // The raw login payload is kept in deviceLogin for the later cloud-sync resolve. Errors
        // are passed to the outer observer, where TryLoad's Catch handlers act on them.
        var pData = login
            .Do(p => playFabClient.PostLoginHandler(p))
            .Do(p => deviceLogin = p)
            .SelectMany(pd =>
            {
                return playerDataInitializer.InitPlayerDataAndClaimSession(pd.asJSONObject("InfoResultPayload"));
            })
            .CatchIgnore((Exception e) =>
            {
                observer.OnError(e);
            });

        yield return pData.ToYieldInstruction();

        // Localization is set up only when the player already has a saved language.
        if (!string.IsNullOrEmpty(playerData.Language))
        {
            loc.Init();
        }

        ProgressSlider.value = 50;

        InitializeEnvironmentVariables();

        flushCacheIfOldSettings();

        // Waits at most about 10 seconds for remote config, and loading carries on either way.
        yield return FetchAndReplaceFirebaseConfigs();

        ProgressSlider.value = 75;

        // This runs after the config refresh, because ReloadSettings may have replaced settings
        // and with it MinimumSupportedVersion.
        if( IsTooOld() ) {
            observer.OnError(new VersionMismatchException("Client version too old"));
            yield break;
        }

        foreach (SkeletonDataAsset data in skeletonDataAssets)
        {
            // Builds one skeleton per frame, spreading the cost instead of stalling a single
            // frame.
            data.GetSkeletonData(true);
            yield return null;
        }

        ProgressSlider.value = 100;
        SyncOnCloudSyncFlag(deviceLogin);
        SceneManager.LoadSceneAsync("Main");
    }

    /// <summary>
    /// The settings' Cloud Sync raises the flag: while logged in to Facebook, this device's account
    /// is resolved with the Facebook user's, and the flag is lowered whatever the server answered.
    /// </summary>
    private void SyncOnCloudSyncFlag(JSONObject deviceLogin)
    {
        // Setting the flag back to false in Finally emits false, which the Where filters out, so
        // the reset does not start another resolve. The access token is read when the flag rises,
        // not when this is subscribed.
        playerData.CloudSyncConflict
            .Where(sync => sync && FB.IsLoggedIn)
            .SelectMany(_ => accountLinkService
                .ResolveWithSocialAccount(deviceLogin, new SocialPlatformAccountId(SocialPlatform.FACEBOOK,
                    AccessToken.CurrentAccessToken.UserId, AccessToken.CurrentAccessToken.TokenString))
                .CatchIgnore((PlayFabException pfe) => { })
                .Finally(() => playerData.CloudSyncConflict.Value = false))
            .Subscribe();
    }

    System.Collections.IEnumerator FetchAndReplaceFirebaseConfigs()
    {
        FirebaseRemoteConfig.Settings = new ConfigSettings()
        {
            IsDeveloperMode = settings.DebugBuild
        };

        var configSubject = new Subject<bool>();

        // Debug builds use no cache period, so every launch asks the server. Other builds may
        // reuse a fetch for up to 12 minutes.
        var cachePeriod = settings.DebugBuild ? TimeSpan.Zero : TimeSpan.FromMinutes(12);

        // ContinueWith signals whether the fetch succeeded or failed. Success is checked
        // afterwards through LastFetchStatus.
        var configTask = FirebaseRemoteConfig.FetchAsync(cachePeriod).ContinueWith(t => 
        {
            configSubject.OnNext(true);
        });

        // Passing false means the 10 second timeout does not throw, and the coroutine simply moves
        // on.
        yield return configSubject.Take(1).Timeout(TimeSpan.FromSeconds(10)).ToYieldInstruction(false);

        if (configTask.IsCompleted && FirebaseRemoteConfig.Info.LastFetchStatus == LastFetchStatus.Success)
        {
            yield return ParseAndOverrideFirebaseConfigs();
        }
    } 

    System.Collections.IEnumerator ParseAndOverrideFirebaseConfigs()
    {
        var kvList = configLoader.parseConfigsFromFirebase();
        // The cache is emptied before the new entries are stored, so old keys missing from
        // Firebase do not survive. One entry is cached per frame.
        configCache.Empty();

        foreach (var kv in kvList) 
        {
            configLoader.cache(kv);
            yield return null;
        }

        ReloadSettings();
    }

    private void InitializeEnvironmentVariables()
    {
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        FirebaseAnalytics.SetUserId(playerData.playerId);
    }

    private void flushCacheIfOldSettings()
    {
        // Player data below version 1 drops any cached config.
        if (playerData.dataVersion < 1)
        {
            configCache.Empty();
        }
    }

    private void ReloadSettings()
    {
        // This replaces only this component's settings reference with a new instance built from
        // the cached config.
        settings = GameSettingsFactory.Customized(new GameSettings(), configCache);
    }

    private string version()
    {
        return Application.version;
    }

    private bool IsTooOld()
    {
        // System.Version needs 2 to 4 numeric parts and throws otherwise. For example, "1.2.3" is
        // lower than "1.3" because the minor part 2 is below 3.
        Version myVer = new Version(version());
        Version minVer = new Version(settings.MinimumSupportedVersion);
        return myVer < minVer;
    }

    public void ShowForceUpdateDialog()
    {
        MNPopup popup = new MNPopup(loc.Text("CODE.ForceUpdate.Title"), loc.Text("CODE.ForceUpdate.Body"));
        popup.AddAction(loc.Text("CODE.ForceUpdate.Button"), () => OnForceUpdateDialogClose());
        popup.AddDismissListener(() => OnForceUpdateDialogClose());
        popup.Show();
    }

    private void OnForceUpdateDialogClose()
    {
        Debuggable.debug(this, "Update button was pressed. Sending player to " + settings.AndroidUpdateUrl);
        Application.OpenURL(settings.AndroidUpdateUrl);
        // Reopening the dialog right away keeps the player blocked on it after the store link
        // opens.
        ShowForceUpdateDialog();
    }

    public void ShowConnectionErrorDialog()
    {
        MNPopup popup = new MNPopup(loc.Text("CODE.ConnectionError.Title"), loc.Text("CODE.ConnectionError.Body"));
        popup.AddAction(loc.Text("CODE.ConnectionError.Button"), () => OnConnectionErrorDialogClose());
        popup.AddDismissListener(() => OnConnectionErrorDialogClose());
        popup.Show();
    }

    private void OnConnectionErrorDialogClose() 
    {
        TryLoad();
    }

    public JSONObject GetCustomInfo()
    {
        string filePath = Application.persistentDataPath + "/custominfo.txt";

        try
        {
            // The file is stored encrypted. Any read, decrypt or parse exception is caught below
            // and treated like a missing file.
            return File.Exists(filePath) ? JSONObject.Create(encryptor.Decrypt(File.ReadAllText(filePath))) : JSONObject.Create();
        }
        catch (Exception)
        {
            return JSONObject.Create();
        }
    }
}
