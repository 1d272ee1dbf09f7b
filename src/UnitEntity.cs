/*
 * Base combat unit for both teams: it holds stats, hit points, facing and the Spine animation
 * state, and turns animation events into damage. SetAnimation is the only place that changes
 * _myState, the Spine track, the animation speed and _isAttackIng. The Spine "Attack_Start" event
 * then calls Attack, which hits every target in _attackRangeColl, and "AniEnd_Attack" returns the
 * unit to Idle. Awake snapshots the base stats so SetItemData can rebuild them from item bonuses.
 * Start wires the collider and the Spine events, and _block is created there. An optional copy
 * skeleton (_spineCopy) mirrors animations, facing and attacks.
 */
using DG.Tweening;
using Spine;
using Spine.Unity;
using UnityEngine;
using Event = Spine.Event;
using Vector3 = UnityEngine.Vector3;

public class UnitEntity : MonoBehaviour
{
    protected Transform _transform;
    [SerializeField] public Transform _tsAttackPos;

    [SerializeField] protected float _moveSpeed;
    [SerializeField] protected float _idleSpeed;
    [SerializeField] protected float _dashAttackSpeed;
    [SerializeField] protected float _moveSpeedtemp;
    
    public float _tempAttackSpeed;
    public float _attackSpeed;
    [SerializeField] public int _hp;
    [SerializeField] public int _maxHp;
    [SerializeField] public int _damage;
    [SerializeField] protected eUnitType _unitType;

    [SerializeField] protected Rigidbody2D _rig;
    /// <summary>
    /// Set by OnCollisionEnter2D/Exit2D for objects on layer 9.
    /// </summary>
    [SerializeField] private bool _isGround;

    [SerializeField] protected AttackRangeColl _attackRangeColl;

    [SerializeField] public SkeletonAnimation _spine;
    [SerializeField] public SkeletonAnimation _spineCopy;
    /// <summary>
    /// Dash runs only when this is at least _dashMaxCoolTime, and a dash resets it to 0.
    /// </summary>
    [SerializeField] protected float _dashCoolTime;
    [SerializeField] protected float _dashMaxCoolTime;
    
    [SerializeField] private eTeamType _teamType;

    /// <summary>
    /// Current state. Only SetAnimation and Awake assign it, and SetAnimation also starts the
    /// matching Spine animation, named after the enum value.
    /// </summary>
    [SerializeField] private eState _myState;
    /// <summary>
    /// Set by SetAnimation for attack states and cleared for all others. Units skip movement and
    /// new attacks while it is set.
    /// </summary>
    protected bool _isAttackIng;
    /// <summary>
    /// True for the length of the Dash tween. The base BeHit ignores hits meanwhile.
    /// </summary>
    private bool _isDash;
    
    [SerializeField] protected HpBar _hpBar;
    [SerializeField] private SkeletonAnimation[] _spineDashList;

    [SerializeField] protected GameObject _goShadow;
    public Vector3 _tempTargetPos;

    /// <summary>
    /// While true, SetAnimation returns at once, so the state and animation stay fixed.
    /// </summary>
    [SerializeField] protected bool _isFreeze = false;

    private MaterialPropertyBlock _block;
    private MeshRenderer _meshRenderer;
    
    
    /// <summary>
    /// eState.None means the plain eState.Attack state is used (see GetBaseAttackState).
    /// </summary>
    [SerializeField] private eState _baseStateAttack;
    public int _addDamage;
    public int _addHp;

    public eAttackType _attackType;
    
    [SerializeField] public UnityEngine.Rendering.SortingGroup _sortingGroup;
    
    [SerializeField] private string _attackSoundName;
    /// <summary>
    /// The four base values are captured in Awake before any item bonus, so SetItemData does not
    /// stack bonuses across calls.
    /// </summary>
    private int _baseDamage;
    private int _baseHp;
    private float _baseAtkSpd;
    private float _baseMoveSpd;

