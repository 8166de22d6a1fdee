/*
 * Turns remote or inline JSON config into a flat list of string key/value pairs that can be handed
 * one at a time to the injected string cache. The Firebase path and the raw-content path both
 * build a list of JSON messages and run it through the same two steps. Every "Config" object is
 * flattened into "Config/"-prefixed entries, and all "Settings" objects are merged into one
 * "Settings" entry that holds serialized JSON. Config pairs come first in the returned list,
 * followed by at most one Settings pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using Zenject;

public class ConfigLoader
{
    [Inject]
    private StringCache configCache;

    public IObservable<string> configMessagesHARDCODED()
    {
        // Inline sample in the shape parseConfig expects: a "content" array whose items each carry
        // either a "Config" or a "Settings" object.
        const string config = @"
{
	""content"": [
		{
			""Config"": {
				""ingredients"": ""ingredientName\tingredientUnlockPrice\tingredientInitialPrice\tingredientPriceMultiplier\tingredientInitialProfit\tingredientInitialTime\r\n1\t0\t3\t1.1\t1\t0.6\r\n2\t6000\t60\t1.2\t15\t6\r\n3\t720\t720\t1.3\t180\t18\r\n4\t42000\t42000\t1.4\t21000\t54\r\n5\t2.10E+07\t2.10E+06\t1.5\t1.05E+06\t162\r\n6\t3.14E+09\t3.14E+07\t1.6\t1.57E+07\t486\r\n7\t1.99E+12\t1.99E+08\t1.7\t9.95E+07\t1458\r\n8\t7.00E+16\t7.00E+08\t1.8\t3.50E+08\t4374\r\n9\t8.88E+20\t8.88E+09\t1.9\t4.44E+09\t13122""
			}
		},
		{
			""Settings"": {
				""CarnivalDuration"": 1,
				""bar"": 1
			}
		},
		{
			""Settings"": {
				""foo"": 666,
				""baz"": 666
			}
		}
	]
}";

        return Observable.Return(config);
    }

    public void cache(KeyValuePair<string, string> kv)
    {
        configCache.Cache(kv.Key, kv.Value);
    }

    public List<KeyValuePair<string, string>> parseConfigsFromFirebase()
    {
        // Fetched values are activated before Keys and values are read, so the parse below sees
        // the latest fetched set.
        Firebase.RemoteConfig.FirebaseRemoteConfig.ActivateFetched();
        var keys = Firebase.RemoteConfig.FirebaseRemoteConfig.Keys;
        // nonEmpty only feeds the debug log; the parse below still reads every key, including keys
        // with empty values.
        var nonEmpty = keys.Where(key => Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue(key).StringValue != System.String.Empty)
            .ToArray();
        Debuggable.debug(this, $"FIREBASECONFIGS: {keys.Count()}, nonEmpty: {string.Join(",", nonEmpty)}");
        // Each remote key's value is parsed as one JSON message, playing the role of one item of
        // the "content" array in parseConfig.
        var configContent = keys.Select(key
                => Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue(key).StringValue)
            .Select(raw => JSONObject.Create(raw, -2, false, false))
            .ToList();
            
        return configs(configContent)
            .Concat(gameSettings(configContent))
            .ToList();
    }

    public List<KeyValuePair<string, string>> parseConfig(string content)
    {
        var json = JSONObject.Create(content, -2, false, false);
        var messages = json.asJSONObject("content", JSONObject.Type.ARRAY).list;
        return configs(messages)
            .Concat(gameSettings(messages))
            .ToList();
    }

    protected List<KeyValuePair<string, string>> gameSettings(List<JSONObject> messages)
    {
        var result = new List<KeyValuePair<string, string>>();
        var settingsJSON = JSONObject.obj;
        // Messages without a "Settings" field map to null and are dropped; the remaining Settings
        // objects are merged in reverse order of appearance.
        messages
            .Select(m => m.asCustom("Settings", e => e, () => null))
            .Where(m => m != null)
            .Reverse()
            .ToList()
            .ForEach(m => settingsJSON.Merge(m));
        // No Settings pair is emitted when the merged object ends up with no fields.
        if (settingsJSON.list.Count() > 0)
        {
            result.Add(new KeyValuePair<string, string>(
                "Settings",
                settingsJSON.ToString()));
        }
        return result;
    }

    protected List<KeyValuePair<string, string>> configs(List<JSONObject> messages)
    {
        // A message without a "Config" field yields an empty dictionary, so it adds nothing
        // instead of failing.
        return messages
            .SelectMany(message
                => message.asCustom("Config", parseConfigs, () => new Dictionary<string, string>()))
            .ToList();
    }

    public static Dictionary<string, string> parseConfigs(JSONObject j)
    {
        // add config prefix everywhere
        var result = new Dictionary<string, string>();
        for (var i = 0; i < j.keys.Count; i++)
        {
            try
            {
                var key = j.keys[i];
                // Literal backslash-t and backslash-n sequences in the stored string become real
                // tab and newline characters.
                var value = j.asCustom(key, raw => raw.str.Replace("\\t", "\t").Replace("\\n", "\n"), () => null);
                if (value != null)
                {
                    // An exception for one key, including Dictionary.Add throwing on a duplicate
                    // key, skips only that key, and the remaining keys are still read.
                    result.Add("Config/" + key, value);
                }
            }
            catch (System.Exception)
            {
            }
        }
        return result;
    }
}
