using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Trigger box that tracks the units whose body collider is inside it and hands out the live ones
/// of the other team than its owner. _transformParent's localScale.x is the owner's facing.
/// </summary>
public class AttackRangeColl : MonoBehaviour
{
    public Transform _transformParent;
    UnitEntity _owner;
    List<UnitEntity> _unitList = new List<UnitEntity>();
    List<UnitEntity> _targetList = new List<UnitEntity>();

    public void Init(UnitEntity owner)
    {
        _owner = owner;
    }

    public List<UnitEntity> GetTargetList()
    {
        _unitList.RemoveAll(x => x == null);
        _targetList.Clear();
        for (int i = 0; i < _unitList.Count; i++)
        {
            var unit = _unitList[i];
            if (!unit.IsDeath() && (_owner == null || unit.GetTeamType() != _owner.GetTeamType()))
            {
                _targetList.Add(unit);
            }
        }
        return _targetList;
    }

    public bool IsAttackRange()
    {
        return GetTargetList().Count > 0;
    }

    public UnitEntity GetNearTarget()
    {
        Vector3 pos = _owner != null ? _owner.GetPosition() : transform.position;
        UnitEntity near = null;
        float minDis = float.MaxValue;
        var list = GetTargetList();
        for (int i = 0; i < list.Count; i++)
        {
            float dis = Vector2.Distance(list[i].GetPosition(), pos);
            if (dis < minDis)
            {
                minDis = dis;
                near = list[i];
            }
        }
        return near;
    }

    public void ClearList()
    {
        _unitList.Clear();
        _targetList.Clear();
    }

    public Vector2 GetCollSize()
    {
        var box = GetComponent<BoxCollider2D>();
        Vector3 scale = transform.lossyScale;
        return new Vector2(box.size.x * Mathf.Abs(scale.x), box.size.y * Mathf.Abs(scale.y));
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        var unit = other.GetComponent<UnitEntity>();
        if (unit != null && !_unitList.Contains(unit))
        {
            _unitList.Add(unit);
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        var unit = other.GetComponent<UnitEntity>();
        if (unit != null)
        {
            _unitList.Remove(unit);
        }
    }
}