    //==============================================================================================================
    //필수 메소드
    //==============================================================================================================
    public virtual void Awake()
    {
        if (_hpBar != null)
        {
            _hpBar.Init(this);
        }

        _transform = transform;
        if (_rig != null)
        {
            _rig.freezeRotation = true;
        }

        // The cooldown starts empty, so the first Dash needs _dashMaxCoolTime seconds of
        // accumulated time.
        _dashCoolTime = 0;
        _myState = eState.Idle;
        _moveSpeedtemp = _moveSpeed;

        _baseDamage = _damage;
        _baseHp = _hp;
        _baseAtkSpd = _attackSpeed;
        _baseMoveSpd = _moveSpeed;
    }

    /// <summary>
    /// Rebuilds stats from the Awake snapshot. Base damage 10 plus item damage 5 gives 15. HP is
    /// refilled to the new maximum. Speed bonuses are scaled by 0.1, so base attack speed 1 with
    /// item value 3 gives 1.3.
    /// </summary>
    public void SetItemData()
    {
        _damage = _baseDamage + MNData.instance.GetItemDamage();
        _hp = _baseHp + MNData.instance.GetItemHp();
        _maxHp = _hp;
        RefreshHp();
        _attackSpeed = _baseAtkSpd + (MNData.instance.GetItemAtkSpeed() * 0.1f);
        _moveSpeed = _baseMoveSpd + (MNData.instance.GetItemMoveSpd() * 0.1f);
    }
    protected virtual void Start()
    {
        if (_attackRangeColl != null)
        {
            _attackRangeColl.Init(this);
        }
        SpineSetting();
        EnemySkinSetting();
    }
    
    private void SpineSetting()
    {
        if (_spineCopy != null)
        {
            // Tints the copy skeleton translucent black and routes its events to EventCopy.
            _spineCopy.skeleton.SetColor(new Color(0, 0, 0, 0.6f));
            _spineCopy.state.Event += EventCopy;
        }
        if (_spine != null)
        {
            _block = new MaterialPropertyBlock();
            _meshRenderer = _spine.GetComponent<MeshRenderer>();
            // Main skeleton events feed Event, and track completion feeds EndSpine.
            _spine.state.Event += Event;
            _spine.state.Complete += EndSpine;
        }
    }

    /// <summary>
    /// Player units and bosses keep their skins. Otherwise stages above 30 use "03" (or "02" for an
    /// object named "DeathHunter"), stages 16 to 30 use "02", and lower stages use "01": stage 15
    /// gives "01" and stage 16 gives "02".
    /// </summary>
    private void EnemySkinSetting()
    {
        if (GetTeamType() != eTeamType.Enemy) { return; }
        if (eUnitType.Boss == _unitType) { return; }
        
        if (MNBattle.instance._stageNo > 30)
        {
            if (name.Equals("DeathHunter"))
            {
                _spine.skeleton.SetSkin("02");
            }
            else
            {
                _spine.skeleton.SetSkin("03");
            }
        }
        else if (MNBattle.instance._stageNo > 15)
        {
            _spine.skeleton.SetSkin("02");
        }
        else
        {
            _spine.skeleton.SetSkin("01");
        }
    }

    /// <summary>
    /// Writes the fill colour and, from its alpha, the fill alpha through a MaterialPropertyBlock.
    /// This changes only this renderer and leaves the shared material alone. It relies on _block
    /// from SpineSetting.
    /// </summary>
    public void SetSpineColorShader(Color color)
    {
        _meshRenderer = _spine.GetComponent<MeshRenderer>();
        int alphaID = Shader.PropertyToID("_FillAlpha");
        int colorID = Shader.PropertyToID("_FillColor");
    
        _block.SetColor(colorID, color);
        _meshRenderer.SetPropertyBlock(_block);

        _block.SetFloat(alphaID, color.a);
        _meshRenderer.SetPropertyBlock(_block);
    }

