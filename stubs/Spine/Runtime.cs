// Stand-in for the Spine runtime (spine-csharp): Skeleton, Slot, AnimationState and its track entries.
#if SPINE21
namespace Spine21
#elif SPINE30
namespace Spine30
#elif SPINE34
namespace Spine34
#elif SPINE35
namespace Spine35
#elif SPINE36
namespace Spine36
#elif SPINE37
namespace Spine37
#elif SPINE38
namespace Spine
#elif SPINE40
namespace Spine40
#elif SPINE41
namespace Spine41
#elif SPINE42
namespace Spine42
#endif
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class Skeleton
    {
        public SkeletonData Data { get; }
        public ExposedList<Slot> Slots { get; } = new ExposedList<Slot>();

        public Skeleton(SkeletonData data)
        {
            Data = data;
            foreach (var slotData in data.Slots)
            {
                Slots.Add(new Slot(slotData));
            }
            SetSlotsToSetupPose();
        }

        Skin skin;

        public Skin Skin
        {
            get { return skin; }
#if SPINE42
            set { SetSkin(value); }
#endif
        }

        public Slot FindSlot(string slotName)
        {
            return Slots.FirstOrDefault(s => s.Data.Name == slotName);
        }

        public void SetSkin(string skinName)
        {
            var skin = Data.FindSkin(skinName);
            if (skin == null)
            {
                throw new ArgumentException("Skin not found: " + skinName);
            }
            SetSkin(skin);
        }

        // Each slot whose setup attachment the new skin holds shows that one; the others keep theirs.
        public void SetSkin(Skin newSkin)
        {
            skin = newSkin;
            if (newSkin == null)
            {
                return;
            }
            foreach (var slot in Slots)
            {
                string name = slot.Data.AttachmentName;
                string attachment = name == null ? null : newSkin.GetAttachment(slot.Data.Index, name);
                if (attachment != null)
                {
                    slot.AttachmentName = attachment;
                }
            }
        }

        public void SetSlotsToSetupPose()
        {
            foreach (var slot in Slots)
            {
                slot.A = slot.Data.A;
                string name = slot.Data.AttachmentName;
                int index = slot.Data.Index;
                slot.AttachmentName = name == null ? null
                    : skin?.GetAttachment(index, name) ?? Data.DefaultSkin?.GetAttachment(index, name);
            }
        }
    }

    public class Slot
    {
        public SlotData Data { get; }
        public float A { get; set; }
        // The name of the attachment shown, null for none.
        public string AttachmentName { get; internal set; }

        internal Slot(SlotData data)
        {
            Data = data;
        }
    }

    public class AnimationStateData
    {
#if SPINE21
        public SkeletonData skeletonData { get; }
#else
        public SkeletonData SkeletonData { get; }
#endif

        public AnimationStateData(SkeletonData skeletonData)
        {
#if SPINE21
            this.skeletonData = skeletonData;
#else
            SkeletonData = skeletonData;
#endif
        }
    }

    public class TrackEntry
    {
        public int TrackIndex { get; }
        public Animation Animation { get; }
        public bool Loop { get; }
        public float TrackTime { get; internal set; }
        internal bool completed;

        internal TrackEntry(int trackIndex, Animation animation, bool loop)
        {
            TrackIndex = trackIndex;
            Animation = animation;
            Loop = loop;
        }
    }

    public class AnimationState
    {
#if SPINE21 || SPINE30 || SPINE34
        public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);
        public event CompleteDelegate Complete;
#else
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public event TrackEntryDelegate Complete;
#endif

        public AnimationStateData Data { get; }
        // One entry a track index, null where the track is empty.
        public ExposedList<TrackEntry> Tracks { get; } = new ExposedList<TrackEntry>();

        public AnimationState(AnimationStateData data)
        {
            Data = data;
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < Tracks.Count ? Tracks.Items[trackIndex] : null;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
#if SPINE21
            var animation = Data.skeletonData.FindAnimation(animationName);
#else
            var animation = Data.SkeletonData.FindAnimation(animationName);
#endif
            if (animation == null)
            {
                throw new ArgumentException("Animation not found: " + animationName);
            }
            while (Tracks.Count <= trackIndex)
            {
                Tracks.Add(null);
            }
            return Tracks.Items[trackIndex] = new TrackEntry(trackIndex, animation, loop);
        }

        public void ClearTrack(int trackIndex)
        {
            if (trackIndex < Tracks.Count)
            {
                Tracks.Items[trackIndex] = null;
            }
        }

        public void SetEmptyAnimations(float mixDuration)
        {
            for (int i = 0; i < Tracks.Count; i++)
            {
                Tracks.Items[i] = null;
            }
        }

        // Complete: once when a non-looping entry reaches its end, at each loop end of a looping one.
        public void Update(float delta)
        {
            var completed = new List<(TrackEntry entry, int loopCount)>();
            foreach (var entry in Tracks)
            {
                if (entry == null)
                {
                    continue;
                }
                float before = entry.TrackTime;
                entry.TrackTime += delta;
                float duration = entry.Animation.Duration;
                if (!entry.Loop)
                {
                    if (!entry.completed && entry.TrackTime >= duration)
                    {
                        entry.completed = true;
                        completed.Add((entry, 1));
                    }
                }
                else if (duration == 0)
                {
                    completed.Add((entry, 0));
                }
                else if ((int)(entry.TrackTime / duration) != (int)(before / duration))
                {
                    completed.Add((entry, (int)(entry.TrackTime / duration)));
                }
            }
            // Raised after the loop: handlers set new animations.
            foreach (var (entry, loopCount) in completed)
            {
#if SPINE21 || SPINE30 || SPINE34
                Complete?.Invoke(this, entry.TrackIndex, loopCount);
#else
                Complete?.Invoke(entry);
#endif
            }
        }

        // Poses are not computed by the stand-in.
        public bool Apply(Skeleton skeleton)
        {
            return true;
        }
    }
}
