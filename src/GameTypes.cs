using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unity stores enum fields by their integer value, so new entries belong at the end. Inserting or
/// reordering shifts every later value held in serialized scenes and prefabs. The same holds for
/// the other game enums in this file.
/// </summary>
public enum Menu
{
	None, Agents, Wardrobe, Shop, Fametube, CrossPromo, AdSkipped, AdNotAvailable,
	AdNoNetwork, AdFailed, ConnectionProblems,CatAdEntry,CatAdActive, IAPShop, ReviewPopup, ThankYouPopup, NotEnoughGems, WelcomeBackPopup, BlockingPopUp, 
	FacebookConnect,BundleOffer, AndroidQuitPopup, CloudSyncPopup, FollowerStatus, TutorialTimelineIntroduction, PrestigeBreakdown, EnergyDrinkEntry,
	LoadingPopup, BossInit,BossActive, BossComplete, BossLevelFail,  TutorialFirstPrestigeComplete,AgentSelectPopup, EmptySequencePopup, FametubeCreateAccount,
	CharacterCreation,TutorialAgentsStep, TutorialFirstPrestigePopup,PrestigeGoLive,Map, PrestigeEntry,PrestigeConfirmationPopup,TutorialFirstTimeInGoalsMenu,
	EnableNotificationsPopup,Goals,TutorialGoLive,LeaderboardAvatar,GoalsGiftBoxPopup,StorySequence,InfluencerSelectPopup,CraftAwayXPromo,BuildAwayXPromo,
	FarmAwayXPromo,AgentUnlockedPopup,SkillUnlockedPopup,
};

public enum TutorialSetActiveOp
{
    Equals,GreaterOrEq,Greater,Smaller
}

/// <summary>
/// [Serializable] lets Unity show and store NamedClip values in the inspector, for example in an
/// array of named clips.
/// </summary>
[System.Serializable ]
public struct NamedClip{
	public string name;
	public AudioClip clip;
}

public enum ClothStarsType
{
	Stars,GymStars,NightclubStars
}




public enum FrameRateStatus
{
	NORMAL,LOW
}

public enum ClickTarget
{
	Credits,Sounds,Music
}

/// <summary>
/// Any is 0, so an IncomeType field that is never set reads as Any rather than None.
/// </summary>
public enum IncomeType
{ 
	Any, None, Debug,Iap,GemShopPurchase,WardrobePurchase,Tutorial,StageCompleted,BossCompleted,WelcomeBack,Tap,
	Prestige,Cat,MiniGoalReward,MegaGoalReward,Agents
}

/// <summary>
/// default(CurrencyType) is Any, not None, for the same reason.
/// </summary>
public enum CurrencyType 
{
	Any,None, Coin, Follower, Gem, Like
}

public enum LevelType
{
	normal,boss
}

public enum ParticleEventType{
	COLLECT, AUTOCOLLECT
}

public enum EquippableItemType
{
	None,Hair,Shirt,Pants,Shoes,Accessories,
	Outfit
}
public enum StoryCharacter
{
	NONE,NPC,PLAYER
}

public enum UILevelState
{
	CORE_STAGE_ACTIVE,
	CORE_STAGE_COMPLETED,
	BOSS_LEVEL_INIT,
	BOSS_LEVEL_ACTIVE,
	BOSS_LEVEL_COMPLETED,
	BOSS_LEVEL_FAILED
}

public static class life
{
    public const string achievement_full_gang							= "ACHIEVEMENT_ID_FULL_GANG";
    public const string achievement_alist_candidate					= "ACHIEVEMENT_ID_ALIST_CANDIDATE";
    public const string achievement_beginner_streamer					= "ACHIEVEMENT_ID_BEGINNER_STREAMER";
    public const string achievement_stream_away						= "ACHIEVEMENT_ID_STREAM_AWAY";
    public const string achievement_entourage							= "ACHIEVEMENT_ID_ENTOURAGE";
    public const string achievement_star_streamer						= "ACHIEVEMENT_ID_STAR_STREAMER";
    public const string achievement_pro_streamer						= "ACHIEVEMENT_ID_PRO_STREAMER";
    public const string achievement_who_is_more_popular				= "ACHIEVEMENT_ID_WHO_IS_MORE_POPULAR";
    public const string achievement_youve_got_mail						= "ACHIEVEMENT_ID_YOUVE_GOT_MAIL";
    public const string achievement_its_all_about_the_fans				= "ACHIEVEMENT_ID_ITS_ALL_ABOUT_THE_FANS";
    public const string achievement_a_good_start						= "ACHIEVEMENT_ID_A_GOOD_START";
    public const string achievement_popularity_contest_winner			= "ACHIEVEMENT_ID_POPULARITY_CONTEST_WINNER";

}
public enum StoryPlacement
{
	NONE,START,MIDDLE,PRESTIGE,END,COMPLETED
}

