/*
 * Reads achievement thresholds from a table, watches game progress values, and reports reached
 * achievements to the social platform. Initialize binds one watcher per achievement type, and each
 * watcher adds an id to the player's unlocked list once a value meets its threshold. After the
 * platform's achievement list loads, DataFetched turns true. Pending unlocked ids are then
 * reported, and so is every later addition to that list. The UnitySocial instance and the lists
 * are static, so a re-injected service takes over the existing connection instead of signing in
 * again.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine.SocialPlatforms;
using System.Linq;
using UnityEngine;
using Zenject;
using Big;

public class AchievementService : IInitializable
{
    [Inject] private GameService game;
    [Inject(Id = "Root")] private GameObject root;
    [Inject] private UIState uiState;
    [Inject] private LevelRunner levels;
    /// <summary>
    /// Skips the table's header row, then builds each achievement from column 2 as its id and
    /// column 0 as its raw type-and-threshold text.
    /// </summary>
    static List<GameAchievement> parseAchis()
    {
        var achiLines = TSVParser.parser.parseResource("achievements")
        .Skip(1);

        var rawAchis = from line in achiLines
                       select new GameAchievement(line[2], AchievementData.parseAchievement(line[0]));

        return rawAchis.ToList();
    }
    /// <summary>
    /// These static collections are shared with UnitySocial, which fills Achievements and
    /// reportedAchievementIDs from the platform.
    /// </summary>
    public static List<GameAchievement> Items = new List<GameAchievement>();
    public static Dictionary<string, IAchievement> Achievements = new Dictionary<string, IAchievement>();
    public static List<string> reportedAchievementIDs = new List<string>();
    private static UnitySocial Instance;
    [Inject]
    public void Init()
    {
        // On a later injection the existing instance is pointed at this service so its callbacks
        // reach the live object. The flag is copied because loading may already have finished.
        if (Instance != null) // reentrant!
        {
            Instance.ReportTo(this);
            DataFetched.Value = Instance.DataFetched; // make sure updated too
        }
        else
        {
            if (game.settings.DebugBuild)
            {
                Debuggable.debug(this, "Initialising AchievementService");
            }
            // Only on the first injection is the table parsed and sign-in scheduled.
            Items = parseAchis();
            Instance = new UnitySocial(this);
            Auth();
        }
    }

    public ReactiveProperty<bool> DataFetched = new ReactiveProperty<bool>(false);

    public void Initialize()
    {
        BindSubscribers();

        // Reporting waits for the first true value so achievements the platform already lists as
        // completed are not sent again. Take(1) keeps the sweep and its subscription from being
        // set up twice.
        DataFetched.Where(fetched => fetched == true)
            .Take(1)
            .Subscribe(_ =>
            {
                StartCheckingForAchievements();
            })
            .AddTo(root);
    }

    private void Auth()
    {
        if (game.settings.DebugBuild)
        {
            GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
        }

        // Play Games is activated on the first scene start. The sign-in subscription below fires
        // on that first start only when the stored permission allows it.
        game.SceneStarted
            .Take(1)
            .Subscribe(_ =>
            {
                GooglePlayGames.PlayGamesPlatform.Activate();
            })
            .AddTo(root);

        game.SceneStarted
            .Where(_ => ShouldTryAuthFromBoot())
            .Take(1)
            .Subscribe(_ =>
            {
                Instance.Auth();
            })
            .AddTo(root);

    }

    /// <summary>
    /// Success stores the grant and resets the asked version to "none". Failure stores the current
    /// app version, which blocks automatic sign-in at boot unless the permission was granted
    /// earlier.
    /// </summary>
    public void AuthCallback(bool success)
    {
        if (success)
        {
            if (game.settings.DebugBuild)
            {
                Debuggable.debug(this, "Authenticated to " + Social.Active);
            }

            game.Player.SocialPlatformPermissionState = true;
            game.Player.SocialPlatformPermissionAskedVersion = "none";
        }
        else
        {
            if (game.settings.DebugBuild)
            {
                Debuggable.debug(this, "Failed to authenticate to " + Social.Active);
            }

            game.Player.SocialPlatformPermissionAskedVersion = Application.version;
        }
    }

    /// <summary>
    /// Example: state false with version "none" gives true, while state false with a stored app
    /// version gives false.
    /// </summary>
    private bool ShouldTryAuthFromBoot()
    {
        bool grantedBefore = game.Player.SocialPlatformPermissionState;
        string version = game.Player.SocialPlatformPermissionAskedVersion;
        bool neverToldBefore = version == "none";

        return (grantedBefore || neverToldBefore);
    }

    public void StartCheckingForAchievements()
    {
        if (game.settings.DebugBuild)
        {
            Debuggable.debug(this, "Start Checking For Achievements");
        }

        // Sends unlocked ids that the platform has not marked as completed, including unlocks made
        // while loading. Ids with no entry in Items are skipped.
        var missingAchis = game.Player.UnlockedAchievementIDs.Except(reportedAchievementIDs);
        foreach (var id in missingAchis)
        {
            AchievementData data = getAchievementData(id);
            if (data != null)
            {
                if (game.settings.DebugBuild)
                {
                    Debuggable.debug(this, "Found achievement ID " + id + ", " + data.AchiType.ToString() + "_" + data.Criteria.ToString() + ", which is unlocked but has not been reported succesfully.");
                }
                ReportProgress(id);
            }
        }

        // Each count change reports the list's last element, which relies on new ids being
        // appended at the end, as CheckForAchievements does.
        game.Player.UnlockedAchievementIDs.ObserveCountChanged()
            .Where(count => count > 0)
            .Select(count => game.Player.UnlockedAchievementIDs[count - 1])
            .Subscribe(id =>
            {
                ReportProgress(""+id);
            })
            .AddTo(root);
    }

    // Bind subscribers to emit achievements
    private void BindSubscribers()
    {
        {
            // Each block snapshots the still-locked achievements of one type and subscribes to the
            // matching progress value only if any remain.
            List<GameAchievement> levelAchis = Items
            .Where(itm => !game.Player.UnlockedAchievementIDs.Contains(itm.id))
            .Where(itm => itm.Data.AchiType == AchievementType.level)
            .ToList();
            if(levelAchis.Count > 0)
            {
                levels.CurrentData.Subscribe(cd =>
                {
                    // Example: a level entry with criteria 50 unlocks when a level of 50 or more
                    // is emitted; at 49 nothing happens.
                    CheckForAchievements(levelAchis, (BigDouble)cd.Level);
                }
                ).AddTo(root);
            }
        }

        {
            List<GameAchievement> agentAchis = Items
            .Where(itm => !game.Player.UnlockedAchievementIDs.Contains(itm.id))
            .Where(itm => itm.Data.AchiType == AchievementType.unlockAgent)
            .ToList();
            if(agentAchis.Count > 0)
            {
                game.MostAgentsUnlocked.Subscribe(mu =>
                {
                    CheckForAchievements(agentAchis, (BigDouble)mu);
                }
                ).AddTo(root);
            }
        }

        {
            List<GameAchievement> goalAchis = Items
            .Where(itm => !game.Player.UnlockedAchievementIDs.Contains(itm.id))
            .Where(itm => itm.Data.AchiType == AchievementType.goalsCompleted)
            .ToList();
            if(goalAchis.Count > 0)
            {
                game.Player.PlayerGoalsCompleted.Subscribe(pgc =>
                {
                    CheckForAchievements(goalAchis, (BigDouble)pgc);
                }
                ).AddTo(root);
            }
        }

        {
            List<GameAchievement> prestigeAchis = Items
            .Where(itm => !game.Player.UnlockedAchievementIDs.Contains(itm.id))
            .Where(itm => itm.Data.AchiType == AchievementType.prestige)
            .ToList();    
            if(prestigeAchis.Count > 0)
            {
                game.Player.PrestigesDone.Subscribe(pd =>
                {
                    CheckForAchievements(prestigeAchis, (BigDouble)pd);
                }
                ).AddTo(root);
            }
        }

        {
            List<GameAchievement> starChallengeAchis = Items
            .Where(itm => !game.Player.UnlockedAchievementIDs.Contains(itm.id))
            .Where(itm => itm.Data.AchiType == AchievementType.starChallenges)
            .ToList();
            if(starChallengeAchis.Count > 0)
            {
                game.Player.LifeTimeBossesBeat.Subscribe(ltb =>
                {
                    CheckForAchievements(starChallengeAchis, (BigDouble)ltb);
                }
                ).AddTo(root);
            }
        }
    }

    /// <summary>
    /// Candidate lists are not pruned, so the Contains check stops an id from being added twice.
    /// Each Add raises the count change that triggers reporting.
    /// </summary>
    public void CheckForAchievements(List<GameAchievement> candidates, BigDouble value)
    {
        for (int i = 0; i < candidates.Count; i++)
        {
            GameAchievement current = candidates[i];
            if (value >= current.Data.Criteria && !game.Player.UnlockedAchievementIDs.Contains(current.id))
            {
                game.Player.UnlockedAchievementIDs.Add(current.id);
            }
        }
    }

    /// <summary>
    /// Linear search over Items; it returns null when the id is not in the table.
    /// </summary>
    public AchievementData getAchievementData(string id)
    {
        foreach (var achievement in Items)
        {
            if (achievement.id == id)
            {
                return achievement.Data;
            }
        }
        return (null);
    }

    public void ReportProgress(String id)
    {
        Instance.ReportProgress(id);
    }

    public void ShowLeaderboard()
    {
        Instance.ShowLeaderboard();
    }

    /// <summary>
    /// When the user is not signed in, the permission is reset to its never-asked state and sign-in
    /// starts instead of the achievements screen.
    /// </summary>
    public void ShowAchievementsUI()
    {
        if (!Social.localUser.authenticated)
        {
            game.Player.SocialPlatformPermissionState = false;
            game.Player.SocialPlatformPermissionAskedVersion = "none";
            Instance.Auth();
        }
        else
        {
            Instance.ShowAchievementsUI();
        }
    }

    /// <summary>
    /// The stored grant is cleared before signing out; the asked version is left unchanged.
    /// </summary>
    public void Logout()
    {
        game.Player.SocialPlatformPermissionState = false;
        Instance.Logout();
    }

    public void ResetAchievements()
    {
        Instance.ResetAchievements();
    }

}

/// <summary>
/// Wraps the Unity Social API. It signs in, loads the platform's achievements into the shared
/// static collections, and reports ids, sending results back to the service set by the constructor
/// or by ReportTo.
/// </summary>
public class UnitySocial
{
    public bool DataFetched = false;

    private AchievementService achis;

    public UnitySocial(AchievementService listener)
    {
        achis = listener;
    }

    public void ReportTo(AchievementService listener)
    {
        achis = listener;
    }

    // Load Achievements from Social Service
    public void Auth()
    {
        Social.localUser.Authenticate(ProcessAuthentication);
    }
    // User SignIn/SignOut callback
    void ProcessAuthentication(bool success)
    {
        // The service learns the result first; achievements load only after a successful sign-in.
        achis.AuthCallback(success);
        if (success)
            Social.LoadAchievements(ProcessLoadedAchievementsGooglePlay);
    }
    // Ios
    void ProcessLoadedAchievementsIOS(IAchievement[] achievements)
    {
        foreach (IAchievement achi in achievements)
        {
            if (!AchievementService.reportedAchievementIDs.Contains(achi.id))
            {
                AchievementService.reportedAchievementIDs.Add(achi.id);
            }
            if (!AchievementService.Achievements.ContainsKey(achi.id))
            {
                AchievementService.Achievements.Add(achi.id, achi);
            }
        }
        foreach (GameAchievement itm in AchievementService.Items)
        {
            if (!AchievementService.Achievements.ContainsKey(itm.id))
            {
                IAchievement achi = Social.CreateAchievement();
                achi.id = itm.id;
                AchievementService.Achievements.Add(achi.id, achi);
            }
        }

        DataFetched = true;
        achis.DataFetched.Value = true;
    }
    // Google play
    void ProcessLoadedAchievementsGooglePlay(IAchievement[] achievements)
    {
        // Only achievements the platform marks as completed count as reported, so an unlocked but
        // incomplete one is sent again by StartCheckingForAchievements.
        foreach (IAchievement achi in achievements) {
            if (achi.completed && !AchievementService.reportedAchievementIDs.Contains(achi.id))
            {
                AchievementService.reportedAchievementIDs.Add(achi.id);
            }
            if (!AchievementService.Achievements.ContainsKey(achi.id))
            {
                AchievementService.Achievements.Add(achi.id, achi);
            }
        }
        // Both flags are set after the collections are filled, so the reporting sweep sees the
        // full reported list.
        DataFetched = true;
        achis.DataFetched.Value = true;
    }

    public void ReportProgress(string id)
    {
        // A progress of 100 marks the achievement as fully completed; the call is skipped when no
        // user is signed in.
        if(Social.localUser.authenticated)
        {
            Social.ReportProgress(id, 100f, ProcessReportProgress);
        }
    }

    void ProcessReportProgress(bool success)
    {

    }

    public void ShowAchievementsUI()
    {
        Social.ShowAchievementsUI();
    }

    public void ShowLeaderboard()
    {
        Social.ShowLeaderboardUI();
    }

    public void ResetAchievements()
    {
    }

    public void Logout()
    {
        GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
    }
}
