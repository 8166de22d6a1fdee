using System;
using Big;
using UniRx;
using UnityEngine;
using Zenject;

public class PlayerDataInitializer : IInitializable
{
	private ReactiveProperty<bool> socialPlatformInitialized = new ReactiveProperty<bool>(false);

	[Inject] private PlayerData player;
	[Inject] private PlayerDataLoader playerDataLoader;
	[Inject] private PlayFabSaveLoad saveLoad;
	[Inject] private PlayFabClient playFabClient;
	[Inject] private TimeService timeService;
	[Inject] private GameSettings settings;
	[Inject(Id = "Root")] private GameObject root;

	public void Initialize() {
		this.disableAndroidDebug ();
	}

	public IObservable<bool> InitPlayerDataAndClaimSession(JSONObject infoResultPayload) {
		OverrideSettings(new JSONObject(
			infoResultPayload
				.asJSONObject("TitleData", JSONObject.Type.OBJECT)
				.asString("Settings", () => "{}")
				.JSONUnescape()));
		CheckVersion();
		var userData = infoResultPayload.asJSONObject("UserData", JSONObject.Type.OBJECT);

		var displayName = infoResultPayload
			.asJSONObject("AccountInfo", JSONObject.Type.OBJECT)
			.asJSONObject("TitleInfo", JSONObject.Type.OBJECT)
			.asString("DisplayName", () => string.Empty);
		
		return playFabClient
			.ClaimSession(null)
			.Do(_ => EnsureValidInitialTimestamps())
			.Do(_ => ProcessUserInfo(userData, displayName));
	}

	private void CheckVersion() {
		var current = new System.Version(version());
		var minimum = new System.Version(settings.MinimumSupportedVersion);

		if(current < minimum)
			throw new VersionMismatchException("CURRENT: " + version() + ", MINIMUM: " + settings.MinimumSupportedVersion);
	}

	private void OverrideSettings(JSONObject overrideSettings) {
		GameSettings.JSONToSettings(settings, overrideSettings, settings);
	}

	private void ProcessUserInfo(JSONObject userInfo, string displayName) {
		saveLoad.PopulatePlayerData(player, userInfo);
		player.Avatar.DisplayName.Value = displayName;
	}

	private void EnsureValidInitialTimestamps() {
		if(player.InstallTime == 0) {
			var ticks = timeService.NowTicks();
			player.InstallTime = ticks;
			player.LastSessionStart.Value = ticks;
		}
	}

	private void disableAndroidDebug() {
		#if UNITY_ANDROID
		AndroidJNIHelper.debug = false;
		#endif
	}

	private string version() {
		return Application.version;
	}
}
