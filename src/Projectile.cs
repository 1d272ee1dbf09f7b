/*
 * Defines projectile movement types and a pooled projectile that flies or homes and then hits
 * units. `Init` resets per-launch state from a `HitInfo`. For the Guide type, it starts a short
 * random arc before homing begins. Each frame, `Update` sets draw order and sends projectiles past
 * |x| = 25 back to the pool. It then moves the projectile by type and attacks when the attached
 * range collider reports a target in range. Hits end with a return to the pool, except for the
 * Loop type, which keeps flying.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using DG.Tweening;

public enum eProjectileType
{
    None = -1,
    Straight = 0,
    Top = 1,
    /// <summary>
    /// Middle and Bottom take the implicit values 2 and 3.
    /// </summary>
    Middle,
    Bottom,
    Loop = 4,
    Stop = 5,
    Guide = 6
}
public class Projectile : MonoBehaviour
{
    [SerializeField]
    private UnitEntity _unitEntity;
    [SerializeField]
    private UnitEntity _targetUnitEntity;
    [SerializeField]
    public float _moveSpeed;
    [SerializeField]
    private AttackRangeColl _attackRangeColl;
    [SerializeField]
    protected float _curTime;
    [SerializeField]
    protected float _gravityValue;
    [SerializeField]
    protected float _rotateValue;
    [SerializeField]
    protected float _rotateY;
    /// <summary>
    /// Horizontal sign taken from the owner's `GetDirection` and multiplied into x movement each
    /// frame.
    /// </summary>
    private int _direction;

    [SerializeField]
    private List<UnitEntity> _hitUnitList = new List<UnitEntity>();
    protected eProjectileType _projectileType;
    protected Transform _transform;
    /// <summary>
    /// Serves as both a state flag and a lerp factor for homing. It is -1 while the opening arc
    /// runs, then grows by 0.7 per second; after about 1.43 seconds of homing it reaches 1, and
    /// `Lerp` places the projectile on the target.
    /// </summary>
    private float _isGuideDistance;

    [SerializeField]
    protected string _name;
    [SerializeField]
    protected string _fxName;

    [SerializeField]
    protected SortingGroup _sortingGroup;
    protected HitInfo _hitInfo;

    [SerializeField]
    private Rigidbody2D _rig;

    [SerializeField]
    private TrailRenderer _trail;

    [SerializeField]
    private string _hitSoundName;

    public void AddForce(Vector2 vec2) {
        // Clears the existing velocity first, so the force acts from rest rather than adding to
        // leftover motion.
        if (_rig == null) return;
        _rig.velocity = new Vector2(0, 0);
        _rig.AddForce(vec2);
    }
    void Awake() {
        _transform = transform;
    }

    #region Init
    public virtual void Init(UnitEntity unitEntity, HitInfo hitInfo, UnitEntity targetUnitEntity = null)
    {
        if (_trail != null) {
            // A pooled projectile keeps its old trail, so the trail is cleared before reuse to
            // avoid a streak from its last position.
            _trail.Clear();
        }
        gameObject.SetActive(true);
        _hitInfo = hitInfo;
        _isGuideDistance = -1;
        _targetUnitEntity = targetUnitEntity;
        _projectileType = hitInfo._projectileType;
        _hitUnitList.Clear();
        _unitEntity = unitEntity;
        _direction = _unitEntity.GetDirection();
        _attackRangeColl.Init(_unitEntity);
        if(_projectileType == eProjectileType.Guide) {
            MoveGuideProjectile();
        }
        
        _curTime = 0;
        // Set to 180 when the shot travels right to left, and 0 otherwise.
        if (hitInfo._startPos.x > hitInfo._endPos.x)
            _rotateY = 180;
        else
            _rotateY = 0;
    }
    void MoveGuideProjectile() {

        if(_projectileType == eProjectileType.Loop) {
            return;
        }
        // Random offset of 0 to 2 units in x and -2 to 2 units in y for the arc's waypoints.
        Vector3 addRandPos = new Vector3(Random.Range(0f, 2f), Random.Range(-2f, 2f), 0);
        Vector3 randPos1;
        Vector3 randPos2;
        // Offsets toward +x when the target is missing or at or left of the projectile, and toward
        // -x otherwise, so the arc first swings away from the target.
        if (_targetUnitEntity == null || _targetUnitEntity.GetPosition().x <= _transform.position.x) {                
            randPos1 = new Vector3(_transform.position.x + addRandPos.x, _transform.position.y + addRandPos.y, addRandPos.z);
            randPos2 = new Vector3(_transform.position.x + addRandPos.x + 0.5f, _transform.position.y + addRandPos.y + 0.5f, 0);
        }
        else {
            randPos1 = new Vector3(_transform.position.x - addRandPos.x, _transform.position.y + addRandPos.y, addRandPos.z);
            randPos2 = new Vector3(_transform.position.x - addRandPos.x - 0.5f, _transform.position.y + addRandPos.y + 0.5f, 0);
        }
        Vector3[] jumpPower = new Vector3[] { randPos1, randPos2 };
        // Follows a CatmullRom path through the two waypoints in 0.35 seconds. Completion sets the
        // factor to 0, which lets `MoveProjectile` start homing.
        _transform.DOPath(jumpPower, 0.35f, PathType.CatmullRom, PathMode.TopDown2D, 7).SetEase(Ease.Linear).OnComplete(() => {
            _isGuideDistance = 0;
        });
    }
    #endregion

    protected virtual void MoveProjectile()
    {
        if (_projectileType == eProjectileType.Top) {
            // Climbs while moving forward at 0.3 of the horizontal speed. With speed 10 and
            // direction 1, that is +10 x and +3 y per second; Middle mirrors this downward.
            _transform.position = new Vector3(transform.position.x + _moveSpeed * _direction * Time.deltaTime, transform.position.y + (_moveSpeed * 0.3f) * Time.deltaTime);
        }
        else if (_projectileType == eProjectileType.Middle) {
            _transform.position = new Vector3(transform.position.x + _moveSpeed * _direction * Time.deltaTime, transform.position.y - (_moveSpeed * 0.3f) * Time.deltaTime);
        }
        else if (_projectileType == eProjectileType.Straight) {
            _transform.position = new Vector3(transform.position.x + _moveSpeed * _direction * Time.deltaTime, transform.position.y, transform.position.z);
        }
        else if(_projectileType == eProjectileType.Guide) {
            if (_isGuideDistance == -1)
                return;
            // A dead or missing target is swapped for the nearest one. If none is found, the type
            // is cleared and the projectile is pooled.
            if(_targetUnitEntity == null || _targetUnitEntity.IsDeath()) {
                _targetUnitEntity = MNBattle.instance.GetNearTarget();
                if(_targetUnitEntity == null || _targetUnitEntity.IsDeath()) {
                    _projectileType = eProjectileType.None;
                    RemoveObject();
                    return;
                }
            }

            // Gives up on targets farther away than `_endPosRight` plus 3 units.
            if (Mathf.Abs(Vector2.Distance(_targetUnitEntity.GetPosition(), _transform.position)) >= MNBattle.instance._endPosRight + 3) {
                RemoveObject();
                return;
            }

            _isGuideDistance += Time.deltaTime * 0.7f;
            _transform.position = Vector3.Lerp(_transform.position, _targetUnitEntity.GetPosition(), _isGuideDistance);
        }
    }

    public virtual void Update()
    {
        // Stop has no branch in `MoveProjectile`, so it stays in place and only attacks when a
        // unit enters range.
        if (_projectileType == eProjectileType.Stop && _attackRangeColl.IsAttackRange())
        {
            Attack();
        }
        if (!gameObject.activeSelf) {
            return;
        }
        if(_projectileType == eProjectileType.Loop && _sortingGroup != null) {
            // At or above y = -0.95, a Loop projectile draws behind (order -1); below that line,
            // it draws in front (order 10).
            if(_transform.position.y >= -0.95) {
                _sortingGroup.sortingOrder = -1;
            }
            else {
                _sortingGroup.sortingOrder = 10;
            }
        }
        else if(_sortingGroup != null) {
            _sortingGroup.sortingOrder = 10;
        }
        // Anything past 25 units from the origin in x goes back to the pool without hitting.
        if (Mathf.Abs(_transform.position.x) > 25)
        {
            MNObjectPool.instance.PushToPool(_name, gameObject);
            return;
        }
        MoveProjectile();

        if (_attackRangeColl.IsAttackRange())
        {
            Attack();
        }
    }
    public void PlayHitSound() {
        if (_hitSoundName.Length > 0) {
            MGSound.instance.playEff(_hitSoundName,0.6f);
        }
    }
    protected virtual void Attack()
    {
        if(_projectileType == eProjectileType.Loop) {
            // Loop passes no removal callback, so it stays alive after a hit. Other types hand
            // over `RemoveObject` along with the list of units already hit.
            Util.Attack(_attackRangeColl, _hitInfo, null,null, _hitUnitList, HitEffect);
        }
        else
            Util.Attack(_attackRangeColl, _hitInfo, RemoveObject, null, _hitUnitList, HitEffect);
    }

    public virtual void RemoveObject()
    {
        // Stops any running arc tween before pooling, so the tween does not keep moving the pooled
        // object.
        _transform.DOKill();
        MNObjectPool.instance.PushToPool(_name, gameObject);
    }
    public virtual void HitEffect()
    {
        PlayHitSound();
        Util.StartFX(transform.position, _fxName);
    }
}
