using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A slot's gem view. It shows the very Item it was given, so emptying it empties MNData's list entry.
/// </summary>
public class UIItem : MonoBehaviour
{
    public Item _itemData;
    [SerializeField] GameObject _goGem;
    [SerializeField] Image _imgGem;
    [SerializeField] Text _txtRate;
    [SerializeField] GameObject _goNew;
    [SerializeField] GameObject _goInfo;

    static readonly Color[] _gemColors =
    {
        Color.white,
        Color.red,
        Color.green,
        Color.yellow,
        new Color(0.2f, 0.5f, 1f)
    };

    public void Init(Item item)
    {
        _itemData = item;
        RefreshUI();
    }

    public void RefreshUI()
    {
        bool isNull = _itemData == null || _itemData.IsNull();
        _goGem.SetActive(!isNull);
        _goNew.SetActive(!isNull && _itemData._noti);
        if (isNull)
        {
            _txtRate.text = "";
            return;
        }
        _imgGem.color = _gemColors[Mathf.Clamp(_itemData._color, 0, _gemColors.Length - 1)];
        _txtRate.text = _itemData._rate.ToString();
    }

    public void RemoveItem()
    {
        _itemData._color = 0;
        _itemData._rate = 0;
        _itemData._noti = false;
        RefreshUI();
    }

    /// <summary>
    /// Touching a gem shows its info and marks it as seen.
    /// </summary>
    public void SetActiveInfo(bool active)
    {
        _goInfo.SetActive(active);
        if (active && _itemData != null && _itemData._noti)
        {
            _itemData._noti = false;
            RefreshUI();
        }
    }
}
