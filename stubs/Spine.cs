// Stand-in for the Spine runtime (Spine, Spine.Unity): skeleton data made in code (animations with
// a length and timed events), an AnimationState that plays them on tracks and raises Event and
// Complete, a Skeleton that keeps its skin and colour, and the SkeletonAnimation component that
// advances its state every frame. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class EventData
    {
        public string Name { get; internal set; }
    }

    public class Event
    {
        public EventData Data { get; internal set; }
        public float Time { get; internal set; }
    }

    public class Animation
    {
        public string Name { get; internal set; }
        public float Duration { get; internal set; }
        internal readonly List<Event> _events = new List<Event>();
    }

    public class TrackEntry
    {
        public int TrackIndex { get; internal set; }
        public Animation Animation { get; internal set; }
        public bool Loop { get; set; }
        public float TrackTime { get => (float)_time; set => _time = value; }
        internal double _time; // summed in double so a crossing lands on its exact frame
        internal bool _fresh = true, _done;
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Spine.Event e);

        public event TrackEntryEventDelegate Event;
        public event TrackEntryDelegate Complete;

        readonly List<TrackEntry> _tracks = new List<TrackEntry>();
        readonly System.Func<string, Animation> _find;

        internal AnimationState(System.Func<string, Animation> find) { _find = find; }

        // Throws ArgumentException when the skeleton data lacks the animation.
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry { TrackIndex = trackIndex, Animation = _find(animationName), Loop = loop };
            while (_tracks.Count <= trackIndex) _tracks.Add(null);
            return _tracks[trackIndex] = entry;
        }

        public TrackEntry GetCurrent(int trackIndex) => trackIndex < _tracks.Count ? _tracks[trackIndex] : null;

        // Advances every track by delta seconds: raises the events crossed (last < time <= now) and
        // Complete at each end of the animation; a non-looping one then holds. Stops on a track
        // whose entry a handler replaced.
        public void Update(float delta)
        {
            for (int i = 0; i < _tracks.Count; i++)
            {
                var e = _tracks[i];
                if (e == null) continue;
                double from = e._fresh ? -1 : e._time, to = e._time + delta, dur = e.Animation.Duration;
                e._fresh = false;
                e._time = to;
                if (!e.Loop || dur <= 0)
                {
                    if (e._done || !Fire(e, 0, from, System.Math.Min(to, dur)) || to < dur) continue;
                    e._done = !e.Loop;
                    Complete?.Invoke(e);
                    continue;
                }
                for (int k = System.Math.Max(0, (int)System.Math.Floor(from / dur)); k * dur <= to; k++)
                {
                    double end = k * dur + dur;
                    if (!Fire(e, k * dur, from, to)) break;
                    if (from >= end || end > to) continue;
                    Complete?.Invoke(e);
                    if (_tracks[i] != e) break;
                }
            }
        }

        // Raises the events of the pass of e's animation that starts at `start` lying in (from, to];
        // false once a handler has replaced e.
        bool Fire(TrackEntry e, double start, double from, double to)
        {
            foreach (var ev in e.Animation._events)
            {
                double t = start + ev.Time;
                if (from >= t || t > to) continue;
                Event?.Invoke(e, ev);
                if (GetCurrent(e.TrackIndex) != e) return false;
            }
            return true;
        }
    }

    public class Skin
    {
        public string Name { get; internal set; }
    }

    public class Skeleton
    {
        public float R = 1f, G = 1f, B = 1f, A = 1f;
        Skin _skin;
        readonly System.Func<string> _initialSkin;

        internal Skeleton(System.Func<string> initialSkin) { _initialSkin = initialSkin; }

        // The skin set last, else the component's initialSkinName (null when neither).
        public Skin Skin => _skin ?? (string.IsNullOrEmpty(_initialSkin()) ? null : new Skin { Name = _initialSkin() });

        public void SetSkin(string skinName) => _skin = new Skin { Name = skinName };

        public void SetColor(Color color) { R = color.r; G = color.g; B = color.b; A = color.a; }
    }
}

namespace Spine.Unity
{
    // Placeholder skeleton data: the scene adds the animations (and their events) the code plays.
    public class SkeletonDataAsset : Object
    {
        readonly Dictionary<string, Animation> _animations = new Dictionary<string, Animation>();

        public SkeletonDataAsset AddAnimation(string name, float duration, params (string eventName, float time)[] events)
        {
            var anim = new Animation { Name = name, Duration = duration };
            foreach (var (eventName, time) in events) anim._events.Add(new Event { Data = new EventData { Name = eventName }, Time = time });
            anim._events.Sort((a, b) => a.Time.CompareTo(b.Time));
            _animations[name] = anim;
            return this;
        }

        internal Animation Find(string name)
            => name != null && _animations.TryGetValue(name, out var anim) ? anim : throw new System.ArgumentException("Animation not found: " + name, "animationName");
    }

    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public float timeScale = 1f;

        AnimationState _state;
        Skeleton _skeleton;

        // Made on first use, so they exist before Awake and a clone gets its own.
        public AnimationState state => _state ?? (_state = new AnimationState(Find));
        public Skeleton skeleton => _skeleton ?? (_skeleton = new Skeleton(() => initialSkinName));

        Animation Find(string name) => skeletonDataAsset != null ? skeletonDataAsset.Find(name)
            : throw new System.ArgumentException("No skeleton data for animation: " + name, "animationName");

        void Update()
        {
            if (_state != null) _state.Update(Time.deltaTime * timeScale);
        }
    }
}
