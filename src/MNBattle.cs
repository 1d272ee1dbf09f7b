using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Spine.Unity;

/// <summary>
/// Battle flow: stages of enemies spawned at the edges, a boss every 10th stage, exp and level
/// ups, the skill picks and their effects, the goblin bonus, boss mode and the hero's revival.
/// A single scene instance is reached through the static instance.
/// </summary>
public class MNBattle : MonoBehaviour
{
    public static MNBattle instance;

    public UnitHero _myUnit;
    // Normal kinds in order: melee, dasher, jumper, poison, reaper, DeathHunter, wyvern shooter.
    public List<UnitEnemy> _enemyPrefabList = new List<UnitEnemy>();
    // Boss_DeathHunter, Boss_Griffin, Boss_Tauren, Boss_Dragon, Boss_OrcChampion.
    public List<UnitEnemy> _bossPrefabList = new List<UnitEnemy>();
    // Skill buttons in the order of the OnClickSkill methods below.
    public List<GameObject> _skillBtnList = new List<GameObject>();
    public SkeletonAnimation _spineCopy;
    public GameObject _goBlood;
    public float _endPosLeft = -8f;
    public float _endPosRight = 8f;

    public List<UnitEntity> _enemyList = new List<UnitEntity>();
    public int _stageNo = 1;
    public int lv = 1;
    public int myExp = 0;
    public bool _stop = true;

    public bool _testMulti;
    public bool _testGuideProjectile;
    public bool _testLoopProjectile;
    public bool _textMoveAttack;

    bool _isPlay;
    bool _inStage;
    int _pickCnt;
    System.Action _nextStage;

    void Awake()
    {
        instance = this;
    }

    public int GetNeedExp()
    {
        return 10 + lv * 20;
    }

    /// <summary>
    /// Once per battle: the hero's gem bonuses, before any skill changes its stats.
    /// </summary>
    void StartBattle()
    {
        if (_isPlay) { return; }
        _isPlay = true;
        _myUnit.SetItemData();
        if (MNData.instance._bossMode == -1)
        {
            CvsBattle.instance.RefreshExp();
        }
    }

    /// <summary>
    /// Starts stage _stageNo: a boss after its intro on every 10th stage, else 2 + stage / 3
    /// enemies (8 at most) from the first 1 + stage * 2 / 3 kinds, the newest kind always among
    /// them, alternating edges. Ignored while a stage runs (the ads popup's cancel after a pick).
    /// </summary>
    public void CreateEnemy()
    {
        if (_inStage) { return; }
        _inStage = true;
        StartBattle();
        CvsBattle.instance.RefreshStage();
        float hpScale = 1f + (_stageNo - 1) * 0.15f;
        float dmgScale = 1f + (_stageNo - 1) * 0.05f;
        if (_stageNo % 10 == 0)
        {
            var boss = _bossPrefabList[(_stageNo / 10 - 1) % _bossPrefabList.Count];
            ShowBoss(boss, hpScale, dmgScale);
            return;
        }
        _stop = false;
        int kinds = Mathf.Min(_enemyPrefabList.Count, 1 + _stageNo * 2 / 3);
        int cnt = Mathf.Min(2 + _stageNo / 3, 8);
        for (int i = 0; i < cnt; i++)
        {
            var prefab = _enemyPrefabList[i == 0 ? kinds - 1 : Random.Range(0, kinds)];
            float side = i % 2 == 0 ? -1f : 1f;
            float x = (side < 0 ? _endPosLeft : _endPosRight) + side * (i / 2) * 1.5f;
            Spawn(prefab, x, hpScale, dmgScale);
        }
    }

    /// <summary>
    /// Boss mode, after its picks: the boss of grade _bossMode, tougher with the grade.
    /// </summary>
    public void CreateEnemy2()
    {
        StartBattle();
        int grade = MNData.instance._bossMode;
        var boss = _bossPrefabList[(grade - 1) % _bossPrefabList.Count];
        ShowBoss(boss, 1f + grade * 0.5f, 1f + grade * 0.25f);
    }

    /// <summary>
    /// The hero waits through the boss intro; the boss then comes in at the edge away from it.
    /// </summary>
    void ShowBoss(UnitEnemy boss, float hpScale, float dmgScale)
    {
        _stop = true;
        CvsBattle.instance.ShowBossUiFx(() =>
        {
            _stop = false;
            float x = _myUnit.GetPosition().x > 0f ? _endPosLeft : _endPosRight;
            Spawn(boss, x, hpScale, dmgScale);
        }, boss.name);
    }

    UnitEnemy Spawn(UnitEnemy prefab, float x, float hpScale, float dmgScale)
    {
        var unit = Instantiate(prefab);
        unit.name = prefab.name;
        unit.transform.position = new Vector3(x, Util.GROUND_POS_Y + 0.5f, 0f);
        unit._targetEntity = _myUnit;
        unit._maxHp = unit._hp = Mathf.Max(1, (int)(prefab._hp * hpScale));
        unit._damage = (int)(prefab._damage * dmgScale);
        unit.gameObject.SetActive(true);
        _enemyList.Add(unit);
        return unit;
    }

    /// <summary>
    /// Called when a dead enemy's Death animation ends. In boss mode the boss's death wins the
    /// battle; otherwise exp, and the stage is cleared with its last enemy.
    /// </summary>
    public void RemoveEnemy(UnitEntity unit)
    {
        if (!_enemyList.Remove(unit)) { return; }
        if (MNData.instance._bossMode != -1)
        {
            CvsBattle.instance.GoLobby();
            return;
        }
        AddExp(_stageNo % 10 == 0 ? 50 : 10);
        if (_enemyList.Count == 0)
        {
            StageClear();
        }
    }

