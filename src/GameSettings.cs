/*
 * Holds tuning values as public instance fields with defaults, alongside constants and getter-only
 * properties for identifiers and URLs. JSONToSettings copies values from a JSON object onto a
 * settings instance one key at a time, and the matching field of a second defaults instance
 * supplies the fallback for each key. Constants and getter-only properties can't be assigned, so
 * JSON never changes them. Because the class is serializable, Unity can serialize its public
 * instance fields but not its constants, statics or properties.
 */
using System.Collections.Generic;
using System.Linq;
using Big;
using UnityEngine;
using JSONExtracting = JSON.JSONExtracting;

[System.Serializable]
public class GameSettings : BaseSettings {
	/// <summary>
	/// Read by JSONToSettings under the key DebugBuild and exposed read-only through IsDebug.
	/// </summary>
	public bool DebugBuild;

	/// <summary>
	/// Const values are fixed when the code is built and inlined where they are used, so
	/// JSONToSettings can't override them, and changing one needs a rebuild.
	/// </summary>
	public const long SAVE_FILE_VERSION = 14;
	public const long AVATAR_VERSION = 14;
	public const long DATA_VERSION = 1;
	public const bool MANAGE_ANDROID_PERSISTENT_DATA_PATH = false;

	public const bool OVERRIDE_UTC_WITH_LOCAL_TIME = false;
	public const float LIKESTREAM_PARTICLE_EMISSION_COEFFICIENT = 0.00025f;
	/// <summary>
	/// Vector2 is a struct and can't be const, so this is a static field instead: one value shared
	/// by every instance, which any code can reassign at runtime.
	/// </summary>
	public static Vector2 MAX_TAP_LIKE_PARTICLE_OFFSET = new Vector2(0.7f, 0.3f);
	public const int DISPLAY_NAME_MAX_LENGTH = 15;
	public const long BOSS_LEVEL_INTERVAL = 20;

	/// <summary>
	/// 3600f * 4 = 14400. CatExtendTime has the same value, and CatMaxDuration below is 3600f * 20
	/// = 72000.
	/// </summary>
	public float CatDuration = 3600f * 4;
	public float CatExtendTime = 3600f * 4;
	public float CatMaxDuration = 3600f * 20;

	public float CatRewardAddedFollowersCoefficient = 0.02f;
	public float CatRewardAddedCoinsCoefficient = 1f;
	public float CatRewardAddedLikesCoefficient = 1f;
	public float CatRewardSkillCharges = 1f;
	public float CatRewardAddedGems = 10;
	public long CatRewardMaxFollowers = 200;

	/// <summary>
	/// 3600f * 24 = 86400.
	/// </summary>
	public float RideDuration = 3600f * 24;

	public float MaxClothLikeBonusX = 10;

	public float StoryMiddleTriggerMultiplier = 0.6f;
	/// <summary>
	/// 3600f * 20 = 72000.
	/// </summary>
	public float StoryTierCooldown = 3600f * 20;

	/// <summary>
	/// 444E99 is a double literal, 4.44e101. That is far beyond float range but well inside double
	/// range, so it converts to BigDouble without overflow.
	/// </summary>
	public BigDouble CoinUpgradeInitialCost = new BigDouble(444E99);
	public float CoinUpgradeCostMultiplier = 1f;

	public long MilestoneCycleInterval = 100;

	/// <summary>
	/// 0.05f * 100f evaluates to 5.
	/// </summary>
	public float PrestigeProfitMultiplierBasePercentage = 0.05f * 100f;

	/// <summary>
	/// -3520 + 2400 evaluates to -1120.
	/// </summary>
	public int PrestigePointFormulaIntersect = -3520 + 2400;
	public long PrestigePointFormulaStep = 200;
	public int FirstUnlockNumberForReview = 3;
	public int DelayInUnlocksForReview = 5;
	
	public int FirstUnlockNumberForiOSNativeReview = 3;
	public int DelayInUnlocksForiOSNativeReview = 50;
	public int DelayInAdsForNotificationPermission = 30;

	/// <summary>
	/// Assigned from an int through BigDouble's implicit conversion.
	/// </summary>
	public BigDouble InitialCoinsAfterPrestige = 100;
	public string XPromotedApp = "FARMAWAY";

