// Stand-in for Firebase Analytics (Firebase.Analytics): every event is recorded (Events) and printed to
// standard error, the user id and user properties are printed only; nothing is sent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Firebase.Analytics
{
    public class Parameter
    {
        public Parameter(string parameterName, string parameterValue)
        {
            Name = parameterName;
            Value = parameterValue;
        }

        internal string Name { get; }
        internal string Value { get; }
    }

    public sealed class FirebaseAnalytics
    {
        /// <summary>The events logged so far: name and parameters.</summary>
        public static readonly List<KeyValuePair<string, Dictionary<string, string>>> Events =
            new List<KeyValuePair<string, Dictionary<string, string>>>();

        FirebaseAnalytics() { }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            var values = new Dictionary<string, string>();
            foreach (var p in parameters ?? new Parameter[0]) values[p.Name] = p.Value;
            Events.Add(new KeyValuePair<string, Dictionary<string, string>>(name, values));
            Console.Error.WriteLine("[Firebase] event " + name + " {" + string.Join(", ", values.Select(kv => kv.Key + "=" + kv.Value)) + "}");
        }

        public static void SetUserId(string userId)
        {
            Console.Error.WriteLine("[Firebase] user id " + userId);
        }

        public static void SetUserProperty(string name, string property)
        {
            Console.Error.WriteLine("[Firebase] user property " + name + "=" + property);
        }
    }
}
