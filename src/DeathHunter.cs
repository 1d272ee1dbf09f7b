/*
 * Makes the enemy fire a fan of arcing projectiles. It builds one HitInfo per shot with offset
 * landing points, places a pooled ground marker where each shot will land, and launches each
 * pooled projectile from the attack point.
 */
using Spine;
using UnityEngine;

public class DeathHunter : UnitEnemy
{
    [SerializeField] string _projectileName;
    [SerializeField] eProjectileType _projectileType;
    public override void Attack()
    {
        PlayAttackSound();

        float plusPower = 2f;
        int maxNum = 3;
        // Skin "02" fires two shots. Skin "03" and any other skin fire three.
        if(_spine.skeleton.Skin?.Name == "02")
        {
            maxNum = 2;
        }else if(_spine.skeleton.Skin?.Name == "03")
        {
            maxNum = 3;
        }
        for (int i = 0; i < maxNum; i++)
        {
            var hitInfo = new HitInfo();
            hitInfo._damage = (int)GetDamage();
            hitInfo._hitType = eHitType.Projectile;
            hitInfo._fontSize = 30;
            hitInfo._fontColor = Color.white;
            hitInfo._unitEntity = this;
            hitInfo._projectileType = _projectileType;
            hitInfo._startPos = _tsAttackPos.position;
            hitInfo._projectileScale = 0.4f;
            float plus = 0f;
            // Shots land at offsets 0, -2 and +2 around the aim point. For example, aiming at x =
            // 5 gives landings at 5, 3 and 7, and a two-shot skin gives only 5 and 3.
            switch(i)
            {
                case 0:
                    plus = 0f;
                    break;
                case 1:
                    plus -= plusPower;
                    break;
                case 2:
                    plus += plusPower;
                    break;
            }
            // Aims at the current target position unless the target has moved to the other side of
            // the hunter since _tempTargetPos was stored; then it keeps the stored point. If
            // _tempTargetPos.x equals the hunter's x, neither branch runs and _endPos keeps the
            // value the new HitInfo gave it.
            if(_tempTargetPos.x > GetPosition().x)
            {
                if(_targetEntity.GetPosition().x < GetPosition().x)
                {
                    hitInfo._endPos = new Vector3(_tempTargetPos.x + plus, Util.GROUND_POS_Y - 0.19f, _tempTargetPos.z);
                }else
                {
                    hitInfo._endPos = new Vector3(_targetEntity.GetPosition().x + plus, Util.GROUND_POS_Y - 0.19f, _targetEntity.GetPosition().z);
                }
            }else if(_tempTargetPos.x < GetPosition().x)
            {
                if(_targetEntity.GetPosition().x > GetPosition().x)
                {
                    hitInfo._endPos = new Vector3(_tempTargetPos.x + plus, Util.GROUND_POS_Y - 0.19f, _tempTargetPos.z);
                }else
                {
                    hitInfo._endPos = new Vector3(_targetEntity.GetPosition().x + plus, Util.GROUND_POS_Y - 0.19f, _targetEntity.GetPosition().z);
                }
            }
            var endEffect = MNObjectPool.instance.PopFromPool("EndPos");
            endEffect.transform.localScale = new Vector3(1f, 1f, 1f);
            endEffect.transform.position = new Vector2(hitInfo._endPos.x, Util.GROUND_POS_Y);
            endEffect.GetComponent<EndPos>().Init(1f, 0.7f);
            var projectileObj = MNObjectPool.instance.PopFromPool(_projectileName);
            projectileObj.transform.localScale = new Vector3(1f, 1f, 1f);
            projectileObj.transform.position = _tsAttackPos.position;
            projectileObj.GetComponent<Projectile>().Init(this, hitInfo);
        }
    }
}