public enum StorySequenceState
{
	NONE,START,OPTIONS,REPLY1,REPLY2,REPLY3,END1,END2,END3
}

public enum CurrencyActionType
{
	Gain,Spend,MultiplyGain,MultiplySpend,Reach
}

/// <summary>
/// No member is 0, so a default or unset VoiceStyle is none of the named styles, and Enum.IsDefined
/// returns false for it.
/// </summary>
public enum VoiceStyle
{
	ONE = 1,TWO = 2,THREE = 3
}


public enum PlayerAnimationState
{
	IDLE,ACTIVE,WARDROBE,BOSS_INIT_1,BOSS_INIT_2,BOSS_WIN,BOSS_LOSE,STORY_SEQUENCE,SKILL_BOOST_1,SKILL_BOOST_2,SKILL_BOOST_3,SKILL_BOOST_4,
	ENERGY_DRINK
}

public enum CatAnimationState
{
	Idle,Sleeping,Active,ActiveWithRainbow
}

//Log events for Analytics puposes 
public enum FacebookEvent
{
    LOGIN_ATTEMPT, LOGIN_CANCELLED, LOGIN_FAILED, LOGIN, MY_DATA, FRIEND_DATA, NEW_FRIENDS_FETCHED, ALL_REQUESTS,
    ADD_FRIEND_REQUEST_ERROR, APP_REQUEST_RESULT,FRIEND_REQUEST_RESULT
}

public enum SocialPlatform
{
    NONE, FACEBOOK
}

public enum IAPType
{
	consumable, durable
}

public enum PlayerGoalType
{
	none,prestige,currency,unlockAgent,reachAgents,watchAd,invest,upgrade,objectClick,bossfight,reachBossfights,appointment,unlockTier,visit,cloth,uistate,skip,
	muscle,profitFromAgents
}

public enum RewardType
{
    none, addToGems, addToCoins,multiplyCoins,addToLikes,addToPrestigeLikes,multiplyPrestigeLikes,addToFollowers,multiplyCat,addToCloth,increaseSkillCount
}

public enum LeaderboardItemType
{
	FIRST,SECOND,THIRD,YOU,DEFAULT
}

public enum PlayFabError
{
    NOT_AUTHENTICATED,
	ACCOUNT_NOT_LINKED,
	ACCOUNT_ALREADY_LINKED,
	LINKED_ACCOUNT_ALREADY_CLAIMED,
	ACCOUNT_NOT_FOUND,
	NICKNAME_NOT_AVAILABLE,
	PROFANE_DISPLAY_NAME,
	INSUFFICIENT_FUNDS,
	TIMEOUT,
	UNKNOWN
}

public enum TimeSyncStatus
{
	NotSynced,
	Synced,
}



public enum SyncSource{
    LOCAL,CLOUD
}



public enum PlayerTutorialState
{
    NONE, 
    NON_BLOCKING,
}

/// <summary>
/// Declaration order sets the values: W1 is 0, D1 is 1, C1 is 4, B1 is 7, A1 is 10, S1 is 13 and S3
/// is 15. Any comparison of tiers by value depends on this order.
/// </summary>
public enum TierID
{

	W1,
	D1, D2, D3,
	C1, C2, C3,
	B1, B2, B3,
	A1, A2, A3,
	S1, S2, S3
}

public enum SkillSlot
{
    /// <summary>
    /// SKILL_SLOT_ONE is 0, so the four slots take the values 0 to 3.
    /// </summary>
    SKILL_SLOT_ONE,
    SKILL_SLOT_TWO,
    SKILL_SLOT_THREE,
    SKILL_SLOT_FOUR
}

public interface IEventListener
{
	bool HandleEvent(IEvent evt);
}


public interface IEvent
{
	string GetName();

	GameObject GetParentGameObject();

	int GetAudioEventAction();

	string GetAudioEventActionString();

	float GetAudioFloatParameter();
}



public interface Playable{
	void Play();
}

public interface TimeService{
	DateTime NowUTC();
	long NowTicks();
}

interface IPlayableAudioComponent{
	void Play(GameObject _parentGameObject);
	void Pause(GameObject _parentGameObject);
	void PauseAll();
	void Stop(GameObject _parentGameObject);
	void StopAll();
}
	
/// <summary>
/// There are two methods because the dictionaries differ in value type: Firebase parameters are
/// strings, Facebook parameters are objects.
/// </summary>
internal interface GameAnalyticsParameters{


	void AddFirebaseParameters (Dictionary<string, string> p);

	void AddFacebookParameters (Dictionary<string, object> p);
}

public interface Encryptor {
	string Encrypt(string plainText);
	string Decrypt(string cipherText);
}

