/*
 * Holds per-clip loop counts for avatar animations in an asset, together with girl and boy Spine
 * skeleton data. OnEnable copies the serialized list into a lookup keyed by clip name, and
 * LoopCount reads from it, so OnEnable must run before LoopCount is called. ValidateAnimation
 * flags a clip that is missing from the girl skeleton or whose loop count is below 1.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Spine.Unity;

[CreateAssetMenu(menuName = "Selnevan/Star Away!/Avatar Animations", fileName = "AvatarAnimations")]
public class AvatarAnimations : ScriptableObject
{
    [SerializeField]
    private List<AnimationLoopCount> animationLoopCounts;
    public SkeletonDataAsset girlSkeletonData;
    public SkeletonDataAsset boySkeletonData;

    private Dictionary<string, int> loopsByClip;

    public int LoopCount(string clip)
    {
        // Any clip not in the list plays once, so only clips that repeat need an entry.
        return loopsByClip.ContainsKey(clip) ? loopsByClip[clip] : 1;
    }

    public void OnEnable()
    {
        if (girlSkeletonData != null && girlSkeletonData.GetSkeletonData(true) != null)
        {
            Validate();
        }

        // The lookup is rebuilt on every enable; if a clip appears twice in the list, the later
        // entry overwrites the earlier one.
        this.loopsByClip = new Dictionary<string, int>();

        foreach (AnimationLoopCount anim in animationLoopCounts)
        {
            this.loopsByClip[anim.Clip] = anim.Loops;
        }
    }

    private void Validate() {
    }

    private void ValidateAnimation(AnimationLoopCount anim, List<string> errors)
    {
        var animations = girlSkeletonData.GetSkeletonData(true).animations;
        var hit = animations.Any(a => a.name == anim.Clip);
        if (!hit || anim.Loops < 1)
        {
            errors.Add(anim.Clip);
        }
    }

}

[System.Serializable]
public class AnimationLoopCount
{
    public string Clip;
    public int Loops;
}
