/*
 * Loads per-gender item catalogues and NPC definitions in Awake, then hands out pooled NPC avatar
 * objects and dresses Spine skeletons with item attachments. Equipping an item clears the slots
 * its type owns, points each slot at a region from the skeleton's default skin and, when the
 * attachment carries colour overrides, gives the slot a colour-swap material. Those materials are
 * cached per source atlas material and per CustomColors value, so avatars with equal colours share
 * one Material instance, which is why UpdateSlotMaterialColors recolours a copy. Awake must run
 * before other calls, since the catalogues, material caches and pools are built there.
 */
using System.Collections.Generic;
using Rand = UnityEngine.Random;
using UnityEngine;
using Spine;
using Spine.Unity;
using System;
using System.Linq;
using Zenject;
using UnityEngine.Rendering;

/**
* This asset manager contains all the state management for NPCs, whereas the AssetManager class handles the part of state management relevant to the player (and colorswap / assets).
*/
public class AvatarAssetManager : MonoBehaviour
{
    /// <summary>
    /// Zenject fills this; the pools and CreateItemIcon create their instances through it.
    /// </summary>
    [Inject]
    GameInstantiator instantiator;

    /// <summary>
    /// Only GetPlayerEquippableItems reads this, to let hidden items through when the player owns
    /// them.
    /// </summary>
    [Inject]
    PlayerData player;

    /// <summary>
    /// Templates for the two NPC pools built in Awake; the avatar's gender picks which pool an
    /// object comes from.
    /// </summary>
    [SerializeField] GameObject npcAvatarFemalePrefab;
    [SerializeField] GameObject npcAvatarMalePrefab;

    /// <summary>
    /// CreateItemIcon picks one of these four by the avatar's gender and by whether the item is an
    /// Outfit.
    /// </summary>
    [SerializeField] GameObject FemaleItemIconPrefab;
    [SerializeField] GameObject FemaleOutfitItemIconPrefab;
    [SerializeField] GameObject MaleItemIconPrefab;
    [SerializeField] GameObject MaleOutfitItemIconPrefab;

    /// <summary>
    /// Awake reads the female skeleton data to build the list of animation names.
    /// </summary>
    [SerializeField] SkeletonDataAsset femaleSkeletonDataAsset;
    [SerializeField] SkeletonDataAsset maleSkeletonDataAsset;

    /// <summary>
    /// Awake gives every material of every atlas its own cache entries, so only materials listed
    /// here can back coloured slots.
    /// </summary>
    public System.Collections.Generic.List<AtlasAsset> atlasAssets;
    /// <summary>
    /// Prototypes cloned by GetOrCreateMaterial: the stencil one when useStencil is set, the other
    /// otherwise.
    /// </summary>
    public Material colorSwapMaterialProto;
    public Material colorSwapMaterialStencilProto;
    /// <summary>
    /// For each atlas material named X this list must hold one named X_Stencil, or First() in Awake
    /// throws InvalidOperationException.
    /// </summary>
    public List<Material> stencilAvatarMaterials;
    /// <summary>
    /// Replaced in Awake by the parsed tag list.
    /// </summary>
    public List<string> itemTags;

    /// <summary>
    /// Colours written by SetMaterialColors for any channel without an override: 176 on the channel
    /// for main, 128 for shadow.
    /// </summary>
    public static Color RED_MAIN = new Color32(176, 0, 0, 255);
    public static Color RED_SHADOW = new Color32(128, 0, 0, 255);
    public static Color GREEN_MAIN = new Color32(0, 176, 0, 255);
    public static Color GREEN_SHADOW = new Color32(0, 128, 0, 255);
    public static Color BLUE_MAIN = new Color32(0, 0, 176, 255);
    public static Color BLUE_SHADOW = new Color32(0, 0, 128, 255);

