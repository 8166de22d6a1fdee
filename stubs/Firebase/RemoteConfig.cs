// Stand-in for Firebase Remote Config (Firebase.RemoteConfig): a fetch reads the values from the local
// JSON file (an object of key -> string) named by the environment variable REMOTE_CONFIG_FILE, none when
// it is unset, and completes with Success on the next frame, on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.RemoteConfig
{
    public enum LastFetchStatus { Success, Failure, Pending }

    public sealed class ConfigInfo
    {
        public LastFetchStatus LastFetchStatus { get; internal set; } = LastFetchStatus.Pending;
    }

    public class ConfigSettings
    {
        public bool IsDeveloperMode { get; set; }
    }

    public struct ConfigValue
    {
        internal ConfigValue(string value) { StringValue = value ?? ""; }

        public string StringValue { get; }
    }

    public sealed class FirebaseRemoteConfig
    {
        static Dictionary<string, string> fetched;
        static Dictionary<string, string> active = new Dictionary<string, string>();

        FirebaseRemoteConfig() { }

        public static ConfigSettings Settings { get; set; } = new ConfigSettings();

        public static ConfigInfo Info { get; } = new ConfigInfo();

        public static IEnumerable<string> Keys => active.Keys.ToList();

        public static ConfigValue GetValue(string key) =>
            new ConfigValue(active.TryGetValue(key, out var value) ? value : "");

        /// <summary>Makes the last fetched values the active ones; false when there was nothing new.</summary>
        public static bool ActivateFetched()
        {
            if (fetched == null) return false;
            active = fetched;
            fetched = null;
            return true;
        }

        /// <summary>Fetches on the next frame. The task's continuations (ContinueWith) run on the main
        /// thread when it completes, as Unity's main-thread dispatch would run them.</summary>
        public static MainThreadTask FetchAsync(TimeSpan cacheExpiration)
        {
            var task = new MainThreadTask(() =>
            {
                try
                {
                    fetched = ReadFile();
                    Info.LastFetchStatus = LastFetchStatus.Success;
                }
                catch (Exception e)
                {
                    Info.LastFetchStatus = LastFetchStatus.Failure;
                    Debug.LogError("Remote Config: cannot read " + Environment.GetEnvironmentVariable("REMOTE_CONFIG_FILE") + ": " + e.Message);
                    throw;
                }
            });
            UnityEngine.Purchasing.UnityPurchasing.NextFrame(task.Run);
            return task;
        }

        static Dictionary<string, string> ReadFile()
        {
            var file = Environment.GetEnvironmentVariable("REMOTE_CONFIG_FILE");
            var values = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(file)) return values;
            using (var doc = JsonDocument.Parse(File.ReadAllText(file)))
                foreach (var p in doc.RootElement.EnumerateObject())
                    values[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
            return values;
        }
    }

    /// <summary>A task that runs and completes on the main thread, and whose ContinueWith continuations
    /// run there right after it (a plain Task would hand them to the thread pool).</summary>
    public sealed class MainThreadTask : Task
    {
        readonly List<MainThreadTask> continuations = new List<MainThreadTask>();

        internal MainThreadTask(Action body) : base(body) { }

        public new MainThreadTask ContinueWith(Action<Task> continuationAction)
        {
            var next = new MainThreadTask(() => continuationAction(this));
            if (IsCompleted) next.Run();
            else continuations.Add(next);
            return next;
        }

        internal void Run()
        {
            RunSynchronously();
            foreach (var next in continuations) next.Run();
            continuations.Clear();
        }
    }
}
