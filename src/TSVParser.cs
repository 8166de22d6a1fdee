// The game's reader of its tab-separated tables: shipped in Resources, or sent by remote config.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace TSVParser
{
    public static class parser
    {
        /// <summary>Where each row came from ("agent_economies row 3"), for error messages.</summary>
        static readonly ConditionalWeakTable<string[], string> origins = new ConditionalWeakTable<string[], string>();

        /// <summary>
        /// The rows of table name, split on newlines and tabs; blank lines are skipped, header rows
        /// are left to the caller. A "Config/name" entry in the config cache (remote config) takes
        /// the place of the shipped Resources/name.
        /// </summary>
        public static IEnumerable<string[]> parseResource(string name)
        {
            var text = StringCache.Stored("Config/" + name);
            if (text == null)
            {
                var asset = Resources.Load<TextAsset>(name);
                if (asset == null) throw new ArgumentException("No table named '" + name + "' in Resources");
                text = asset.text;
            }
            var rows = new List<string[]>();
            var lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i].TrimEnd('\r');
                if (string.IsNullOrWhiteSpace(line)) continue;
                var row = line.Split('\t');
                origins.Add(row, name + " row " + (i + 1));
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>"table row n" for a row parseResource returned, else the row's cells.</summary>
        internal static string describe(string[] row)
        {
            if (row == null) return "no row";
            return origins.TryGetValue(row, out var origin) ? origin : "row [" + string.Join(" | ", row) + "]";
        }
    }
}
