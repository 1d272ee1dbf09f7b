/*
 * Pooled shock wave. It slides linearly to endPosX while facing its direction of travel, then
 * shrinks to 0.2 over 0.5s and returns to the "FX_WaveAttack" pool. While it travels, Update
 * damages only the first target in range, and only once.
 */
using DG.Tweening;
using UnityEngine;

public class WaveAttack : MonoBehaviour
{
    UnitEntity _entity;
    [SerializeField] AttackRangeColl _attackRangeColl;
    [SerializeField] Transform _transform;
    [SerializeField] GameObject _gameObject;
    public void StartAttack(UnitEntity entity, Vector3 startPos, float endPosX, float duration)
    {
        _entity = entity;
        _attackRangeColl.Init(entity);
        _gameObject.SetActive(true);
        _transform.position = startPos;
        // A wave moving left is turned 180° on Y so it faces its direction of travel.
        if (_transform.position.x > endPosX)
        {
            _transform.rotation = Quaternion.Euler(0, 180, 0);
        }
        else
        {
            _transform.rotation = Quaternion.Euler(0, 0, 0);
        }

        _transform.DOMoveX(endPosX, duration).OnComplete(() =>
        {
            _transform.DOScale(0.2f, 0.5f).OnComplete(() =>
            {
                _attackRangeColl.ClearList();
                _entity = null;
                MNObjectPool.instance.PushToPool("FX_WaveAttack", _gameObject);
            });
        }).SetEase(Ease.Linear);
    }
    void Update()
    {
        if (_entity == null)
        {
            return;
        }
        if (_attackRangeColl.GetTargetList().Count > 0)
        {
            HitInfo hitInfo = new HitInfo();
            hitInfo._unitEntity = _entity;
            hitInfo._damage = _entity.GetDamage();
            hitInfo._fontSize = 39;
            hitInfo._fontColor = Color.red;

            // Only the first listed target is hit, for the owner's damage, shown in red at size
            // 39.
            _attackRangeColl.GetTargetList()[0].BeHit(hitInfo);
            // Clearing the owner stops Update from hitting again before the wave is pooled.
            _entity = null;
        }
    }
}
