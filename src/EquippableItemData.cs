/*
 * Describes equippable avatar items: an item type, Spine attachments bound to named slots, tags, a
 * price and slots the item disables. A static, lazily built table maps each item type to the slot
 * names it occupies. The Outfit type covers every other type's slots plus a few outfit-only slots.
 * Slot names can be mapped back to a non-outfit type, which turns an item's disabled slots into
 * the item types they block. CustomColors holds per-channel main and shadow color overrides plus a
 * tint, with a matching equality comparer.
 */
using System.Linq;

using System;
using System.Collections.Generic;

public class EquippableItemData
{
	public const string TAG_DEFAULT = "default";
	public const string TAG_HIDDEN = "hidden";
	public const string TAG_EMPTY = "empty";
	public const string TAG_OUTFIT_PREFIX = "outfit_";
	
	public string id;
	public string name;
	public EquippableItemType type;
	public string iconAnimation;
	public EquippableItemAttachment[] attachments;
    public List<string> tags;
	public long price;
	public string[] disabledSlots;
	
	/// <summary>
	/// Shared placeholder item with no type, attachments or tags; its disabled slots become an
	/// empty array.
	/// </summary>
	public static EquippableItemData EMPTY = new EquippableItemData(
			string.Empty,
			EquippableItemType.None,
			string.Empty,
			string.Empty,
			null,
			null,
			0
		);
	
	/// <summary>
	/// Slots that belong only to the Outfit type; they are appended to the combined slot list of
	/// all other types.
	/// </summary>
	public static string[] OUTFIT_SPECIFIC_SLOTS = {
		"Head04_Left", "Head04_Right",
		"Head05_Left", "Head05_Right",
		"Head06_Left", "Head06_Right",
		"Head08",
		"Hips06"
	};
	
	private static Dictionary<EquippableItemType, string[]> slotNames;
	/// <summary>
	/// Stays empty unless the item has two or more attachments.
	/// </summary>
	public string AttachmentAggregateId = string.Empty;

    public EquippableItemData(string id, EquippableItemType itemType, string name, string iconAnimation, EquippableItemAttachment[] attachments, List<string> tags, long price = 0, string[] disabledSlots = null)
    {
        this.id = id;
        this.type = itemType;
        this.name = name;
        this.iconAnimation = iconAnimation;
        this.attachments = attachments;
        this.tags = tags;
        this.price = price;
		// Normalises a null disabled-slot list to an empty array, so GetDisabledSlotItemTypes can
		// iterate without a null check.
		this.disabledSlots = disabledSlots != null ? disabledSlots : new string[0];
		
		if(attachments != null && attachments.Length > 1) {
			// Sorts attachments by slot name and joins their ids with '-': slots "b" (id "x") and
			// "a" (id "y") give "y-x", independent of input order.
			this.AttachmentAggregateId = attachments.OrderBy(a => a.slot).Select(a => a.id).Aggregate((a, b) => a + '-' + b);
		}
    }

    private static Dictionary<EquippableItemType, string[]> GetSlotNamesByItemType()
    {
        // Built once on first use and shared by all callers afterwards.
        if(slotNames == null)
		{			
			slotNames = new Dictionary<EquippableItemType, string[]>() {
				{EquippableItemType.None, new string[] {}},
				{EquippableItemType.Hair, new string[] {
					"HairFront01", "HairBack01", "HairSideLeft01", "HairSideRight01",
					"HairFront02", "HairFront03", "HairSideLeft02", "HairSideRight02", "HairBack02", "Head02",
					"HairBase01", "Beard01", "Beard02", "Head04", "Ear01_Left", "Ear01_Right"}
				},
				{ EquippableItemType.Shirt, new string[] {
					"Body01", "Body02", "Body03",
					"Arm01_UpLeft", "Arm01_UpRight" , "Arm01_DownLeft", "Arm01_DownRight",
					"Hips04", "Body04", "Body05", "Hips04", "Body06", "Body07_Left", "Body07_Right", "Body08_Left",
					"Body08_Right",
					"Head05", "Head07_Right", "Head07_Left"
				}
				},
				{ EquippableItemType.Shoes, new string[] {
					"Foot00_Left_Pose1", "Foot00_Left_Pose3", "Foot00_Right_Pose1", "Foot00_Right_Pose3",
					"Foot01_Left_Pose1", "Foot01_Right_Pose1", "Foot02_Left_Pose3", "Foot02_Right_Pose3"
				}},
				{ EquippableItemType.Pants,new string[]{"Hips01","Hips02","Hips03","Hips05","LegUp01_Right","LegUp01_Left","LegDown01_Right","LegDown01_Left", "LegUp02_Right", "LegUp02_Left", "LegUp03_Right", "LegUp03_Left"}},
			{ EquippableItemType.Accessories, new string[] {
					"Head01", "Head03"
				}
			},
			};

			// Built from the entries present at this point, before Outfit is added, so the Outfit
			// list holds every other type's slots plus OUTFIT_SPECIFIC_SLOTS.
			slotNames[EquippableItemType.Outfit] = slotNames
				.SelectMany(i => i.Value)
				.Concat(OUTFIT_SPECIFIC_SLOTS)
				.ToArray();
		}
        return slotNames;
    }

