/*
 * Fills a Firebase parameter dictionary with player, game and session statistics as strings, while
 * the Facebook variant adds nothing. Dictionary.Add throws on a key that is already present, so
 * the caller must pass a dictionary that has none of these keys.
 */
using System.Collections.Generic;
using Zenject;

public class GlobalAnalyticsParameters : GameAnalyticsParameters
{
    [Inject] GameService game;
    [Inject] PlayerData player;
    [Inject] SessionService sessionService;

    public void AddFacebookParameters(Dictionary<string, object> p)
    {
    }

    public void AddFirebaseParameters(Dictionary<string, string> p)
    {
        p.Add("Ads_Session", player.AdsInSession.ToString());
        p.Add("Ads_Lifetime", player.AdsInLifetime.ToString());
        p.Add("Purchases", game.Player.PurchasesMade.ToString());

        p.Add("Current_Gems", player.Gems.Value.ToString());
        p.Add("Session_Number", player.SessionNumber.Value.ToString());
        p.Add("Prestiges", player.PrestigesDone.Value.ToString());
        p.Add("Lifetime_Gems", player.LifetimeGems.Value.ToString());

        p.Add("Max_Level", player.MaxLevelAchieved.Value.ToString());
        // A negative exponent is reported as 0.
        p.Add("Lifetime_Money_Exponent", UnityEngine.Mathf.Max((float)player.LifetimeLikes.Value.exponent, 0f).ToString());
        p.Add("Max_Plots_Opened", game.MostAgentsUnlocked.Value.ToString());

        // Ticks are converted to whole minutes, and the cast truncates, so 90 seconds is reported
        // as 1.
        p.Add("Minutes_In_Lifetime", ((int)System.TimeSpan.FromTicks(sessionService.TicksPlayedInLifetime()).TotalMinutes).ToString());
        p.Add("Minutes_In_Session", ((int)System.TimeSpan.FromTicks(sessionService.TicksInCurrentSession()).TotalMinutes).ToString());

        p.Add("Followers", player.Followers.ToString());

        p.Add("Clothes_Owned", player.OwnedItems.Count.ToString());
    }
}
