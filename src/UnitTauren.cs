using UnityEngine;

/// <summary>
/// Boss_Tauren: each attack also sends a ground wave from in front of it 8 units toward the hero.
/// </summary>
public class UnitTauren : UnitEnemy
{
    public override void Attack()
    {
        base.Attack();
        float dir = _targetEntity.GetPosition().x < GetPosition().x ? -1f : 1f;
        var start = new Vector3(GetPosition().x + dir, Util.GROUND_POS_Y, 0f);
        var goWave = MNObjectPool.instance.PopFromPool("FX_WaveAttack");
        // The wave shrinks itself to 0.2 before going back to the pool.
        goWave.transform.localScale = new Vector3(1f, 1f, 1f);
        goWave.GetComponent<WaveAttack>().StartAttack(this, start, start.x + dir * 8f, 1f);
    }
}
