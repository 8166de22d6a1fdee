using System;
using Xunit;

/// <summary>The game's texts: the localization service the game is bound to (GenderedLocalizationService).</summary>
public class LocalizationTests
{
    [Fact]
    public void TextsSpeakToThePlayersGenderAndFillInTheirArguments()
    {
        TestGame.Boot(); // character creation is on screen
        var loc = TestGame.Get<LocalizationService>();
        Assert.IsType<GenderedLocalizationService>(loc);

        TestGame.Do("tap AvatarManager.SetAvatarGender FEMALE");
        Assert.Equal("Hey there, girl!", loc.Text("Tutorial.comment.hey"));
        Assert.Equal("Look at all those followers, queen!", loc.Text("Story.firstprestigedone.1"));

        TestGame.Do("tap AvatarManager.SetAvatarGender MALE");
        Assert.Equal("Hey there, dude!", loc.Text("Tutorial.comment.hey"));
        Assert.Equal("Profit x2 for Luna!", loc.Text("Agents.Multiplier.Milestone", 2, "Luna"));

        Assert.Throws<SystemException>(() => loc.Text("No.such.key"));
        Assert.Throws<SystemException>(() => loc.Text("Agents.Multiplier.Milestone", 2)); // an argument short
    }
}