    public EquippableItemType[] GetDisabledSlotItemTypes()
    {
        // Each disabled slot maps to the first non-outfit type containing it; Distinct collapses
        // slots of the same type, e.g. "Head01" and "Head03" give a single Accessories.
        return (from disabledSlot in this.disabledSlots select GetNonOutfitTypeForSlotName(disabledSlot)).Distinct().ToArray();
    }

    public static string[] GetSlotNames(EquippableItemType itemType)
    {
        // Types missing from the table get an empty array.
        return GetSlotNamesByItemType().ContainsKey(itemType)
            ? GetSlotNamesByItemType()[itemType]
            : new string[] {};
    }

    public static EquippableItemType GetNonOutfitTypeForSlotName(string slotName)
    {
        // Outfit is skipped because its list contains every slot; with no match, FirstOrDefault
        // yields a default pair, so the result is default(EquippableItemType).
        return GetSlotNamesByItemType().Where(e => e.Value.Contains(slotName) && e.Key != EquippableItemType.Outfit).FirstOrDefault().Key;
    }
}

public abstract class EquippableItemAttachment
{
    public string id;
    public string slot;
	public CustomColors customColors;
    public bool colorLinked;

    public EquippableItemAttachment(string id, string slot, bool colorLinked, CustomColors customColors)
    {
        this.id = id;
        this.slot = slot;
        this.customColors = customColors;
        this.colorLinked = colorLinked;
    }
}

public class SpineAtlasRegionAttachment : EquippableItemAttachment
{
    /// <summary>
    /// Marker value for a region name; its meaning is set by code that reads the region.
    /// </summary>
    public const string KEEP_REGION = "_keep";
    public string region;
	public string atlas;

    public SpineAtlasRegionAttachment(string id, string slot, string region, string atlas, bool colorLinked, CustomColors customColors) :
        base(id, slot, colorLinked, customColors)
    {
        this.region = region;
		this.atlas = atlas;
    }
}

public class CustomColors : ICloneable
{
    public bool overrideR = false;
    public bool overrideG = false;
    public bool overrideB = false;
    public UnityEngine.Color mainR = UnityEngine.Color.clear;
    public UnityEngine.Color shadowR = UnityEngine.Color.clear;
    public UnityEngine.Color mainG = UnityEngine.Color.clear;
    public UnityEngine.Color shadowG = UnityEngine.Color.clear;
    public UnityEngine.Color mainB = UnityEngine.Color.clear;
    public UnityEngine.Color shadowB = UnityEngine.Color.clear;
    public UnityEngine.Color tint = UnityEngine.Color.clear;

    public CustomColors(UnityEngine.Color mainR, UnityEngine.Color shadowR, UnityEngine.Color mainG, UnityEngine.Color shadowG, UnityEngine.Color mainB, UnityEngine.Color shadowB, bool overrideR = false, bool overrideG = false, bool overrideB = false, UnityEngine.Color? tint = null)
    {
        this.shadowR = shadowR;
        this.mainR = mainR;
        this.shadowG = shadowG;
        this.mainG = mainG;
        this.shadowB = shadowB;
        this.mainB = mainB;
        // Each override flag is set only when that channel's main color is not clear, so all-clear
        // colors give HasOverrides() == false.
        this.overrideR = mainR != UnityEngine.Color.clear;
        this.overrideG = mainG != UnityEngine.Color.clear;
        this.overrideB = mainB != UnityEngine.Color.clear;
        // Without a tint argument, tint keeps its clear default.
        if(tint.HasValue)
            this.tint = tint.Value;
    }

    public object Clone()
    {
        // All fields are bools or Color structs, so the shallow copy is fully independent of the
        // source.
        return this.MemberwiseClone();
    }

    public bool HasOverrides()
    {
        return this.overrideR || this.overrideG || this.overrideB;
    }

    public static CustomColors GetDefaultCustomColors()
    {
	    // All six colors are clear, so the result has no overrides and a clear tint.
	    return new CustomColors(UnityEngine.Color.clear, UnityEngine.Color.clear, UnityEngine.Color.clear,
                UnityEngine.Color.clear, UnityEngine.Color.clear, UnityEngine.Color.clear);
    }

    public class EqualityComparer : IEqualityComparer<CustomColors>
    {
        public bool Equals(CustomColors cc1, CustomColors cc2)
        {
            // Compares all ten fields; equal instances therefore also agree on the product used by
            // GetHashCode.
            return cc1.mainR == cc2.mainR
                   && cc1.mainG == cc2.mainG
                   && cc1.mainB == cc2.mainB
                   && cc1.shadowR == cc2.shadowR
                   && cc1.shadowG == cc2.shadowG
                   && cc1.shadowB == cc2.shadowB
                   && cc1.overrideR == cc2.overrideR
                   && cc1.overrideG == cc2.overrideG
                   && cc1.overrideB == cc2.overrideB
                   && cc1.tint == cc2.tint;
        }

        public int GetHashCode(CustomColors cc)
        {
            // Multiplies the seven colors component-wise and hashes the resulting color; any clear
            // color makes the product clear.
            return (cc.mainR*cc.mainG*cc.mainB*cc.shadowR*cc.shadowG*cc.shadowB*cc.tint).GetHashCode();
        }
    }
}
