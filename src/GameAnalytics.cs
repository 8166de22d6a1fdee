/*
 * Forwards gameplay, ad, purchase, reward, tutorial and session changes from injected services to
 * the analytics service as named events, and mirrors player settings and stats into Firebase user
 * properties. Zenject calls Initialize, which wires the event subscriptions first, then sets the
 * user properties, then registers the Firebase Messaging token handler. The token travels from
 * that Firebase event into a reactive field, and from there into a Messaging_Token event split
 * into chunks. Most event streams skip the value they deliver on subscription, so only later
 * changes are reported.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UniRx;
using Firebase.Analytics;
using Zenject;
using System.Linq;
using Facebook.Unity;
using Big;

public class GameAnalytics : IInitializable
{

    [Inject] private AnalyticsService analytics;
    [Inject] private FacebookService FBService;
    [Inject] private BaseData Data;
    [Inject] private GameService game;
    [Inject] private GameSettings settings;
    [Inject] private PlayerData player;
    [Inject] private SessionService sessionService;
    [Inject] private IAPService IAPs;
    [Inject] private TutorialService tutorialService;
    [Inject] private AdService Ads;
    [Inject] private RewardService rewards;
    [Inject] private PlayerGoals playerGoals;
    [Inject] private SkillRunner skillRunner;
    /// <summary>
    /// Owner of each Rx subscription in this class: AddTo ties its disposal to this GameObject's
    /// destruction, so all of them end together.
    /// </summary>
    [Inject(Id = "Root")] private GameObject root;
    [Inject] private DeeplinkWatcher deeplinkWatcher;
    [Inject] private TimeService timeService;
    [Inject] private FollowersLeaderboardService followersLeaderboardService;
    [Inject] private BossRunner bossRunner;
    [Inject] private AvatarAssetManager avatarAssetManager;
    /// <summary>
    /// Starts empty so the Messaging_Token pipeline, which filters out empty strings, stays silent
    /// until Firebase delivers a token.
    /// </summary>
    private ReactiveProperty<string> messagingToken = new ReactiveProperty<string>(string.Empty);

    public void Initialize()
    {
        // The Messaging_Token subscription is created here, before getMessagingToken attaches the
        // handler that writes messagingToken.
        SubscribeToEvents();
        SubscribeToUserProperties();
        getMessagingToken();

    }

    private void getMessagingToken()
    {
        // The handler is never detached, so each later TokenReceived also writes messagingToken;
        // repeated tokens are dropped downstream by DistinctUntilChanged.
        Firebase.Messaging.FirebaseMessaging.TokenReceived += (object sender, Firebase.Messaging.TokenReceivedEventArgs token) =>
        {
            messagingToken.Value = token.Token;

        };
    }

    public void SubscribeToEvents()
    {
        // The achievement name is the last entry in the list when the count changes, so this
        // relies on unlocks being appended at the end. The count > 0 check keeps the index valid.
        game.Player.UnlockedAchievementIDs
            .ObserveCountChanged()
            .Where(count => count > 0)
            .Select(count => game.Player.UnlockedAchievementIDs[count - 1])
            .Subscribe(id => analytics.trackEvent("Achievement_Unlocked", new Dictionary<string, string>
            {
                { "Achievement_Name", id }
            }, "fb_mobile_achievement_unlocked"))
            .AddTo(root);

        // The three ad streams map their payloads with asDictionary; only Ad_Watched also passes
        // an fb_mobile_ event name.
        Ads.AdsFailed.Select(a => a.asDictionary())
            .Subscribe(dict => analytics.trackEvent("Ad_Failed", dict))
            .AddTo(root);

        Ads.AdStarted.Select(a => a.asDictionary())
            .Subscribe(dict => analytics.trackEvent("Ad_Started", dict))
            .AddTo(root);

        Ads.AdsWatched.Select(a => a.asDictionary())
            .Subscribe(dict => analytics.trackEvent("Ad_Watched", dict, "fb_mobile_content_view"))
            .AddTo(root);

        // Skip(1) drops the value delivered at subscription, so only later changes count as an
        // invite; the other Skip(1) streams below use the same pattern.
        player.FriendsInvited
            .Skip(1)
            .Subscribe(_ => analytics.trackEvent("Friend_Invited"))
            .AddTo(root);

        // Steps past the end of TutorialData are reported as Invalid_Step instead of indexing out
        // of range: with 20 entries, step 20 gives Invalid_Step and step 5 gives TutorialData[5].
        player.TutorialStep
            .Skip(1)
            .Subscribe(step => analytics.trackEvent("FTUE_Stage_Complete", new Dictionary<string, string>
            {
                {"FTUE_Stage", tutorialService.TutorialData.Count > step ? tutorialService.TutorialData[step] : "Invalid_Step"},
                {"FTUE_Stage_ID", player.TutorialStep.Value.ToString() }
            }))
            .AddTo(root);

        player.LifeTimeBossesBeat
            .Skip(1)
            .Where(ltbb => ltbb > 1 && ltbb <= 6)
            .Subscribe(ltbb =>
            {
                // Boss stages continue numbering after the tutorial entries. With 20 entries and
                // ltbb 3, ID is 22, the stage is 22_BossBeaten and the ID field is 21; the filter
                // above limits this to the second through sixth boss beaten.
                var ID = tutorialService.TutorialData.Count + ltbb - 1;
                analytics.trackEvent("FTUE_Stage_Complete", new Dictionary<string, string>
                {
                {"FTUE_Stage", ID.ToString() + "_BossBeaten"},
                {"FTUE_Stage_ID", (ID-1).ToString()}
                });
            })
            .AddTo(root);

        // The first-prestige stage is watched only when the player starts with no prestiges, and
        // Take(1) ends the subscription after it fires once.
        if (player.PrestigesDone.Value == 0)

        {
            player.PrestigesDone
            .Skip(1)
            .Where(pd => pd == 1)
            .Take(1)
            .Subscribe(pd => analytics.trackEvent("FTUE_Stage_Complete", new Dictionary<string, string>
                    {
                    {"FTUE_Stage", "29_PrestigeDone"},
                    {"FTUE_Stage_ID", "28" }
                }, "fb_mobile_tutorial_completion"))
            .AddTo(root);
        }

        // Gem_Income and the MegaReward_Claimed and Clothes_Gained streams below each filter the
        // same RewardGiven stream on their own, so one reward can produce more than one event.
        rewards.RewardGiven
            .Where(rg => rg.Currency == CurrencyType.Gem)
            .Subscribe(rg => analytics.trackEvent("Gem_Income", rg.asDictionary()))
            .AddTo(root);

        // The numerator of the spent amount, cast to float, goes along as the event's numeric
        // value.
        game.Spend
            .Where(spend => spend.currency == CurrencyType.Gem)
            .Subscribe(fundsSpent => analytics.trackEvent("Gem_Spend", fundsSpent.asDictionary(), "fb_mobile_spent_credits", (float)fundsSpent.amount.numerator))
            .AddTo(root);

        rewards.RewardGiven
            .Where(rg => rg.Source == IncomeType.MegaGoalReward)
            .Select(rg =>
            {
                var dict = rg.Reward.asDictionary();
                // Adds the claimed count as it stands when the event fires; the reward's
                // dictionary must not already hold RewardsClaimed, since Add throws on a duplicate
                // key.
                dict.Add("RewardsClaimed", player.PlayerGoalsRewardsClaimed.Value.ToString());
                return dict;
            })
            .Subscribe(dict => analytics.trackEvent("MegaReward_Claimed", dict))
            .AddTo(root); ;

        // Hours_Active subtracts the goal's CreatedTimeStamp, treated as ticks, from the current
        // UTC ticks and truncates to whole hours: a goal created 90 minutes ago reports 1.
        playerGoals.GoalCompleted
            .Subscribe(goalCompleted => analytics.trackEvent("Goal_Completed", new Dictionary<string, string>()
            {
                {"id", goalCompleted.Data.id.ToString()},
                {"Hours_Active", ((int)(new TimeSpan(timeService.NowUTC().Ticks - goalCompleted.State.CreatedTimeStamp)).TotalHours).ToString() },
                {"Goals_Completed", player.PlayerGoalsCompleted.ToString() }
            }))
            .AddTo(root);

        playerGoals.GoalSkipped
            .Subscribe(goalSkipped => analytics.trackEvent("Goal_Skipped", new Dictionary<string, string>()
            {
                {"id", goalSkipped.Data.id.ToString()  },
                {"Hours_Active", ((int)(new TimeSpan(timeService.NowUTC().Ticks - goalSkipped.State.CreatedTimeStamp)).TotalHours).ToString() },
                {"Goals_Completed", player.PlayerGoalsCompleted.ToString() }
            }))
            .AddTo(root);

        // Unlike the first-prestige stage above, this fires on every change after the initial
        // value.
        game.Player.PrestigesDone
            .Skip(1)
            .Subscribe(_ => analytics.trackEvent("Prestige"))
            .AddTo(root);

        IAPs.IAPStarted.Subscribe(iapStarted => analytics.trackEvent("IAP_Started", iapStarted.asDictionary()))
                        .AddTo(root);

        IAPs.IAPNotCompleted.Subscribe(iapNotComplete => analytics.trackEvent("IAP_Not_Complete", iapNotComplete.asDictionary()))
                        .AddTo(root);

        IAPs.IAPCompleted.Subscribe(iapComplete => analytics.trackEvent("IAP_Complete", iapComplete.asDictionary()))
                        .AddTo(root);

        IAPs.IAPValidated.Subscribe(iapValidated => analytics.trackEvent("IAP_Validated", iapValidated.asDictionary()))
                        .AddTo(root);

        // Only the exponent of lifetime likes is watched. DistinctUntilChanged collapses updates
        // with the same exponent and Skip(1) drops the starting one, so the event fires once per
        // exponent change.
        game.Player.LifetimeLikes.Select(p => p.exponent)
            .DistinctUntilChanged()
            .Skip(1)
            .Subscribe(exponent => analytics.trackEvent("New_Lifetimemoney_Exponent"))
            .AddTo(root);

        // Fires for each true value the stream delivers, with an empty parameter set; false values
        // are ignored.
        sessionService.newUser.Where(isNewUser => isNewUser)
            .Subscribe(_ => analytics.trackEvent("New_User", new Dictionary<string, string>()))
            .AddTo(root);

        // Days and hours come from separate calls to TicksSinceLastSave and are truncated
        // independently: 36.5 hours since the last save gives 1 day and 36 hours.
        Data.SessionNumber.Skip(1)
            .Subscribe(_ => analytics.trackEvent("Session_Started", new Dictionary<string, string>()
            {
                {"LastSavedBy", game.Player.LastSavedBy},
                {"DaysSinceLastSession", ((int)TimeSpan.FromTicks(sessionService.TicksSinceLastSave()).TotalDays).ToString() },
                {"HoursSinceLastSession", ((int)TimeSpan.FromTicks(sessionService.TicksSinceLastSave()).TotalHours).ToString() }
            }))
            .AddTo(root);

        XPromoPlugin.XPromoActions.Subscribe(XPromoAction => analytics.trackEvent("X_Promo_Action", XPromoAction.asDictionary()))
                                   .AddTo(root);

        deeplinkWatcher.LaunchUrls.Subscribe(url => analytics.trackEvent("Deeplink", new Dictionary<string, string>()
                                                                {
                                                                    {"Url",url }
                                                                }))
                                                                .AddTo(root);

        (from KVP in game.EconomyRunners
         select KVP)
                .ToList()
                .ForEach(KVP =>
                {
                    // Reads the first value Active delivers. If the plot is already active, Never
                    // keeps this silent; otherwise it waits for the first true and then completes,
                    // so each plot reports Plot_Unlocked at most once.
                    KVP.Value.myState.Active
                        .Take(1)
                        .SelectMany(active => active ? Observable.Never<bool>() :
                        (from isActive in KVP.Value.myState.Active
                        where isActive == true
                        select isActive).Take(1))
                        .Subscribe(_ => analytics.trackEvent("Plot_Unlocked", new Dictionary<string, string>
                            {
                                {"ID", KVP.Key.ToString()},
                                {"Agent", KVP.Value.myState.Agent.Value.id}
                            }))
                        .AddTo(root);
                });

        player.MaxLevelAchieved
            .Skip(1)
            .Subscribe(lvl => analytics.trackEvent("New_Max_Level"))
            .AddTo(root);

        rewards.RewardGiven
            .Where(rg => rg.Reward.Type == RewardType.addToCloth && !string.IsNullOrEmpty(rg.Reward.Parameter) )
            .Select(rg =>
            {
                // The reward parameter has to be a key of the avatar's equippable items, since the
                // indexer below throws otherwise; rewards with a null or empty parameter are
                // filtered out above.
                var itemDictionary = avatarAssetManager.GetAllEquippableItemsFromAvatar(player.Avatar);
                var item = itemDictionary[rg.Reward.Parameter];
                var eventParams = new Dictionary<string, string>(); 
                eventParams.Add("ID", item.name);
                eventParams.Add("Price", item.price.ToString());
                eventParams.Add("GainType", rg.Source.ToString());
                return eventParams;
            })
            .Subscribe(dict => analytics.trackEvent("Clothes_Gained", dict))
            .AddTo(root);

        player.Location
            .Skip(1)
            .Subscribe(l => analytics.trackEvent("Location_Changed", new Dictionary<string, string>()
            {
                { "Location", l }
            }))
            .AddTo(root);

        // CurrentLevel is read from BossLevelData when the result arrives rather than being
        // carried with it.
        bossRunner.PassedBoss.Subscribe(passed => analytics.trackEvent("BossBattleResult", new Dictionary<string, string>()
        {
            {"Result", passed.ToString() },
            {"CurrentLevel", bossRunner.BossLevelData.Value.Level.ToString() }
        }))
            .AddTo(root);

        // The pair's first item becomes SkillType and the second BalanceLeft, both sent as
        // strings.
        skillRunner.SkillActivated.Subscribe(sa => analytics.trackEvent("SkillActivated", new Dictionary<string, string>
        {
            {"SkillType", sa.Item1.ToString() },
            {"BalanceLeft", sa.Item2.ToString() }
        }))
            .AddTo(root);

        // Empty strings, including the initial value, are ignored, and an unchanged token is not
        // sent again.
        messagingToken
            .Where(mt => !string.IsNullOrEmpty(mt))
            .DistinctUntilChanged()
            .Select(tokenString => getTokenEventDictionary(tokenString))
            .Subscribe(dic => analytics.trackEvent("Messaging_Token", dic))
            .AddTo(root);

        // Only a change to true is tracked; the review is logged under the same name for both
        // analytics targets, with a maximum rating of 5 and a value of 5.
        player.HasReviewed
            .Skip(1)
            .Where(hr => hr)
            .Subscribe(_ => analytics.trackEvent("fb_mobile_rate", new Dictionary<string, string>() { { "fb_max_rating_value", "5" } }, "fb_mobile_rate", 5.0f))
            .AddTo(root);

        // EveryApplicationPause emits false on resume, so each resume logs a Facebook app
        // activation, skipped until the SDK is initialized.
        Observable.EveryApplicationPause()
            .Where(p => !p && Facebook.Unity.FB.IsInitialized)
            .Subscribe(_ => Facebook.Unity.FB.ActivateApp())
            .AddTo(root);

    }

    /// <summary>
    /// Splits the token into numbered chunks of at most maxParamLength characters, keyed from
    /// Token_1. A 250-character token yields Token_1 and Token_2 with 100 characters each and
    /// Token_3 with the last 50; an empty string yields an empty dictionary.
    /// </summary>
    private Dictionary<string, string> getTokenEventDictionary(string str, int maxParamLength = 100)
    {
        Dictionary<string, string> paramters = new Dictionary<string, string>();
        for (int i = 0; i < str.Length; i = i + maxParamLength)
        paramters.Add("Token_" + (i / maxParamLength + 1).ToString(), str.Substring(i, Math.Min(maxParamLength, str.Length - i)));
        return paramters;
    }

    /// <summary>
    /// Pushes each distinct value of the stream to Firebase as a string user property under key,
    /// converted with Convert.ToString; repeats of the same value are not sent again.
    /// </summary>
    private void subscribeToUserProperty<A>(string key, IObservable<A> dimension)
    {
        dimension.DistinctUntilChanged().Subscribe<A>(d => FirebaseAnalytics.SetUserProperty(key, Convert.ToString(d))).AddTo(root);
    }

    void SubscribeToUserProperties()
    {
        // Values set directly in this method are snapshots taken once at initialization, while the
        // subscribeToUserProperty calls keep their properties current as the streams change.
        FirebaseAnalytics.SetUserId(player.playerId);
        // Reports N/A where Unity cannot check genuineness, instead of reading
        // Application.genuine.
        FirebaseAnalytics.SetUserProperty("AppGenuine", !Application.genuineCheckAvailable ? "N/A" : Application.genuine.ToString());
        FirebaseAnalytics.SetUserProperty("Build_Number", Application.version);
        subscribeToUserProperty("Days_Retained", player.DaysRetained);
        FirebaseAnalytics.SetUserProperty("Games_Installed", XPromoPlugin.installedApps());
        FirebaseAnalytics.SetUserProperty("Friends_Giftable", player.FBPlayers.Count.ToString());
        subscribeToUserProperty("Friends_Invited", player.FriendsInvited);
        // Counts only the Facebook players flagged as playing, out of the same map whose total is
        // sent as Friends_Giftable.
        FirebaseAnalytics.SetUserProperty("Friends_Playing", player.FBPlayers.Values.Where(p => p.Playing).Count().ToString());
        subscribeToUserProperty("Has_Reviewed", player.HasReviewed);
        // Lifetime play time is truncated to whole hours before it is sent.
        FirebaseAnalytics.SetUserProperty("Hours_In_Lifetime", ((int)TimeSpan.FromTicks(sessionService.TicksPlayedInLifetime()).TotalHours).ToString());
        subscribeToUserProperty("Logged_FB", FBService.IsLoggedToFacebook);
        subscribeToUserProperty("Music", player.MusicOn);
        subscribeToUserProperty("Notifications_Decided", player.NotificationDecision);
        subscribeToUserProperty("Review_State", player.ReviewState);
        subscribeToUserProperty("Sound", player.SoundsOn);
        // Segments are sent as a single comma-separated string.
        FirebaseAnalytics.SetUserProperty("Segments", string.Join(",", settings.Segments.ToArray()));
        FirebaseAnalytics.SetUserProperty("Sex", player.Avatar.gender.ToString());
        subscribeToUserProperty("Location", player.Location);
        subscribeToUserProperty("PlayerName", player.Avatar.DisplayName);
        // The tier is reported by its Id cast to int rather than by the tier object itself.
        subscribeToUserProperty("LeaderboardTier", followersLeaderboardService.CurrentLeaderboardTier.Select(ct => (int)ct.Id));
        subscribeToUserProperty("CoStar", player.CurrentCoStar);
    }
}
