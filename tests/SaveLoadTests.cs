/*
 * Covers persistence through the PlayFab save. A change must survive quitting and booting again
 * from the same directory. Saves come at start, on pause, periodically and on demand, and a save
 * within the two-second throttle is dropped. Boot returns the directory holding the server store,
 * and passing it back reloads the same account. A failing server, switched by the static
 * PlayFabServer.Fail flag, sends the game back to the Initialize scene with a retry popup, and the
 * retry reloads the last state the server accepted.
 */
using Big;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SaveLoadTests
{
    [Fact]
    public void WhatThePlayerHasWhenTheAppGoesAwayIsBackOnTheNextStart()
    {
        var dir = TestGame.Boot();
        TestGame.Do("tap HudManager.CloseMenus done"); // past character creation
        var p = TestGame.Player;
        var id = p.playerId;
        p.Coins.Value = new BigDouble(123456);
        p.Gems.Value = 78;
        p.Level.LevelNumber.Value = 23;
        p.Level.StageNumber.Value = 4;
        foreach (var slot in new[] { p.SlotStates[0], p.SlotStates[2] })
            p.AgentStates.Find(a => a.Agent == slot.Agent.Value).Discovered.Value = true; // met through their stories
        p.SlotStates[0].InvestmentLevel.Value = 5;
        p.SlotStates[2].InvestmentLevel.Value = 2;
        p.Avatar.gender = Avatar.Gender.MALE;
        p.Avatar.skinColor.Value = EquippableItemParser.HexToColor("8D5524");
        p.Avatar.EquippedItems[EquippableItemType.Hair] = "m_hair_03";
        TestGame.Wait(2f); // past the save throttle after the start's save

        TestGame.Quit(); // the app goes to the background (app_pause save), then is closed
        Assert.Equal("app_pause", p.LastSavedBy);

        // Booting with the same directory loads the same account from the stored server data, so
        // everything checked below must come back from the save.
        TestGame.Boot(dir);
        p = TestGame.Player;
        Assert.Equal(id, p.playerId);
        Assert.Equal(new BigDouble(123456), p.Coins.Value);
        Assert.Equal(78, p.Gems.Value);
        Assert.Equal(23, p.Level.LevelNumber.Value);
        Assert.Equal(4, p.Level.StageNumber.Value);
        Assert.Equal(5, p.SlotStates[0].InvestmentLevel.Value);
        // Slot 1 was never invested and stays at zero.
        Assert.Equal(0, p.SlotStates[1].InvestmentLevel.Value);
        Assert.Equal(2, p.SlotStates[2].InvestmentLevel.Value);
        Assert.Equal(Avatar.Gender.MALE, p.Avatar.gender);
        // Read back as hex so the colour is compared in the same form it was set.
        Assert.Equal("8D5524", EquippableItemParser.ColorToHex(p.Avatar.skinColor.Value));
        Assert.Equal("m_hair_03", p.Avatar.EquippedItems[EquippableItemType.Hair]);
    }

    [Fact]
    public void AMinuteOfPlayIsSaved()
    {
        TestGame.Boot();
        Assert.Equal("app_start", TestGame.Player.LastSavedBy);
        // Fifty seconds in, only the start's save has run; by 62 seconds the periodic save has
        // replaced it.
        TestGame.Wait(50f);
        Assert.Equal("app_start", TestGame.Player.LastSavedBy);
        TestGame.Wait(12f);
        Assert.Equal("periodic_save", TestGame.Player.LastSavedBy);
    }

    [Fact]
    public void SavesWithinTwoSecondsAreDroppedAndAFailedSaveRestartsTheGameWithARetryDialog()
    {
        TestGame.Boot();
        var saveLoad = TestGame.Get<PlayFabSaveLoad>();
        var p = TestGame.Player;
        // Waits out the throttle from the start's save so that the first save below is sent.
        TestGame.Wait(2f);

        p.Coins.Value = new BigDouble(500);
        saveLoad.Save(p, "first");
        long version = p.PlayFabUserDataVersion;
        p.Coins.Value = new BigDouble(900);
        saveLoad.Save(p, "second"); // within the throttle: not sent
        // An unchanged data version shows that the second save never reached the server.
        Assert.Equal(version, p.PlayFabUserDataVersion);

        // Just past the two-second window, so the third save is sent and fails.
        TestGame.Wait(2.1f);
        PlayFabServer.Fail = true;
        try
        {
            saveLoad.Save(p, "third");
            Assert.False(saveLoad.LastOperationSuccessful.Value);
            TestGame.Wait(1f);
            Assert.Equal("Initialize", SceneManager.GetActiveScene().name);
            Assert.StartsWith("No connection", MNPopup.Showing?.ToString());

            PlayFabServer.Fail = false;
            Assert.Equal("pressed Retry", TestGame.Do("popup Retry"));
            TestGame.Wait(3f);
        }
        finally
        {
            // The flag is static, so it is cleared even when an assertion throws, keeping later
            // tests' saves working.
            PlayFabServer.Fail = false;
        }
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        Assert.Equal(new BigDouble(500), TestGame.Player.Coins.Value); // the last save that reached the server
    }
}
