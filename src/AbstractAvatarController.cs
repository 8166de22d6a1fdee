/*
 * Drives a Spine skeleton that shows a customizable avatar. BindToAvatar replaces any earlier
 * UniRx subscriptions with new ones on the Avatar's colors, equipped items and selected item, then
 * fills in missing item types through InitializeAvatar. From then on, each relevant change
 * rebuilds the whole look through EquipAvatar. The Next* methods step hair, eye color and skin
 * color with wraparound, and RandomizeAvatar picks new colors before refilling items.
 * SetIntroAndLoopAnimations plays a one-shot clip and starts a looping clip once that clip
 * completes. Awake caches the components that the other methods use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using Zenject;
using UniRx;

[RequireComponent(typeof(SkeletonRenderer), typeof(SkeletonAnimation), typeof(AvatarAnimationController))]
[RequireComponent(typeof(UnityEngine.Rendering.SortingGroup))]
public class AbstractAvatarController : MonoBehaviour
{
    [Inject] protected PlayerData player;
    [Inject] protected LevelRunner levelRunner;

    [HideInInspector]
    [Inject] protected AvatarAssetManager avatarAssetManager;

    /// <summary>
    /// Item types that may stay visible over an outfit. EquipAvatar equips them again after the
    /// outfit, and the EquippedItems replace handler records them in CurrentOverlayTypes.
    /// </summary>
    private static List<EquippableItemType> AllowedOverlays = new List<EquippableItemType>
    {
        EquippableItemType.Shoes,
    };
    
    public const string IDLE_SUFFIX = "_Idle";
    public const string SWIPE_SUFFIX = "_Swipe";
    public const string SKILL_1_SUFFIX = "_Skill1";
    public const string SKILL_2_SUFFIX = "_Skill2";
    public const string SKILL_3_SUFFIX = "_Skill3";
    public const string SKILL_4_SUFFIX = "_Skill4";
    
    /// <summary>
    /// Only audio events starting with this prefix are rewritten by ApplyVoiceStyleToAudioEvent.
    /// </summary>
    public const string VOICEOVER_PREFIX = "vo_";

    public Avatar avatar;

    [HideInInspector] protected SkeletonRenderer skeletonRenderer;
    [HideInInspector] protected SkeletonAnimation skeletonAnimation;
    protected AvatarAnimationController animationController;
    protected AnimationCurve tapToAnimationIntensity;

    /// <summary>
    /// Passed to SetSlotColors and to every Equip call. It starts as Color.clear, which has all
    /// four channels at zero.
    /// </summary>
    protected UnityEngine.Color globalTint = UnityEngine.Color.clear;

    /// <summary>
    /// Each subscription is disposed before it is replaced, so only one binding or one intro/loop
    /// handler is active at a time.
    /// </summary>
    private IDisposable AnimationSubscription;
    private IDisposable EquippedItemsSubscription;
    private IDisposable SelectedItemSubscription;
    private IDisposable ColorSubscription;
    
    /// <summary>
    /// Rebuilt on every NextHairStyle call rather than reused.
    /// </summary>
    private List<EquippableItemData> hairStyles;

    public virtual void Awake() 
    {
        this.animationController = this.GetComponent<AvatarAnimationController>();
        this.skeletonRenderer = this.GetComponent<SkeletonRenderer>();
        this.skeletonAnimation = this.GetComponent<SkeletonAnimation>();
    }

    public void RandomizeAvatar(bool superstar = false)
    {
        this.avatar.EquippedItems.Clear();
        string[] possibleSkinColors = Avatar.AvailableSkinColors();
        // Random.Range with int arguments excludes the upper bound, so the index is always inside
        // the array.
        this.avatar.skinColor.Value = EquippableItemParser.HexToColor(possibleSkinColors[UnityEngine.Random.Range(0, possibleSkinColors.Length)]);
        this.avatar.eyeColor.Value = EquippableItemParser.HexToColor(Avatar.EyeColors[UnityEngine.Random.Range(0, Avatar.EyeColors.Length)]);
        // Because EquippedItems was cleared, InitializeAvatar gives every type a new random item.
        // With superstar it draws from RandomItem rather than the defaults.
        this.InitializeAvatar(superstar);
    }
    
    public void NextHairStyle(bool forward)
    {
        // Sorts by the name part before the first underscore, so "bob_02" sorts under "bob".
        // OrderBy is stable, so ties keep the asset manager's order.
        hairStyles = avatarAssetManager.DefaultItems(EquippableItemType.Hair, avatar.gender).OrderBy(i => i.name.Split('_')[0]).ToList();
        
        // Null when no hair is equipped or the equipped id is not a default style, which falls to
        // the else branch.
        var equippedHair = hairStyles.Where(hs => avatar.EquippedItems.ContainsKey(EquippableItemType.Hair) && hs.id == avatar.EquippedItems[EquippableItemType.Hair]).FirstOrDefault();

        if (null != equippedHair)
        {
            var index = hairStyles.IndexOf(equippedHair);
            // Adding Count before the modulo keeps the index non-negative. For example, index 0
            // stepping back with 5 styles gives (0 - 1 + 5) % 5 = 4.
            index = (index + (forward ? 1 : -1) + hairStyles.Count) % hairStyles.Count;
            avatar.EquippedItems[EquippableItemType.Hair] = hairStyles[index].id;
        }
        else
        {
            // First() throws if there are no default hair styles for this gender.
            avatar.EquippedItems[EquippableItemType.Hair] = hairStyles.First().id;
        }
    }
    
    public void NextEyeColor(bool forward)
    {
        // A color not in the list gives IndexOf -1, which is clamped to 0. So stepping forward
        // from an unknown color lands on index 1, and stepping back lands on the last entry.
        int currentIndex = Math.Max(0, Array.IndexOf(Avatar.EyeColors, EquippableItemParser.ColorToHex(avatar.eyeColor.Value)));
        currentIndex = (currentIndex + (forward ? 1 : -1) + Avatar.EyeColors.Length) % Avatar.EyeColors.Length;
        avatar.eyeColor.Value = EquippableItemParser.HexToColor(Avatar.EyeColors[currentIndex]);
    }

    public void NextSkinColor(bool forward)
    {
        // Same clamp-and-wrap scheme as NextEyeColor, applied to the list returned by
        // AvailableSkinColors().
        int currentIndex =  Math.Max(0, Array.IndexOf(Avatar.AvailableSkinColors(), EquippableItemParser.ColorToHex(avatar.skinColor.Value)));
        currentIndex = (currentIndex + (forward ? 1 : -1) + Avatar.AvailableSkinColors().Length) % Avatar.AvailableSkinColors().Length;
        avatar.skinColor.Value = EquippableItemParser.HexToColor(Avatar.AvailableSkinColors()[currentIndex]);
    }

    public void SetTapToAnimationIntensityCurve(AnimationCurve curve)
    {
        this.tapToAnimationIntensity = curve;
    }
    
    public AvatarAssetManager GetAssetManager()
    {
        return avatarAssetManager;
    }

    public SkeletonRenderer GetRenderer()
    {
        return skeletonRenderer;
    }

    public void SetIntroAndLoopAnimations(string introAnimation, string loopAnimation)
    {
        // Drops the previous completion handler so an earlier intro cannot start its old loop
        // clip.
        if (AnimationSubscription != null)
        {
            AnimationSubscription.Dispose();
        }

        if (animationController.CurrentAnimation() != null)
        {
            animationController.EndAnimation(animationController.CurrentAnimation());
        }

        // Starts the loop clip only when the clip that just completed is this intro. The loop is
        // given int.MaxValue where the intro is given 1.
        AnimationSubscription = animationController.CompletedClips.Subscribe(e =>
                                                                  {
                                                                      if (e.Animation.name == introAnimation && loopAnimation != null && loopAnimation.Length > 0)
                                                                      {
                                                                          animationController.PlayClip(loopAnimation, int.MaxValue, 0, true);
                                                                      }
                                                                  }).AddTo(this);

        if (introAnimation != null && introAnimation.Length > 0)
        {
            var trackEntry = animationController.PlayClip(introAnimation, 1, 0, true);
            // A zero mix duration makes the intro start without blending from the previous pose.
            trackEntry.MixDuration = 0;
        }

        // Applying the skeleton now shows the new pose in this frame instead of the next one.
        skeletonAnimation.Update(0);
        skeletonAnimation.LateUpdate();
    }

    public void StopAnimation()
    {
        animationController.StopAnimation();
        animationController.EndAnimation(animationController.CurrentAnimation());
    }

    protected void BindToAvatar(Avatar avatar, bool superstar = false, bool useStencil = false)
    {
        this.avatar = avatar;

        if (EquippedItemsSubscription != null)
        {
            EquippedItemsSubscription.Dispose();
        }

        if (SelectedItemSubscription != null)
        {
            SelectedItemSubscription.Dispose();
        }

        if (ColorSubscription != null)
        {
            ColorSubscription.Dispose();
        }

        // Recolors the slots whenever skin or eye color changes, once both have produced a value.
        ColorSubscription = avatar.skinColor.CombineLatest(avatar.eyeColor, (skin, eyes) => new SkinAndEyeColors<Color, Color>(skin, eyes)).Subscribe(cs =>
        {
            avatarAssetManager.SetSlotColors(skeletonRenderer, cs.SkinColor, cs.EyeColor, globalTint);
        }).AddTo(this);

        // On a replaced item, swapping the outfit clears the overlay list. An allowed overlay type
        // changed while a non-empty outfit is worn is recorded as an overlay. Replacements,
        // additions and non-empty selections are merged into one stream. StartWith seeds Pairwise
        // so the first real change already emits a pair. The pair's values are unused: each
        // emission simply re-equips everything.
        EquippedItemsSubscription = avatar.EquippedItems.ObserveReplace()
                                          .Do(itemKeyValue =>
                                          {
                                              if (itemKeyValue.Key == EquippableItemType.Outfit)
                                              {
                                                  avatar.CurrentOverlayTypes.Clear();
                                              }
                                              else if (avatar.EquippedItems.ContainsKey(EquippableItemType.Outfit) && !string.IsNullOrEmpty(avatar.EquippedItems[EquippableItemType.Outfit]) && !avatar.CurrentOverlayTypes.Contains(itemKeyValue.Key) && AllowedOverlays.Contains(itemKeyValue.Key))
                                              {
                                                  avatar.CurrentOverlayTypes.Add(itemKeyValue.Key);
                                              }
                                          })
                                          .Select(itemKeyValue => itemKeyValue.NewValue)
                                          .Merge(new[] { avatar.EquippedItems.ObserveAdd().Select(itemKeyValue => itemKeyValue.Value) })
                                          .Merge(new[] { avatar.SelectedItemData.Where(i => i != EquippableItemData.EMPTY).Select(i => i.id) })
                                          .StartWith(!avatar.EquippedItems.ContainsKey(EquippableItemType.Outfit) ? EquippableItemData.EMPTY.id : avatar.EquippedItems[EquippableItemType.Outfit])
                                          .Pairwise()
                                          .Subscribe(idPair =>
                                          {
                                              EquipAvatar(useStencil);
                                          })
                                          .AddTo(this);

        // Fires only when the selection returns to EMPTY, re-equipping so the previewed item is
        // removed. Non-empty selections are handled by the merged stream above.
        SelectedItemSubscription = avatar.SelectedItemData
                                         .StartWith(EquippableItemData.EMPTY)
                                         .Pairwise()
                                         .Where(p => p.Current == EquippableItemData.EMPTY)
                                         .Subscribe(_ =>
                                         {
                                             EquipAvatar(useStencil);
                                         }).AddTo(this);

        // Runs after the subscriptions exist, so the items it fills in are rendered through the
        // same EquipAvatar path.
        this.InitializeAvatar(superstar, useStencil);
    }

    private void EquipAvatar(bool useStencil)
    {
        // Rebuilds from nothing in a fixed order: regular items, the selected item, the outfit,
        // overlays, a selected overlay, then disabled slots.
        avatarAssetManager.ClearItems(skeletonRenderer);
        
        foreach (EquippableItemType type in Enum.GetValues(typeof(EquippableItemType)))
        {
            if (type == EquippableItemType.Outfit)
            {
                continue;
            }

            if (avatar.EquippedItems.ContainsKey(type) && !string.IsNullOrEmpty(avatar.EquippedItems[type]))
            {
                // An equipped id that the asset manager does not know for this avatar is swapped
                // for a random default of the same type before equipping.
                if (!avatarAssetManager.GetAllEquippableItemsFromAvatar(avatar).ContainsKey(avatar.EquippedItems[type]))
                {
                    avatar.EquippedItems[type] = avatarAssetManager.RandomDefaultItem(type, avatar.gender).id;
                }

                avatarAssetManager.Equip(skeletonRenderer, avatar.EquippedItems[type], avatar, useStencil, globalTint);
            }
        }

        if (avatar.SelectedItemData.HasValue && avatar.SelectedItemData.Value != null)
        {
            avatarAssetManager.Equip(skeletonRenderer, avatar.SelectedItemData.Value.id, avatar, useStencil, globalTint);
        }

        // The outfit is skipped while a shirt, pants or outfit is selected, so previewing one of
        // those replaces the outfit's look.
        if (avatar.EquippedItems.ContainsKey(EquippableItemType.Outfit) && avatar.SelectedItemData.Value.type != EquippableItemType.Shirt && avatar.SelectedItemData.Value.type != EquippableItemType.Pants && avatar.SelectedItemData.Value.type != EquippableItemType.Outfit)
        {
            avatarAssetManager.Equip(skeletonRenderer, avatar.EquippedItems[EquippableItemType.Outfit], avatar, useStencil, globalTint);
        }

        // Overlay types are equipped after the outfit so they are applied on top of it.
        foreach (EquippableItemType type in avatar.CurrentOverlayTypes)
        {
            avatarAssetManager.Equip(skeletonRenderer, avatar.EquippedItems[type], avatar, useStencil, globalTint);
        }

        if (avatar.SelectedItemData.HasValue && AllowedOverlays.Contains(avatar.SelectedItemData.Value.type))
        {
            avatarAssetManager.Equip(skeletonRenderer, avatar.SelectedItemData.Value.id, avatar, useStencil, globalTint);
        }

        // These checks read player.Avatar, not the bound avatar. Disabled slots are applied only
        // when the player is neither previewing an outfit nor wearing a non-empty one.
        if (!player.Avatar.SelectedItemData.HasValue || player.Avatar.SelectedItemData.Value.type != EquippableItemType.Outfit)
        {
            if (!player.Avatar.EquippedItems.ContainsKey(EquippableItemType.Outfit) || player.Avatar.EquippedItems[EquippableItemType.Outfit] == EquippableItemData.EMPTY.id)
            {
                // no outfit so disable merged slots
                Dictionary<string, EquippableItemData> allEquippableItems = avatarAssetManager.GetAllEquippableItemsFromAvatar(avatar);
                foreach (var pair in avatar.EquippedItems)
                {
                    // For the type the player is previewing, the selected item's id is checked
                    // instead of the equipped one.
                    var id = (!player.Avatar.SelectedItemData.HasValue || player.Avatar.SelectedItemData.Value.type != pair.Key) ? pair.Value : player.Avatar.SelectedItemData.Value.id;
                    // Ids unknown to the asset manager are skipped rather than looked up.
                    if (!allEquippableItems.ContainsKey(id))
                    {
                        continue;
                    }
                    var itemData = allEquippableItems[id];
                    if (itemData.disabledSlots.Length > 0)
                    {
                        avatarAssetManager.ApplyDisabledSlots(skeletonRenderer, itemData);
                    }
                }
            }
        }
    }

    protected void InitializeAvatar(bool superstar, bool useStencil = false)
    {
        // Guarantees an Outfit entry, holding the EMPTY id, so later outfit lookups find a key.
        if (!avatar.EquippedItems.ContainsKey(EquippableItemType.Outfit))
        {
            avatar.EquippedItems[EquippableItemType.Outfit] = EquippableItemData.EMPTY.id;
        }

        foreach (EquippableItemType type in Enum.GetValues(typeof(EquippableItemType)))
        {
            try
            {
                var equippedItems = avatar.EquippedItems;
                // Fills only types that have no entry yet. The enum value 0 and Outfit are never
                // filled here.
                if (!(equippedItems.ContainsKey(type) || type == 0 || type == EquippableItemType.Outfit))
                {
                    var equippableItemData =
                        !superstar ? 
                            avatarAssetManager.RandomDefaultItem(type, avatar.gender) :
                            avatarAssetManager.RandomItem(type, avatar.gender);

                    // When the asset manager returns null for a type, it is simply left unfilled.
                    if (equippableItemData != null)
                    {
                        equippedItems[type] = equippableItemData.id;
                    }
                }
            }
            catch(Exception)
            {
                // Any failure while choosing an item removes that type's entry, so EquipAvatar
                // skips it.
                avatar.EquippedItems.Remove(type);
            }
        }

        this.EquipAvatar(useStencil);
    }
    
    protected string ApplyVoiceStyleToAudioEvent(string audioEvent)
    {
        // Events without the prefix are returned unchanged.
        if (!audioEvent.StartsWith(VOICEOVER_PREFIX))
        {
            return audioEvent;
        }

        // Example: "vo_Jump" with a nonzero gender and voiceStyle 2 becomes "JumpMaleStyle2".
        // Gender 0 gives "Female". Replace removes every "vo_" in the string, not only the leading
        // one.
        return audioEvent.Replace(VOICEOVER_PREFIX, string.Empty) +
            (avatar.gender != 0 ? "Male" : "Female") +
            "Style" + (int)avatar.voiceStyle;
    }
}
