/*
 * Looks up a localization key, removes the gender-marked passages that don't match the player
 * avatar's gender, then fills arguments with String.Format. Each failure becomes a
 * SystemException.
 */
using System;
using UnityEngine;
using Zenject;
using Text = System.Text;
using IO = System.IO;
using SysData = System.Data;
using JSONExtracting = JSON.JSONExtracting;
using System.Text.RegularExpressions;
using System.Linq;

public class GenderedLocalizationService : LocalizationService
{

    [Inject]
    public PlayerData playerData;

    /// <summary>
    /// F${text} keeps its text for FEMALE and M${text} keeps it for MALE, and any other gender
    /// drops both. For example, "Hi F${her}M${him}" becomes "Hi him" for MALE. The inner text can't
    /// contain '}'.
    /// </summary>
    public const string FEMALE_CONTENT_REGEX = @"(F\${([^}]*)})";
    public const string MALE_CONTENT_REGEX = @"(M\${([^}]*)})";

    public override string Text (string key, params object[] args) {
        if (!texts.ContainsKey(key))
            throw new SystemException("Unknown localization key: " + key + " (params: " + string.Join(",", args.Select(a => "" + a).ToArray()) + ")");

        string glText;
        try {
            glText = localizeCommentWithGender(texts[key], playerData.Avatar.gender);
            glText = String.Format(glText, args);
        }
        catch (Exception) {
            throw new SystemException("Error localizing: \"" + texts[key] + "\", " + key + " (" + string.Join(",", args.Select(s => "" + s).ToArray()) + ")");
        }

        return glText;
    }

    private string localizeCommentWithGender (string localizedWithGenderAnnotations, Avatar.Gender gender) {
        var femaleCleaned = Regex.Replace(localizedWithGenderAnnotations, FEMALE_CONTENT_REGEX, gender == Avatar.Gender.FEMALE ? "$2" : string.Empty);
        return Regex.Replace(femaleCleaned, MALE_CONTENT_REGEX, gender == Avatar.Gender.MALE ? "$2" : string.Empty);
    }
}