    /// <summary>
    /// GetNpcAvatar uses the UI scale when ui is true and the world scale otherwise.
    /// </summary>
    public static UnityEngine.Vector3 NPC_WORLD_SCALE = new UnityEngine.Vector3(0.95f, 0.95f, 1f);
    public static UnityEngine.Vector3 NPC_UI_SCALE = new UnityEngine.Vector3(40f, 40f, 1f);

    /// <summary>
    /// Keyed by item id, filled in Awake and returned by reference from the getters below.
    /// </summary>
    private Dictionary<string, EquippableItemData> femaleEquippableItems;
    private Dictionary<string, EquippableItemData> maleEquippableItems;

    /// <summary>
    /// Any slot whose name contains "00" anywhere counts as skin: it gets the skin colour and is
    /// kept out of the global tint.
    /// </summary>
    private const string SKIN_SLOT_IDENTIFIER = "00";
    /// <summary>
    /// Eye slots are found by prefix, unlike the substring match used for skin.
    /// </summary>
    private const string EYE_COLOR_SLOT_PREFIX = "Eye02_";

    // Npc
    public Dictionary<string, Npc> Npcs = new Dictionary<string, Npc>();
    /// <summary>
    /// Outer key is an atlas material, inner key a CustomColors compared by its EqualityComparer,
    /// so equal colour sets reuse one material; entries are added but never removed.
    /// </summary>
    private Dictionary<Material, Dictionary<CustomColors, Material>> overrideMaterialsBySourceMaterialAndCustomColors = new Dictionary<Material, Dictionary<CustomColors, Material>>();
    private Dictionary<Material, Dictionary<CustomColors, Material>> stencilOverrideMaterialsBySourceMaterialAndCustomColors = new Dictionary<Material, Dictionary<CustomColors, Material>>();
    /// <summary>
    /// Maps each atlas material to its stencil variant; SetupStencilMaterialOverrides copies every
    /// pair onto a renderer.
    /// </summary>
    private Dictionary<Material, Material> stencilMaterialOverrides = new Dictionary<Material, Material>();

    // Npc pooling
    private GameObjectPool<OtherAvatarController> FemaleNpcPool;
    /// <summary>
    /// Both pools are built in Awake with a size argument of 10, parented under this object, and
    /// cleared in OnDestroy.
    /// </summary>
    private GameObjectPool<OtherAvatarController> MaleNpcPool;


    public static string GetAtlas(Avatar.Gender gender)
    {
        return gender == Avatar.Gender.MALE ? "Assets_Atlas" : "Assets_Atlas";
    }

    /// <summary>
    /// An unknown name throws KeyNotFoundException from the dictionary lookup before NpcParser is
    /// reached.
    /// </summary>
    public Avatar GetAvatarForNpc(string npcName)
    {
        return NpcParser.NpcToAvatar(Npcs[npcName]);
    }

    // Slots

    public static List<string> FindAttachmentRegionsForSlot(string slot, ISkeletonComponent skeletonComponent)
    {
        // Only the default skin is searched, so attachments that live in other skins are not
        // listed.
        Skin defaultSkin = skeletonComponent.Skeleton.Data.DefaultSkin;

        int index = skeletonComponent.Skeleton.data.FindSlotIndex(slot);
        List<Attachment> attachments = new List<Attachment>();
        defaultSkin.FindAttachmentsForSlot(index, attachments);

        return attachments.Select(a => a.Name).ToList();
    }

    // Util

