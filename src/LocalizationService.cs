using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;

/// <summary>
/// The game's texts by key, in the player's language. They come from the "localization" table
/// (a remote Config/localization entry takes the place of the shipped one): a header row
/// "key, en, ..." with one column per language code, then one row per key.
/// </summary>
public class LocalizationService
{
    public const string TABLE_NAME = "localization";
    public const string DEFAULT_LANGUAGE = "en";

    [Inject]
    private BaseData baseData;

    protected Dictionary<string, string> texts = new Dictionary<string, string>();

    /// <summary>
    /// Loads the texts in the player's language, English when the language is empty or has no
    /// column. Runs when the service is created, so texts are there before the first Text call,
    /// and again once the loaded player data carries a language.
    /// </summary>
    [Inject]
    public void Init()
    {
        var rows = TSVParser.parser.parseResource(TABLE_NAME).ToList();
        if (rows.Count == 0)
        {
            texts = new Dictionary<string, string>();
            return;
        }

        var header = rows[0].Select(h => h.Trim()).ToList();
        int english = Math.Max(1, header.IndexOf(DEFAULT_LANGUAGE));
        int column = LanguageColumn(header, baseData.Language, english);

        var loaded = new Dictionary<string, string>();
        foreach (var row in rows.Skip(1))
        {
            if (!row.nonEmpty(0)) continue;
            // A key without a text in the player's language falls back to its English text.
            loaded[row[0].Trim()] = row.nonEmpty(column) ? row[column] : row.asString(english, _ => string.Empty);
        }
        texts = loaded;
    }

    /// <summary>
    /// The text for key with args put in its {0}, {1}... placeholders.
    /// </summary>
    public virtual string Text(string key, params object[] args)
    {
        if (!texts.ContainsKey(key))
            throw new SystemException("Unknown localization key: " + key);
        return String.Format(texts[key], args);
    }

    /// <summary>
    /// The column of language ("de", or "de-AT" when only "de" exists), else the fallback.
    /// </summary>
    private static int LanguageColumn(List<string> header, string language, int fallback)
    {
        if (string.IsNullOrEmpty(language)) return fallback;
        int column = header.FindIndex(h => string.Equals(h, language, StringComparison.OrdinalIgnoreCase));
        if (column < 1)
        {
            var code = language.Split('-', '_')[0];
            column = header.FindIndex(h => string.Equals(h, code, StringComparison.OrdinalIgnoreCase));
        }
        return column < 1 ? fallback : column;
    }
}
