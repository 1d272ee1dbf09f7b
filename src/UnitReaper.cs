/*
 * Enemy that teleports onto its target. Each frame, unless it is dead or already teleporting, it
 * tries to start a 0.6 teleport and marks the destination with effects when the teleport begins.
 * It then advances the teleport cooldown and runs the base update.
 */
using UnityEngine;

public class UnitReaper : UnitEnemy
{
    [SerializeField] Teleport _teleport;
    protected override void Update()
    {
        if (IsDeath())
        {
            return;
        }
        if (_teleport._isTeleport)
        {
            return;
        }
        if (_teleport.StartTeleport(0.6f, _targetEntity.GetPosition()))
        {
            Util.FxEndPos(_targetEntity.GetPosition(), 1.2f);
            Util.StartFX(_targetEntity.GetPosition(), "FX_Reaper");
        }
        _teleport._coolTime += Time.deltaTime;
        base.Update();
    }
}