    void Awake()
    {
        // Both catalogues must exist before anything equips items, since every lookup below reads
        // them.
        femaleEquippableItems = EquippableItemParser.ParseEquippableItems(Avatar.Gender.FEMALE);
        maleEquippableItems = EquippableItemParser.ParseEquippableItems(Avatar.Gender.MALE);

        itemTags = EquippableItemParser.ParseItemTags();

        foreach (var atlasAsset in atlasAssets)
        {
            foreach (var m in atlasAsset.materials)
            {
                // SetupMaterial indexes these caches directly, so a material without an entry here
                // throws KeyNotFoundException there.
                overrideMaterialsBySourceMaterialAndCustomColors[m] = new Dictionary<CustomColors, Material>(new CustomColors.EqualityComparer());
                stencilOverrideMaterialsBySourceMaterialAndCustomColors[m] = new Dictionary<CustomColors, Material>(new CustomColors.EqualityComparer());

                // Stencil variants are matched purely by name with the "_Stencil" suffix.
                var stencilMat = stencilAvatarMaterials.Where(mat => mat.name == (m.name + "_Stencil")).First();
                stencilMaterialOverrides[m] = stencilMat;
            }
        }

        // Female and male NPCs share one dictionary, so a name used in both lists makes
        // ToDictionary throw ArgumentException.
        Npcs = NpcParser.LoadNpcs(Avatar.Gender.FEMALE)
            .Concat(NpcParser.LoadNpcs(Avatar.Gender.MALE))
            .ToDictionary(npc => npc.Name, npc => npc);


        FemaleNpcPool = new GameObjectPool<OtherAvatarController>(npcAvatarFemalePrefab, 10, instantiator, transform);
        MaleNpcPool = new GameObjectPool<OtherAvatarController>(npcAvatarMalePrefab, 10, instantiator, transform);

        // The female skeleton's animation names are served for every avatar through
        // GetAvailableAvatarAnimationClips.
        animationClipNames = femaleSkeletonDataAsset.GetSkeletonData(true).Animations.Select(a => a.name).ToList();
    }

    void OnDestroy()
    {
        FemaleNpcPool.Clear();
        MaleNpcPool.Clear();
    }

    private List<string> animationClipNames;
    /// <summary>
    /// Returns the same list instance each time, so a caller that changes it changes it for all
    /// callers.
    /// </summary>
    public List<string> GetAvailableAvatarAnimationClips()
    {
        return animationClipNames;
    }

    /// <summary>
    /// Sets up the avatar first, then applies the intro and loop animations on top.
    /// </summary>
    public OtherAvatarController GetNpcAvatar(Avatar avatar, bool ui, string sortingLayerName, int sortingOrder, Transform parent, string introAnimation, string loopAnimation, UnityEngine.Color? tint = null)
    {
        var npc = GetNpcAvatar(avatar, ui, sortingLayerName, sortingOrder, parent, tint);
        npc.SetIntroAndLoopAnimations(introAnimation, loopAnimation);
        return npc;
    }

    public OtherAvatarController GetNpcAvatar(Avatar avatar, bool ui, string sortingLayerName, int sortingOrder, Transform parent, UnityEngine.Color? tint = null)
    {

        // Any gender other than MALE draws from the female pool.
        OtherAvatarController aac = avatar.gender == Avatar.Gender.MALE ? MaleNpcPool.GetInstance() : FemaleNpcPool.GetInstance();
        aac.gameObject.layer = UnityEngine.LayerMask.NameToLayer(ui ? "UI" : "Default");
        aac.transform.localScale = ui ? NPC_UI_SCALE : NPC_WORLD_SCALE;
        // With worldPositionStays false, the local scale assigned just above is kept as it is
        // under the new parent.
        aac.transform.SetParent(parent, false);
        aac.SetAvatar(avatar, ui, false, tint);

        MeshRenderer mr = aac.gameObject.GetComponent<MeshRenderer>();
        SortingGroup sg = aac.gameObject.GetComponent<SortingGroup>();
        // A null sorting layer falls back to "friendAvatars"; the renderer and the SortingGroup
        // always receive the same layer and order.
        mr.sortingLayerName = sortingLayerName == null ? "friendAvatars" : sortingLayerName;
        sg.sortingLayerName = sortingLayerName == null ? "friendAvatars" : sortingLayerName;
        mr.sortingOrder = sortingOrder;
        sg.sortingOrder = sortingOrder;

        SkeletonAnimation skeletonAnimation = aac.gameObject.GetComponent<SkeletonAnimation>();
        // Track 0 is emptied with zero mix time, so a reused pooled object does not keep playing
        // the animation of its last user.
        skeletonAnimation.AnimationState.SetEmptyAnimation(0, 0);

        return aac;
    }

