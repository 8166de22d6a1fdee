using UnityEngine;
using System.Collections.Generic;

public class FBPlayer  
{
    public FBPlayer(string id = "", string name = "", bool playing = false, bool invited = false)
    {
        Id = id;
		Name = name;
		Playing = playing;
        Invited = invited;
		GiftTimeStamp = 0;
    }
    public string Id { get; set; }
    public bool Playing { get; set; }
    public bool Invited { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Neither the constructor nor the JSON conversion sets this, so it stays null until assigned
    /// elsewhere.
    /// </summary>
    public Texture2D ProfilePicture { get; set; }
	public long GiftTimeStamp { get; set; } 

	/// <summary>
	/// Converts a keyed JSONObject into a dictionary of FBPlayers.
	/// </summary>
	/// <returns>The converted FBPlayer dictionary</returns>
	/// <param name="obj">OBJ.</param>
	public static Dictionary<string, FBPlayer> JSONToFBPlayers(JSONObject obj)
	{
		var ret = new Dictionary<string, FBPlayer>();
		foreach (var key in obj.keys)
		{
			// Dictionary.Add throws if a key repeats, so one duplicate key aborts the whole
			// conversion. The map key is the JSON key, not the player's Id field.
			ret.Add(key, JSONToFBPlayer(obj[key]));
		}
		return ret;
	}

	/// <summary>
	/// Converts a JSONObject into a FBPlayer.
	/// </summary>
	/// <returns>The converted object to a FBPlayer</returns>
	/// <param name="player">Player.</param>
	static private FBPlayer JSONToFBPlayer(JSONObject player)
	{
		var fbPlayer = new FBPlayer(string.Empty, string.Empty, false, false);
		// Each missing field falls back to empty or false, or 0 for GiftTimeStamp.
		fbPlayer.Id = JSONExtracting.asString(player, "Id", () => { return string.Empty; });
		fbPlayer.Name = JSONExtracting.asString(player, "Name", () => { return string.Empty; });
		fbPlayer.Playing = JSONExtracting.asBool(player, "Playing", () => { return false; });
		fbPlayer.Invited = JSONExtracting.asBool(player, "Invited", () => { return false; });
		fbPlayer.GiftTimeStamp = JSONExtracting.asLong(player, "GiftTimeStamp", () => { return 0L; });
		return fbPlayer;

	}

}