	public string FacebookPage = "https://www.facebook.com/examplegamepage";
	public string FacebookPageID = "YOUR_FACEBOOK_PAGE_ID";

	public float FriendBonusX = 0.02f;
	public float MaxFriendBonusX = 10f;


	/// <summary>
	/// 3600f * 20 = 72000.
	/// </summary>
	public float GoalCooldown = 3600f * 20;
	public long GoalMinCoins = 1000;
	public long GoalMinLikes = 1000;
	public long GoalMinFollowers = 3;
	public int GoalClothOrActivityRewardInterval = 3;

	public int MegaGoalGemRewardAmount = 20;
	public float MegaGoalCoinMultiplierAmount = 5f;
	public float MegaGoalLikeMultiplierAmount = 0.4f;

	public int MiniGoalGemRewardAmount = 2;
	public float MiniGoalCoinMultiplierAmount = 8f;

	public string CloudSyncUrl = "https://cloudsync.example/";



	public string PlayFabTitleId {
		get {
			return "YOUR_PLAYFAB_TITLE_ID";
        }
    }
	/// <summary>
	/// Concatenated on every read, so it always follows PlayFabTitleId, which becomes the subdomain
	/// of the client API host.
	/// </summary>
	public string PlayFabUrl {
		get {
			return "https://" + PlayFabTitleId + ".playfabapi.com/Client/";
        }
    }

	public string FacebookAppId = string.Empty;

	public string TimeServiceUrl = "https://cloudsync.example/time";
	/// <summary>
	/// Reads the TimeServiceUrl field at call time, so it reflects any later assignment to that
	/// field.
	/// </summary>
	public string ITimeServiceUrl { get { return TimeServiceUrl; } }

	public int SaveThrottleSeconds = 2;
	public float TappingIntensityIncrement = 0.01f;


	public float LikeGradient = 1500f;
	public float LikeExponent = 1.04f;
	public float LikeIntersect = -5500f;
	public float CoinsPerLike = 0.10f;

	public float IdleCoinMultiplier = 1f;

	public float MinimumLikesPerTap = 0.1f;
	/// <summary>
	/// 1f * 4 evaluates to 4. BossLevelCoinRewardMultiplier below is 1f * 10 = 10.
	/// </summary>
	public float BossLevelLikeReqMultiplier = 1f * 4;
	public int BossLevelDurationSeconds = 30;
	public float BossLevelCoinRewardMultiplier = 1f * 10;


	public int StagesInNormalLevels = 1;



	public int TutorialGemRewardAmount = 100;
	public int DisplayedLeaderboardEntries = 50;

	public const int PRESTIGE_BOSS_REQ = 6;
	/// <summary>
	/// Empty by default. JSONToSettings replaces it with the key names of the JSON Segments value.
	/// </summary>
	public List<string> Segments = new List<string>();
	
	
	public bool IsDebug { get { return DebugBuild; } }
	public string UnityAdsAppId { get { return "YOUR_UNITY_ADS_GAME_ID"; } }
	public string AdColonyZoneId { get { return "YOUR_ADCOLONY_ZONE_ID" ; } }
	public string AdColonyAppId { get { return "YOUR_ADCOLONY_APP_ID" ; } }
	public bool AdOrientationLandscape { get { return false ; } }
	public string AdColonyAppVersion { get { return "version:1.0,store:google" ;}}
	public string VungleIOSAppId { get { return "YOUR_VUNGLE_IOS_APP_ID" ; }}
	public string VungleAndroidAppId { get { return "YOUR_VUNGLE_ANDROID_APP_ID" ; }}
	
	public string VintraAppId {
		get {
			if (DebugBuild) {
				return string.Empty;
            }
			return string.Empty;
		}
	}

	
	public string FBAudienceNetworkID { get { return "YOUR_FB_AUDIENCE_NETWORK_PLACEMENT_ID"; } }

	public bool FirebaseAnalyticsEnabled = true;

	/// <summary>
	/// Returns Unity's Application.identifier, the bundle or package identifier of the running app,
	/// rather than a configured value.
	/// </summary>
	public string AppsFlyerAppId { get {
			return Application.identifier;
		}
	}

	public float SwipeDistancePerTap = 3.0f;

	/// <summary>
	/// 24 * 60 = 1440 minutes, one day.
	/// </summary>
	public int RenameAvatarCooldownMinutes = 24 * 60;