    public void ReleaseAvatar(OtherAvatarController aac)
    {
        // Stripping attachments, custom materials and slot colours first means the next
        // GetNpcAvatar starts from a bare skeleton.
        this.ClearAllSlotItems(aac.GetRenderer());

        // The pool is chosen from the avatar's gender, which must match the pool the object came
        // from.
        GameObjectPool<OtherAvatarController> pool = aac.avatar.gender == Avatar.Gender.MALE ? MaleNpcPool : FemaleNpcPool;
        pool.ReleaseInstance(aac);
    }

    public GameObject CreateItemIcon(string itemId, Avatar avatar)
    {
        Dictionary<string, EquippableItemData> allItems = avatar.gender == Avatar.Gender.MALE ? maleEquippableItems : femaleEquippableItems;
        // An item id missing from the gender's catalogue throws KeyNotFoundException.
        EquippableItemData item = allItems[itemId];

        GameObject iconPrefab = FemaleItemIconPrefab;

        if (item.type == EquippableItemType.Outfit)
        {
            iconPrefab = avatar.gender == Avatar.Gender.MALE ? MaleOutfitItemIconPrefab : FemaleOutfitItemIconPrefab;
        }
        else
        {
            iconPrefab = avatar.gender == Avatar.Gender.MALE ? MaleItemIconPrefab : FemaleItemIconPrefab;
        }

        GameObject iconInstance = instantiator.Instantiate(iconPrefab);
        SkeletonRenderer skeletonRenderer = iconInstance.GetComponent<SkeletonRenderer>();
        Equip(skeletonRenderer, item.id, avatar, false, UnityEngine.Color.clear);
        SkeletonAnimation skeletonAnimation = iconInstance.GetComponent<SkeletonAnimation>();
        // The icon pose is played once on track 0 without looping.
        skeletonAnimation.AnimationState.SetAnimation(0, item.iconAnimation, false);

        // Make sure the changes above get applied before the thumbnails get generated.
        skeletonAnimation.Update(0.0f);
        skeletonAnimation.LateUpdate();
        return iconInstance;
    }

    /// <summary>
    /// True only when the id exists and its item is of the requested type; an id of another type
    /// gives false.
    /// </summary>
    public bool ItemExists(string id, EquippableItemType itemType, Avatar avatar)
    {
        Dictionary<string, EquippableItemData> items = GetAllEquippableItemsFromAvatar(avatar);
        return items.ContainsKey(id) && items[id].type == itemType;
    }

    public Dictionary<string, EquippableItemData> GetPlayerEquippableItems(Avatar avatar)
    {
        // Returns a new dictionary: items tagged "hidden" are dropped unless their id is in the
        // player's owned items, e.g. a hidden hat stays only after it has been obtained.
        return GetAllEquippableItemsFromAvatar(avatar).Where(itm => !itm.Value.tags.Contains("hidden") || player.OwnedItems.Contains(itm.Value.id)).ToDictionary(itm => itm.Key, itm => itm.Value);
    }

    public Dictionary<string, EquippableItemData> GetAllEquippableItemsFromAvatar(Avatar avatar)
    {
        // Returns the live catalogue, not a copy.
        return avatar.gender == Avatar.Gender.MALE ? maleEquippableItems : femaleEquippableItems;
    }

    public Dictionary<string, EquippableItemData> GetAllFemaleEquippableItems()
    {
        return femaleEquippableItems;
    }

    public Dictionary<string, EquippableItemData> GetAllMaleEquippableItems()
    {
        return maleEquippableItems;
    }

