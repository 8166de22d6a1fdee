/*
 * Holds another player's public data (id, avatar, leaderboard tier and timestamp) and converts it
 * to and from JSON using the same field names.
 */
using System;
public class PublicPlayerData
{
    public string playerId = string.Empty;
    public Avatar avatar = new Avatar();
    public TierID leaderboardTier;
    public long timestamp;

    public PublicPlayerData() { }

    public static PublicPlayerData JSONToPublicPlayerData(JSONObject json)
    {

        var playerData = new PublicPlayerData();
        playerData.playerId = json.asString("PlayerId");
        // Avatar.JSONToAvatar parses the field, with a new Avatar given as the fallback.
        playerData.avatar = json.asCustom("Avatar", Avatar.JSONToAvatar,() => new Avatar());
        // A missing TierID falls back to W1; a value that is not a TierID name makes Enum.Parse
        // throw.
        playerData.leaderboardTier = (TierID)Enum.Parse(typeof(TierID), json.asString("TierID", () => "W1"));
        playerData.timestamp = json.asLong("Timestamp");

        return playerData;
    }

    public JSONObject ToJSON()
    {
        JSONObject json = JSONObject.Create();
        json.AddField("PlayerId", playerId);
        json.AddField("Avatar", avatar.ToJSON());
        json.AddField("TierID", leaderboardTier.ToString());
        json.AddField("Timestamp", timestamp);
        return json;
    }
}
