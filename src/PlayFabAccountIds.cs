/*
 * Holds account identifiers. SocialPlatformAccountId pairs a social platform with an account id,
 * an optional token, an optional linked PlayFab id and a free string-to-string attribute map.
 * PlayFabAccountIds reads the PlayFab id and the Android, iOS, custom and Facebook ids from the
 * InfoResultPayload.AccountInfo object of a login reply.
 */
using System.Collections.Generic;

public class SocialPlatformAccountId {

    public SocialPlatform platform;
    public string id;
    public string token;
    public string linkedPlayFabId;

    public System.Collections.Generic.Dictionary<string, string> attributes = new System.Collections.Generic.Dictionary<string, string>();

    public SocialPlatformAccountId(SocialPlatform platform, string id, string token = "", string linkedPlayFabId = "")
    {
        this.platform = platform;
        this.id = id;
        this.token = token;
        this.linkedPlayFabId = linkedPlayFabId;
    }

    /// <summary>
    /// Gives a placeholder with platform NONE and empty strings, so callers can hold a value when
    /// no platform account is set.
    /// </summary>
    public static SocialPlatformAccountId None()
    {
        return new SocialPlatformAccountId(SocialPlatform.NONE, string.Empty, string.Empty, string.Empty);
    }
}

public class PlayFabAccountIds
{
    public PlayFabAccountIds(JSONObject loginData)
    {
        // Each id other than PlayFabId sits in its own nested info object under AccountInfo.
        var accountInfo = loginData.asJSONObject("InfoResultPayload").asJSONObject("AccountInfo");
        this.PlayFabId = accountInfo.asString("PlayFabId");
        this.AndroidDeviceId = accountInfo.asJSONObject("AndroidDeviceInfo").asString("AndroidDeviceId");
        this.IosDeviceId = accountInfo.asJSONObject("IosDeviceInfo").asString("IosDeviceId");
        this.CustomId = accountInfo.asJSONObject("CustomIdInfo").asString("CustomId");
        this.FacebookId = accountInfo.asJSONObject("FacebookInfo").asString("FacebookId");
    }

    public string PlayFabId;
    public string FacebookId;
    public string AndroidDeviceId;
    public string IosDeviceId;
    public string CustomId;
}