    public void EquipAvatarItem(Avatar avatar, EquippableItemData item)
    {
        // Only the avatar data changes here. A non-outfit item that IsCompatibleWithOutfit
        // rejects, such as any type other than Accessories, Hair or Shoes that has attachments,
        // replaces the equipped outfit with the EMPTY id.
        if (item.type != EquippableItemType.Outfit && avatar.EquippedItems.ContainsKey(EquippableItemType.Outfit)
                && !IsCompatibleWithOutfit(item.id, avatar.EquippedItems[EquippableItemType.Outfit], avatar))
        {
            avatar.EquippedItems[EquippableItemType.Outfit] = EquippableItemData.EMPTY.id;
        }

        // Replaces whatever item of the same type was equipped.
        avatar.EquippedItems[item.type] = item.id;
    }

    public void SetupStencilMaterialOverrides(SkeletonRenderer sr)
    {
        // Every atlas material is swapped for its stencil variant through the renderer's custom
        // material overrides.
        foreach (var kvp in stencilMaterialOverrides)
        {
            sr.CustomMaterialOverride[kvp.Key] = kvp.Value;
        }
    }

    /// <summary>
    /// An id missing from the avatar's catalogue is ignored and leaves the skeleton unchanged.
    /// </summary>
    public void Equip(SkeletonRenderer skeletonRenderer, string itemId, Avatar avatar, bool useStencil, UnityEngine.Color globalTint)
    {
        Dictionary<string, EquippableItemData> allItems = GetAllEquippableItemsFromAvatar(avatar);

        if (allItems.ContainsKey(itemId))
        {
            Equip(skeletonRenderer, allItems[itemId], avatar, useStencil, globalTint);
        }
    }

    private void Equip(SkeletonRenderer skeletonRenderer, EquippableItemData item, Avatar avatar, bool useStencil, UnityEngine.Color globalTint)
    {
        // An attachment whose region is "_keep" marks its slot as left untouched: it is neither
        // cleared nor reassigned.
        var keepItems = item.attachments.Where(a => a is SpineAtlasRegionAttachment && ((SpineAtlasRegionAttachment)a).region == "_keep");
        var keepSlots = keepItems.Select(a => a.slot).ToList();

        // First pass clears every slot of the item's type, so slots the new item does not use end
        // up empty; slots the skeleton lacks are skipped.
        foreach (string slotName in EquippableItemData.GetSlotNames(item.type))
        {
            if (keepSlots.Contains(slotName))
            {
                continue;
            }

            Slot skelSlot = skeletonRenderer.Skeleton.FindSlot(slotName);
            if (skelSlot == null)
            {
                continue;
            }

            skelSlot.Attachment = null;
            // Dropping the custom material lets a slot fall back to the atlas material when the
            // new attachment has no colour overrides.
            skeletonRenderer.CustomSlotMaterials.Remove(skelSlot);
        }

        // Second pass assigns the item's own attachments; an item with no attachments leaves its
        // type's slots empty.
        for (int i = 0; i < item.attachments.Length; i++)
        {
            EquippableItemAttachment itemAttachment = item.attachments[i];
            if (keepSlots.Contains(itemAttachment.slot))
            {
                continue;
            }

            var slot = skeletonRenderer.Skeleton.FindSlot(itemAttachment.slot);
            if (slot == null)
            {
                continue;
            }

            // Every non-keep attachment must be a SpineAtlasRegionAttachment, or this cast throws
            // InvalidCastException.
            SetupAttachment(skeletonRenderer, slot, (SpineAtlasRegionAttachment)itemAttachment, useStencil, globalTint);
        }
    }

    public void ApplyDisabledSlots(SkeletonRenderer skeletonRenderer, EquippableItemData item)
    {
        foreach (string identifier in item.disabledSlots)
        {
            // Each disabled identifier must name a slot of this skeleton, since the result of
            // FindSlot is used without a null check.
            skeletonRenderer.Skeleton.FindSlot(identifier).Attachment = null;
        }
    }