	public const int MAX_SKILL_CHARGE_ROUNDS = 3;
	/// <summary>
	/// The five Skill lists each hold four entries by default. JSONToSettings replaces each list on
	/// its own, so a JSON override of one list can leave it with a different length from the
	/// others.
	/// </summary>
	public List<int> SkillUnlockLevels = new List<int> { 30, 50, 125, 250 };
	public List<int> SkillDurations = new List<int> { 8, 3, 12, 4 };
	/// <summary>
	/// 60 * 5, 60 * 10, 60 * 15 and 60 * 20 evaluate to 300, 600, 900 and 1200.
	/// </summary>
	public List<int> SkillCooldowns = new List<int> { 60 * 5, 60 * 10, 60 * 15, 60 * 20 };
	public List<float> SkillLPSMultipliers = new List<float> { 4.0f, 6.0f, 5.0f, 10.0f };
	public List<float> SkillTapMultipliers = new List<float> { 2f, 0.5f, 2f, 0.5f };
	public float SkillIntervalMultiplier = 0.5f;

	public const float PINCH_ZOOM_SPEED = 0.0015f;
	public const float PINCH_ZOOM_MIN = 0.3f;
	public const float PINCH_ZOOM_MAX = 1.7f;
	public const float PINCH_ZOOM_DEFAULT = 1f;

	public List<string> XPromotedApps = new List<string> { "CA", "BA", "FA" };
	public int XPromoDuration = 60;
	
	public float TapBoostInitialPrice = 1.4f;
	public float TapBoostPriceMultiplier = 1.4f;
	/// <summary>
	/// Assigned from a float literal. 0.08f widens to about 0.0799999982 in double, so the stored
	/// value is slightly below 0.08.
	/// </summary>
	public BigDouble TapBoostInitialProfit = 0.08f;
	
	public float CoStarActiveMultiplier = 2f;
	/// <summary>
	/// 4 * 60 * 60 = 14400.
	/// </summary>
	public long CoStarActivationSeconds = 4 * 60 * 60;

	public const int PRESTIGE_HISTORY_LENGTH = 20;

	public string MinimumSupportedVersionIos = "0.1";
	public string MinimumSupportedVersionAndroid = "0.1";
	public string IosUpdateUrl = "itms-apps://itunes.apple.com/app/idYOUR_APP_STORE_ID";
	public string AndroidUpdateUrl = "market://details?id=com.example.game";

	/// <summary>
	/// The iOS value on iOS, else the Android value.
	/// </summary>
	public string MinimumSupportedVersion { get { return Application.platform == RuntimePlatform.IPhonePlayer ? MinimumSupportedVersionIos : MinimumSupportedVersionAndroid; } }

