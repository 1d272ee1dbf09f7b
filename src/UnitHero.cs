/*
 * Player-controlled unit. Each frame, Update reads the A, D and W keys together with flags set by
 * the on-screen button handlers, then moves or dashes the unit. When the unit is standing still,
 * Update turns it toward the nearest target in attack range and plays the base attack animation.
 * Attack and AttackCopy build a HitInfo and spawn pooled "AssassinProjectile" objects, and battle
 * test flags add guided or extra projectiles. BeHit refuses damage while the unit is dead,
 * invincible, stunned or dashing. Otherwise it applies a short stun and a timed invincibility,
 * shown by a looping blink tween that carries a per-instance id so it can be killed when the
 * window ends.
 */
using DG.Tweening;
using UnityEngine;

public class UnitHero : UnitEntity
{
    private float _attackCoolTime = 0f;
    private float _attackMaxCool;
    [SerializeField] GameObject _goFxJump;
    protected override void Start()
    {
        base.Start();
        // base.Start runs first, then the dash collider is bound to this unit as its owner.
        _dashCollider.Init(this);
    }
    [SerializeField] AttackRangeColl _dashCollider;
    /// <summary>
    /// Only OnIdle sets this back to false; while it is true, Update skips the auto-attack branch.
    /// </summary>
    bool _isMove = false;
    int _jumpCnt = 0;
    /// <summary>
    /// Set by OnClickDash and OnClickJump, and cleared only once the unit is grounded, so Dash is
    /// requested every frame until landing.
    /// </summary>
    bool _onClickJump = false;
    bool _onClickLeftMove = false;
    bool _onClickRightMove = false;
    /// <summary>
    /// True only during the window that SetInvi opens; BeHit refuses all damage while it is set.
    /// </summary>
    bool _isInvi = false;

    private void Update()
    {
        // While the battle is stopped the whole update is skipped, including the dash cooldown.
        if (MNBattle.instance._stop) return;

        // The cooldown grows here on every unpaused frame, even while stunned or dead;
        // UpadteDashCoolTime may add a second increment later in the same frame.
        _dashCoolTime += Time.deltaTime;
        if (GetState() == eState.Stun) return;
        if (IsDeath()) return;

        UpadteDashCoolTime();

        // Holding A and D together calls Move twice, and the D call runs last. The button flags
        // exclude each other because each click handler clears the opposite flag.
        if (Input.GetKey(KeyCode.A) || _onClickLeftMove)
        {
            Move(-1, eState.Move);
            _isMove = true;
        }
        if (Input.GetKey(KeyCode.D) || _onClickRightMove)
        {
            Move(1, eState.Move);
            _isMove = true;
        }

        // Auto-attack runs only when the unit is neither moving nor dashing.
        if (!_isMove && !IsDash())
        {
            var target = _attackRangeColl.GetNearTarget();
            // UpdateAttackCheck is evaluated before the null test, so it runs on every idle frame
            // whether or not a target exists.
            if (UpdateAttackCheck() && target != null)
            {
                // A target to the left faces the unit -1. Equal x falls to the else branch and
                // faces the unit 1.
                if (GetPosition().x > target.GetPosition().x)
                {
                    SetDirection(-1);
                }
                else
                {
                    SetDirection(1);
                }
                SetAnimation(GetBaseAttackState(), false);
            }
            else
            {
                // Idle is set only when no attack is in progress, so an attack animation that is
                // already playing is not cut off.
                if (!_isAttackIng)
                {
                    SetAnimation(eState.Idle, true);
                }
            }
        }

        if (Input.GetKeyDown(KeyCode.W) || _onClickJump)
        {
            Dash(2.5f, 0.3f);
        }

        // Landing resets the jump request and the jump counter and shows the shadow again.
        if (IsGround())
        {
            _onClickJump = false;
            _jumpCnt = 0;
            _goShadow.SetActive(true);
        }
    }

