using UnityEngine;

/// <summary>
/// One gem slot of the gem box: its index in its list, whether it is a worn slot, its rect and its gem view.
/// </summary>
public class CellSlot : MonoBehaviour
{
    public int _idx;
    public bool _isMySlot;
    public RectTransform _rt;
    public UIItem _uiItem;
}