    public void ClearAllSlotItems(SkeletonRenderer skeletonRenderer)
    {
        // Resets every slot to its setup colour, undoing skin, eye and tint colours from
        // SetSlotColors.
        foreach (var skeletonSlot in skeletonRenderer.Skeleton.Slots)
        {
            skeletonSlot.SetColorToSetupPose();
        }

        // Walks every item type, so all equipment slots lose their attachment and custom material.
        foreach (EquippableItemType itemType in System.Enum.GetValues(typeof(EquippableItemType)))
        {
            foreach (string slotName in EquippableItemData.GetSlotNames(itemType))
            {
                Slot skelSlot = skeletonRenderer.Skeleton.FindSlot(slotName);
                if (skelSlot == null)
                {
                    continue;
                }

                skelSlot.Attachment = null;
                skeletonRenderer.CustomSlotMaterials.Remove(skelSlot);
            }
        }
    }

    public void ClearItems(SkeletonRenderer skeletonRenderer)
    {
        // Only Outfit slots are emptied, and their custom materials stay in place.
        foreach (string slotName in EquippableItemData.GetSlotNames(EquippableItemType.Outfit))
        {
            Slot skelSlot = skeletonRenderer.Skeleton.FindSlot(slotName);
            if (skelSlot == null)
            {
                continue;
            }

            skelSlot.Attachment = null;
        }
    }

    public bool IsCompatibleWithOutfit(string itemId, string outfitId, Avatar avatar)
    {
        Dictionary<string, EquippableItemData> allItems = GetAllEquippableItemsFromAvatar(avatar);
        // Unknown item or outfit ids count as incompatible.
        if (!allItems.ContainsKey(itemId) || !allItems.ContainsKey(outfitId))
        {
            return false;
        }
        else if (allItems[itemId].attachments.Count() == 0)
        {
            // An item without attachments draws nothing, so it fits any outfit.
            return true;
        }
        else
        {
            // Otherwise only accessories, hair and shoes may sit on top of an outfit; the outfit's
            // own data is not consulted.
            return allItems[itemId].type == EquippableItemType.Accessories
                     || allItems[itemId].type == EquippableItemType.Hair
                     || allItems[itemId].type == EquippableItemType.Shoes;
        }
    }

    public void SetSlotColors(ISkeletonComponent skeletonComponent, UnityEngine.Color skinColor, UnityEngine.Color eyeColor, UnityEngine.Color globalTint)
    {
        foreach (var slot in skeletonComponent.Skeleton.Slots)
        {
            bool isEyeSlot = slot.Data.Name.StartsWith(EYE_COLOR_SLOT_PREFIX);
            bool isSkinSlot = slot.Data.Name.Contains(SKIN_SLOT_IDENTIFIER);
            // Same as isSkinSlot || isEyeSlot; when a slot matches both, the skin colour wins.
            bool shouldSetColor = isSkinSlot ? true : isEyeSlot;

            // A tint with visible alpha touches every slot, including ones that are neither skin
            // nor eye.
            bool mustLerp = globalTint.a > UnityEngine.Mathf.Epsilon;

            if (shouldSetColor || mustLerp)
            {
                // Slots that are neither skin nor eye start from their setup-pose colour.
                var color = isSkinSlot ? skinColor : (isEyeSlot ? eyeColor : new UnityEngine.Color(slot.Data.r, slot.Data.g, slot.Data.b, slot.Data.a));

                // Blends each channel toward the tint by the tint's alpha while keeping the slot's
                // alpha: red 0.8 with tint red 0.0 at alpha 0.5 gives 0.8 + (0 − 0.8) × 0.5 = 0.4.
                UnityEngine.Color lerped = new UnityEngine.Color(
                                color.r + (globalTint.r - color.r) * globalTint.a,
                                color.g + (globalTint.g - color.g) * globalTint.a,
                                color.b + (globalTint.b - color.b) * globalTint.a,
                                color.a);
                slot.SetColor(lerped);
            }
        }
    }