    [SerializeField] Projectile[] _loopProjectile;
    /// <summary>
    /// With the loop test flag on, each orbiting projectile starts after i*0.333s, at 0.333s,
    /// 0.666s and so on. Each then circles the hero forever along four local waypoints, taking 1s
    /// per lap. With the flag off, every loop projectile is deactivated.
    /// </summary>
    public void SetLoopProjectile()
    {
        if (MNBattle.instance._testLoopProjectile)
        {
            for (int i = 1; i <= _loopProjectile.Length; i++)
            {
                // i starts at 1, so slot idx-1 is used and the first delay is not zero.
                var idx = i;
                DOTween.Sequence().
                    InsertCallback(idx * 0.333f, () =>
                    {
                        var hitInfo = GetBaseHitInfo();
                        hitInfo._projectileType = eProjectileType.Loop;
                        _loopProjectile[idx - 1].Init(this, hitInfo, null);
                        var vPassList = new Vector3[] {
                            new Vector3(0f, -1.06f, 0f),
                            new Vector3(3f, -0.45f, 0f),
                            new Vector3(0f, 0.16f, 0f),
                            new Vector3(-3f, -0.45f, 0f)
                        };
                        // Placing the projectile on the last waypoint first makes the path begin
                        // where it ends, so each infinite loop restarts without a jump.
                        _loopProjectile[idx - 1].transform.localPosition = vPassList[vPassList.Length - 1];
                        _loopProjectile[idx - 1].transform.DOLocalPath(vPassList, 1f, PathType.CatmullRom, PathMode.TopDown2D, 7).SetLoops(-1).SetEase(Ease.Linear);
                    });
            }
        }
        else
        {
            for (int i = 0; i < _loopProjectile.Length; i++)
            {
                _loopProjectile[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The base projectile is always spawned. The guide flag adds one homing projectile if a target
    /// exists, and the multi flag adds two more.
    /// </summary>
    void AttackProjectile(HitInfo hitInfo, bool copy = false)
    {
        Vector2 vCalPos = (Vector2)_tsAttackPos.position;
        if (copy)
        {
            // Copy shots start 0.3 units to the left, so they do not overlap the main shot.
            vCalPos = new Vector2(vCalPos.x - 0.3f, vCalPos.y);
        }
        if (MNBattle.instance._testGuideProjectile)
        {
            var target = MNBattle.instance.GetNearTarget();
            if (target != null)
            {
                var goProjectile = MNObjectPool.instance.PopFromPool("AssassinProjectile");
                goProjectile.transform.localScale = new Vector3(1f, 1f, 1f);
                goProjectile.transform.position = vCalPos;
                var _hitInfo = new HitInfo();
                // Each extra projectile gets its own HitInfo copy, so changing _projectileType
                // leaves the caller's HitInfo unchanged.
                _hitInfo.CopyData(hitInfo);
                _hitInfo._projectileType = eProjectileType.Guide;
                goProjectile.GetComponent<AssassinProjectile>().Init(this, _hitInfo, target);
            }
        }
        if (MNBattle.instance._testMulti)
        {
            for (int i = 1; i < 3; i++)
            {
                var goProjectile = MNObjectPool.instance.PopFromPool("AssassinProjectile");
                goProjectile.transform.localScale = new Vector3(1f, 1f, 1f);
                goProjectile.transform.position = vCalPos;
                var _hitInfo = new HitInfo();
                _hitInfo.CopyData(hitInfo);
                // Loop indices 1 and 2 are cast directly to projectile types.
                _hitInfo._projectileType = (eProjectileType)i;
                goProjectile.GetComponent<AssassinProjectile>().Init(this, _hitInfo);
            }
        }

        var goBaseProjectile = MNObjectPool.instance.PopFromPool("AssassinProjectile");
        goBaseProjectile.transform.localScale = new Vector3(1f, 1f, 1f);
        goBaseProjectile.transform.position = vCalPos;
        goBaseProjectile.GetComponent<AssassinProjectile>().Init(this, hitInfo);
    }

    public override void AttackCopy()
    {
        var _hitInfo = GetBaseHitInfo();
        _hitInfo._fontColor = new Color(0.35f, 0.35f, 0.35f, 1f);
        // Half damage, truncated toward zero: 25 becomes 12.
        _hitInfo._damage = (int)(_hitInfo._damage * 0.5f);

        AttackProjectile(_hitInfo, true);
    }

    private HitInfo GetBaseHitInfo()
    {
        return new HitInfo()
        {
            _damage = (int)GetDamage(),
            _hitType = eHitType.Projectile,
            _fontSize = 30,
            _fontColor = Color.white,
            _unitEntity = this,
        };
    }

    public override void Attack()
    {
        PlayAttackSound(0.6f);

        AttackProjectile(GetBaseHitInfo());
    }

    /// <summary>
    /// The continue popup is shown before the base death handling runs.
    /// </summary>
    protected override void Death()
    {
        CvsBattle.instance.ShowContinuePopup();
        base.Death();
    }

    public override bool BeHit(HitInfo hitInfo)
    {
        if (IsDeath())
        {
            return false;
        }
        if (_isInvi)
        {
            return false;
        }
        // Stun and dash also block hits, so repeated hits cannot chain a stun.
        if (eState.Stun == GetState())
        {
            return false;
        }
        if (IsDash())
        {
            return false;
        }
        // A hit stuns for 0.05s and then grants 0.7s of invincibility before the base damage is
        // applied.
        Stun(0.05f);
        SetInvi(0.7f);
        return base.BeHit(hitInfo);
    }

    public void SetInvi(float time)
    {
        _isInvi = true;
        InViFx();
        // When the time ends, the blink loop is killed by its id, the shader tint is reset to
        // transparent white, and hits are allowed again.
        DOTween.Sequence().InsertCallback(time, () =>
        {
            DOTween.Kill("INVI" + GetInstanceID());
            SetSpineColorShader(new Color(1f, 1f, 1f, 0f));
            _isInvi = false;
        });
    }

    private void InViFx()
    {
        Color color = new Color(1f, 1f, 1f, 0f);

        // The loop is infinite, with 0.3s per cycle, and stops only through the id kill in
        // SetInvi.
        var seq = DOTween.Sequence();
        seq.SetLoops(-1);
        seq.SetId("INVI" + GetInstanceID());

        seq.Append(DOTween.To(() => color, x => SetSpineColorShader(x), new Color(1f, 1f, 1f, 0.7f), 0.15f));
        seq.Append(DOTween.To(() => color, x => SetSpineColorShader(x), new Color(1f, 1f, 1f, 0f), 0.15f));
    }

    protected override void OnDash()
    {
        SetAnimation(eState.Move, true);
        // Turning the effect off and then on restarts it even if it is still active from an
        // earlier dash. It is hidden again after 0.3s.
        _goFxJump.SetActive(false);
        _goFxJump.SetActive(true);
        DOTween.Sequence().InsertCallback(0.3f, () =>
        {
            _goFxJump.SetActive(false);
        });
        SetSpineColor(new Color(1f, 1f, 1f, 0.5f));
    }

    private void UpadteDashCoolTime()
    {
        // The cooldown is added here only while no dash is active and IsDashCoolTime reports
        // false.
        if (!IsDash() && !IsDashCoolTime())
        {
            _dashCoolTime += Time.deltaTime;
        }
    }

    /// <summary>
    /// Movement buttons are ignored while the unit is dashing, stunned or dead; the dash and jump
    /// handlers do not use this check.
    /// </summary>
    private bool ClickCheck()
    {
        if (IsDash())
        {
            return false;
        }
        if (GetState() == eState.Stun)
        {
            return false;
        }
        if (GetState() == eState.Death)
        {
            return false;
        }
        return true;
    }

    public override void OnClickLeft()
    {
        if (!ClickCheck())
        {
            return;
        }
        _onClickLeftMove = true;
        _onClickRightMove = false;
        _isMove = true;
    }
    public override void OnClickRight()
    {
        if (!ClickCheck())
        {
            return;
        }
        _onClickRightMove = true;
        _onClickLeftMove = false;
        _isMove = true;
    }

    /// <summary>
    /// Clears both button flags and _isMove, which lets Update auto-attack again.
    /// </summary>
    public override void OnIdle()
    {
        _onClickLeftMove = false;
        _onClickRightMove = false;
        _isMove = false;
    }

    public override void OnClickDash()
    {
        _onClickJump = true;
        Dash(2.5f, 0.3f);
    }

    public override void OnClickJump()
    {
        _onClickJump = true;
        Dash(2.5f, 0.3f);
    }
}