    /// <summary>
    /// One level up at most per gain, the rest carried. Up to Lv.7 each level up queues a skill
    /// pick; later ones show the banner alone.
    /// </summary>
    void AddExp(int exp)
    {
        if (lv >= 13) { return; }
        myExp += exp;
        if (myExp >= GetNeedExp())
        {
            myExp -= GetNeedExp();
            lv++;
            if (lv >= 13) { myExp = 0; }
            if (lv <= 7)
            {
                _pickCnt++;
                if (_pickCnt == 1) { CvsBattle.instance.ShowSkill(); }
            }
            else
            {
                CvsBattle.instance.LevelUp();
            }
        }
        CvsBattle.instance.RefreshExp();
    }

    /// <summary>
    /// The next stage starts after the goblin bonus (every 5th stage), then the background change
    /// (after a boss); all of it waits for a pending skill pick.
    /// </summary>
    void StageClear()
    {
        bool boss = _stageNo % 10 == 0;
        bool goblin = _stageNo % 5 == 0;
        _stageNo++;
        _inStage = false;
        System.Action next = CreateEnemy;
        if (boss)
        {
            next = () =>
            {
                _stop = true;
                CvsBattle.instance.ShowBgChange(CreateEnemy);
            };
        }
        if (goblin)
        {
            var after = next;
            next = () => CvsBattle.instance.ShowGoblin(() =>
            {
                AddGem();
                after();
            });
        }
        if (_pickCnt > 0)
        {
            _nextStage = next;
        }
        else
        {
            next();
        }
    }

    void AddGem()
    {
        var item = new Item();
        item._color = Random.Range(1, 5);
        item._rate = 1;
        MNData.instance.AddItem(item);
    }

    /// <summary>
    /// Applies a picked skill and goes on: the next pick in boss mode, stage 1 at a battle's
    /// start, else the next queued pick or the stage that waited for it.
    /// </summary>
    void PickSkill(int idx, System.Action apply)
    {
        bool first = !_isPlay;
        StartBattle();
        apply();
        CvsBattle.instance.RemoveBtnSkill(_skillBtnList[idx]);
        if (MNData.instance._bossMode != -1)
        {
            CvsBattle.instance.ShowSkill();
            return;
        }
        if (first)
        {
            CreateEnemy();
            return;
        }
        if (_pickCnt > 0) { _pickCnt--; }
        if (_pickCnt > 0)
        {
            CvsBattle.instance.ShowSkill();
        }
        else if (_nextStage != null)
        {
            var next = _nextStage;
            _nextStage = null;
            next();
        }
    }

    public void OnClickSkillMulti()
    {
        PickSkill(0, () => _testMulti = true);
    }

    public void OnClickSkillGuide()
    {
        PickSkill(1, () => _testGuideProjectile = true);
    }

    public void OnClickSkillLoop()
    {
        PickSkill(2, () =>
        {
            _testLoopProjectile = true;
            _myUnit.SetLoopProjectile();
        });
    }

    public void OnClickSkillMoveAttack()
    {
        PickSkill(3, () => _textMoveAttack = true);
    }

    public void OnClickSkillCopy()
    {
        PickSkill(4, () => _myUnit.SetCopySpine(_spineCopy));
    }

    public void OnClickSkillDamage()
    {
        PickSkill(5, () => _myUnit._damage += Mathf.Max(1, _myUnit._damage / 4));
    }

    public void OnClickSkillAtkSpeed()
    {
        PickSkill(6, () => _myUnit._attackSpeed += 0.2f);
    }

    public void OnClickSkillMaxHp()
    {
        PickSkill(7, () =>
        {
            int add = Mathf.Max(1, _myUnit._maxHp / 4);
            _myUnit._maxHp += add;
            _myUnit._hp += add;
            _myUnit.RefreshHp();
        });
    }

    public void OnClickSkillHeal()
    {
        PickSkill(8, () => FullHp(1f));
    }

    public void FullHp(float percent)
    {
        _myUnit.Heal(0, percent);
    }

    /// <summary>
    /// The continue popup's revival: full HP, HP bar back, standing, invincible for 2 s.
    /// </summary>
    public void Resurrection()
    {
        _myUnit._hp = _myUnit._maxHp;
        _myUnit.GetComponentInChildren<HpBar>(true).gameObject.SetActive(true);
        _myUnit.RefreshHp();
        _myUnit.SetAnimation(eState.Idle, true);
        _myUnit.SetInvi(2f);
    }

    public UnitEntity GetNearTarget()
    {
        UnitEntity near = null;
        float minDis = float.MaxValue;
        for (int i = 0; i < _enemyList.Count; i++)
        {
            var unit = _enemyList[i];
            if (unit == null || unit.IsDeath()) { continue; }
            float dis = Vector2.Distance(unit.GetPosition(), _myUnit.GetPosition());
            if (dis < minDis)
            {
                minDis = dis;
                near = unit;
            }
        }
        return near;
    }

    /// <summary>
    /// Shows the blood splash for 0.3 s.
    /// </summary>
    public void Blood()
    {
        _goBlood.SetActive(false);
        _goBlood.SetActive(true);
        DOTween.Sequence().InsertCallback(0.3f, () =>
        {
            if (_goBlood != null)
            {
                _goBlood.SetActive(false);
            }
        });
    }
}
