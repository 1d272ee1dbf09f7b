// Stand-in for the DOTween tween library (DG.Tweening): tweens of float, int, Color and Vector3,
// sequences, and the shortcuts the game's scripts call. The engine loop calls DOTween.Tick once a
// frame. Safe mode: a tween whose target was destroyed, or whose setter/callback throws, dies quietly.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();

    public enum Ease { Linear, InQuad, OutQuad }
    public enum PathType { Linear, CatmullRom }
    public enum PathMode { Full3D, TopDown2D }

    public abstract class Tween
    {
        internal object _id;
        internal int _loops = 1, _loopsDone;
        internal bool _unscaled, _started, _killed;
        internal Ease _ease = Ease.OutQuad;
        internal TweenCallback _onComplete;
        internal Object _target;
        internal float _duration;
        internal double _elapsed;

        internal virtual void Startup() { }
        internal abstract void Apply(float time);
        internal virtual void Rewind() { }

        // Advances by dt; true once complete (or killed meanwhile).
        internal bool Advance(float dt)
        {
            if ((object)_target != null && _target == null) throw new System.ObjectDisposedException("target");
            if (!_started) { _started = true; Startup(); }
            _elapsed += dt;
            while (true)
            {
                if (_elapsed < _duration) { Apply((float)_elapsed); return _killed; }
                Apply(_duration);
                if (_killed) return true;
                if (_duration <= 0f || (_loops >= 0 && ++_loopsDone >= _loops)) { _onComplete?.Invoke(); return true; }
                _elapsed -= _duration;
                Rewind();
            }
        }
    }

    public abstract class Tweener : Tween { }

    sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> _get;
        readonly DOSetter<T> _set;
        readonly T _end;
        readonly System.Func<T, T, float, T> _lerp;
        T _start;

        internal TweenerCore(DOGetter<T> get, DOSetter<T> set, T end, float duration, System.Func<T, T, float, T> lerp)
        {
            _get = get; _set = set; _end = end; _duration = duration; _lerp = lerp;
        }

        internal override void Startup() => _start = _get();

        internal override void Apply(float time)
        {
            float p = _duration > 0f ? time / _duration : 1f;
            _set(p >= 1f ? _end : _lerp(_start, _end, _ease == Ease.Linear ? p : _ease == Ease.InQuad ? p * p : p * (2f - p)));
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item { public float at, fed; public Tween tween; public TweenCallback callback; public bool done; }

        readonly List<Item> _items = new List<Item>();
        float _prev = -1f;

        internal Sequence() { }

        public Sequence Append(Tween t)
        {
            DOTween.Detach(t);
            _items.Add(new Item { at = _duration, tween = t });
            _duration += t._duration * (t._loops > 1 ? t._loops : 1);
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback) => InsertCallback(_duration, callback);

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            _items.Add(new Item { at = atPosition, callback = callback });
            if (atPosition > _duration) _duration = atPosition;
            return this;
        }

        /// <summary>
        /// Sequence time runs linearly in this stub, so SetEase on a Sequence changes nothing;
        /// DOTween eases a whole Sequence's timeline.
        /// </summary>
        internal override void Apply(float time)
        {
            for (int i = 0; i < _items.Count && !_killed; i++)
            {
                var it = _items[i];
                if (it.tween == null) { if (_prev < it.at && it.at <= time) it.callback?.Invoke(); }
                else if (!it.done && time >= it.at)
                {
                    float d = time - it.at - it.fed;
                    it.fed += d;
                    it.done = it.tween.Advance(d);
                }
            }
            _prev = time;
        }

        // A new loop replays the children from their start values read the first time.
        internal override void Rewind()
        {
            _prev = -1f;
            foreach (var it in _items)
            {
                it.fed = 0f; it.done = false;
                if (it.tween != null) { it.tween._elapsed = 0; it.tween._loopsDone = 0; it.tween.Rewind(); }
            }
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> _tweens = new List<Tween>(), _run = new List<Tween>();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Add(new TweenerCore<float>(getter, setter, endValue, duration, LerpF));
        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => Add(new TweenerCore<int>(getter, setter, endValue, duration, (a, b, p) => (int)System.Math.Round(a + (b - a) * (double)p)));
        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => Add(new TweenerCore<Color>(getter, setter, endValue, duration,
                (a, b, p) => new Color(LerpF(a.r, b.r, p), LerpF(a.g, b.g, p), LerpF(a.b, b.b, p), LerpF(a.a, b.a, p))));
        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => Add(new TweenerCore<Vector3>(getter, setter, endValue, duration, LerpV));

        public static Sequence Sequence() => Add(new Sequence());

        public static int Kill(object id) => KillWhere(t => Equals(t._id, id));
        public static int KillAll() => KillWhere(t => true);
        internal static int KillTarget(Object target) => KillWhere(t => ReferenceEquals(t._target, target));

        static int KillWhere(System.Predicate<Tween> match)
        {
            foreach (var t in _tweens) if (match(t)) t._killed = true;
            return _tweens.RemoveAll(t => t._killed);
        }

        // Called by the engine loop once a frame. Tweens made during the call start next frame.
        internal static void Tick(float deltaTime, float unscaledDeltaTime)
        {
            _run.Clear();
            _run.AddRange(_tweens);
            foreach (var t in _run)
            {
                if (t._killed) continue;
                try { if (t.Advance(t._unscaled ? unscaledDeltaTime : deltaTime)) t._killed = true; }
                catch (System.Exception) { t._killed = true; }
            }
            _run.Clear();
            _tweens.RemoveAll(t => t._killed);
        }

        static T Add<T>(T t) where T : Tween { _tweens.Add(t); return t; }
        internal static void Detach(Tween t) => _tweens.Remove(t);

        internal static Tweener Shortcut<T>(Object target, DOGetter<T> get, DOSetter<T> set, T end, float duration, System.Func<T, T, float, T> lerp)
            => Add(new TweenerCore<T>(get, set, end, duration, lerp) { _target = target });

        internal static float LerpF(float a, float b, float p) => a + (b - a) * p;
        internal static Vector3 LerpV(Vector3 a, Vector3 b, float p) => new Vector3(LerpF(a.x, b.x, p), LerpF(a.y, b.y, p), LerpF(a.z, b.z, p));
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t._ease = ease; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t._id = id; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t._loops = loops == 0 ? 1 : loops; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t._unscaled = isIndependentUpdate; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t._onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        static Tweener F(Object o, DOGetter<float> g, DOSetter<float> s, float end, float d) => DOTween.Shortcut(o, g, s, end, d, DOTween.LerpF);
        static Tweener V(Transform o, bool local, Vector3 end, float d, System.Func<Vector3, Vector3, float, Vector3> lerp)
            => local ? DOTween.Shortcut(o, () => o.localPosition, x => o.localPosition = x, end, d, lerp)
                : DOTween.Shortcut(o, () => o.position, x => o.position = x, end, d, lerp);

        /// <summary>Kills the tweens made on this component; none of them completes.</summary>
        public static int DOKill(this Component t) => DOTween.KillTarget(t);
        public static Tweener DOFade(this CanvasGroup t, float endValue, float duration) => F(t, () => t.alpha, x => t.alpha = x, endValue, duration);
        public static Tweener DOFade(this SpriteRenderer t, float endValue, float duration)
            => F(t, () => t.color.a, x => { var c = t.color; c.a = x; t.color = c; }, endValue, duration);
        public static Tweener DOValue(this Slider t, float endValue, float duration) => F(t, () => t.value, x => t.value = x, endValue, duration);
        public static Tweener DOFillAmount(this Image t, float endValue, float duration) => F(t, () => t.fillAmount, x => t.fillAmount = x, endValue, duration);
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration) => V(t, false, endValue, duration, DOTween.LerpV);
        public static Tweener DOMoveX(this Transform t, float endValue, float duration)
            => F(t, () => t.position.x, x => { var v = t.position; v.x = x; t.position = v; }, endValue, duration);
        public static Tweener DOMoveY(this Transform t, float endValue, float duration)
            => F(t, () => t.position.y, y => { var v = t.position; v.y = y; t.position = v; }, endValue, duration);
        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration)
            => F(t, () => t.localPosition.x, x => { var v = t.localPosition; v.x = x; t.localPosition = v; }, endValue, duration);
        public static Tweener DOScale(this Transform t, float endValue, float duration)
            => DOTween.Shortcut(t, () => t.localScale, x => t.localScale = x, new Vector3(endValue, endValue, endValue), duration, DOTween.LerpV);
        /// <summary>
        /// DOJump and DOLocalJump return a single Tweener in this stub, while DOTween returns a
        /// Sequence.
        /// </summary>
        public static Tweener DOJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration)
            => V(t, false, endValue, duration, Jump(jumpPower, numJumps));
        public static Tweener DOLocalJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration)
            => V(t, true, endValue, duration, Jump(jumpPower, numJumps));
        public static Tweener DOPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
            => V(t, false, path[path.Length - 1], duration, Path(path, pathType, resolution));
        public static Tweener DOLocalPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
            => V(t, true, path[path.Length - 1], duration, Path(path, pathType, resolution));

        // The straight line to the end, lifted by numJumps parabolic hops of height jumpPower.
        static System.Func<Vector3, Vector3, float, Vector3> Jump(float power, int jumps)
        {
            int n = jumps < 1 ? 1 : jumps;
            return (a, b, p) =>
            {
                float s = p * n - Mathf.FloorToInt(p * n);
                var v = DOTween.LerpV(a, b, p);
                v.y += power * 4f * s * (1f - s);
                return v;
            };
        }

        // Constant speed along a polyline from the start through the waypoints. CatmullRom is
        // sampled into `resolution` pieces a segment, wrapping round when the path ends where it starts.
        static System.Func<Vector3, Vector3, float, Vector3> Path(Vector3[] waypoints, PathType type, int res)
        {
            if (res < 1) res = 1;
            var pts = new List<Vector3> { Vector3.zero };
            pts.AddRange(waypoints);
            List<Vector3> line = null;
            return (a, b, p) =>
            {
                if (line == null)
                {
                    pts[0] = a;
                    int n = pts.Count;
                    line = pts;
                    if (type == PathType.CatmullRom && n > 2)
                    {
                        bool closed = Vector3.Distance(pts[0], pts[n - 1]) < 1e-4f;
                        line = new List<Vector3>();
                        for (int i = 0; i < n - 1; i++)
                        {
                            Vector3 p0 = i > 0 ? pts[i - 1] : closed ? pts[n - 2] : pts[0], p1 = pts[i], p2 = pts[i + 1];
                            Vector3 p3 = i + 2 < n ? pts[i + 2] : closed ? pts[1] : pts[n - 1];
                            for (int k = 0; k < res; k++)
                            {
                                float t = k / (float)res, t2 = t * t;
                                line.Add((p1 * 2f + (p2 - p0) * t + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * t2 + (p1 * 3f - p0 - p2 * 3f + p3) * (t2 * t)) * 0.5f);
                            }
                        }
                        line.Add(pts[n - 1]);
                    }
                }
                float total = 0f;
                for (int i = 1; i < line.Count; i++) total += Vector3.Distance(line[i - 1], line[i]);
                float left = total * p;
                for (int i = 1; i < line.Count; i++)
                {
                    float seg = Vector3.Distance(line[i - 1], line[i]);
                    if (left <= seg && seg > 0f) return DOTween.LerpV(line[i - 1], line[i], left / seg);
                    left -= seg;
                }
                return line[line.Count - 1];
            };
        }
    }
}
