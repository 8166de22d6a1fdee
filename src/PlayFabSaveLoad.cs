/*
 * Saves player data to PlayFab through PlayFabClient and fills a PlayerData from server data. Save
 * throttles calls, marks a save as pending and runs SaveToCloud. SaveToCloud stamps the player,
 * writes the grouped JSON and statistics, then writes the FBPlayers blob only when it changed. The
 * outcome goes to LastOperationSuccessful. CopyToCloud writes the same data under another player's
 * session after claiming it. Synchronous Load is not supported, and a force-update popup reopens
 * each time it closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using UniRx;

public class PlayFabSaveLoad : SaveLoad, IInitializable
{
    private const long THROTTLE_SECS = 2; // Just to stop over-firing of saves during development when a bunch of things are triggering saves at once
    private const long IN_PROGRESS_RESET_SECS = 60; // Throw away the old saveInProgress blocker after this long

    [Inject]
    private GameSettings settings;
    [Inject]
    private TimeService timeService;
    [Inject]
    private PlayFabClient playFabClient;
    [Inject]
    private PlayerDataLoader playerDataLoader;
    [Inject]
    private LocalizationService loc;
    [Inject(Id = "Root")]
    private GameObject root;

    /// <summary>
    /// Has no value at first, then gets true or false as each save ends; force-notify lets
    /// observers see the same result twice in a row.
    /// </summary>
    public ReactiveProperty<bool> LastOperationSuccessful = Observable.Never<bool>().ToReactiveProperty();

    /// <summary>
    /// Tick count of the last save that got past the guards, used by both checks in Save.
    /// </summary>
    private long lastCallTime = 0;
    /// <summary>
    /// Set while a save request is pending and cleared in Finally, whether it succeeds or fails.
    /// </summary>
    private bool saveInProgress = false;

    /// <summary>
    /// String form of the FBPlayers JSON last saved successfully, compared in MaybeSaveFBPlayers to
    /// skip unchanged writes.
    /// </summary>
    private string LastFBPlayers = string.Empty;
    private GameObject forceUpdateDialog;

    public void Initialize()
    {
    }

    public override void Save(BaseData baseData, string reason)
    {
        // LastSavedBy is set even when the guards below then skip the save.
        baseData.LastSavedBy = reason;
        // Any call within 2 seconds of the last started save is dropped, so calls at 0 s and 1.5 s
        // start only one save.
        if (timeService.NowTicks() - lastCallTime < THROTTLE_SECS * TimeSpan.TicksPerSecond) return;
        // While a save is pending, calls are dropped for up to 60 seconds after it began; after
        // that, a new save may start even if the old one never finished.
        if (saveInProgress && timeService.NowTicks() - lastCallTime < IN_PROGRESS_RESET_SECS * TimeSpan.TicksPerSecond) return;
        saveInProgress = true;
		// Only a save that actually starts moves lastCallTime, so dropped calls do not stretch the
		// throttle window.
		lastCallTime = timeService.NowTicks();

        // CatchIgnore reports false and ends the stream, so the Subscribe handler runs only on
        // success; AddTo ties the subscription to the lifetime of root.
        SaveToCloud(baseData)
            .CatchIgnore((Exception e) => {
                LastOperationSuccessful.SetValueAndForceNotify(false);
            }).Finally(delegate () {
                saveInProgress = false;
            }).Subscribe(r => {
                ((PlayerData)baseData).PlayFabUserDataVersion = r.asLong("DataVersion");
                LastOperationSuccessful.SetValueAndForceNotify(true);
            }).AddTo(root);
    }

    public void PopulatePlayerData(PlayerData pd, JSONObject serverData)
    {
        // Only the Base and Avatar entries of the server data are copied into a fresh object
        // before fillBaseData reads it.
        JSONObject combinedData = JSONObject.Create()
            .PopulateUserDataField(serverData, "Base", JSONObject.Type.OBJECT)
            .PopulateUserDataField(serverData, "Avatar", JSONObject.Type.OBJECT);
        playerDataLoader.fillBaseData(combinedData, pd);

        // A missing or unparsable LastUpdated leaves pd.LastSaved as it was.
        try
        {
            var playTime = PlayFabClient.StringToDateTime(serverData.asJSONObject("Base").asString("LastUpdated"));
            pd.LastSaved = playTime.Ticks;
        } catch (Exception) { }

        // The player id comes from the current login, not from the server data.
        pd.playerId = playFabClient.LoggedOnPlayerId.Value;

        // FBPlayers is held as an escaped JSON string under Value, so it is unescaped and parsed
        // before conversion.
        if (serverData.HasField("FBPlayers"))
        {
            pd.FBPlayers = FBPlayer.JSONToFBPlayers(
                JSONObject.Create(
                    serverData.asJSONObject("FBPlayers").asString("Value").JSONUnescape()
                )
            );
        }
    }

    public override BaseData Load()
    {
        throw new NotSupportedException("Synchronous load not supported");
    }

    ///// Saving
    public IObservable<JSONObject> SaveToCloud(BaseData playerData)
    {
        var player = (PlayerData)playerData;
        // Every save stores the current prestige formula settings on the player.
        player.PPFI = settings.PrestigePointFormulaIntersect;
        player.PPFS = settings.PrestigePointFormulaStep;
        // LastSaved is stamped before grouping, so the uploaded data carries this save's time.
        player.LastSaved = timeService.NowUTC().Ticks;

        Dictionary<string, JSONObject> groupedJson = playerDataLoader.getGroupedJson(player);
        Dictionary<string, int> stats = playerDataLoader.GetStatistics(player, timeService);

        // The FBPlayers step runs only after the main update succeeds, and an error in the update
        // fails the whole observable.
        return playFabClient.UpdatePlayerData(groupedJson, stats, player.Avatar.ToUrlParameterString())
            .SelectMany(r => MaybeSaveFBPlayers(player, r));
    }

    private IObservable<JSONObject> MaybeSaveFBPlayers(PlayerData player, JSONObject currentResponse)
    {
        // FBPlayers is stored as a separate key because it's a gigantic blob unnecessary for most operations, e.g. leaderboard display
        JSONObject currentFBPlayers = PlayerDataLoader.FBPlayersToJSON(player);

        // Comparing string forms means an unchanged blob costs no extra call.
        if (!string.Equals(LastFBPlayers, currentFBPlayers.ToString()))
        {
            var dict = new Dictionary<string, JSONObject>() { {"FBPlayers", currentFBPlayers} };
            // A failed FBPlayers save does not update LastFBPlayers, so the next save retries it,
            // and gives the player data's reply, as that save went through.
            return playFabClient.SaveUserData(dict).Do(_ => { LastFBPlayers = currentFBPlayers.ToString(); })
                .Catch((Exception e) => Observable.Return(currentResponse));
        }
        else
        {
            return Observable.Return(currentResponse);
        }
    }

    public IObservable<JSONObject> CopyToCloud(BaseData playerData, string targetPlayerId, string targetSessionTicket)
    {
        var player = (PlayerData)playerData;
        // Changes the player id and LastSaved on the passed object itself, not on a copy.
        player.playerId = targetPlayerId;
        player.LastSaved = timeService.NowUTC().Ticks;
        Dictionary<string, JSONObject> groupedJson = playerDataLoader.getGroupedJson(player);
        Dictionary<string, int> stats = playerDataLoader.GetStatistics(player, timeService);

        // Each step waits for the one before it, and a failure stops the chain, so the display
        // name is set only after the data is written.
        return playFabClient.ClaimSession(targetSessionTicket)
            // Only claim the session once. At least currently, any such claim invalidates the session for all other calls, even before expiration.
            .SelectMany(_ => playFabClient.UpdatePlayerData(groupedJson, stats, player.Avatar.ToUrlParameterString(), 14L, true, targetSessionTicket))
            .SelectMany(_ => playFabClient.UpdateUserDisplayName(player.Avatar.DisplayName.Value, targetSessionTicket));
    }
    
    /// <summary>
    /// Each call creates a new holder object and shows a new popup.
    /// </summary>
    public void ShowForceUpdateDialog()
    {
        MNPopup popup = new MNPopup(loc.Text("CODE.ForceUpdate.Title"), loc.Text("CODE.ForceUpdate.Body"));
        popup.AddAction(loc.Text("CODE.ForceUpdate.Button"), () => OnForceUpdateDialogClose());
        popup.AddDismissListener(() => OnForceUpdateDialogClose());
        popup.Show();

        // The popup is kept on an object that survives scene loads, until the popup is closed.
        GameObject gameObject = forceUpdateDialog = new GameObject("ForceUpdateDialog");
        gameObject.AddComponent<NativeMessageHolder>();
        gameObject.GetComponent<NativeMessageHolder>().msg = popup;
        UnityEngine.Object.DontDestroyOnLoad(gameObject);
    }

    private void OnForceUpdateDialogClose()
    {
        Debuggable.debug(this, "Update button was pressed. Sending player to " + settings.AndroidUpdateUrl);
        // Whether closed by button or by dismiss, the popup opens the update URL, destroys its
        // holder and then shows itself again.
        Application.OpenURL(settings.AndroidUpdateUrl);
        UnityEngine.Object.Destroy(forceUpdateDialog);
        ShowForceUpdateDialog();
    }
}
