/// <summary>
/// Serializable record of one prestige episode, written by toJSON and read back by
/// JSONToPrestigeEpisode under the same four keys.
/// </summary>
[System.Serializable]
public class PrestigeEpisode {
	public int episode;
	public string location;
	public Big.BigDouble likes;
	public int followers;

	public JSONObject toJSON() {
		var json = new JSONObject();
		json.AddField("Episode", episode);
		json.AddField("Location", location);
		// Likes is written in its string form.
		json.AddField("Likes", likes.ToString());
		json.AddField("Followers", followers);

		return json;
	}

	public static PrestigeEpisode JSONToPrestigeEpisode(JSONObject json) {
		var episode = new PrestigeEpisode();
		// Missing keys default to zero or empty instead of failing.
		episode.episode = json.asInt("Episode", () => 0);
		episode.location = json.asString("Location", () => string.Empty);
		episode.likes = json.asBigDouble("Likes", () => 0);
		episode.followers = json.asInt("Followers", () => 0);

		return episode;
	}
}