    /// <summary>
    /// Works as a toggle. With no copy, it puts the given skeleton 2 units behind the unit's
    /// facing, shows and tints it, subscribes its events and loops the current state's animation.
    /// With a copy already attached, it ignores the argument and hides, unsubscribes and drops the
    /// existing copy.
    /// </summary>
    public void SetCopySpine(SkeletonAnimation spine)
    { 
        if (_spineCopy == null)
        {
            _spineCopy = spine;
            if (_spineCopy != null)
            {
                _spineCopy.transform.position = new Vector3(
                    _transform.position.x + (-GetDirection() * 2),
                    _transform.position.y,
                    _transform.position.z);
                _spineCopy.gameObject.SetActive(true);
                // Re-applying the current facing flips the new copy's X scale to match.
                SetDirection((int)_attackRangeColl._transformParent.localScale.x);
                _spineCopy.skeleton.SetColor(new Color(0, 0, 0, 0.75f));
                _spineCopy.state.Event += EventCopy;
                
                _spineCopy.state.SetAnimation(0, GetState().ToString(),true);
            }
        }
        else
        {
            _spineCopy.gameObject.SetActive(false);
            _spineCopy.state.Event -= EventCopy;
            _spineCopy = null;
        }
    }
    
    /// <summary>
    /// When the Death animation completes on an enemy, a boss first calls MNBattle.FullHp(0.8f).
    /// The enemy is then removed from the battle and destroyed, while player units stay in the
    /// scene.
    /// </summary>
    public virtual void EndSpine(TrackEntry trackEntry)
    {
        if (trackEntry.Animation.Name.Equals("Death"))
        {
            if (_teamType == eTeamType.Enemy)
            {
                if (_unitType == eUnitType.Boss)
                {
                    MNBattle.instance.FullHp(0.8f);
                }
                MNBattle.instance.RemoveEnemy(this);
                Destroy(gameObject);
            }
        }
    }
    
    /// <summary>
    /// "Attack_Start" deals damage only on the "Attack" or "MoveEnd" tracks. The same event in
    /// other animations does nothing here.
    /// </summary>
    private void Event(TrackEntry trackEntry, Event e)
    {
        if (e.Data.Name.Equals("AniEnd_Attack"))
        {
            AttackEnd();
            SetAnimation(eState.Idle, true);
        }
        else if (e.Data.Name.Equals("Attack_Start"))
        {
            if (trackEntry.Animation.Name.Equals("Attack") || trackEntry.Animation.Name.Equals("MoveEnd"))
            {
                Attack();
            }
        }
    }

    /// <summary>
    /// The copy's events drive the owning unit. "AniEnd_Attack" calls the unit's SetAnimation,
    /// which restarts both skeletons, and the copy hits only on its "Attack" animation.
    /// </summary>
    private void EventCopy(TrackEntry trackEntry, Event e)
    {
        if (e.Data.Name.Equals("AniEnd_Attack"))
        {
            SetAnimation(eState.Idle, true);
        }
        else if (e.Data.Name.Equals("Attack_Start"))
        {
            if (trackEntry.Animation.Name.Equals("Attack"))
            {
                AttackCopy();
            }
        }
    }
    
    protected void SetSpineColor(Color color)
    {
        if (_spine != null)
        {
            _spine.skeleton.SetColor(color);
        }
    }
    
    
    //==============================================================================================================
    //조건 체크
    //==============================================================================================================
    public void RefreshHp()
    {
        _hpBar.RefreshHp();
    }

    public eState GetBaseAttackState()
    {
        if (_baseStateAttack != eState.None)
        {
            return _baseStateAttack;
        }

        return eState.Attack;
    }

    public int GetDamage()
    {
        return _damage;
    }

    public bool IsGround()
    {
        return _isGround;
    }

    public bool IsDashCoolTime()
    {
        return _dashCoolTime >= _dashMaxCoolTime;
    }
    public bool IsDash()
    {
        return _isDash;
    }

    public float GetDashCoolTime()
    {
        return _dashCoolTime;
    }
    public float GetDashMaxCoolTime()
    {
        return _dashMaxCoolTime;
    }

    /// <summary>
    /// Zero or negative HP counts as dead, so IsDeath turns true on the same hit that calls Death.
    /// </summary>
    public bool IsDeath()
    {
        return _hp <= 0;
    }
    public eState GetState()
    {
        return _myState;
    }
    
    /// <summary>
    /// With _maxHp at 0, float division gives infinity or NaN instead of throwing.
    /// </summary>
    public float GetHpPercent()
    {
        return (float)_hp / (float)_maxHp;
    }

    public int GetHp()
    {
        return _hp;
    }

    public int GetMaxHp()
    {
        return _maxHp;
    }
    
