/*
 * Hides the unit's body, then after time moves it to pos and shows it again. A call returns false
 * while a teleport runs or until _coolTime reaches _maxCoolTime, and a successful call resets
 * _coolTime to 0.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Lets a unit vanish and reappear elsewhere once its cool time is full.
/// </summary>
public class Teleport : MonoBehaviour
{
    public bool _isTeleport;
    public float _coolTime;
    [SerializeField] float _maxCoolTime;
    [SerializeField] GameObject _goBody;

    public bool StartTeleport(float time, Vector3 pos)
    {
        if (_isTeleport || _coolTime < _maxCoolTime)
        {
            return false;
        }
        _isTeleport = true;
        _coolTime = 0;
        _goBody.SetActive(false);
        DOTween.Sequence().InsertCallback(time, () =>
        {
            // Skips the move if the object was destroyed meanwhile.
            if (this == null)
            {
                return;
            }
            transform.position = pos;
            _goBody.SetActive(true);
            _isTeleport = false;
        });
        return true;
    }
}
