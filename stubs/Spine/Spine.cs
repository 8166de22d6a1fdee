// Stand-in for the Spine C# runtime (namespace Spine): skeleton data, skeletons, slots, skins, attachments
// and the animation state with its track entries. There is no skeleton data here: animations and slots
// asked for by name are made blank on demand, a blank animation lasts 0 seconds, the default skin is empty.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class Animation
    {
        public string name;

        public Animation(string name, float duration)
        {
            this.name = name;
            Duration = duration;
        }

        public string Name => name;
        public float Duration { get; }
    }

    public class EventData
    {
        public string String { get; }
    }

    /// <summary>A keyed event of an animation. Blank animations have none, so none is raised here.</summary>
    public class Event
    {
        public EventData Data { get; }
    }

    public class SlotData
    {
        public string name;
        public float r = 1, g = 1, b = 1, a = 1;

        public SlotData(int index, string name)
        {
            Index = index;
            this.name = name;
        }

        public int Index { get; }
        public string Name => name;
    }

    public class Slot
    {
        public float r, g, b, a;

        public Slot(SlotData data)
        {
            Data = data;
            r = data.r; g = data.g; b = data.b; a = data.a;
        }

        public SlotData Data { get; }
        public Attachment Attachment { get; set; }
    }

    /// <summary>No skin here has attachments, so none is ever made.</summary>
    public abstract class Attachment
    {
        public string Name { get; }
    }

    public class RegionAttachment : Attachment
    {
        public object RendererObject { get; }
    }

    public class MeshAttachment : Attachment
    {
        public object RendererObject { get; }
    }

    public class AtlasPage
    {
        public object rendererObject;
    }

    public class AtlasRegion
    {
        public AtlasPage page;
    }

    /// <summary>A skin with no attachments: there is no skeleton data here to give it any.</summary>
    public class Skin
    {
        /// <summary>Null when the skin has no such attachment: always, here.</summary>
        public Attachment GetAttachment(int slotIndex, string name) => null;

        /// <summary>Adds the skin's attachments for the slot to found: none, here.</summary>
        public void FindAttachmentsForSlot(int slotIndex, List<Attachment> found) { }
    }

    public class SkeletonData
    {
        public List<Animation> animations = new List<Animation>();
        public Skin defaultSkin = new Skin();
        internal readonly List<SlotData> slots = new List<SlotData>();

        public List<Animation> Animations => animations;
        public Skin DefaultSkin => defaultSkin;

        /// <summary>The animation of that name; a blank one (0 seconds) is added when there is none.</summary>
        public Animation FindAnimation(string animationName)
        {
            if (animationName == null) throw new ArgumentNullException(nameof(animationName), "animationName cannot be null.");
            foreach (var animation in animations)
                if (animation.name == animationName) return animation;
            var blank = new Animation(animationName, 0);
            animations.Add(blank);
            return blank;
        }

        /// <summary>-1 when the data has no slot of that name.</summary>
        public int FindSlotIndex(string slotName)
        {
            for (int i = 0; i < slots.Count; i++)
                if (slots[i].name == slotName) return i;
            return -1;
        }

        internal SlotData FindOrAddSlot(string slotName)
        {
            int index = FindSlotIndex(slotName);
            if (index >= 0) return slots[index];
            var blank = new SlotData(slots.Count, slotName);
            slots.Add(blank);
            return blank;
        }
    }

    public class Skeleton
    {
        public SkeletonData data;
        readonly List<Slot> slots = new List<Slot>();

        public Skeleton(SkeletonData data)
        {
            this.data = data ?? throw new ArgumentNullException(nameof(data));
            foreach (var slotData in data.slots) slots.Add(new Slot(slotData));
        }

        public SkeletonData Data => data;
        public List<Slot> Slots => slots;

        /// <summary>The slot of that name; a blank one is added when the skeleton has none.</summary>
        public Slot FindSlot(string slotName)
        {
            foreach (var slot in slots)
                if (slot.Data.name == slotName) return slot;
            var blank = new Slot(data.FindOrAddSlot(slotName));
            slots.Add(blank);
            return blank;
        }

        /// <summary>There are no bones here: nothing to reset.</summary>
        public void SetBonesToSetupPose() { }
    }

    public static class SkeletonExtensions
    {
        public static void SetColorToSetupPose(this Slot slot)
        {
            slot.r = slot.Data.r;
            slot.g = slot.Data.g;
            slot.b = slot.Data.b;
            slot.a = slot.Data.a;
        }
    }

    /// <summary>One animation played on a track of an AnimationState.</summary>
    public class TrackEntry
    {
        public float mixDuration;
        public float timeScale = 1;
        public float eventThreshold;
        public TrackEntry mixingFrom;

        internal float mixTime, delay, trackEnd = float.MaxValue;
        internal bool completed;
        internal TrackEntry next;

        public event AnimationState.TrackEntryDelegate Complete;

        public Animation Animation { get; internal set; }
        public bool Loop { get; set; }
        public float MixDuration { get => mixDuration; set => mixDuration = value; }
        public float TrackTime { get; set; }

        /// <summary>Where the animation is: the track time, wrapped when looping, held at the end otherwise.</summary>
        public float AnimationTime
        {
            get
            {
                float duration = Animation.Duration;
                if (Loop) return duration == 0 ? 0 : TrackTime % duration;
                return Math.Min(TrackTime, duration);
            }
        }

        internal void OnComplete() => Complete?.Invoke(this);
    }

    /// <summary>Plays animations on tracks. An entry starts when it is set (or when the one before it on
    /// the track has run its delay), completes once its time passes its duration (never while looping), and
    /// is disposed when it is replaced or its track is cleared. Time moves only through Update.</summary>
    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        static readonly Animation EmptyAnimation = new Animation("<empty>", 0);

        readonly Func<SkeletonData> data;
        readonly Func<float> defaultMix;
        readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public event TrackEntryDelegate Complete, Dispose;
        public event TrackEntryEventDelegate Event;

        /// <param name="data">Where animations are looked up by name.</param>
        /// <param name="defaultMix">The crossfade time from one animation into the next.</param>
        internal AnimationState(Func<SkeletonData> data, Func<float> defaultMix)
        {
            this.data = data;
            this.defaultMix = defaultMix;
        }

        public TrackEntry GetCurrent(int trackIndex) => trackIndex < tracks.Count ? tracks[trackIndex] : null;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) =>
            Set(trackIndex, data().FindAnimation(animationName), loop);

        TrackEntry Set(int trackIndex, Animation animation, bool loop)
        {
            var current = GetCurrent(trackIndex);
            var entry = NewEntry(animation, loop, current);
            if (current != null) DisposeQueued(current);
            SetCurrent(trackIndex, entry);
            return entry;
        }

        /// <summary>Queues an animation after the last one on the track; with delay 0 or less it starts when
        /// the one before it completes (less the mix time).</summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var animation = data().FindAnimation(animationName);
            var last = GetCurrent(trackIndex);
            if (last == null) return Set(trackIndex, animation, loop);
            while (last.next != null) last = last.next;
            var entry = NewEntry(animation, loop, last);
            if (delay <= 0)
            {
                float duration = last.Animation.Duration;
                if (duration == 0) delay = last.TrackTime;
                else delay += (last.Loop ? duration * (1 + (int)(last.TrackTime / duration)) : Math.Max(duration, last.TrackTime)) - entry.mixDuration;
            }
            entry.delay = delay;
            last.next = entry;
            return entry;
        }

        /// <summary>Mixes the track out to the setup pose over mixDuration, then clears the track.</summary>
        public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
        {
            var entry = Set(trackIndex, EmptyAnimation, false);
            entry.mixDuration = mixDuration;
            entry.trackEnd = mixDuration;
            return entry;
        }

        /// <summary>Moves every track on by delta seconds (times the entry's timeScale).</summary>
        public void Update(float delta)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                var current = tracks[i];
                if (current == null) continue;
                float step = delta * current.timeScale;
                if (step <= 0) continue;
                current.TrackTime += step;
                current.mixTime += step;
                if (current.mixingFrom != null && current.mixTime >= current.mixDuration) current.mixingFrom = null;

                if (!current.Loop && !current.completed && current.TrackTime >= current.Animation.Duration)
                {
                    current.completed = true;
                    current.OnComplete();
                    Complete?.Invoke(current);
                    if (GetCurrent(i) != current) continue;
                }

                var next = current.next;
                if (next != null)
                {
                    if (current.TrackTime >= next.delay) SetCurrent(i, next);
                }
                else if (current.TrackTime >= current.trackEnd)
                {
                    tracks[i] = null;
                    Dispose?.Invoke(current);
                }
            }
        }

        TrackEntry NewEntry(Animation animation, bool loop, TrackEntry last) => new TrackEntry
        {
            Animation = animation,
            Loop = loop,
            mixDuration = last == null ? 0 : defaultMix(),
        };

        void SetCurrent(int trackIndex, TrackEntry entry)
        {
            while (tracks.Count <= trackIndex) tracks.Add(null);
            var from = tracks[trackIndex];
            tracks[trackIndex] = entry;
            if (from != null)
            {
                from.next = null;
                from.mixingFrom = null;
                entry.mixingFrom = from;
                entry.mixTime = 0;
                Dispose?.Invoke(from);
            }
        }

        void DisposeQueued(TrackEntry entry)
        {
            var queued = entry.next;
            entry.next = null;
            for (; queued != null; queued = queued.next) Dispose?.Invoke(queued);
        }
    }
}
