/*
 * Boots the game from a fresh save directory and then again from the same one. The first start
 * must land on Main with character creation open and a saved new player; the second must load that
 * player back, past character creation, with the prestige menu open.
 */
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests
{
    [Fact]
    public void AFirstStartReachesMainWithANewPlayerAndSavesIt()
    {
        TestGame.Boot();

        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        Assert.Equal(0, TestGame.Player.TutorialStep.Value);
        Assert.Equal(Menu.CharacterCreation, TestGame.Get<UIState>().MenuOpen.Value);
        Assert.Equal("app_start", TestGame.Player.LastSavedBy);
        Assert.True(TestGame.Get<PlayFabSaveLoad>().LastOperationSuccessful.Value);
    }

    [Fact]
    public void ASecondStartLoadsTheSavedPlayer()
    {
        var dir = TestGame.Boot();
        var id = TestGame.Player.playerId;
        TestGame.Do("tap HudManager.CloseMenus done");
        Assert.Equal(1, TestGame.Player.TutorialStep.Value);
        TestGame.Wait(2f); // past the save throttle after the start's save
        TestGame.Quit();

        // Booting with the same directory reuses the save written before Quit.
        TestGame.Boot(dir);

        Assert.Equal(id, TestGame.Player.playerId);
        Assert.Equal(1, TestGame.Player.TutorialStep.Value);
        Assert.Equal(Menu.PrestigeGoLive, TestGame.Get<UIState>().MenuOpen.Value);
    }
}
