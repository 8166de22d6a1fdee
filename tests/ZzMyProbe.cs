using System;
using System.Collections.Generic;
using Xunit;
public class ZzMyProbe
{
    [Fact]
    public void Probe()
    {
        if (Environment.GetEnvironmentVariable("PROBE") == null) return;
        TestGame.Boot("/tmp/probe/s1");
        TestGame.Do("tap HudManager.CloseMenus done");
        TestGame.SkipTutorial();
        var p = TestGame.Player;
        for (int i = 0; i < 6; i++) p.PrestigeBosses.Add(new Avatar());
        p.PrestigeLikes.Value = 1e8;
        TestGame.Get<FametubeService>().Prestige(new List<string>(), 0);
        TestGame.Wait(3f);
        p.StoriesSeen.Add("Emily.Story_1.S.1");
        p.StoriesSeen.Add("Jordan.Story_1.S.1");
        p.Location.Value = "Gym_1";
        p.Level.LevelNumber.Value = 81;
        TestGame.Do("tap HudManager.CloseMenus done");
        TestGame.Do("tap HudManager.CloseParentMenu done");
        TestGame.Wait(0.1f);
        TestGame.Quit();
    }
}
