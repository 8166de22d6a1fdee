using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Reads the wardrobe tables and converts avatar colours to and from hex.
///
/// items/items_female and items/items_male hold one item a row, after a header row:
///   Id, Type (an EquippableItemType name), Name (localized as "Cloths." + Name), IconAnimation,
///   Price (gems), Tags, Attachments, DisabledSlots, Colors.
/// Tags and DisabledSlots are comma separated. Attachments are comma separated "slot:region"
/// pairs; the region is taken from the gender's atlas, and also names the attachment. An item
/// with no attachments (tag "empty") clears its slots. Colors, when given, recolours the
/// attachments' red, green and blue channels: up to three comma separated "main:shadow" hex
/// pairs, in that order; an empty pair leaves its channel as drawn.
/// items/tags lists every tag the tables use, one a row after a header row.
/// </summary>
public static class EquippableItemParser
{
    public static Dictionary<EquippableItemType, string> ShortItemTypeNames = new Dictionary<EquippableItemType, string>
    {
        { EquippableItemType.None, "no" },
        { EquippableItemType.Hair, "ha" },
        { EquippableItemType.Shirt, "si" },
        { EquippableItemType.Pants, "pa" },
        { EquippableItemType.Shoes, "so" },
        { EquippableItemType.Accessories, "ac" },
        { EquippableItemType.Outfit, "of" },
    };

    /// <summary>
    /// "RRGGBB" or "RRGGBBAA", with or without a leading '#'.
    /// </summary>
    public static Color HexToColor(string hex)
    {
        hex = hex.Trim().TrimStart('#');
        if (hex.Length != 6 && hex.Length != 8)
        {
            throw new FormatException("'" + hex + "' is no hex colour");
        }

        byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
        byte a = hex.Length == 8 ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : (byte)255;
        return new Color32(r, g, b, a);
    }

    /// <summary>
    /// Upper-case "RRGGBB", the form the colour lists in Avatar use.
    /// </summary>
    public static string ColorToHex(Color color)
    {
        Color32 c = color;
        return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
    }

    public static Dictionary<string, EquippableItemData> ParseEquippableItems(Avatar.Gender gender)
    {
        string atlas = AvatarAssetManager.GetAtlas(gender);
        return TSVParser.parser
            .parseResource("items/items_" + gender.ToString().ToLowerInvariant())
            .Skip(1)
            .Select(line => LineToItem(line, atlas))
            .ToDictionary(item => item.id, item => item);
    }

    public static List<string> ParseItemTags()
    {
        return TSVParser.parser
            .parseResource("items/tags")
            .Skip(1)
            .Select(line => Required(line, 0))
            .ToList();
    }

    private static EquippableItemData LineToItem(string[] line, string atlas)
    {
        var id = Required(line, 0);
        var type = TSVExtracting.asEnum(line, 1, TSVExtracting.toError<EquippableItemType>(line));
        var name = Required(line, 2);
        var iconAnimation = Required(line, 3);
        var price = TSVExtracting.asLong(line, 4, _ => 0L);
        var tags = List(line, 5);
        var disabledSlots = List(line, 7).ToArray();
        var colors = ParseColors(TSVExtracting.asString(line, 8, _ => string.Empty));

        var attachments = List(line, 6)
            .Select(pair => pair.Split(':'))
            .Select(slotRegion => (EquippableItemAttachment)new SpineAtlasRegionAttachment(
                slotRegion[1].Trim(), slotRegion[0].Trim(), slotRegion[1].Trim(), atlas,
                colors.HasOverrides(), (CustomColors)colors.Clone()))
            .ToArray();

        return new EquippableItemData(id, type, name, iconAnimation, attachments, tags, price, disabledSlots);
    }

    private static string Required(string[] line, int column)
    {
        return line.asString(column, line.toError()).Trim();
    }

    private static List<string> List(string[] line, int column)
    {
        return line.asString(column, _ => string.Empty).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
    }

    private static CustomColors ParseColors(string cell)
    {
        var pairs = cell.Split(',').Select(p => p.Trim()).ToArray();
        var main = new Color[3];
        var shadow = new Color[3];
        for (int i = 0; i < 3; i++)
        {
            main[i] = Color.clear;
            shadow[i] = Color.clear;
            if (i < pairs.Length && pairs[i].Length > 0)
            {
                var mainShadow = pairs[i].Split(':');
                main[i] = HexToColor(mainShadow[0]);
                shadow[i] = HexToColor(mainShadow.Length > 1 ? mainShadow[1] : mainShadow[0]);
            }
        }
        return new CustomColors(main[0], shadow[0], main[1], shadow[1], main[2], shadow[2]);
    }
}
