// Stand-in for the on-screen joystick package (Joystick): a UI element that turns a pointer
// pressed and dragged on it into Horizontal and Vertical inputs from -1 to 1.
using UnityEngine;
using UnityEngine.EventSystems;

public class Joystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    Vector2 _input;

    public float Horizontal => _input.x;
    public float Vertical => _input.y;

    public void OnPointerDown(PointerEventData eventData) => OnDrag(eventData);

    // The pointer's offset from the centre in screen pixels over the radius in pixels (half the
    // rect's width, scaled), clamped to the unit circle.
    public void OnDrag(PointerEventData eventData)
    {
        var cam = eventData.pressEventCamera;
        Vector3 centre = transform.position;
        var rt = transform as RectTransform;
        float radius = (rt != null ? rt.sizeDelta.x : 0f) * 0.5f * Mathf.Abs(transform.lossyScale.x);
        Vector3 edge = centre + new Vector3(radius, 0f, 0f);
        if (cam != null)
        {
            centre = cam.WorldToScreenPoint(centre);
            edge = cam.WorldToScreenPoint(edge);
        }
        float pixels = Mathf.Abs(edge.x - centre.x);
        if (pixels <= 0f) { _input = Vector2.zero; return; }
        Vector2 offset = new Vector2((eventData.position.x - centre.x) / pixels, (eventData.position.y - centre.y) / pixels);
        _input = offset.magnitude > 1f ? offset.normalized : offset;
    }

    public void OnPointerUp(PointerEventData eventData) => _input = Vector2.zero;
}
