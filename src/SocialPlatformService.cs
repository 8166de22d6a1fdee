using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Other players' public data (avatar, name, leaderboard tier), as the leaderboards bring them in:
/// the pool that bosses, goal avatars and the superstar are taken from.
/// </summary>
public class SocialPlatformService
{
    public const string AVATAR_DATA_KEY = "Avatar";

    [Inject(Id = "Root")] private GameObject root;
    [Inject] private PlayerData player;
    [Inject] private PlayFabClient playFabClient;
    [Inject] private TimeService timeService;
    [Inject] private FollowersLeaderboardService leaderboardService;
    [Inject] private AvatarAssetManager avatarAssetManager;

    /// <summary>
    /// Public data by PlayFab id of every other player met on a leaderboard.
    /// </summary>
    public ReactiveDictionary<string, PublicPlayerData> AvailablePlayers = new ReactiveDictionary<string, PublicPlayerData>();

    private HashSet<string> fetching = new HashSet<string>();
    private Avatar superstar;
    private bool savedBossOffered;

    /// <summary>
    /// Loads the public avatar of a player into AvailablePlayers, once; a failed load is dropped
    /// and may be asked again.
    /// </summary>
    public void FetchPlayerPublicDataById(string playerId, TierID tier, string displayName)
    {
        if (playerId == player.playerId || AvailablePlayers.ContainsKey(playerId) || !fetching.Add(playerId))
        {
            return;
        }

        playFabClient.GetUserData(playerId, new List<string> { AVATAR_DATA_KEY })
            .Select(data => JSONObject.Create(data.asJSONObject("Data").asJSONObject(AVATAR_DATA_KEY).asString("Value")))
            .Select(avatarJSON =>
            {
                var avatar = Avatar.JSONToAvatar(avatarJSON);
                avatar.DisplayName.Value = displayName;
                return new PublicPlayerData
                {
                    playerId = playerId,
                    avatar = avatar,
                    leaderboardTier = tier,
                    timestamp = timeService.NowTicks()
                };
            })
            .Finally(() => fetching.Remove(playerId))
            .CatchIgnore((Exception e) => Debug.LogWarning("No public data for player " + playerId + ": " + e.Message))
            .Subscribe(pd => AvailablePlayers[playerId] = pd)
            .AddTo(root);
    }

    /// <summary>
    /// The superstar: the best placed player on the global leaderboard whose avatar is known, else
    /// the first NPC. The same avatar for the rest of the session.
    /// </summary>
    public Avatar GetSuperstarAvatar()
    {
        if (superstar == null)
        {
            var top = (leaderboardService.GlobalLeaderboardPlayers.Value ?? new List<LeaderboardEntry>())
                .Where(le => le.PlayerId != player.playerId && AvailablePlayers.ContainsKey(le.PlayerId))
                .OrderBy(le => le.Position)
                .FirstOrDefault();
            superstar = top != null
                ? AvailablePlayers[top.PlayerId].avatar
                : NpcParser.NpcToAvatar(avatarAssetManager.Npcs.Values.First());
        }
        return superstar;
    }

    /// <summary>
    /// An opponent whose leaderboard tier fits the difficulty: two tiers below the player's for
    /// veryEasy, one below for easy, the player's own for normal, one above for hard, two above for
    /// impossible (the nearest tier that has players). The boss saved with the player is offered
    /// first, so it stays the same across a restart. With nobody available, an NPC in that tier.
    /// </summary>
    public PublicPlayerData GetNextBossByDifficulty(BossDifficulty difficulty)
    {
        if (!savedBossOffered)
        {
            savedBossOffered = true;
            if (player.NextBoss != null && !string.IsNullOrEmpty(player.NextBoss.avatar.DisplayName.Value))
            {
                return player.NextBoss;
            }
        }

        var tiers = (TierID[])Enum.GetValues(typeof(TierID));
        int target = Mathf.Clamp((int)leaderboardService.CurrentLeaderboardTier.Value.Id + TierOffset(difficulty), (int)tiers.Min(), (int)tiers.Max());

        var candidates = AvailablePlayers.Values.Where(p => p.playerId != player.playerId).ToList();
        if (candidates.Count > 0)
        {
            int nearest = candidates.Min(p => Math.Abs((int)p.leaderboardTier - target));
            var fitting = candidates.Where(p => Math.Abs((int)p.leaderboardTier - target) == nearest).ToList();
            return fitting[UnityEngine.Random.Range(0, fitting.Count)];
        }

        var npcs = avatarAssetManager.Npcs.Values.ToList();
        var npc = npcs[UnityEngine.Random.Range(0, npcs.Count)];
        return new PublicPlayerData
        {
            playerId = string.Empty,
            avatar = NpcParser.NpcToAvatar(npc),
            leaderboardTier = (TierID)target,
            timestamp = timeService.NowTicks()
        };
    }

    private static int TierOffset(BossDifficulty difficulty)
    {
        switch (difficulty)
        {
            case BossDifficulty.veryEasy: return -2;
            case BossDifficulty.easy: return -1;
            case BossDifficulty.hard: return 1;
            case BossDifficulty.impossible: return 2;
            default: return 0;
        }
    }
}