    public void SetupAttachment(SkeletonRenderer skeletonRenderer, Slot slot, SpineAtlasRegionAttachment itemAttachment, bool useStencil, UnityEngine.Color globalTint)
    {
        Skin dfs = skeletonRenderer.Skeleton.Data.defaultSkin;
        var atlas = atlasAssets.Find(a => a.name == itemAttachment.atlas);
        // The region is looked up in the default skin by name for this slot's index.
        var attachment = dfs.GetAttachment(slot.Data.Index, itemAttachment.region);

        CustomColors itemCustomColors = itemAttachment.customColors;

        // the global tint should only be applied to non bodyslots
        if (globalTint != itemCustomColors.tint && !slot.Data.Name.Contains(SKIN_SLOT_IDENTIFIER))
        {
            // Cloning leaves the item data's CustomColors unchanged, since the tint is set on the
            // copy.
            itemCustomColors = (CustomColors)itemCustomColors.Clone();
            itemCustomColors.tint = globalTint;
        }

        slot.Attachment = attachment;
        AtlasRegion ar = null;

        // Only region and mesh attachments yield an atlas region; other kinds leave ar null, so no
        // material is set up.
        if (attachment is RegionAttachment)
        {
            ar = ((RegionAttachment)attachment).RendererObject as AtlasRegion;
        }
        else if (attachment is MeshAttachment)
        {
            ar = ((MeshAttachment)attachment).RendererObject as AtlasRegion;
        }

        var renderMaterial = GetRenderMaterial(ar);
        // The material is shared through the cache by its colours, so it takes their tint: a body
        // slot's keeps the item's own tint, whichever avatar sets it up last.
        SetupMaterial(skeletonRenderer, slot, renderMaterial, itemCustomColors, useStencil, itemCustomColors.tint);
    }

    public EquippableItemData RandomItem(EquippableItemType itemType, Avatar.Gender gender)
    {
        // Outfits are never rolled at random; EMPTY is returned instead.
        if (itemType == EquippableItemType.Outfit)
        {
            return EquippableItemData.EMPTY;
        }

        var allItems = gender == Avatar.Gender.MALE ? maleEquippableItems : femaleEquippableItems;
        var items = allItems.Values.Where(i => i.type == itemType && !i.tags.Contains("hidden"));

        // Random.Range with int bounds excludes the maximum, so the index stays within the visible
        // items; with no such item ElementAt(0) throws ArgumentOutOfRangeException.
        return items.ElementAt(Rand.Range(0, items.Count()));
    }

    public EquippableItemData RandomDefaultItem(EquippableItemType itemType, Avatar.Gender gender)
    {
        if (itemType == EquippableItemType.Outfit)
        {
            return EquippableItemData.EMPTY;
        }

        var items = DefaultItems(itemType, gender);

        // Unlike RandomItem, an empty default list yields null through ElementAtOrDefault.
        return items.ElementAtOrDefault(Rand.Range(0, items.Count()));
    }

    public List<EquippableItemData> DefaultItems(EquippableItemType itemType, Avatar.Gender gender)
    {
        if (itemType == EquippableItemType.Outfit)
        {
            // Outfits have no defaults.
            return new List<EquippableItemData>();
        }

        var allItems = gender == Avatar.Gender.MALE ? maleEquippableItems : femaleEquippableItems;
        var items = allItems.Values.Where(i => i.type == itemType && i.tags.Contains("default"));

        return items.ToList();
    }

    public void UpdateSlotMaterialColors(SkeletonRenderer skeletonRenderer, string slotName, CustomColors customColors, UnityEngine.Color globalTint)
    {
        Slot slot = skeletonRenderer.Skeleton.FindSlot(slotName);

        // Slots without a custom material keep the atlas colours and are left as they are.
        if (skeletonRenderer.CustomSlotMaterials.ContainsKey(slot))
        {
            // A copy, since the cached material is shared with other avatars under its old colours.
            Material m = new Material(skeletonRenderer.CustomSlotMaterials[slot]);
            SetMaterialColors(m, customColors, globalTint);
            skeletonRenderer.CustomSlotMaterials[slot] = m;
        }
    }

