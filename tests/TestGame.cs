using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>Boots the game through the host's scene builders, as a user starts it, on a data folder of
/// its own, and reaches into it the way the host does.</summary>
public static class TestGame
{
    /// <summary>A new data folder (a new player), unless one is given (a returning player).</summary>
    public static string Boot(string dataDir = null, float seconds = 3f)
    {
        dataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataDir);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
        PlayerLoop.Reset();
        ((IList)typeof(MNPopup).GetField("shown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
        InitializationManager.EncounteredNetworkError = false;
        Scenes.Register();
        Commands.Boot();
        for (float t = 1f; t < seconds || (t < 10f && SceneManager.GetActiveScene().name != "Main"); t += 0.5f)
            PlayerLoop.RunFor(0.5f);
        return dataDir;
    }

    /// <summary>The app goes to the background and is closed, as the host's quit does.</summary>
    public static void Quit() => Commands.Execute("quit");

    public static string Do(string line) => Commands.Execute(line);

    public static void Wait(float seconds) => PlayerLoop.RunFor(seconds);

    /// <summary>A service of the running scene's container (or the project's).</summary>
    public static T Get<T>() where T : class => (T)Commands.Service(typeof(T));

    public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    public static PlayerData Player => Get<PlayerData>();

    /// <summary>What the host shows for a member (the part after " = ", without quotes).</summary>
    public static string Shown(string path)
    {
        var line = Do("show " + path);
        return line.Substring(line.IndexOf(" = ") + 3).Trim('"');
    }

    /// <summary>A serialized field of a component, as the scene holds it.</summary>
    public static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(owner);

    /// <summary>Past the tutorial, as its skip does once the character is made.</summary>
    public static void SkipTutorial()
    {
        if (Get<UIState>().MenuOpen.Value == Menu.CharacterCreation) Do("tap HudManager.CloseMenus done");
        Get<TutorialService>().SkipAllTutorials();
        Wait(1f);
    }
}