    //==============================================================================================================
    //get set
    //==============================================================================================================
    public void SetPosition(Vector3 vec3)
    {
        transform.position = vec3;
    }
    public Vector3 GetPosition()
    {
        return transform.position;
    }

    /// <summary>
    /// Facing is stored as the X scale of the attack collider's parent (+1 right, -1 left), so
    /// SetDirection and GetDirection must both go through that transform.
    /// </summary>
    public int GetDirection()
    {
        return (int)_attackRangeColl._transformParent.localScale.x;
    }

    public eTeamType GetTeamType()
    {
        return _teamType;
    }

    /// <summary>
    /// Flat and percentage heals both apply when both are given, each capped at _maxHp. With max
    /// 100, hp 50 and percent 0.25, hp becomes 75. The FX plays even when both are left at their
    /// defaults.
    /// </summary>
    public void Heal(int hp = 0, float percent = -1, float fxScale = 1)
    {
        Util.StartFX(GetPosition(), "FX_Heal", fxScale);
        
        if (hp != 0)
        {
            _hp += hp;
            if (_hp > _maxHp)
            {
                _hp = _maxHp;
            }
            _hpBar.RefreshHp();
        }
        
        if (percent != -1)
        {
            _hp += (int)(_maxHp * percent);
            if (_hp > _maxHp)
            {
                _hp = _maxHp;
            }
            _hpBar.RefreshHp();
        }
    }



    //==============================================================================================================
    //함수
    //==============================================================================================================
    protected virtual void AttackEnd()
    {
    }

    public virtual bool BeHit(HitInfo hitInfo)
    {
        // A dashing unit takes no damage and no effects.
        if (_isDash)
        { return false; }
            
        BeHitEffect(hitInfo);
        _hp -= hitInfo._damage;
        // Returns true only for the hit that drops HP to zero or below, and Death runs once
        // because later hits reach a dead unit.
        if (_hp <= 0)
        {
            _hpBar.gameObject.SetActive(false);
            Death();
            return true;
        }
        else
        {
            BeHitCC(hitInfo);
            BeHitDamageText(hitInfo);
            _hpBar.RefreshHp();
            return false;
        }
    }

