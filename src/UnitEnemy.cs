/*
 * Runs an enemy's behaviour each frame: a dead unit only moves to layer 11, and a living one tries
 * a jump attack, then a dash, and otherwise walks toward _targetEntity or starts its attack. Jump
 * attacks and dashes run as DOTween tweens, and their completion callbacks clear the busy flags
 * (_jumpAttackIng and the base dash flag), so Update skips all movement until they land. BeHit
 * adds a delayed poison burst and a battle blood effect on death. _targetEntity must be set before
 * Update runs, because the distance checks read it without a null check.
 */
using DG.Tweening;
using UnityEngine;

public class UnitEnemy : UnitEntity
{
    [SerializeField] public UnitEntity _targetEntity;

    /// <summary>
    /// Starts as the base attack state and becomes eState.Attack after the first attack in
    /// UpdateMove, so a custom opening attack plays once.
    /// </summary>
    protected eState _attackState;
    protected eState _moveState;

    [SerializeField] private bool _isEnemyDash;
    /// <summary>
    /// While false, Update never tries a jump attack. It is cleared when a leap starts and set
    /// again 2 seconds after landing, which gives the cooldown.
    /// </summary>
    [SerializeField] private bool _jumpAttackCheck;
    /// <summary>
    /// True from take-off until the landing callback. Update does nothing meanwhile.
    /// </summary>
    private bool _jumpAttackIng;
    [SerializeField] private bool _isDeathPoison;
    

    //==============================================================================================================
    //단일 메소드
    //==============================================================================================================
    public override void Awake()
    {
        base.Awake();
        _tempAttackSpeed = _attackSpeed;
        // -1 means no one-time ground marker in UpdateMove.
        _showEndPosTime = -1;
        _attackState = GetBaseAttackState();
        _moveState = eState.Move;

        if (_isEnemyDash)
        { _dashCoolTime = 0; }
    }

    protected float _showEndPosTime = -1;
    /// <summary>
    /// Marks the ground under the unit for the given delay, then plays the sound and FX and runs a
    /// 2x2 collider attack at the unit's position at that moment.
    /// </summary>
    private void PoisonDeath(float delay)
    {
        float endPosY = -1.533f;
        Util.FxEndPos(new Vector2(GetPosition().x, endPosY), delay, 2f);
        
        DOTween.Sequence().InsertCallback(delay, () =>
        {
            MGSound.instance.PlaySingleEff("SkulBoom", 0.8f);
            Util.StartFX(new Vector2(GetPosition().x, endPosY), "FX_Poison", 1.3f);
            Util.OnColliderAttack(this, new Vector2(2,2), GetPosition());
        });

    }
    /// <summary>
    /// Returns true only on the frame a dash starts. That needs a full cooldown and a target 2 to
    /// 5.5 units away: at distance 4 the unit dashes 2 units over 0.3 s. Otherwise the cooldown
    /// grows by deltaTime while the unit is not dashing.
    /// </summary>
    private bool EnemyDash()
    {
        if (_isEnemyDash && _dashCoolTime >= _dashMaxCoolTime && IsDash() == false)
        {
            float dis = Mathf.Abs(Vector2.Distance(_targetEntity.GetPosition(), GetPosition()));
            if (dis <= 5.5f && dis >= 2)
            {
                Dash(2, 0.3f);
                return true;
            }
        }
        
        if (_isEnemyDash && IsDash() == false)
        {
            _dashCoolTime += Time.deltaTime;
        }

        return false;
    }