namespace ChartboostSDK
{
    public enum CBClickError // Click error types.
    {
        UriInvalid, // URI for the click is invalid.
        UriUnrecognized, // URI for the click is not recognized.
        AgeGateFailure, // Age gate failure.
        Internal // Internal error.
    }

    public enum CBLevelType
    {
        HIGHEST_LEVEL_REACHED = 1, // For an ordered progression system, preferred useage is the highest level reached.
        CURRENT_AREA = 2, // For a map-style progression system, preferred useage is the current area.
        CHARACTER_LEVEL = 3, // For a skill-based progression system, preferred useage is the character's current level.
        OTHER_SEQUENTIAL = 4, // For other sequential systems, preferred useage is to increment a level each time the player progresses.
        OTHER_NONSEQUENTIAL = 5 // For other nonsequential systems, preferred useage is any integer that increments (e.g. total play time).
    }

    public enum CBStatusBarBehavior
    {
        Ignore, // Ignore status bar state
        RespectButtons, // Like respect, but hide navigation buttons if present
        Respect // Hide status bar if app hides it, show if app shows it
    }
}

namespace AudienceNetwork
{
    public enum AdSize
    {
		BANNER_HEIGHT_50,
		BANNER_HEIGHT_90,
		RECTANGLE_HEIGHT_250
    }

    /// <summary>
    /// Each bridge callback comes in a public form and an internal External form. Only the External
    /// forms carry the int uniqueId.
    /// </summary>
    public delegate void FBAdViewBridgeCallback();
    delegate void FBAdViewBridgeExternalCallback(int uniqueId);
    public delegate void FBAdViewBridgeErrorCallback(string error);
    delegate void FBAdViewBridgeErrorExternalCallback(int uniqueId, string error);

    delegate void FBInterstitialAdBridgeExternalCallback(int uniqueId);
    public delegate void FBInterstitialAdBridgeCallback();

    delegate void FBInterstitialAdBridgeErrorExternalCallback(int uniqueId, string error);
    public delegate void FBInterstitialAdBridgeErrorCallback(string error);

    delegate void FBNativeAdBridgeExternalCallback(int uniqueId);
    public delegate void FBNativeAdBridgeCallback();

    delegate void FBNativeAdBridgeErrorExternalCallback(int uniqueId, string error);
    public delegate void FBNativeAdBridgeErrorCallback(string error);

    public delegate void FBNativeAdHandlerValidationCallback(bool success);

    delegate void FBRewardedVideoAdBridgeExternalCallback(int uniqueId);
    public delegate void FBRewardedVideoAdBridgeCallback();

    delegate void FBRewardedVideoAdBridgeErrorExternalCallback(int uniqueId, string error);
    public delegate void FBRewardedVideoAdBridgeErrorCallback(string error);

    interface IAdSettingsBridge
    {
		void addTestDevice(string deviceID);
		void setUrlPrefix(string urlPrefix);
    }
}

namespace AdColony{
	public enum AdZoneType {
		AdColonyZoneTypeInterstitial,
		AdColonyZoneTypeBanner,
		AdColonyZoneTypeNative
	}

	public enum AdsIAPEngagementType {
		AdColonyIAPEngagementEndCard,
		AdColonyIAPEngagementOverlay
	}

	public enum AdMetadataEducationLevelType {
		Unknown,
		GradeSchool,
		SomeHighSchool,
		HighSchool,
		SomeCollege,
		AssociateDegree,
		BachelorDegree,
		GraduateDegree
	}

	public enum AdMetadataGenderType {
		Unknown,
		Male,
		Female
	}

	public enum AdMetadataMaritalStatusType {
		Unknown,
		Single,
		Married
	}

	public enum AdOrientationType {
		AdColonyOrientationPortrait,
		AdColonyOrientationLandscape,
		AdColonyOrientationAll
	}
}
namespace Com.Google.Android.Gms.Common.Api
{
    public interface Result
    {
        Status getStatus();
    }

    /// <summary>
    /// The constraint limits R to Result types, so every argument type given to onResult has
    /// getStatus.
    /// </summary>
    public interface ResultCallback<R> where R : Result
    {
        void onResult(R arg_Result_1);
    }
}

namespace Com.Google.Android.Gms.Games.Stats
{
    public interface Stats_LoadPlayerStatsResult : Com.Google.Android.Gms.Common.Api.Result
    {

        PlayerStats getPlayerStats();
    }

    public interface Stats
    {
        Com.Google.Android.Gms.Common.Api.PendingResult<Stats_LoadPlayerStatsResultObject> loadPlayerStats(Com.Google.Android.Gms.Common.Api.GoogleApiClient arg_GoogleApiClient_1, bool arg_bool_2);

    }


}

namespace GooglePlayGames.BasicApi.Events
{
    public interface IEventsClient
    {
        void FetchAllEvents(DataSource source, System.Action<ResponseStatus, List<IEvent>> callback);

