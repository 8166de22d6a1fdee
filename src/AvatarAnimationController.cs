/*
 * Plays Spine clips on track 0 with a loop count and reports their progress through reactive
 * streams. PlayClip starts the clip, stores loopsLeft and computes currentEndTime. The Complete
 * handler wired in Start counts loops down and raises LoopDone and CompletedClips. A per-frame
 * check raises EndClip just before the last loop reaches currentEndTime. EndAnimation zeroes
 * currentEndTime, so each played clip raises EndClip at most once. Awake must cache
 * skeletonAnimation before Start subscribes to its state.
 */
using System.Collections.Generic;
using System.Linq;
using Spine;
using Spine.Unity;
using UniRx;
using UnityEngine;

[RequireComponent(typeof (SkeletonAnimation))]
public class AvatarAnimationController : MonoBehaviour
{
    [SerializeField]
    AvatarAnimations avatarAnimations;

    public const int MAX_LOOPS = int.MaxValue;
    
    internal SkeletonAnimation skeletonAnimation;

    public List<string> AnimationClipNames;
    public Subject<TrackEntry> CompletedClips = new Subject<TrackEntry>();
    public Subject<TrackEntry> LoopDone = new Subject<TrackEntry>();
    /// <summary>
    /// Only EndAnimation pushes values here, and SetValueAndForceNotify notifies subscribers even
    /// when the same entry is set twice.
    /// </summary>
    public ReactiveProperty<TrackEntry> EndClip = Observable.Never<TrackEntry>().ToReactiveProperty();

    // Animaatiotapahtumien nimet
    public Subject<string> AnimationEvents = new Subject<string>();

    /// <summary>
    /// Stays -1 until a clip is played, then is decremented on each completion of the current
    /// track-0 entry.
    /// </summary>
    private int loopsLeft = -1;
    /// <summary>
    /// A value below Mathf.Epsilon means no EndClip notification is pending.
    /// </summary>
    private float currentEndTime = 0;

    /// <summary>
    /// Filled lazily by PlayRandomClipWithPrefix, one list per prefix, including empty lists.
    /// </summary>
    private Dictionary<string, List<Spine.Animation>> animationsByPrefix = new Dictionary<string, List<Spine.Animation>>();

    void Awake()
    {
        skeletonAnimation = GetComponent<SkeletonAnimation>();
        AnimationClipNames = skeletonAnimation.Skeleton.Data.Animations.Select(a => a.Name).ToList();
    }

    void Start()
    {
        // AddTo(this) ends the per-frame check when this component is destroyed.
        Observable.EveryUpdate().Subscribe(_ => CheckForAnimationEnd()).AddTo(this);

        skeletonAnimation.state.Complete += entry =>
        {
            // Completions of entries that are being mixed out are ignored.
            if (entry == CurrentAnimation())
            {
                LoopDone.OnNext(entry);

                // Pre-decrement: with loopCount 3, LoopDone fires three times and CompletedClips
                // on the third (2, 1, 0), then again on every later completion as loopsLeft keeps
                // falling.
                if (--loopsLeft <= 0)
                {
                    CompletedClips.OnNext(entry);
                }
            }
        };

        // Forwards only the event's string payload.
        skeletonAnimation.state.Event += (TrackEntry entry, Spine.Event e) => AnimationEvents.OnNext(e.Data.String);
    }

    private void CheckForAnimationEnd()
    {
        var ci = CurrentAnimation();
        if (ci == null || currentEndTime < Mathf.Epsilon)
        {
            return;
        }

        // Close to end animation time.
        if (loopsLeft <= 1 && currentEndTime - ci.AnimationTime < Time.deltaTime)
        {
            // Fires once less than a frame remains: duration 2.0 with defaultMix 0.2 gives end
            // time 1.8, so at 60 fps it fires once AnimationTime passes about 1.783.
            EndAnimation(ci);
        }
    }

    public void StopAnimation()
    {
        skeletonAnimation.state.SetEmptyAnimation(0, 0.2f);
    }

    public void EndAnimation(TrackEntry entry)
    {
        // Zeroing first stops CheckForAnimationEnd from firing again for the same clip.
        currentEndTime = 0;
        EndClip.SetValueAndForceNotify(entry);
    }

    public TrackEntry CurrentAnimation()
    {
        return skeletonAnimation.state.GetCurrent(0);
    }

    public int LoopCount(string clip)
    {
        return avatarAnimations.LoopCount(clip);
    }

    public TrackEntry PlayRandomClipWithPrefix(string prefix)
    {
        if (!animationsByPrefix.ContainsKey(prefix))
        {
            var animations = skeletonAnimation.Skeleton.Data.Animations.Where(a => a != null && a.Name.StartsWith(prefix)).ToList();
            animationsByPrefix[prefix] = animations;
        }
        
        var anims = animationsByPrefix[prefix];
        // Random.Range with ints excludes the upper bound, so the index is 0 to Count-1; with no
        // matching clip it returns 0 and ElementAt throws.
        var clip = anims.ElementAt(Random.Range(0, anims.Count()));
        var loopCount = LoopCount(clip.Name);
        return PlayClip(clip.Name, loopCount, 0);
    }

    public TrackEntry PlayClipWithOptionalLooping(string clip)
    {
        var loopCount = LoopCount(clip);
        return PlayClip(clip, loopCount, 0);
    }

    public TrackEntry PlayClip(string clip, int loopCount = 1, float relativeStartTime = 0, bool mixOut = true)
    {
        try
        {
            // A clip still waiting for its EndClip is ended before it is replaced.
            if (currentEndTime > Mathf.Epsilon)
            {
                // Cannot continue from end animation.
                EndAnimation(CurrentAnimation());
            }

            // Spine loops the clip only when loopCount > 1; an unknown clip name throws and is
            // caught below.
            var ci = skeletonAnimation.state.SetAnimation(0, clip, loopCount > 1);
            loopsLeft = loopCount;

            if (ci.mixingFrom != null)
            {
                ci.mixingFrom.eventThreshold = 0;
            }
            if (relativeStartTime > 0)
            {
                // For example, 0.5 on a 4-second clip starts at 2 seconds.
                ci.TrackTime = relativeStartTime * ci.Animation.Duration;
            }

            // With mixOut, the end is moved earlier by the asset's default mix, so EndClip fires
            // before the blend into the next clip would begin.
            currentEndTime = mixOut ? ci.Animation.Duration - skeletonAnimation.SkeletonDataAsset.defaultMix : ci.Animation.Duration;
            return ci;
        }
        catch (System.Exception)
        {
            Debug.LogWarning("Animation not found: " + clip);
        }

        // On failure the previous track-0 entry is returned, which may be null.
        return CurrentAnimation();
    }
}