    /// <summary>
    /// Leaps only when the target is 5 to 9 units away. Flight time is 0.11 s and arc height 0.2
    /// per unit, so at distance 7 the jump lasts 0.77 s and rises 1.4 units.
    /// </summary>
    private bool JumpAttack()
    {
        //점프어택
        if (_jumpAttackIng)
        { return false; }

        float dis = Mathf.Abs(Vector2.Distance(_targetEntity.GetPosition(), GetPosition()));
        if (dis > 9) { return false; }

        if (dis < 5) { return false; }
        
        _jumpAttackIng = true;
        _jumpAttackCheck = false;
        TargetLookDirection();
        SetAnimation(eState.Move, true);
        // The move animation plays faster in the air and is set back to 1 on landing.
        _spine.timeScale = 1.5f;
        float time = dis * 0.11f;

        // Lands short of the target by the attack collider's local X offset along the facing, so
        // the target ends up inside the attack range.
        Vector2 targetPos = new Vector2(_targetEntity.GetPosition().x - GetDirection() * _attackRangeColl.transform.localPosition.x,
                                     _targetEntity.GetPosition().y);
        
        float endPosY = Util.GROUND_POS_Y;
        Util.FxEndPos(new Vector2(targetPos.x, endPosY), time, 2f);
        // Because the distance is at least 5, the time is at least 0.55 s, and the sound fires 0.2
        // s before touchdown.
        DOTween.Sequence().InsertCallback(time - 0.2f, () =>
        {
            MGSound.instance.PlaySingleEff("ground_attack2", 0.8f);
        });

        _transform.DOJump(targetPos, dis * 0.2f, 1, time).SetEase(Ease.Linear).OnComplete(() =>
        {
            // If the unit died mid-air, nothing runs here and _jumpAttackIng stays true.
            if (IsDeath() == false)
            {
                Util.OnColliderAttack(this, new Vector2(2,2), new Vector2(GetPosition().x, endPosY));
                Util.StartFX(new Vector2(GetPosition().x, endPosY + 0.2f), "FX_OrcDefenderGround", 1, GetDirection());
                _spine.timeScale = 1;
                _jumpAttackIng = false;

                DOTween.Sequence().InsertCallback(2, () =>
                {
                    _jumpAttackCheck = true;
                });
            }
        });

        return true;
    }

    /// <summary>
    /// The &amp;&amp; short-circuit calls JumpAttack only when _jumpAttackCheck is set, so a dash
    /// is tried only when no leap started.
    /// </summary>
    protected virtual void Update()
    {
        if (IsDeath())
        {
            gameObject.layer = 11;
            return;
        }

        if (_jumpAttackIng == false)
        {
            if (!(_jumpAttackCheck && JumpAttack()))
            {
                if (!EnemyDash() && IsDash() == false)
                {
                    UpdateMove();
                }
            }
        }
    }

    /// <summary>
    /// Unlike the base version, damage lands even during a dash, and the flash is skipped while
    /// frozen. It returns true only for the killing hit.
    /// </summary>
    public override bool BeHit(HitInfo hitInfo)
    {
        if (IsDeath())
        { return false; }

        if (_isFreeze == false)
        {
            BeHitEffect(hitInfo);
        }
        
        _hp -= hitInfo._damage;
        if (_hp <= 0)
        {
            if (_isDeathPoison)
            {
                // Scheduled before Death starts the death animation.
                PoisonDeath(0.4f);
            }
            if (GetTeamType() == eTeamType.Enemy && _unitType != eUnitType.Boss)
            {
                MNBattle.instance.Blood();
            }
            _hpBar.gameObject.SetActive(false);
            Death();

            return true;
        }
        else
        {
            BeHitCC(hitInfo);
            BeHitDamageText(hitInfo);
            RefreshHp();
            return false;
        }
    }

    private void UpdateMove()
    {
        // A stun or a running attack blocks both moving and starting a new attack.
        if (GetState() == eState.Stun || _isAttackIng) { return; }

        if (UpdateAttackCheck() == false)
        {
            TargetLookDirection();
            Move(GetDirection(), _moveState);
            _moveState = eState.Move;
            gameObject.layer = 10;
        }
        else
        {
            //최초 1회만 장판 이펙트를 그림
            if (_showEndPosTime != -1)
            {
                Util.FxEndPos(new Vector2(_attackRangeColl.transform.position.x, -1.533f), _showEndPosTime, _attackRangeColl.GetCollSize().x);
                _showEndPosTime = -1; }
            
            SetAnimation(_attackState, false);
            _attackState = eState.Attack;
            
            // Remembers where the target stood when the attack began.
            _tempTargetPos = _targetEntity.GetPosition();
            gameObject.layer = 11;
        }
    }
    
    //==============================================================================================================
    //함수
    //==============================================================================================================
    protected void TargetLookDirection()
    {
        if (_targetEntity != null)
        {
            // Equal X counts as "to the right" and faces +1.
            if (_transform.position.x > _targetEntity.GetPosition().x) { SetDirection(-1); }
            else { SetDirection(1); }
        }
    }
}