        void FetchEvent(DataSource source, string eventId, System.Action<ResponseStatus, IEvent> callback);

        /// <summary>
        /// stepsToIncrement is a uint, so a negative step cannot be passed, and an event count only
        /// grows through this call.
        /// </summary>
        void IncrementEvent(string eventId, uint stepsToIncrement);
    }

    public enum EventVisibility
    {

        Hidden = 1,

        Revealed = 2
    }
}

namespace GooglePlayGames.BasicApi
{

    public enum DataSource
    {

        /// <summary>
        /// ReadCacheOrNetwork is 0, so it is what an unset DataSource means.
        /// </summary>
        ReadCacheOrNetwork = 0,

        ReadNetworkOnly = 1,
    }

    /// <summary>
    /// Unknown is -1 and File is 0, so default(VideoCaptureMode) is File, not Unknown.
    /// </summary>
    public enum VideoCaptureMode
    {
        Unknown = -1,
        File = 0,
        Stream = 1
    }

    /// <summary>
    /// Values are hex, so BOTTOM 0x50 is 80. LEFT, RIGHT and CENTER_HORIZONTAL use bits not set in
    /// TOP or BOTTOM, so one of each can be ORed without overlap. For example, TOP | LEFT is 0x33,
    /// or 51.
    /// </summary>
    public enum Gravity
    {
        TOP = 0x30,//48
        BOTTOM = 0x50,
        LEFT = 3,
        RIGHT = 5,
        CENTER_HORIZONTAL = 1,
    }

    /// <summary>
    /// Video quality levels that are supported. Note, some are dependant on underlying
    /// OS and platform support.  Using the default (Unknown) is recommended.
    /// </summary>
    public enum VideoQualityLevel
    {
        /// <summary>
        /// default(VideoQualityLevel) is SD, so Unknown has to be assigned explicitly to be used.
        /// </summary>
        Unknown = -1,
        SD = 0,
        HD = 1,
        XHD = 2,
        FullHD = 3
    }


    /// <summary>
    /// Video capture state that is updated in the video capture overlay callback.
    /// </summary>
    public enum VideoCaptureOverlayState
    {
        /// <summary>
        /// No member is 0, so an unset overlay state is neither Unknown nor any other named state.
        /// </summary>
        Unknown = -1,
        Shown = 1,
        Started = 2,
        Stopped = 3,
        Dismissed = 4
    }

    /// <summary>
    /// The invitation received delegate. Called when there is an invitation
    /// uncovered from a sign in attempt and accepting it should be automatic.
    /// </summary>
    /// <param name="invitation">The invitation.</param>
    /// <param name="shouldAutoAccept">If set to <c>true</c> should automatically accept this invitation.</param>
    public delegate void InvitationReceivedDelegate(
        Multiplayer.Invitation invitation,
        bool shouldAutoAccept);

    /// <summary>
    /// Collection of user's leaderboard collections.  This includes public, which
    /// is everyone, and social, which is people related to the local user.
    /// </summary>
    public enum LeaderboardCollection
    {
        /// <summary>
        /// Values start at 1 here, as in LeaderboardTimeSpan, LeaderboardStart, EventVisibility and
        /// CBLevelType. So 0, the value of an unset field, matches no named member.
        /// </summary>
        Public = 1, // Corresponds with Google's COLLECTION_PUBLIC
        Social = 2  // Corresponds with Google's COLLECTION_SOCIAL
    }

    /// <summary>
    /// The range of time a leaderboard's scores should be fetched for.
    /// </summary>
    public enum LeaderboardTimeSpan
    {
        Daily = 1,
        Weekly = 2,
        AllTime = 3
    }

    public enum LeaderboardStart
    {
        TopScores = 1,
        PlayerCentered = 2,
    }
}


namespace GooglePlayGames.BasicApi.Multiplayer
{
    /// <summary>
    /// Triggered when a match's state changes that needs attention. Discrepencies
    /// between customer expectations of two platforms are handled under the hood.
    /// </summary>
    /// <param name="match">Match.</param>
    /// <param name="shouldAutoLaunch">If set to <c>true</c> should automatically launch.</param>
    public delegate void MatchDelegate(TurnBasedMatch match, bool shouldAutoLaunch);
}

namespace GooglePlayGames
{

	internal delegate void ReportProgress(string id, double progress, System.Action<bool> callback);

    internal interface IClientImpl
    {
        Native.PInvoke.PlatformConfiguration CreatePlatformConfiguration(BasicApi.PlayGamesClientConfiguration clientConfig);
		void SetGravityForPopups(System.IntPtr apiClient, BasicApi.Gravity gravity);
		void GetPlayerStats(System.IntPtr apiClientPtr, System.Action<BasicApi.CommonStatusCodes, BasicApi.PlayerStats> callback);
		TokenClient CreateTokenClient(bool reset);
    }
}
