/*
 * The overridden Attack does nothing, so damage comes only from a 2D collision. The collision
 * removes the projectile, plays the hit effect, then runs the base Attack.
 */
using UnityEngine;

public class WyvernProjectile : Projectile
{
    public override void RemoveObject()
    {
        base.RemoveObject();
    }
    protected override void Attack()
    {
    }

    void OnCollisionEnter2D(Collision2D other)
    {
        RemoveObject();
        HitEffect();
        base.Attack();
    }
    void OnCollisionExit2D(Collision2D other)
    {
    }
}
