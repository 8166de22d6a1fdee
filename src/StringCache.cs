// The game's config cache: remote-config strings kept on the device between runs.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// Keys and strings (the "Settings" JSON, "Config/table" TSV tables) kept in a JSON file under
/// Application.persistentDataPath, so the last fetched config still applies on the next start.
/// All instances share the one store; TSVParser reads it too.
/// </summary>
public class StringCache
{
    const string FileName = "config_cache.json";

    static readonly object gate = new object();
    static string loadedFrom;
    static Dictionary<string, string> entries;

    public void Cache(string key, string value)
    {
        lock (gate)
        {
            if (value == null) Entries().Remove(key);
            else Entries()[key] = value;
            Save();
        }
    }

    /// <summary>The cached string, or null.</summary>
    public string Get(string key) => Stored(key);

    public void Empty()
    {
        lock (gate)
        {
            Entries().Clear();
            Save();
        }
    }

    /// <summary>The cached string, or null.</summary>
    public static string Stored(string key)
    {
        lock (gate)
        {
            return Entries().TryGetValue(key, out var value) ? value : null;
        }
    }

    static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

    /// <summary>The entries of the current data folder's file (read again when the folder changes).</summary>
    static Dictionary<string, string> Entries()
    {
        var path = FilePath;
        if (entries == null || path != loadedFrom)
        {
            loadedFrom = path;
            entries = new Dictionary<string, string>();
            try
            {
                if (File.Exists(path))
                    entries = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? entries;
            }
            catch (JsonException e)
            {
                Debug.LogWarning("Config cache unreadable, starting empty: " + e.Message);
            }
        }
        return entries;
    }

    static void Save()
    {
        File.WriteAllText(loadedFrom, JsonSerializer.Serialize(entries));
    }
}
