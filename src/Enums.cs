/// <summary>
/// Unit state. Every name but None is also the name of the spine animation that plays it.
/// </summary>
public enum eState
{
    None,
    Idle,
    Move,
    Run,
    Attack,
    AttackAdd,
    Attack4,
    MoveEnd,
    Stun,
    Death
}

public enum eTeamType
{
    My,
    Enemy
}

public enum eUnitType
{
    Normal,
    Boss
}

public enum eHitType
{
    Normal,
    Projectile
}

public enum eCCType
{
    None,
    Stun
}

public enum eAttackType
{
    Melee,
    Range
}
