/*
 * A projectile that either flies a Slerp arc from its start to its end point each frame, or, in
 * arrow-shot mode, is tweened straight up and then straight down onto the target. Either way it
 * ends through RemoveObject, which plays an optional hit animation before handing off to the base
 * removal.
 */
using UnityEngine;
using DG.Tweening;
using Spine.Unity;

public class DeathHunterProjectile : Projectile
{
    [SerializeField] SkeletonAnimation _spineDamage;
    [SerializeField] Transform _tsScale;
    bool _end;
    bool _isArrowShot;

    /// <summary>
    /// Resets both flags on every Init because the object is reused from a pool. A projectile scale
    /// of 0 keeps the prefab's own scale.
    /// </summary>
    public override void Init(UnitEntity unitEntity, HitInfo hitInfo, UnitEntity targetUnitEntity = null)
    {
        _isArrowShot = false;
        _end = false;
        if(_spineDamage != null)
        {
            _spineDamage.state.SetAnimation(0, "Attack", true);
        }
        if(hitInfo._projectileScale != 0f)
        {
            _tsScale.localScale = new Vector3(hitInfo._projectileScale, hitInfo._projectileScale, hitInfo._projectileScale);
        }
        if(_isArrowShot)
        {
            StartArrowShot();
        }
        base.Init(unitEntity, hitInfo, targetUnitEntity);
    }

    /// <summary>
    /// The second flight leg: it snaps above the landing x, points down and moves linearly to
    /// _endPos in 0.65 seconds before removal.
    /// </summary>
    void DownArrowShot()
    {
        _transform.rotation = Quaternion.Euler(0f, _rotateY, -90f);
        _transform.position = new Vector3(_hitInfo._endPos.x, _transform.position.y, _transform.position.z);
        _transform.DOMove(_hitInfo._endPos, 0.65f).OnComplete(DownArrowShot).OnComplete(RemoveObject).SetEase(Ease.Linear);
    }

    /// <summary>
    /// The first flight leg: it points up and climbs linearly to y = 8 in 0.6 seconds, then
    /// continues with DownArrowShot.
    /// </summary>
    void UpArrowShot()
    {
        _transform.rotation = Quaternion.Euler(0f, _rotateY, 90f);
        _transform.DOMoveY(8f, 0.6f).OnComplete(DownArrowShot).SetEase(Ease.Linear);
    }

    public void StartArrowShot()
    {
        _isArrowShot = true;
        UpArrowShot();
    }

    /// <summary>
    /// Blocks the base Attack once the projectile has ended.
    /// </summary>
    protected override void Attack()
    {
        if(!_end)
        {
            base.Attack();
        }
    }

    /// <summary>
    /// Skipped while a tween drives the arrow shot or after the projectile has ended.
    /// </summary>
    protected override void MoveProjectile()
    {
        if(_end || _isArrowShot)
        {
            return;
        }
        _curTime += Time.deltaTime;
        Vector3 center = (_hitInfo._startPos + _hitInfo._endPos) * 0.5f;
        center -= new Vector3(0, _gravityValue, 0);
        Vector3 startRelCenter = _hitInfo._startPos - center;
        Vector3 endRelCenter = _hitInfo._endPos - center;
        // _moveSpeed acts as seconds per unit of distance. For example, a distance of 6 with
        // _moveSpeed 0.2 gives a 1.2-second flight, and after 0.6 seconds the fraction is 0.5.
        float fracComplete = _curTime / (Vector2.Distance(_hitInfo._startPos, _hitInfo._endPos) * _moveSpeed);
        Vector3 temPos;
        temPos = Vector3.Slerp(startRelCenter, endRelCenter, fracComplete);
        temPos += center;
        var rotation = Quaternion.identity;
        if(_curTime > 0.01f)
        {
            var scale = Time.timeScale;
            if(Time.timeScale == 0f)
            {
                scale = 1f;
            }
            // The tilt comes from this frame's vertical step, divided by timeScale so slow motion
            // doesn't flatten it. A timeScale of 0 is treated as 1 to avoid dividing by zero. A
            // jump of more than 20° from the current angle is damped to 75%.
            float floatValue = (((temPos.y - _transform.position.y) * (_rotateValue / scale)));
            if(Mathf.Abs(Mathf.DeltaAngle(_transform.eulerAngles.z, floatValue)) > 20f)
            {
                floatValue *= 0.75f;
            }
            rotation = Quaternion.Euler(0f, _rotateY, floatValue);
        }else
        {
            rotation = Quaternion.Euler(0f, _rotateY, 10f);
        }
        _transform.SetPositionAndRotation(temPos, rotation);
        if(Vector2.Distance(_transform.position, _hitInfo._endPos) < 0.3f)
        {
            RemoveObject();
        }
    }

    /// <summary>
    /// The _end guard makes removal run once even though both the distance check and the tweens can
    /// call it. With a damage spine, the hit animation gets 0.49 seconds before base removal.
    /// </summary>
    public override void RemoveObject()
    {
        if(!_end)
        {
            _end = true;
            if(_spineDamage != null)
            {
                _spineDamage.state.SetAnimation(0, "Damgae", false);
                var seq = DOTween.Sequence();
                seq.InsertCallback(0.49f, ()=>
                {
                    base.RemoveObject();
                });
            }else
            {
                base.RemoveObject();
            }
        }
    }
}