	/// <summary>
	/// Starts from a fresh instance. Any field the second overload does not assign therefore keeps
	/// its initializer value, not the value held by defaults.
	/// </summary>
	public static GameSettings JSONToSettings(JSON.JSONObject j, GameSettings defaults) {
		GameSettings settings = new GameSettings();
		JSONToSettings(settings, j, defaults);
		return settings;
	}
	/// <summary>
	/// Changes and returns the settings instance it is given. Each line reads one key from j and
	/// passes a lambda that returns the same field from defaults as the fallback. Fields with no
	/// line here keep whatever settings already held, so passing an existing instance leaves them
	/// untouched.
	/// </summary>
	public static GameSettings JSONToSettings(GameSettings settings, JSON.JSONObject j, GameSettings defaults) {
		// Each key string matches its field name, with one exception: DisplayedLeaderboardEntries
		// is read from a key with a different name.
		settings.DebugBuild = JSONExtracting.asBool(j, "DebugBuild", () => defaults.DebugBuild);

		settings.CatDuration = JSONExtracting.asFloat(j, "CatDuration", () => defaults.CatDuration);
		settings.CatExtendTime = JSONExtracting.asFloat(j, "CatExtendTime", () => defaults.CatExtendTime);
		settings.CatMaxDuration = JSONExtracting.asFloat(j, "CatMaxDuration", () => defaults.CatMaxDuration);

		settings.CatRewardAddedFollowersCoefficient = JSONExtracting.asFloat(j, "CatRewardAddedFollowersCoefficient", () => defaults.CatRewardAddedFollowersCoefficient);
		settings.CatRewardAddedGems = JSONExtracting.asFloat(j, "CatRewardAddedGems", () => defaults.CatRewardAddedGems);
		settings.CatRewardAddedCoinsCoefficient = JSONExtracting.asFloat(j, "CatRewardAddedCoinsCoefficient", () => defaults.CatRewardAddedCoinsCoefficient);
		settings.CatRewardAddedLikesCoefficient = JSONExtracting.asFloat(j, "CatRewardAddedLikesCoefficient", () => defaults.CatRewardAddedLikesCoefficient);
		settings.CatRewardSkillCharges = JSONExtracting.asFloat(j, "CatRewardSkillCharges", () => defaults.CatRewardSkillCharges);
		// Read as long to match the field type. The asInt, asLong, asFloat and asBigDouble calls
		// below each follow the type of their field in the same way.
		settings.CatRewardMaxFollowers = JSONExtracting.asLong(j, "CatRewardMaxFollowers", () => defaults.CatRewardMaxFollowers);
		

		settings.RideDuration = JSONExtracting.asFloat(j, "RideDuration", () => defaults.RideDuration);
		settings.MaxClothLikeBonusX = JSONExtracting.asFloat(j, "MaxClothLikeBonusX", () => defaults.MaxClothLikeBonusX);

		settings.StoryMiddleTriggerMultiplier = JSONExtracting.asFloat(j, "StoryMiddleTriggerMultiplier", () => defaults.StoryMiddleTriggerMultiplier);
		settings.StoryTierCooldown = JSONExtracting.asFloat(j, "StoryTierCooldown", () => defaults.StoryTierCooldown);

		// Read as BigDouble, so values beyond float or long range, such as the 4.44e101 default,
		// survive loading.
		settings.CoinUpgradeInitialCost = JSONExtracting.asBigDouble(j, "CoinUpgradeInitialCost", () => defaults.CoinUpgradeInitialCost);
		settings.CoinUpgradeCostMultiplier = JSONExtracting.asFloat(j, "CoinUpgradeCostMultiplier", () => defaults.CoinUpgradeCostMultiplier);

		settings.MilestoneCycleInterval = JSONExtracting.asLong(j, "MilestoneCycleInterval", () => defaults.MilestoneCycleInterval);

		settings.PrestigeProfitMultiplierBasePercentage = JSONExtracting.asFloat(j, "PrestigeProfitMultiplierBasePercentage", () => defaults.PrestigeProfitMultiplierBasePercentage);
		// The default here is the already evaluated -1120, not the expression.
		settings.PrestigePointFormulaIntersect = JSONExtracting.asInt(j, "PrestigePointFormulaIntersect", () => defaults.PrestigePointFormulaIntersect);
		settings.PrestigePointFormulaStep = JSONExtracting.asLong(j, "PrestigePointFormulaStep", () => defaults.PrestigePointFormulaStep);
		settings.FirstUnlockNumberForReview = JSONExtracting.asInt(j, "FirstUnlockNumberForReview", () => defaults.FirstUnlockNumberForReview);
		settings.DelayInUnlocksForReview = JSONExtracting.asInt(j, "DelayInUnlocksForReview", () => defaults.DelayInUnlocksForReview);

		settings.FirstUnlockNumberForiOSNativeReview = JSONExtracting.asInt(j, "FirstUnlockNumberForiOSNativeReview", () => defaults.FirstUnlockNumberForiOSNativeReview);
		settings.DelayInUnlocksForiOSNativeReview = JSONExtracting.asInt(j, "DelayInUnlocksForiOSNativeReview", () => defaults.DelayInUnlocksForiOSNativeReview);

		settings.DelayInAdsForNotificationPermission = JSONExtracting.asInt(j, "DelayInAdsForNotificationPermission", () => defaults.DelayInAdsForNotificationPermission);

		// BigDouble, like CoinUpgradeInitialCost and TapBoostInitialProfit.
		settings.InitialCoinsAfterPrestige = JSONExtracting.asBigDouble(j, "InitialCoinsAfterPrestige", () => defaults.InitialCoinsAfterPrestige);
		settings.XPromotedApp = JSONExtracting.asString(j, "XPromotedApp", () => defaults.XPromotedApp);
		settings.FacebookPage = JSONExtracting.asString(j, "FacebookPage", () => defaults.FacebookPage);
		settings.FacebookPageID = JSONExtracting.asString(j, "FacebookPageID", () => defaults.FacebookPageID);

		settings.FriendBonusX = JSONExtracting.asFloat(j, "FriendBonusX", () => defaults.FriendBonusX);
		settings.MaxFriendBonusX = JSONExtracting.asFloat(j, "MaxFriendBonusX", () => defaults.MaxFriendBonusX);

		settings.MinimumSupportedVersionIos = JSONExtracting.asString(j, "MinimumSupportedVersionIos", () => defaults.MinimumSupportedVersionIos);
		settings.MinimumSupportedVersionAndroid = JSONExtracting.asString(j, "MinimumSupportedVersionAndroid", () => defaults.MinimumSupportedVersionAndroid);

		settings.IosUpdateUrl = JSONExtracting.asString(j, "IosUpdateUrl", () => defaults.IosUpdateUrl);
		settings.AndroidUpdateUrl = JSONExtracting.asString(j, "AndroidUpdateUrl", () => defaults.AndroidUpdateUrl);

		settings.GoalCooldown = JSONExtracting.asFloat(j, "GoalCooldown", () => defaults.GoalCooldown);
		settings.GoalMinCoins = JSONExtracting.asLong(j, "GoalMinCoins", () => defaults.GoalMinCoins);
		settings.GoalMinLikes = JSONExtracting.asLong(j, "GoalMinLikes", () => defaults.GoalMinLikes);
		settings.GoalMinFollowers = JSONExtracting.asLong(j, "GoalMinFollowers", () => defaults.GoalMinFollowers);
		settings.GoalClothOrActivityRewardInterval = JSONExtracting.asInt(j, "GoalClothOrActivityRewardInterval", () => defaults.GoalClothOrActivityRewardInterval);

		settings.MegaGoalGemRewardAmount = JSONExtracting.asInt(j, "MegaGoalGemRewardAmount", () => defaults.MegaGoalGemRewardAmount);
		settings.MegaGoalCoinMultiplierAmount = JSONExtracting.asFloat(j, "MegaGoalCoinMultiplierAmount", () => defaults.MegaGoalCoinMultiplierAmount);
		settings.MegaGoalLikeMultiplierAmount = JSONExtracting.asFloat(j, "MegaGoalLikeMultiplierAmount", () => defaults.MegaGoalLikeMultiplierAmount);

		settings.MiniGoalGemRewardAmount = JSONExtracting.asInt(j, "MiniGoalGemRewardAmount", () => defaults.MiniGoalGemRewardAmount);
		settings.MiniGoalCoinMultiplierAmount = JSONExtracting.asFloat(j, "MiniGoalCoinMultiplierAmount", () => defaults.MiniGoalCoinMultiplierAmount);

		settings.CloudSyncUrl = JSONExtracting.asString(j, "CloudSyncUrl", () => defaults.CloudSyncUrl);

		settings.SaveThrottleSeconds = JSONExtracting.asInt(j, "SaveThrottleSeconds", () => defaults.SaveThrottleSeconds);

		settings.FacebookAppId = JSONExtracting.asString(j, "FacebookAppId", () => defaults.FacebookAppId);

		settings.TappingIntensityIncrement = JSONExtracting.asFloat(j, "TappingIntensityIncrement", () => defaults.TappingIntensityIncrement);

		settings.LikeGradient = JSONExtracting.asFloat(j, "LikeGradient", () => defaults.LikeGradient);
		settings.LikeExponent = JSONExtracting.asFloat(j, "LikeExponent", () => defaults.LikeExponent);
		settings.LikeIntersect = JSONExtracting.asFloat(j, "LikeIntersect", () => defaults.LikeIntersect);

		settings.CoinsPerLike = JSONExtracting.asFloat(j, "CoinsPerLike", () => defaults.CoinsPerLike);

		settings.MinimumLikesPerTap = JSONExtracting.asFloat(j, "MinimumLikesPerTap", () => defaults.MinimumLikesPerTap);

		settings.BossLevelLikeReqMultiplier = JSONExtracting.asFloat(j, "BossLevelLikeReqMultiplier", () => defaults.BossLevelLikeReqMultiplier);
		settings.BossLevelDurationSeconds = JSONExtracting.asInt(j, "BossLevelDurationSeconds", () => defaults.BossLevelDurationSeconds);
		settings.BossLevelCoinRewardMultiplier = JSONExtracting.asFloat(j, "BossLevelCoinRewardMultiplier", () => defaults.BossLevelCoinRewardMultiplier);

		settings.StagesInNormalLevels = JSONExtracting.asInt(j, "StagesInNormalLevels", () => defaults.StagesInNormalLevels);

        settings.TutorialGemRewardAmount = JSONExtracting.asInt(j, "TutorialGemRewardAmount", () => defaults.TutorialGemRewardAmount);
		// The JSON key is DisplayedLeaderboardEntriesPerTier, not the field name, so config files
		// must use that key to change this field.
		settings.DisplayedLeaderboardEntries = JSONExtracting.asInt(j, "DisplayedLeaderboardEntriesPerTier", () => defaults.DisplayedLeaderboardEntries);
		
		// The list is built from the keys of the JSON value, so the member names become the
		// entries, and the values attached to them are ignored.
		settings.Segments = JSONExtracting.asCustom<List<string>>(j, "Segments",
			(lst) => lst.keys,
			() => defaults.Segments);
		
		settings.FirebaseAnalyticsEnabled = JSONExtracting.asBool(j, "FirebaseAnalyticsEnabled", () => defaults.FirebaseAnalyticsEnabled);

		settings.SwipeDistancePerTap = JSONExtracting.asFloat(j, "SwipeDistancePerTap", () => defaults.SwipeDistancePerTap);

		settings.RenameAvatarCooldownMinutes = JSONExtracting.asInt(j, "RenameAvatarCooldownMinutes", () => defaults.RenameAvatarCooldownMinutes);

		// Each element's i member is cast to int. SkillDurations and SkillCooldowns below are
		// built the same way, and each replaces its whole list when the key yields a value.
		settings.SkillUnlockLevels = JSONExtracting.asCustom(j, "SkillUnlockLevels",
			arr => (from d in (arr.list) select (int)d.i).ToList(),
			() => defaults.SkillUnlockLevels);
		settings.SkillDurations = JSONExtracting.asCustom(j, "SkillDurations",
			arr => (from d in (arr.list) select (int)d.i).ToList(),
			() => defaults.SkillDurations);
		settings.SkillCooldowns = JSONExtracting.asCustom(j, "SkillCooldowns",
			arr => (from d in (arr.list) select (int)d.i).ToList(),
			() => defaults.SkillCooldowns);
		// Each element's f member supplies the float. SkillTapMultipliers is built the same way.
		settings.SkillLPSMultipliers = JSONExtracting.asCustom(j, "SkillLPSMultipliers",
			arr => (from d in (arr.list) select d.f).ToList(),
			() => defaults.SkillLPSMultipliers);
		settings.SkillTapMultipliers = JSONExtracting.asCustom(j, "SkillTapMultipliers",
			arr => (from d in (arr.list) select d.f).ToList(),
			() => defaults.SkillTapMultipliers);
		settings.SkillIntervalMultiplier = JSONExtracting.asFloat(j, "SkillIntervalMultiplier", () => defaults.SkillIntervalMultiplier);

		// Built from key names, like Segments, so the promoted app codes are the member names of
		// the JSON value.
		settings.XPromotedApps = JSONExtracting.asCustom(j, "XPromotedApps",
			(list) => list.keys,
			() => defaults.XPromotedApps);
		settings.XPromoDuration = JSONExtracting.asInt(j, "XPromoDuration", () => defaults.XPromoDuration);
		
		settings.TapBoostInitialPrice = JSONExtracting.asFloat(j, "TapBoostInitialPrice", () => defaults.TapBoostInitialPrice);
		settings.TapBoostInitialProfit = JSONExtracting.asBigDouble(j, "TapBoostInitialProfit", () => defaults.TapBoostInitialProfit);
		settings.TapBoostPriceMultiplier = JSONExtracting.asFloat(j, "TapBoostPriceMultiplier", () => defaults.TapBoostPriceMultiplier);
		settings.CoStarActiveMultiplier = JSONExtracting.asFloat(j, "CoStarActiveMultiplier", () => defaults.CoStarActiveMultiplier);
		settings.CoStarActivationSeconds = JSONExtracting.asLong(j, "CoStarActivationSeconds", () => defaults.CoStarActivationSeconds);



		// The same object that was passed in, now holding the loaded values.
		return settings;
	}

}
