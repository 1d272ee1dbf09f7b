using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One-shot area hit: every live unit of the other team whose body box overlaps a box of the given
/// size centred here is hit once, at call time; then it goes back to the "ColliderAttack" pool.
/// </summary>
public class ColliderAttack : MonoBehaviour
{
    public void Attack(UnitEntity unit, Vector2 size)
    {
        var units = new List<UnitEntity>(MNBattle.instance._enemyList);
        units.Add(MNBattle.instance._myUnit);
        Vector3 pos = transform.position;
        for (int i = 0; i < units.Count; i++)
        {
            var target = units[i];
            if (target == null || target.IsDeath() || target.GetTeamType() == unit.GetTeamType())
            {
                continue;
            }
            if (IsOverlap(target, pos, size))
            {
                HitInfo hitInfo = new HitInfo();
                hitInfo._unitEntity = unit;
                hitInfo._damage = unit.GetDamage();
                hitInfo._fontSize = 29;
                hitInfo._fontColor = Color.white;
                target.BeHit(hitInfo);
            }
        }
        MNObjectPool.instance.PushToPool("ColliderAttack", gameObject);
    }

    bool IsOverlap(UnitEntity target, Vector3 pos, Vector2 size)
    {
        Vector3 center = target.GetPosition();
        Vector2 bodySize = Vector2.zero;
        var box = target.GetComponent<BoxCollider2D>();
        if (box != null)
        {
            Vector3 scale = target.transform.lossyScale;
            center = new Vector3(center.x + box.offset.x * scale.x, center.y + box.offset.y * scale.y);
            bodySize = new Vector2(box.size.x * Mathf.Abs(scale.x), box.size.y * Mathf.Abs(scale.y));
        }
        return Mathf.Abs(center.x - pos.x) * 2 <= size.x + bodySize.x
            && Mathf.Abs(center.y - pos.y) * 2 <= size.y + bodySize.y;
    }
}
