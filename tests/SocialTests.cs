/*
 * Tests the player's Fametube display name, the daily rename limit and Facebook friend invites,
 * driven by TestGame's text commands "tap", "show" and "away". Banners subscribes to
 * UIState.Notifications and returns a list that fills as notifications arrive, so it must be
 * called before the action whose banner is checked. TakeName edits the server store in the folder
 * Boot returned, adding another account that already holds a given name.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using Facebook.Unity;
using PlayFab;
using UnityEngine.UI;
using Xunit;

public class SocialTests
{
    [Fact]
    public void TheFametubeAccountTakesAFreeNameOfThreeLettersOrMore()
    {
        var dir = TestGame.Boot();
        TakeName(dir, "Taken Name");
        var p = TestGame.Player;
        var banners = Banners();

        // Two letters is below the three-letter minimum, so no name is set.
        TestGame.Do("tap FametubeManager.NameInputField ab");
        TestGame.Do("tap FametubeManager.CheckNameField");
        Assert.Equal("", p.Avatar.DisplayName.Value ?? "");

        // "taken name" differs only in case from the stored "Taken Name" yet is refused, so the
        // check ignores case.
        TestGame.Do("tap FametubeManager.NameInputField taken name");
        TestGame.Do("tap FametubeManager.CheckNameField");
        Assert.Equal("", p.Avatar.DisplayName.Value ?? "");
        Assert.Equal(new[] { "That name is not allowed." }, banners);
        // A refused name also empties the input field.
        Assert.Equal("\"\"", Show("FametubeManager.NameInputField.text"));

        // Characters such as '*' and '!' are stripped, so "Star*Gazer!" is accepted as
        // "StarGazer".
        TestGame.Do("tap FametubeManager.NameInputField Star*Gazer!");
        TestGame.Do("tap FametubeManager.CheckNameField");
        Assert.Equal("StarGazer", p.Avatar.DisplayName.Value);
        Assert.True(TestGame.Field<Button>(TestGame.Find<FametubeManager>(), "CreateAccountButton").interactable);
        Assert.Equal("\"StarGazer\"", Show("FametubeManager.FameTubeAccountName.text"));
    }

    [Fact]
    public void AnAccountIsRenamedAtMostOnceADay()
    {
        TestGame.Boot();
        var p = TestGame.Player;
        TestGame.Do("tap FametubeManager.NameInputField StarGazer");
        TestGame.Do("tap FametubeManager.CheckNameField");
        var banners = Banners();

        TestGame.Do("tap FametubeManager.FameTubeAccountName Yo");
        TestGame.Do("tap FametubeManager.RenameAccount");
        // A too-short rename is refused with a banner and the shown name stays the same.
        Assert.Equal(new[] { "That name is too short." }, banners);
        Assert.Equal("\"StarGazer\"", Show("FametubeManager.FameTubeAccountName.text"));

        TestGame.Do("tap FametubeManager.FameTubeAccountName StarGazer"); // unchanged: nothing is sent
        TestGame.Do("tap FametubeManager.RenameAccount");
        // A zero timestamp means no rename has gone through.
        Assert.Equal(0, p.LastNameChangeTimestamp.Value);

        TestGame.Do("tap FametubeManager.FameTubeAccountName Moon Walker");
        TestGame.Do("tap FametubeManager.RenameAccount");
        Assert.Equal("Moon Walker", p.Avatar.DisplayName.Value);
        Assert.NotEqual(0, p.LastNameChangeTimestamp.Value);

        TestGame.Wait(2.5f);
        // After a rename the field turns non-interactable, and Do reports this instead of typing.
        Assert.Equal("FametubeManager.FameTubeAccountName is not interactable", TestGame.Do("tap FametubeManager.FameTubeAccountName Again"));
        TestGame.Wait(0.1f);
        Assert.Equal("You can change your name again in 24 hours.", banners[banners.Count - 1]);
        Assert.Equal("Moon Walker", p.Avatar.DisplayName.Value);

        TestGame.Do("away 86400"); // a day later, the field opens at its next minutely check
        // 61 seconds is enough for at least one of the once-a-minute checks to run.
        TestGame.Wait(61f);
        // Do's reply starts with "typed" when the field accepted the text.
        Assert.StartsWith("typed", TestGame.Do("tap FametubeManager.FameTubeAccountName Sun Runner"));
        TestGame.Do("tap FametubeManager.RenameAccount");
        Assert.Equal("Sun Runner", p.Avatar.DisplayName.Value);
    }

    [Fact]
    public void InvitingFacebookFriendsRaisesTheFriendBonus()
    {
        TestGame.Boot();
        var p = TestGame.Player;
        // Invites are set before login to show that they give no bonus until Facebook is logged
        // in.
        p.FriendsInvited.Value = 5;
        var banners = Banners();
        Assert.Equal("\"+0%\"", Show("FriendViewerManager.FriendBonusAmountText")); // not logged in: no bonus

        TestGame.Do("tap FriendViewerManager.AddFriendAgentButton"); // logs in first
        TestGame.Wait(0.5f);
        Assert.True(TestGame.Get<FacebookService>().IsLoggedToFacebook.Value);
        Assert.Equal(AccessToken.CurrentAccessToken.UserId, p.FBId.Value);
        Assert.Contains("Logged in to Facebook!", banners);
        // After login, 5 invites × 0.02 = +10%.
        Assert.Equal("\"+10%\"", Show("FriendViewerManager.FriendBonusAmountText"));

        TestGame.Wait(2f);
        TestGame.Do("tap FriendViewerManager.AddFriendAgentButton"); // the friend selector: nobody picked
        // Picking nobody still saves under this tag but leaves the invite count unchanged.
        Assert.Equal("fb_add_friend", p.LastSavedBy);
        Assert.Equal(5, p.FriendsInvited.Value);

        // Friends picked in the selector (the stand-in's selector has no friends to show).
        p.FBPlayers["200"] = new FBPlayer("200", "Known Friend", false);
        // Sends the request directly and routes its result to HandleAppRequestResult, just as the
        // selector would.
        FB.AppRequest("Come stream with me on Fametube!", new[] { "200" }, null, null, null, "", "Invite friends",
            result => TestGame.Get<FacebookService>().HandleAppRequestResult(result));
        TestGame.Wait(0.1f);
        Assert.Equal(6, p.FriendsInvited.Value);
        Assert.True(p.FBPlayers["200"].Invited);
        Assert.Contains("You invited 1 friends!", banners);
        Assert.Equal("\"6\"", Show("FriendViewerManager.FriendViewerAmountText"));
        // 6 invites × 0.02 = +12%.
        Assert.Equal("\"+12%\"", Show("FriendViewerManager.FriendBonusAmountText"));

        p.FriendsInvited.Value = 1000;
        TestGame.Wait(0.1f);
        // Uncapped, 1000 × 0.02 would show +2000%.
        Assert.Equal("\"+900%\"", Show("FriendViewerManager.FriendBonusAmountText")); // capped at MaxFriendBonusX
    }

    [Fact]
    public void InvitingTwoFacebookFriendsWhoDontPlayCountsTwoInvites()
    {
        var file = Path.Combine(Path.GetTempPath(), "fb-friends-" + System.Guid.NewGuid().ToString("N") + ".json");
        // Ann says she has not installed the game and Bob gives no installed field. Both still
        // count as invites, and each friend's name is kept.
        File.WriteAllText(file, "[{\"id\": \"200000000000002\", \"name\": \"Ann\", \"installed\": false}, {\"id\": \"200000000000003\", \"name\": \"Bob\"}]");
        System.Environment.SetEnvironmentVariable("FACEBOOK_FRIENDS_FILE", file);
        try
        {
            TestGame.Boot();
            var p = TestGame.Player;
            TestGame.Do("tap FriendViewerManager.AddFriendAgentButton"); // logs in
            TestGame.Wait(2f);
            TestGame.Do("tap FriendViewerManager.AddFriendAgentButton"); // the friend selector: both picked
            TestGame.Wait(0.5f);
            Assert.Equal(2, p.FriendsInvited.Value);
            Assert.True(p.FBPlayers["200000000000002"].Invited);
            Assert.Equal("Bob", p.FBPlayers["200000000000003"].Name);
            Assert.Equal("\"+4%\"", Show("FriendViewerManager.FriendBonusAmountText")); // 2 × FriendBonusX 0.02
        }
        finally
        {
            // Clearing the variable makes later Boots see the default friend list.
            System.Environment.SetEnvironmentVariable("FACEBOOK_FRIENDS_FILE", null);
        }
    }

    static List<string> Banners()
    {
        var seen = new List<string>();
        UniRx.ObservableExtensions.Subscribe(TestGame.Get<UIState>().Notifications, n => seen.Add(n.NotificationText));
        return seen;
    }

    /// <summary>
    /// Do answers "path = value", and this keeps the text after the first " = ".
    /// </summary>
    static string Show(string path) => TestGame.Do("show " + path).Split(" = ")[1];

    /// <summary>Another player of the title already goes by that name (as the PlayFab stand-in keeps it).</summary>
    static void TakeName(string dir, string name)
    {
        // Reads, edits and rewrites the whole store. The added account has no statistics, so it
        // only claims the name.
        var path = Path.Combine(dir, PlayFabServer.StoreFileName);
        var store = JsonNode.Parse(File.ReadAllText(path));
        store["Accounts"]["00000000000000AA"] = new JsonObject
        {
            ["PlayFabId"] = "00000000000000AA",
            ["DisplayName"] = name,
            ["UserData"] = new JsonObject(),
            ["Statistics"] = new JsonObject(),
            ["Friends"] = new JsonArray()
        };
        File.WriteAllText(path, store.ToJsonString());
    }
}
