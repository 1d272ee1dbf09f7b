using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A unit's HP bar: the fill shows the unit's HP share.
/// </summary>
public class HpBar : MonoBehaviour
{
    [SerializeField] Image _imgHp;
    UnitEntity _unit;

    public void Init(UnitEntity unit)
    {
        _unit = unit;
        RefreshHp();
    }

    public void RefreshHp()
    {
        if (_unit != null && _unit.GetMaxHp() > 0)
        {
            _imgHp.fillAmount = Mathf.Clamp01(_unit.GetHpPercent());
        }
    }
}
