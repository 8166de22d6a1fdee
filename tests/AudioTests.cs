/*
 * Boots the game and checks its audio by listening where the mixer would: a Mixer registers with
 * AudioController for chosen event names and records every event handed to it. Each test drives
 * the game through host commands, then compares the recorded names, their float parameters or
 * MusicController's current track. Every test starts from a fresh data folder; the first also
 * reboots on that same folder, so a music setting saved before quitting must hold after the
 * restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Music and sound: the game's audio events (MusicService, GameAudioEvents, the triggers) through
/// AudioController to the music it plays.</summary>
public class AudioTests
{
    /// <summary>What the audio mixer would hear: every event of the given names that AudioController hands on.</summary>
    sealed class Mixer : IEventListener
    {
        /// <summary>
        /// Heard keeps every event in arrival order, across all registered names, for the Mixer's
        /// lifetime, so counts add up over a whole test.
        /// </summary>
        public readonly List<IEvent> Heard = new List<IEvent>();

        /// <summary>
        /// AudioController.Instance must already exist, so a Mixer is only made after Boot.
        /// </summary>
        public Mixer(params string[] names)
        {
            foreach (var name in names) AudioController.Instance.RegisterListener(this, name);
        }

        public bool HandleEvent(IEvent evt)
        {
            Heard.Add(evt);
            return true;
        }

        /// <summary>
        /// Values filters by event name and keeps arrival order; for example, the ambience test
        /// expects 0.5, 0 and 1 in that order.
        /// </summary>
        public float[] Values(string name) => Heard.Where(e => e.GetName() == name).Select(e => e.GetAudioFloatParameter()).ToArray();
    }

    static string CurrentTrack() => TestGame.Shown("MusicController.currentMusicTrack.name");

    [Fact]
    public void TheLocationsTrackPlaysThePrestigeScreenSwitchesItAndMusicSwitchedBackOnRestartsIt()
    {
        // The folder is kept so the second boot loads the same saved player.
        var dir = TestGame.Boot();
        TestGame.Do("tap HudManager.CloseMenus done");
        Assert.Equal("Nightclub_1", CurrentTrack());

        // The prestige screen changes the music over at the next bar line.
        TestGame.Do("tap HudManager.OpenMenu PrestigeEntry");
        TestGame.Wait(2f);
        Assert.Equal("Prestige", CurrentTrack());

        TestGame.Do("tap SettingsManager.MusicToggle"); // off
        TestGame.Wait(3f);
        TestGame.Quit();
        // Quit has run first, so the music-off setting is read back from the saved data.
        TestGame.Boot(dir); // a player who starts with the music off hears none
        Assert.Null(TestGame.Find<MusicController>().currentMusicTrack);
        TestGame.Do("tap SettingsManager.MusicToggle"); // on again
        TestGame.Wait(0.5f);
        Assert.Equal("Nightclub_1", CurrentTrack());
    }

    [Fact]
    public void GoingToALocationQueuesItsMusicAndAmbienceOnlyWhileTheyAreSwitchedOn()
    {
        TestGame.Boot();
        TestGame.Do("tap HudManager.CloseMenus done"); // the map opens to pick where to stream
        // The Mixer is made only after character creation closes, so events from earlier are not
        // recorded.
        var mixer = new Mixer("Nightclub_1_Enter", "Nightclub_1_Ambient");
        TestGame.Do("tap MapManager.Locations.0");
        TestGame.Do("tap MapManager.GoToLocationButton");
        TestGame.Wait(0.1f);
        // Sorting by name means only which two events arrived is checked, not their order.
        Assert.Equal(new[] { "Nightclub_1_Ambient", "Nightclub_1_Enter" }, mixer.Heard.Select(e => e.GetName()).OrderBy(n => n));

        TestGame.Do("tap SettingsManager.MusicToggle"); // off
        TestGame.Do("tap SettingsManager.SoundToggle"); // off
        TestGame.Do("tap HudManager.OpenMenu Map");
        TestGame.Do("tap HudManager.OpenMenu PrestigeGoLive");
        TestGame.Do("tap MapManager.Locations.0");
        TestGame.Do("tap MapManager.GoToLocationButton");
        TestGame.Wait(0.1f);
        // Heard still holds the two events from the first visit, so a count of two means the
        // second visit added none.
        Assert.Equal(2, mixer.Heard.Count); // nothing more while both are off
    }

    [Fact]
    public void AmbienceFollowsTheMenusAndTheSoundSwitchesAndTapsReachTheMixer()
    {
        TestGame.Boot();
        TestGame.Do("tap HudManager.CloseMenus done");
        TestGame.SkipTutorial();
        var mixer = new Mixer("Ambience", "Sounds", "PlayerActivity");

        TestGame.Do("tap HudManager.OpenMenu Agents");
        TestGame.Do("tap HudManager.OpenMenu Shop");
        TestGame.Do("tap HudManager.CloseParentMenu back");
        TestGame.Do("tap SettingsManager.SoundToggle");
        TestGame.Wait(0.1f);
        // Three Ambience values are expected, in the order heard, across the Agents and Shop menus
        // and the back; the sound toggle reaches the mixer as one Sounds event carrying 0.
        Assert.Equal(new[] { 0.5f, 0f, 1f }, mixer.Values("Ambience"));
        Assert.Equal(new[] { 0f }, mixer.Values("Sounds"));

        TestGame.Do("tap TappingProfitManager.gameObject");
        TestGame.Wait(1f);
        Assert.Equal(1f, mixer.Values("PlayerActivity").Last()); // the activity climbs after a tap...
        TestGame.Wait(3f);
        Assert.Equal(0f, mixer.Values("PlayerActivity").Last()); // ...and falls back once the taps stop
    }

    [Fact]
    public void SoundTriggersQueueTheirEventAtTheirMomentAndMusicTriggersPlayStingers()
    {
        TestGame.Boot();
        var mixer = new Mixer("DoorClose", "Whoosh");
        var controller = TestGame.Find<MusicController>();
        var stingerGo = new GameObject("Fanfare");
        stingerGo.transform.SetParent(controller.transform, false);
        var stinger = stingerGo.AddComponent<MusicStinger>();
        stinger.stinger = new MusicObject { name = "FanfareClip", audioClip = new AudioClip() }; // the event is the stinger's own name
        // The controller is disabled and re-enabled around the assignment so the new stinger list
        // is in place when it is enabled again.
        controller.enabled = false;
        controller.musicStingers = new[] { stinger };
        controller.enabled = true;
        TestGame.Wait(0.1f);

        var holder = new GameObject("Prefabs");
        // Children of an inactive holder are inactive in the hierarchy, so the prefab itself never
        // fires its enable or start triggers; only the instantiated copy does.
        holder.SetActive(false);
        var prefab = new GameObject("Popup");
        prefab.transform.SetParent(holder.transform, false);
        var onDisable = prefab.AddComponent<AudioEventTrigger>();
        onDisable.audioEventName = "DoorClose";
        onDisable.eventTrigger = AUDIOEVENTTRIGGER.OnDisable;
        var onEnable = prefab.AddComponent<AudioEventTriggerOnEnable>();
        onEnable.audioEventName = "Whoosh";
        // Events from this trigger carry no parent game object, as checked below.
        onEnable.ignoreGameObject = true;
        var music = prefab.AddComponent<MusicEventTrigger>();
        music.musicEventName = "Fanfare";
        music.eventTrigger = AUDIOEVENTTRIGGER.OnStart;

        var popup = TestGame.Get<GameInstantiator>().Instantiate(prefab);
        TestGame.Wait(0.1f);
        // Turning the copy off and on fires the disable trigger, then the enable trigger a second
        // time.
        popup.SetActive(false);
        popup.SetActive(true);
        TestGame.Wait(0.1f);

        // The expected order is the first enable, the disable, then the second enable.
        Assert.Equal(new[] { "Whoosh", "DoorClose", "Whoosh" }, mixer.Heard.Select(e => e.GetName()));
        Assert.All(mixer.Heard.Where(e => e.GetName() == "Whoosh"), e => Assert.Null(e.GetParentGameObject()));
        var closed = mixer.Heard.Single(e => e.GetName() == "DoorClose");
        Assert.Same(popup, closed.GetParentGameObject());
        Assert.Equal(AUDIOEVENTACTION.Play, (AUDIOEVENTACTION)closed.GetAudioEventAction());
        TestGame.Wait(2f); // the music's next bar line
        Assert.True(stinger.stinger.audioSource.isPlaying); // the start of the popup played its stinger once
    }
}
