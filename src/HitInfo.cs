/*
 * Holds one hit as a plain record that the striker fills and passes to the target's BeHit, as
 * ColliderAttack does; CopyData overwrites every field of this instance with another's.
 */
using UnityEngine;

/// <summary>
/// One hit: who strikes, how hard, how the number is shown and, for projectiles, their path.
/// </summary>
public class HitInfo
{
    public UnitEntity _unitEntity;
    public int _damage;
    public int _fontSize;
    public Color _fontColor;
    public eHitType _hitType;
    public eProjectileType _projectileType;
    /// <summary>
    /// Left unset, a hit is Normal with no CC, because eHitType.Normal and eCCType.None are those
    /// enums' first values.
    /// </summary>
    public eCCType _ccType;
    public float _ccValue1;
    public Vector3 _startPos;
    public Vector3 _endPos;
    public float _projectileScale;

    public void CopyData(HitInfo hitInfo)
    {
        _unitEntity = hitInfo._unitEntity;
        _damage = hitInfo._damage;
        _fontSize = hitInfo._fontSize;
        _fontColor = hitInfo._fontColor;
        _hitType = hitInfo._hitType;
        _projectileType = hitInfo._projectileType;
        _ccType = hitInfo._ccType;
        _ccValue1 = hitInfo._ccValue1;
        _startPos = hitInfo._startPos;
        _endPos = hitInfo._endPos;
        _projectileScale = hitInfo._projectileScale;
    }
}