    private Material GetRenderMaterial(AtlasRegion region)
    {
        // A null region comes from attachments that are not region or mesh attachments.
        if (region == null)
        {
            return null;
        }

        // The page's renderer object is the atlas material, the same instance used as the cache
        // key in SetupMaterial.
        return region.page.rendererObject as Material;
    }

    private void SetupMaterial(SkeletonRenderer skeletonRenderer, Slot currentSlot, Material currentMaterial, CustomColors customColors, bool useStencil, UnityEngine.Color globalTint)
    {
        // Without overrides, no attachment or no source material, the slot keeps whatever material
        // it has, which after Equip is the atlas one.
        if (customColors == null || !customColors.HasOverrides() || currentMaterial == null)
        {
            return;
        }

        // Indexing by currentMaterial throws if the source material does not belong to one of
        // atlasAssets.
        var mat = useStencil ? GetOrCreateMaterial(stencilOverrideMaterialsBySourceMaterialAndCustomColors[currentMaterial], colorSwapMaterialStencilProto, customColors) : GetOrCreateMaterial(overrideMaterialsBySourceMaterialAndCustomColors[currentMaterial], colorSwapMaterialProto, customColors);
        // Texture, name and colours are written on every call, so a shared cached material carries
        // the values of the most recent slot set up with it.
        mat.mainTexture = currentMaterial.mainTexture;
        mat.name = currentSlot.Data.name;

        SetMaterialColors(mat, customColors, globalTint);

        skeletonRenderer.CustomSlotMaterials[currentSlot] = mat;
    }

    private Material GetOrCreateMaterial(Dictionary<CustomColors, Material> cachedMaterials, Material materialProto, CustomColors customColors)
    {
        // The first request for a colour set clones the prototype; later equal requests return
        // that same instance.
        Material m = cachedMaterials.ContainsKey(customColors) ? cachedMaterials[customColors] : new Material(materialProto);

        cachedMaterials[customColors] = m;
        return m;
    }

    private Material SetMaterialColors(Material m, CustomColors cc, UnityEngine.Color globalTint)
    {
        // Each channel without an override gets its reference main and shadow colours; the tint is
        // written as passed.
        m.SetColor("_Tint", globalTint);
        m.SetColor("_RedMain", !cc.overrideR ? RED_MAIN : cc.mainR);
        m.SetColor("_RedShadow", !cc.overrideR ? RED_SHADOW : cc.shadowR);
        m.SetColor("_GreenMain", !cc.overrideG ? GREEN_MAIN : cc.mainG);
        m.SetColor("_GreenShadow", !cc.overrideG ? GREEN_SHADOW : cc.shadowG);
        m.SetColor("_BlueMain", !cc.overrideB ? BLUE_MAIN : cc.mainB);
        m.SetColor("_BlueShadow", !cc.overrideB ? BLUE_SHADOW : cc.shadowB);

        return m;
    }

    // The idea is that some item slots disable others. To fix that,
    // we just re-equip all types that might be otherwise disabled.
    private void ReEquipDependentTypeIfApplicable(SkeletonRenderer skeletonRenderer, EquippableItemData newItem, Avatar avatar, bool useStencil, UnityEngine.Color globalTint)
    {
        if (avatar.EquippedItems.ContainsKey(newItem.type))
        {
            EquippableItemData prevItem = GetAllEquippableItemsFromAvatar(avatar)[avatar.EquippedItems[newItem.type]];

            foreach (EquippableItemType itemType in prevItem.GetDisabledSlotItemTypes())
            {
                if (avatar.EquippedItems.ContainsKey(itemType))
                {
                    EquippableItemData dependentItem = GetAllEquippableItemsFromAvatar(avatar)[avatar.EquippedItems[itemType]];
                    if (dependentItem.disabledSlots.Length == 0)
                    {
                        Equip(skeletonRenderer, dependentItem, avatar, useStencil, globalTint);
                    }
                }
            }
        }
    }
}
