// Stand-in for the Unity engine's cameras, renderers, UI components (UnityEngine.UI), events
// (UnityEngine.Events) and pointer input (UnityEngine.EventSystems). Nothing is drawn: each
// component holds the values the game sets, and the host reads them to show the screen.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Cameras map screen pixels to world units orthographically around their own position, and
    /// pointer presses pick targets by rect containment in world units rather than through Unity's
    /// raycasters. Screen is a fixed, writable 1280 by 720 here.
    /// </summary>
    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
    }

    public class Camera : Behaviour
    {
        static readonly List<Camera> _cameras = new List<Camera>();
        public float orthographicSize = 5f;

        public Camera() { _cameras.Add(this); }

        /// <summary>The first live camera made.</summary>
        public static Camera main
        {
            // Any live camera counts here, with tag and enabled state ignored, whereas Unity
            // returns the first enabled camera tagged MainCamera.
            get
            {
                _cameras.RemoveAll(c => c == null);
                return _cameras.Count > 0 ? _cameras[0] : null;
            }
        }

        float UnitsPerPixel => 2f * orthographicSize / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var pos = transform.position;
            return new Vector3((p.x - Screen.width / 2f) * UnitsPerPixel + pos.x, (p.y - Screen.height / 2f) * UnitsPerPixel + pos.y, pos.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var pos = transform.position;
            return new Vector3((p.x - pos.x) / UnitsPerPixel + Screen.width / 2f, (p.y - pos.y) / UnitsPerPixel + Screen.height / 2f, p.z - pos.z);
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public class Renderer : Behaviour { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer
    {
        readonly MaterialPropertyBlock _block = new MaterialPropertyBlock();
        public void SetPropertyBlock(MaterialPropertyBlock properties) => _block.CopyFrom(properties);
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(_block);
    }

    public class TrailRenderer : Renderer
    {
        /// <summary>
        /// This body is empty, whereas Unity erases the trail's points.
        /// </summary>
        public void Clear() { }
    }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> _values = new Dictionary<int, object>();
        public void SetColor(int nameId, Color value) => _values[nameId] = value;
        public void SetFloat(int nameId, float value) => _values[nameId] = value;
        public float GetFloat(int nameId) => _values.TryGetValue(nameId, out var v) && v is float f ? f : 0f;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            _values.Clear();
            foreach (var kv in other._values) { _values[kv.Key] = kv.Value; }
        }
    }

    public static class Shader
    {
        static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out var id)) { _ids[name] = id = _ids.Count + 1; }
            return id;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Whether the point lies in the rect. The game hands in a point already turned into world
        /// units by its camera, so the rect is taken in world units too.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            // The rect is centred on the transform's position and its rotation is ignored, whereas
            // Unity places the rect by its pivot and rotation.
            var c = rect.position;
            var s = rect.lossyScale;
            float hw = Mathf.Abs(rect.sizeDelta.x * s.x) / 2f, hh = Mathf.Abs(rect.sizeDelta.y * s.y) / 2f;
            return screenPoint.x >= c.x - hw && screenPoint.x <= c.x + hw && screenPoint.y >= c.y - hh && screenPoint.y <= c.y + hh;
        }
    }
}

namespace UnityEngine.Rendering
{
    public class SortingGroup : Behaviour
    {
        public int sortingOrder;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void Invoke()
        {
            foreach (var l in _listeners.ToArray()) { l(); }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Image : Graphic
    {
        float _fillAmount = 1f;
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
    }

    public class Slider : Behaviour
    {
        float _value;
        /// <summary>
        /// The value is always kept from 0 to 1, whereas Unity clamps it to the slider's own
        /// minValue and maxValue.
        /// </summary>
        public float value { get => _value; set => _value = Mathf.Clamp01(value); }
    }

    public class Button : Behaviour
    {
        public Events.UnityEvent onClick { get; } = new Events.UnityEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;
        public Camera pressEventCamera;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    /// <summary>
    /// Sends the host's pointer to the UI: a press goes to the topmost active handler whose rect
    /// (or a parent's) holds the point; drags and the release go to the pressed one.
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        public Camera _camera;
        IEventSystemHandler _pressed;
        bool _dragging;

        void Awake() { current = this; }

        PointerEventData Data(Vector2 screenPos) => new PointerEventData { position = screenPos, pressEventCamera = _camera };

        public void PointerDown(Vector2 screenPos)
        {
            _pressed = null;
            _dragging = false;
            Vector2 world = _camera.ScreenToWorldPoint(screenPos);
            for (int i = EngineLoop._objects.Count - 1; i >= 0 && _pressed == null; i--)
            {
                var go = EngineLoop._objects[i];
                if (!go.activeInHierarchy || !(go.transform is RectTransform rt) || !RectTransformUtility.RectangleContainsScreenPoint(rt, world)) { continue; }
                for (var t = go.transform; t != null && _pressed == null; t = t.parent)
                {
                    var handler = t.gameObject.GetComponent<IPointerDownHandler>();
                    if (handler is Behaviour b && b.isActiveAndEnabled) { _pressed = handler; }
                }
            }
            (_pressed as IPointerDownHandler)?.OnPointerDown(Data(screenPos));
        }

        public void Drag(Vector2 screenPos)
        {
            if (_pressed is IDragHandler drag)
            {
                _dragging = true;
                drag.OnDrag(Data(screenPos));
            }
        }

        public void PointerUp(Vector2 screenPos)
        {
            var pressed = _pressed;
            _pressed = null;
            (pressed as IPointerUpHandler)?.OnPointerUp(Data(screenPos));
            if (_dragging && pressed is IEndDragHandler end) { end.OnEndDrag(Data(screenPos)); }
            _dragging = false;
        }
    }
}
