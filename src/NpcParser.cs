/*
 * Converts NPC rows from gender-specific tab-separated resources into Npc records and then into
 * Avatar objects, and can also write a list of Npcs back out as TSV text. LoadNpcs reads the
 * resource named after the lower-cased gender, drops its header row and parses each remaining row.
 * NpcsToString writes a header line and then one tab-separated line per NPC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class Npc
{
	public string Name;
	public Avatar.Gender Gender;
	public Color SkinColor;
	public Color EyeColor;
	public Dictionary<EquippableItemType, string> Items;
	public VoiceStyle VoiceStyle;

	public Npc(string name, Avatar.Gender gender, Color skinColor, Color eyeColor, Dictionary<EquippableItemType, string> items, VoiceStyle voiceStyle)
	{
		Name = name;
		Gender = gender;
		SkinColor = skinColor;
		EyeColor = eyeColor;
		Items = items;
		VoiceStyle = voiceStyle;
	}
}

public class NpcParser
{
	public static List<Npc> LoadNpcs(Avatar.Gender gender)
	{
		return TSVParser.parser
			.parseResource ("items/npcs_" + gender.ToString().ToLowerInvariant())
			.Skip (1)
			.Select (line => LineToNpc(line, gender)).ToList();
	}
		
	private static Npc LineToNpc (string[] line, Avatar.Gender gender)
	{
		// Columns 0 to 4 hold the name, skin hex, eye hex, item list and voice style; gender comes
		// from the caller, not from the row.
		var name = TSVExtracting.asString (line, 0, TSVExtracting.toError<string> (line)).Trim();
		var skinColor = EquippableItemParser.HexToColor(TSVExtracting.asString (line, 1, TSVExtracting.toError<string> (line)).Trim());
		var eyeColor = EquippableItemParser.HexToColor(TSVExtracting.asString (line, 2, TSVExtracting.toError<string> (line)).Trim());
		var itemString = TSVExtracting.asString (line, 3, TSVExtracting.toError<string> (line)).Trim();

		var items = new Dictionary<EquippableItemType, string> ();

		// Items are comma-separated Type:id pairs, and empty pieces left by stray or trailing
		// commas are skipped; a type that appears twice makes Add throw.
		foreach(var rawItem in itemString.Split (',').Where(i => i.Length > 0))
		{
			var itemSplitted = rawItem.Split (':');
			items.Add ((EquippableItemType)Enum.Parse(typeof(EquippableItemType), itemSplitted[0]), itemSplitted[1]);
		}

		var voiceStyle = (VoiceStyle) Enum.Parse (typeof(VoiceStyle), TSVExtracting.asString (line, 4, TSVExtracting.toError<string> (line)).Trim ());
		return new Npc(name, gender, skinColor, eyeColor, items, voiceStyle);
	}

	/*
	 * Create TSV string from list of NPCs to ease creation of TSVs. May be executed during a debug statement at the level editor view
	 * */
	public static string NpcsToString(List<Npc> npcs)
	{
		var builder = new StringBuilder();
		builder.AppendLine ("Name	Gender	SkinColor	EyeColor	Items	VoiceStyle");

		foreach (var npc in npcs) {
			// Items with a null or empty value are left out, and the voice style is written as its
			// number, which Enum.Parse also accepts when read back.
			var items = npc.Items.Where (i => i.Value != null && i.Value.Length > 0).Select (i => i.Key.ToString() + ":" + i.Value).ToArray();
			builder.AppendLine (npc.Name + "	" + EquippableItemParser.ColorToHex (npc.SkinColor) + "	" +
				EquippableItemParser.ColorToHex (npc.EyeColor) + "	" + String.Join (",", items) + "	" + (int)npc.VoiceStyle);	
		}

		return builder.ToString ();
	}

	public static Avatar NpcToAvatar(Npc npc)
	{
		return new Avatar (
			npc.Name,
			npc.Gender,
			npc.SkinColor,
			npc.EyeColor,
			npc.Items,
			npc.VoiceStyle
		);
	}
}