    /// <summary>
    /// Stun is the only crowd-control type acted on here, with _ccValue1 as its duration.
    /// </summary>
    protected void BeHitCC(HitInfo hitInfo)
    {
        if (hitInfo._ccType != eCCType.None)
        {
            if (hitInfo._ccType == eCCType.Stun)
            { Stun(hitInfo._ccValue1); }
        }
    }
    protected void BeHitDamageText(HitInfo hitInfo)
    {
        // Takes a pooled text object and converts the HP bar's world position through the main
        // camera to screen space, then through the UI camera back to world space on the UI root.
        var goDam = MNObjectPool.instance.PopFromPool("DamageText");
        goDam.transform.SetParent(CvsBattle.instance._goUiRoot.transform);
        goDam.transform.localScale = new Vector3(1, 1, 1);
        goDam.transform.position = CvsBattle.instance._uiCamera.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(_hpBar.transform.position));
        goDam.GetComponent<DamageText>().ActDamage(hitInfo._damage, hitInfo._fontColor, "", hitInfo._fontSize);
    }

    /// <summary>
    /// Flashes the fill overlay with two 0.1 s tweens, toward alpha 0.7 and then to 0, so no fill
    /// is left. The sequence is tagged with this instance's ID.
    /// </summary>
    protected void BeHitEffect(HitInfo hitInfo)
    {
        if (_spine != null)
        {
            Color color = new Color(1f, 1f, 1f, 1f);
            var dotweenSeq = DOTween.Sequence();
            dotweenSeq.Append(DOTween.To(() => color, x => SetSpineColorShader(x), new Color(1f, 1f, 1f, 0.7f), 0.1f));
            dotweenSeq.Append(DOTween.To(() => color, x => SetSpineColorShader(x), new Color(1f, 1f, 1f, 0f), 0.1f));

            dotweenSeq.SetId("SPINE_COLOR" +GetInstanceID());
        }
    }

    /// <summary>
    /// Bosses are immune. After the given time the unit returns to Idle, unless it was destroyed in
    /// the meantime (Unity's overloaded null check) or has died.
    /// </summary>
    protected void Stun(float time)
    {
        if (_unitType != eUnitType.Boss)
        {
            SetAnimation(eState.Stun, true);
            DOTween.Sequence().InsertCallback(time, () =>
            {
                if (this != null)
                {
                    if (IsDeath() == false)
                    {
                        SetAnimation(eState.Idle, true);
                    }
                }
            });
        }
    }

    protected virtual void Death()
    {
        SetAnimation(eState.Death, false);
    }

    /// <summary>
    /// Works like Attack but plays no sound. It hits whatever the shared range collider holds when
    /// the copy's event fires.
    /// </summary>
    public virtual void AttackCopy()
    {
        for (int i = 0; i < _attackRangeColl.GetTargetList().Count; i++)
        {
            HitInfo copyHit = new HitInfo();
            copyHit._unitEntity = this;
            copyHit._damage = GetDamage();
            copyHit._fontSize = 29;
            copyHit._fontColor = Color.white;
                       
            _attackRangeColl.GetTargetList()[i].BeHit(copyHit);
        }
    }

    public void PlayAttackSound(float volum = 1)
    {
        // Skipped when no sound name is set (zero length).
        if (_attackSoundName.Length != 0)
        {
            MGSound.instance.playEff(_attackSoundName, volum);
        }
    }

    public virtual void Attack()
    {
        PlayAttackSound();
        // Hits every target in the collider's list at the moment of the "Attack_Start" event with
        // the current damage, shown as white size-29 text.
        for (int i = 0; i < _attackRangeColl.GetTargetList().Count; i++)
        {
            HitInfo hitInfo = new HitInfo();
            hitInfo._unitEntity = this;
            hitInfo._damage = GetDamage();
            hitInfo._fontSize = 29;
            hitInfo._fontColor = Color.white;
            _attackRangeColl.GetTargetList()[i].BeHit(hitInfo);
        }
    }
    
    protected void SetDirection(int direction)
    {
        if (_spineCopy != null)
        {
            // The copy keeps its scale magnitude and takes only the sign of direction.
            _spineCopy.transform.localScale = new Vector2(Mathf.Abs(_spineCopy.transform.localScale.x) * direction, _spineCopy.transform.localScale.y);
        }
        
        _attackRangeColl._transformParent.localScale = new Vector2(direction, _attackRangeColl._transformParent.localScale.y);
    }
    
    protected void Move(int direction, eState moveState = eState.Move)
    {
        SetDirection(direction);
        SetAnimation(moveState,true);
        
        // The step is _moveSpeed * direction * deltaTime, so speed 3 at 60 fps moves 0.05 per
        // frame.
        var posX = transform.position.x + (_moveSpeed * direction * Time.deltaTime);
        
        // Only player units are held inside the battle bounds. They still turn and animate when
        // blocked, and enemies are not clamped.
        if (posX < MNBattle.instance._endPosLeft && _teamType == eTeamType.My) { return; }
        if (posX > MNBattle.instance._endPosRight && _teamType == eTeamType.My) { return; }
        
        // The two-argument Vector3 sets Z to 0.
        _transform.position = new Vector3(posX, transform.position.y);
    }

    /// <summary>
    /// Clamps the end point to the battle bounds and shortens the duration in proportion. With
    /// addPosX 2 and time 0.3 but only 1 unit of room, the dash takes 0.15 s. direction only sets
    /// the side of the afterimages.
    /// </summary>
    protected virtual void Dash(float addPosX, float time, float direction = -1)
    {
        if (_isDash || IsDashCoolTime() == false){ return; }
        
        float endPosX = _transform.position.x + (GetDirection() * addPosX);
        
        if (endPosX < MNBattle.instance._endPosLeft)
        {
            endPosX = MNBattle.instance._endPosLeft;
        }
        if (endPosX > MNBattle.instance._endPosRight)
        {
            endPosX = MNBattle.instance._endPosRight;
        }

        float dis =Mathf.Abs(_transform.position.x - endPosX);

        // Cooldown and flag are set before the tween, so a second call during the dash returns
        // early.
        _dashCoolTime = 0;
        _isDash = true;
        DashEffect(new Color(1,1,1, 0.5f), direction);
        _transform.DOMoveX(endPosX, time * (dis / addPosX)).SetEase(Ease.Linear).OnComplete(() =>
        {
            _isDash = false;
            SetSpineColor(new Color(1, 1, 1, 1));
        });
    }

    /// <summary>
    /// Each afterimage i (idx = i+1) starts idx*0.6 units to the direction side and slides home
    /// over idx*time, then hides. Three images start at 0.6, 1.2 and 1.8 and last 0.1, 0.2 and 0.3
    /// s.
    /// </summary>
    protected void DashEffect(Color color, float direction = -1, float time = 0.1f)
    {
        OnDash();
        
        for (int i = 0; i < _spineDashList.Length; i++)
        {
            // idx is declared per iteration, so each completion callback hides its own image.
            int idx = i + 1;
            _spineDashList[i].gameObject.SetActive(true);
            _spineDashList[i].skeleton.SetColor(color);
            _spineDashList[i].state.SetAnimation(0, "Move", true);
            _spineDashList[i].transform.localPosition = new Vector2(direction * (idx * 0.6f) , _spine.transform.localPosition.y);
            _spineDashList[i].transform.DOLocalMoveX(0, idx * time).OnComplete(() =>
            {
                _spineDashList[idx - 1].gameObject.SetActive(false);
            });
        }
    }
    
    protected virtual void OnDash(){}
    
    /// <summary>
    /// True only when the range collider reports a target and no attack is running.
    /// </summary>
    public bool UpdateAttackCheck()
    {
        if (_attackRangeColl.IsAttackRange() && _isAttackIng == false)
        {
            return true;
        }
        else if (_attackRangeColl.IsAttackRange() && _isAttackIng)
        {
            return false;
        }

        return false;
    }

    public virtual void AttackStart() {}
    
    public void SetAnimation(eState state, bool loop)
    {
        if (_isFreeze) { return; }
        
        //셋팅에서 off인데 이동액션이면 취소함
        if (MNBattle.instance._textMoveAttack && _teamType == eTeamType.My)
        {
            if (Util.IsMoveState(state))
            {
                state = GetBaseAttackState();
            }
        }

        // While stunned, a living unit accepts only Idle, which lets Stun's callback end the stun.
        // Dead units pass so Death can play.
        if (state != eState.Idle && _myState == eState.Stun && IsDeath() == false) { return; }
        {
            // Re-sending the current state does nothing, so Move can call this every frame without
            // restarting the loop.
            if (_myState != state)
            {
                _myState = state;
                _spine.state.SetAnimation(0, state.ToString(),loop);

                // AttackAdd plays at _dashAttackSpeed, other attack states at _attackSpeed (and
                // call AttackStart), and everything else at _idleSpeed.
                if (state == eState.AttackAdd)
                {
                    _isAttackIng = true;
                    _spine.timeScale = _dashAttackSpeed;
                }
                else if (Util.IsAttackState(state))
                {
                    _isAttackIng = true;
                    _spine.timeScale = _attackSpeed;
                    AttackStart();
                }
                else
                {
                    _isAttackIng = false;
                    _spine.timeScale = _idleSpeed;
                }

                if (_spineCopy != null)
                {
                    // The copy plays the same animation 0.3 slower than the main skeleton.
                    _spineCopy.timeScale = _spine.timeScale - 0.3f;
                    _spineCopy.state.SetAnimation(0, state.ToString(), loop);
                }
            }
        }
    }

    public virtual void OnClickLeft() {}
    
    public virtual void OnClickRight() {}
    public virtual void OnClickDash() {}
    public virtual void OnClickJump() {}
    public virtual void OnIdle() {}
    
    //==============================================================================================================
    //유니티
    //==============================================================================================================
    private void OnCollisionEnter2D(Collision2D other)
    {
        // Contact with a layer 9 object sets _isGround, and leaving it clears the flag.
        if (other.gameObject.layer == 9)
        {
            _isGround = true;
        }
    }

    private void OnCollisionExit2D(Collision2D other)
    {
        if (other.gameObject.layer == 9)
        {
            _isGround = false;
        }
    }
}
