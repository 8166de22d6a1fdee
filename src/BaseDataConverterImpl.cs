/// <summary>
/// Turns save data into BaseData and back. Subclasses create their data type and add their own
/// fields; this class reads and writes BaseData's saved fields in the JSON object it is given (the
/// "Base" group). A field missing from the JSON keeps the value the data already holds, so the
/// first timestamps set before a new player's empty save is read stay; only dataVersion reads as
/// 0 when missing. fillJson always writes the current GameSettings.DATA_VERSION.
/// </summary>
public abstract class BaseDataConverterImpl
{
    public abstract BaseData Create();

    public virtual void fillBaseData(JSONObject json, BaseData data)
    {
        data.playerId = json.asString("playerId", () => data.playerId);
        data.LastSaved = json.asLong("LastSaved", () => data.LastSaved);
        data.LastSavedBy = json.asString("LastSavedBy", () => data.LastSavedBy);
        data.dataVersion = json.asInt("dataVersion", () => 0);

        data.SoundsOn.Value = json.asBool("SoundsOn", () => data.SoundsOn.Value);
        data.MusicOn.Value = json.asBool("MusicOn", () => data.MusicOn.Value);
        data.Language = json.asString("Language", () => data.Language);

        data.FBId.Value = json.asString("FBId", () => data.FBId.Value);
        data.NotificationDecision.Value = json.asBool("NotificationDecision", () => data.NotificationDecision.Value);

        data.InstallTime = json.asLong("InstallTime", () => data.InstallTime);
        data.LastSessionStart.Value = json.asLong("LastSessionStart", () => data.LastSessionStart.Value);
        data.SessionNumber.Value = json.asInt("SessionNumber", () => data.SessionNumber.Value);
        data.DaysRetained.Value = json.asInt("DaysRetained", () => data.DaysRetained.Value);
        data.TicksPlayed = json.asLong("TicksPlayed", () => data.TicksPlayed);

        data.HasReviewed.Value = json.asBool("HasReviewed", () => data.HasReviewed.Value);
        data.ReviewState.Value = json.asString("ReviewState", () => data.ReviewState.Value);

        data.PurchasesMade.Value = json.asInt("PurchasesMade", () => data.PurchasesMade.Value);
        data.AdsInLifetime.Value = json.asInt("AdsInLifetime", () => data.AdsInLifetime.Value);
    }

    public virtual void fillJson(JSONObject json, BaseData data)
    {
        json.AddField("playerId", data.playerId);
        json.AddField("LastSaved", data.LastSaved);
        json.AddField("LastSavedBy", data.LastSavedBy);
        json.AddField("dataVersion", GameSettings.DATA_VERSION);

        json.AddField("SoundsOn", data.SoundsOn.Value);
        json.AddField("MusicOn", data.MusicOn.Value);
        json.AddField("Language", data.Language);

        json.AddField("FBId", data.FBId.Value);
        json.AddField("NotificationDecision", data.NotificationDecision.Value);

        json.AddField("InstallTime", data.InstallTime);
        json.AddField("LastSessionStart", data.LastSessionStart.Value);
        json.AddField("SessionNumber", data.SessionNumber.Value);
        json.AddField("DaysRetained", data.DaysRetained.Value);
        json.AddField("TicksPlayed", data.TicksPlayed);

        json.AddField("HasReviewed", data.HasReviewed.Value);
        json.AddField("ReviewState", data.ReviewState.Value);

        json.AddField("PurchasesMade", data.PurchasesMade.Value);
        json.AddField("AdsInLifetime", data.AdsInLifetime.Value);
    }
}
