/*
 * Models an avatar's look (gender, name, skin and eye colours, equipped item ids per slot, overlay
 * slots and voice style) in UniRx reactive containers so that listeners see changes. It converts
 * to and from two forms: a JSON object via ToJSON and JSONToAvatar, and a compact '&'-separated
 * key=value string via ToUrlParameterString and UrlParameterStringToAvatar. Clone reuses the JSON
 * pair, so anything the JSON path drops or normalises is also lost in a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UniRx;
using UnityEngine;

using Random = UnityEngine.Random;
using JetBrains.Annotations;

// <summary> This class, when filled with items it needs to assemble an avatar is a model of all the avatar's
// appearance needs. It's JSON serializable, it's used to store the avatar locally, and can be derived from JSON</summary>
public class Avatar
{
    [UsedImplicitly]
    public static string[] EyeColors = new[] { "6BB951", "CA78B6", "189FCB", "C25455", "6AF0F5", "505A6F", "B2A91D" };

    /// <summary>
    /// Stays 0 unless read from JSON or a "v" parameter; the serialisers always write
    /// AvatarSavePersistor.AVATAR_SAVE_VERSION instead of this field.
    /// </summary>
    public int SaveFileVersion;
    public Gender gender;

    public ReactiveProperty<string> DisplayName = new ReactiveProperty<string>();
    public ReactiveProperty<Color> skinColor = new ReactiveProperty<Color>(EquippableItemParser.HexToColor("FFBFBF"));
    public ReactiveProperty<Color> eyeColor = new ReactiveProperty<Color>(EquippableItemParser.HexToColor("6BB951"));

    public ReactiveDictionary<EquippableItemType, string> EquippedItems = new ReactiveDictionary<EquippableItemType, string>();
    public ReactiveCollection<EquippableItemType> CurrentOverlayTypes = new ReactiveCollection<EquippableItemType>();

    /// <summary>
    /// Random.Range with ints excludes the upper bound, so this picks a value from 1 to the number
    /// of VoiceStyle names inclusive. With four names it yields 1 to 4.
    /// </summary>
    public VoiceStyle voiceStyle = (VoiceStyle)Random.Range(1, Enum.GetNames(typeof(VoiceStyle)).Length + 1);

    /// <summary>
    /// Starts as EquippableItemData.EMPTY and is not written by either serialiser, so a loaded or
    /// cloned avatar always has it reset.
    /// </summary>
    public ReactiveProperty<EquippableItemData> SelectedItemData = new ReactiveProperty<EquippableItemData>(EquippableItemData.EMPTY);

    public Avatar()
    {

    }

    public Avatar(string displayName, Gender gender, Color skinColor, Color eyeColor, Dictionary<EquippableItemType, string> items, VoiceStyle voiceStyle)
    {
        DisplayName.Value = displayName;
        this.gender = gender;
        this.skinColor.Value = skinColor;
        this.eyeColor.Value = eyeColor;

        // Entries are copied, so later edits to the caller's dictionary don't reach this avatar.
        foreach (var item in items)
        {
            EquippedItems.Add(item.Key, item.Value);
        }

        this.voiceStyle = voiceStyle;
    }

    [UsedImplicitly]
    public static string[] AvailableSkinColors() => new[]
    {
        // light
        "FFBFBF",
        //pink
        "C97373",
        //orange
        "FFBA92",
        //yellow
        "FFD6B5",
        //brown
        "6E4B3F",
        //orange2
        "EA995E",
    };

    public static Color DefaultEyeColor(Gender gender) => EquippableItemParser.HexToColor(DefaultEyeColorString(gender));

    public static string DefaultEyeColorString(Gender gender) => (gender == Gender.MALE) ? "58BCDD" : "6BB951";

    /// <summary>
    /// The pattern removes every character that is neither a word character nor a space. For
    /// example "Ann-Lee!" becomes "AnnLee".
    /// </summary>
    public static string FilterDisplayName(string name)
    {
        Regex rgx = new Regex("[^\\w ]");
        return rgx.Replace(name, string.Empty);
    }

    public bool WearingOutfit()
    {
        // Both checks are needed: a missing Outfit key and an Outfit entry holding the empty
        // item's id both mean no outfit.
        return EquippedItems.ContainsKey(EquippableItemType.Outfit) && EquippedItems[EquippableItemType.Outfit] != EquippableItemData.EMPTY.id;
    }

    public static Avatar JSONToAvatar(JSONObject json)
    {
        Avatar avatar = new Avatar();

        // Each missing field falls back to a default: version 0, gender FEMALE, empty display
        // name, random voice style.
        avatar.SaveFileVersion = JSONExtracting.asInt(json, "SaveFileVersion", () => 0);
        avatar.gender = (Gender)Enum.Parse(typeof(Gender), JSONExtracting.asString(json, "Gender", () => "FEMALE"));
        var displayName = JSONExtracting.asString(json, "DisplayName", () => string.Empty);
        // The name is cut to DISPLAY_NAME_MAX_LENGTH before filtering, so the stored name can end
        // up shorter than that limit.
        avatar.DisplayName.Value = FilterDisplayName(displayName.Substring(0, Math.Min(GameSettings.DISPLAY_NAME_MAX_LENGTH, displayName.Length)));

        var equippedItems = JSONExtracting.asJSONObject(json, "EquippedItems", JSONObject.Type.OBJECT);

        avatar.voiceStyle = (VoiceStyle)JSONExtracting.asInt(json, "VoiceStyle", () => Random.Range(1, Enum.GetNames(typeof(VoiceStyle)).Length + 1));

        var overlayElements = JSONExtracting.asJSONObject(json, "CurrentOverlayTypes", JSONObject.Type.ARRAY);
        var overlayTypes = new List<EquippableItemType>();

        // A bad entry stops the loop, but types parsed before it are kept. With "3", "x", "5" the
        // list holds only 3.
        try
        {
            foreach (var item in overlayElements.list)
            {
                overlayTypes.Add((EquippableItemType)int.Parse(item.str));
            }
        }
        catch (Exception e)
        {
        }
        avatar.CurrentOverlayTypes = new ReactiveCollection<EquippableItemType>(overlayTypes);


        try
        {
            // A missing key uses a random skin colour, and the catch applies the same fallback to
            // a value that fails to convert.
            avatar.skinColor.Value = EquippableItemParser.HexToColor(JSONExtracting.asString(json, "SkinColor", RandomSkinColor));
        }
        catch (Exception e)
        {
            avatar.skinColor.Value = EquippableItemParser.HexToColor(RandomSkinColor());
        }

        try
        {
            // This has to run after gender is read, because the fallback eye colour depends on it.
            avatar.eyeColor.Value = EquippableItemParser.HexToColor(JSONExtracting.asString(json, "EyeColor", () => DefaultEyeColorString(avatar.gender)));
        }
        catch (Exception e)
        {
            avatar.eyeColor.Value = DefaultEyeColor(avatar.gender);
        }

        // Each entry has its own try, so an unknown slot name or a failed add skips only that
        // entry.
        foreach (string key in equippedItems.keys)
        {
            try
            {
                avatar.EquippedItems.Add((EquippableItemType)Enum.Parse(typeof(EquippableItemType), key), JSONExtracting.asString(equippedItems, key, () => string.Empty));
            }
            catch (Exception e) { }
        }

        return avatar;
    }

    /// <summary>
    /// Parses strings like "g=F&amp;sc=...&amp;ha=12&amp;cot=3;5&amp;v=2". Unknown keys, including
    /// the empty key left by an empty segment, are ignored. Any exception, such as a segment
    /// without '=', a non-numeric number or a slot given twice, is logged and yields null.
    /// </summary>
    public static Avatar UrlParameterStringToAvatar(string urlParameters, string displayName)
    {
        try
        {
            Avatar avatar = new Avatar();
            avatar.DisplayName.Value = displayName;

            string[] parameters = urlParameters.Split(new char[] { '&' });
            foreach (string parameter in parameters)
            {
                var keyValue = parameter.Split(new char[] { '=' });
                string key = keyValue[0];
                switch (key)
                {
                    // Any value starting with "F" means FEMALE; every other value means MALE.
                    case "g": avatar.gender = keyValue[1].StartsWith("F") ? Gender.FEMALE : Gender.MALE; break;
                    case "sc": avatar.skinColor.Value = EquippableItemParser.HexToColor(keyValue[1]); break;
                    case "ec": avatar.eyeColor.Value = EquippableItemParser.HexToColor(keyValue[1]); break;
                    case "vs": avatar.voiceStyle = (VoiceStyle)int.Parse(keyValue[1]); break;
                    case "v": avatar.SaveFileVersion = int.Parse(keyValue[1]); break;
                    case "no": avatar.EquippedItems.Add(EquippableItemType.None, keyValue[1]); break;
                    case "ha": avatar.EquippedItems.Add(EquippableItemType.Hair, keyValue[1]); break;
                    case "si": avatar.EquippedItems.Add(EquippableItemType.Shirt, keyValue[1]); break;
                    case "pa": avatar.EquippedItems.Add(EquippableItemType.Pants, keyValue[1]); break;
                    case "so": avatar.EquippedItems.Add(EquippableItemType.Shoes, keyValue[1]); break;
                    case "ac": avatar.EquippedItems.Add(EquippableItemType.Accessories, keyValue[1]); break;
                    case "of": avatar.EquippedItems.Add(EquippableItemType.Outfit, keyValue[1]); break;
                    case "cot":

                        // Empty pieces are dropped, so a trailing ';' or an empty "cot=" gives an
                        // empty list.
                        var overlayElements = keyValue[1].Split(new char[] { ';' }).Where(cot => !String.IsNullOrEmpty(cot));
                        var overlayTypes = overlayElements.Select(cot => (EquippableItemType)int.Parse(cot)).ToList();
                        avatar.CurrentOverlayTypes = new ReactiveCollection<EquippableItemType>(overlayTypes);

                        break;
                }
            }

            // Strings whose version is newer than GameSettings.AVATAR_VERSION are rejected with
            // null. A string with no "v" key keeps version 0 and is accepted.
            return (avatar.SaveFileVersion <= GameSettings.AVATAR_VERSION) ? avatar : null;
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            return null;
        }
    }

    public static string RandomSkinColor()
    {
        string[] skinColors = AvailableSkinColors();
        return skinColors[UnityEngine.Random.Range(0, skinColors.Length)];
    }

    public JSONObject ToJSON()
    {
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);

        json.AddField("Gender", gender.ToString());
        json.AddField("DisplayName", DisplayName.Value);
        JSONObject equippedItems = new JSONObject(JSONObject.Type.OBJECT);
        // The child object is attached before it is filled. Because it is a reference, the item
        // fields added below still appear in the output.
        json.AddField("EquippedItems", equippedItems);
        json.AddField("SkinColor", EquippableItemParser.ColorToHex(skinColor.Value));
        json.AddField("EyeColor", EquippableItemParser.ColorToHex(eyeColor.Value));
        json.AddField("VoiceStyle", (int)voiceStyle);
        json.AddField("SaveFileVersion", AvatarSavePersistor.AVATAR_SAVE_VERSION);

        foreach (KeyValuePair<EquippableItemType, string> kv in EquippedItems)
        {
            equippedItems.AddField(kv.Key.ToString(), kv.Value);
        }

        var currentOverlayTypes = new JSONObject(JSONObject.Type.ARRAY);
        foreach (EquippableItemType slot in CurrentOverlayTypes)
        {
            // Slots are stored as numeric strings, which is the form JSONToAvatar reads back with
            // int.Parse on item.str.
            currentOverlayTypes.Add(JSONObject.CreateStringObject(((int)slot).ToString()));
        }
        json.AddField("CurrentOverlayTypes", currentOverlayTypes);

        return json;
    }

    /// <summary>
    /// Item keys come from ShortItemTypeNames; the parser above understands only the short keys in
    /// its switch. With no equipped items the output contains "&amp;&amp;", and the parser ignores
    /// the empty segment that results.
    /// </summary>
    public string ToUrlParameterString()
    {
        return "g="
            + ((gender == Gender.FEMALE) ? "F" : "M")
            + "&sc=" + EquippableItemParser.ColorToHex(skinColor.Value)
            + "&ec=" + EquippableItemParser.ColorToHex(eyeColor.Value)
            + "&" + string.Join("&", EquippedItems.Select(a => EquippableItemParser.ShortItemTypeNames[a.Key] + "=" + a.Value).ToArray())
            + "&vs=" + (int)voiceStyle
            + "&cot=" + string.Join(";", CurrentOverlayTypes.Select(cot => ((int)cot).ToString()).ToArray())
            + "&v=" + AvatarSavePersistor.AVATAR_SAVE_VERSION;
    }

    public enum Gender
    {
        FEMALE,
        MALE,
    }

    public Avatar Clone()
    {
        // Copies by round-tripping through JSON, giving new reactive containers, so subscribers to
        // this avatar don't see the copy's changes. The copy's name is filtered again, its version
        // becomes AVATAR_SAVE_VERSION and SelectedItemData is reset.
        return Avatar.JSONToAvatar(ToJSON());
    }
}
