/*
 * Drives the battle scene's UI and hands player input to the player unit. Awake and OnEnable set
 * up localized labels and lobby state. StartGame switches to the battle HUD and then opens the
 * first skill offer. During play, Update sends joystick input to the player unit and updates the
 * dash cooldown fill, while RefreshStage, RefreshExp, ShowSkill and ShowGoblin respond to game
 * events. ShowBgChange and ShowBossUiFx darken the screen with a shared shadow sprite, do their
 * work while it is dark, and run the caller's callback once it lifts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class CvsBattle : MonoBehaviour
{
    /// <summary>
    /// Singleton handle that Awake assigns, so the most recently awakened CvsBattle is the one
    /// other code reaches.
    /// </summary>
    public static CvsBattle instance;
    [SerializeField] UnitEntity _unitEntity;
    [SerializeField] Image _imgDashCoolTime;
    /// <summary>
    /// Pool of skill choices that ShowSkill draws from. RemoveBtnSkill shrinks it permanently, so a
    /// chosen skill is never offered again.
    /// </summary>
    [SerializeField] List<GameObject> _skillBtn = new List<GameObject>();
    [SerializeField] List<GameObject> _bonusBtn = new List<GameObject>();

    [SerializeField] public Camera _uiCamera;
    [SerializeField] Joystick _joystick;
    [SerializeField] Slider _sldExp;
    [SerializeField] public GameObject _goBossIcon;
    [SerializeField] Text _txtLv;
    [SerializeField] Text _txtStage;
    [SerializeField] Text _txtBossName;
    [SerializeField] Text _txtNextStage;

    [SerializeField] Text _txtBtnCancel;
    [SerializeField] Text _txtBtnAds;
    [SerializeField] Text _txtBaseStage;
    [SerializeField] Text _txtBattleBtn;
    [SerializeField] Text _txtGemBox;
    [SerializeField] Text _txtShop;
    [SerializeField] Text _txtAttackDesc;

    /// <summary>
    /// Number of skill offers still allowed in boss mode. Starting at 7, seven offers are shown and
    /// the eighth ShowSkill call spawns an enemy through CreateEnemy2 instead.
    /// </summary>
    int _bossModeSkillCnt = 7;
    [SerializeField] GameObject _goLevelUp;
    [SerializeField] public GameObject _goGoblin;
    [SerializeField] public GameObject _goUiRoot;
    /// <summary>
    /// Reward callback that ShowGoblin stores and OnClickGoblin consumes once.
    /// </summary>
    System.Action _goblinAction;

    public SpriteRenderer _sprBgShadow;
    public CanvasGroup _cgBossName;
    public CanvasGroup _cgGoblin;
    public CanvasGroup _cgSkill;
    public CanvasGroup _cgUiRoot;
    public CanvasGroup _cgNextStage;
    public CanvasGroup _cgContinue;
    public GameObject[] _goBg;
    /// <summary>
    /// Index of the background that ShowBgChange picked at random. It is only updated from stage 50
    /// onwards.
    /// </summary>
    public int _bgIdx = 0;
    /// <summary>
    /// When true, every label uses the non-Korean text regardless of the system language.
    /// </summary>
    public bool _test = false;

    public GameObject _adsPopup;
    public GameObject _continuePopup;
    public GameObject _btnStart;
    public GameObject _btnItem;
    public GameObject _goItemNoti;
    public GameObject _goShopBtn;
    public GameObject _goBestBg;
    public GameObject _goJoyStics;

    /// <summary>
    /// Time.timeScale is not changed here. SetUpdate(true) lets the fade run even when the game is
    /// paused at timeScale 0.
    /// </summary>
    public void ShowContinuePopup()
    {
        _continuePopup.SetActive(true);
        _cgContinue.alpha = 0f;
        _cgContinue.DOFade(1f, 0.5f).SetUpdate(true);
    }

    void UnloadState()
    {
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    /// <summary>
    /// Makes the player briefly invincible, restores normal time, and fades the shadow to opaque
    /// with a tween that ignores timeScale. Once the fade completes, all tweens are killed so none
    /// outlive the scene, unused assets are released, and Util.SCENE_BATTLE is loaded.
    /// </summary>
    public void GoLobby()
    {
        MNBattle.instance._myUnit.SetInvi(0.3f);
        Time.timeScale = 1f;
        _goUiRoot.SetActive(false);
        _sprBgShadow.DOFade(1f, 0.3f).SetUpdate(true).OnComplete(()=>
        {
            DOTween.KillAll();
            UnloadState();
            SceneManager.LoadScene(Util.SCENE_BATTLE);
        });
    }

    public void OnClickStartAds()
    {
        AdNetworkManager.instance.ShowRewardAd(()=> {
            _adsPopup.SetActive(false);
        });
    }

    /// <summary>
    /// Declines the skill offer: hides every skill button, closes the ad popup and spawns the next
    /// enemy.
    /// </summary>
    public void OnClickCancel()
    {
        for (int i = 0; i < _skillBtn.Count; i++)
        {
            _skillBtn[i].gameObject.SetActive(false);
        }
        _adsPopup.SetActive(false);
        MNBattle.instance.CreateEnemy();
    }

    void Awake()
    {
        Application.targetFrameRate = 60;
        instance = this;
        // Any system language other than Korean, or any language while _test is set, gets the
        // Chinese labels.
        if(Application.systemLanguage == SystemLanguage.Korean && !_test)
        {
            _txtBattleBtn.text = "전투하기";
            _txtGemBox.text = "보석함";
            _txtShop.text = "상점";
            _txtBtnCancel.text = "취소";
            _txtBtnAds.text = "스킬 잠금 해제";
            _txtAttackDesc.text = "가만히 서있으면 공격 합니다.";
        }
        else
        {
            _txtBattleBtn.text = "战斗";
            _txtGemBox.text = "装备";
            _txtShop.text = "宝石";
            _txtBtnCancel.text = "取消";
            _txtBtnAds.text = "技能解锁";
            _txtAttackDesc.text = "如果你站着不动，就进攻";
        }
    }

    void OnEnable()
    {
        // Turns the item badge on if any slot has _noti set. The loop never clears _isNoti, so a
        // flag raised earlier stays on.
        for (int i = 0; i < MNData.instance._myItemSlotList.Count; i++)
        {
            if(MNData.instance._myItemSlotList[i]._noti)
            {
                MNData.instance._isNoti = true;
                break;
            }
        }
        // Every enable starts outside boss mode, so the guards in StartGame and RefreshStage take
        // the normal-stage path.
        MNData.instance._bossMode = -1;
        if(MNData.instance != null)
        {
            _goItemNoti.SetActive(MNData.instance._isNoti);
        }

        if(Application.systemLanguage == SystemLanguage.Korean && !_test)
        {
            _txtBaseStage.text = "최고 스테이지 : <color=#FDA91A>" + MNData.instance._bestStage + "</color>";
        }else
        {
            _txtBaseStage.text = "最佳: <color=#FDA91A>" + MNData.instance._bestStage + "</color> 关";
        }
    }

    void Start()
    {
    }

    /// <summary>
    /// Hides the lobby widgets and fades in the HUD while zooming the main camera out to
    /// Util.MAX_CAM_SIZE over one second. Only after the zoom does it show the ad popup (when
    /// _adsPass is 0) and the first skill offer, both outside boss mode only.
    /// </summary>
    public void StartGame()
    {
        _txtBaseStage.gameObject.SetActive(false);
        _goJoyStics.gameObject.SetActive(true);
        _goBestBg.SetActive(false);
        _btnStart.SetActive(false);
        _goShopBtn.SetActive(false);
        _btnItem.SetActive(false);
        _cgUiRoot.alpha = 0f;
        _cgUiRoot.DOFade(1f, 1f);
        DOTween.To(() => Camera.main.orthographicSize, x => Camera.main.orthographicSize = x, Util.MAX_CAM_SIZE, 1f).OnComplete(()=> {
            if(MNData.instance._adsPass == 0 && MNData.instance._bossMode == -1)
            {
                _adsPopup.SetActive(true);
            }
            if(MNData.instance._bossMode == -1)
            {
                ShowSkill();
            }
        });
    }

    void Update()
    {
        UpdateDashCoolTimeUI();
        UpdateMoveBtnPush();
    }

    /// <summary>
    /// The fill shows the recovered part of the cooldown. For example, 1 second remaining of 4
    /// gives a ratio of 0.25 and a fill of 0.75.
    /// </summary>
    void UpdateDashCoolTimeUI()
    {
        if(_unitEntity != null)
        {
            float ratio = _unitEntity.GetDashCoolTime() / _unitEntity.GetDashMaxCoolTime();
            _imgDashCoolTime.fillAmount = 1 - ratio;
        }
    }

    /// <summary>
    /// This runs every frame, so a centred joystick keeps calling OnIdle. Any nonzero horizontal
    /// tilt, however small, counts as a move.
    /// </summary>
    void UpdateMoveBtnPush()
    {
        if(_joystick.Horizontal > 0f)
        {
            OnPointerDownRight();
        }else if(_joystick.Horizontal < 0f)
        {
            OnPointerDownLeft();
        }else
        {
            _unitEntity.OnIdle();
        }
    }

    /// <summary>
    /// Each OnClickTest handler buys a fixed product and closes the ad popup when the purchase
    /// callback runs.
    /// </summary>
    public void OnClickTest1()
    {
        MGPurchaser.instance.BuyProduct(Util.AD_REMOVE, () => {
            _adsPopup.SetActive(false);
        });
    }

    public void OnClickTest2()
    {
        MGPurchaser.instance.BuyProduct(Util.GEM_BOX1, () => {
            _adsPopup.SetActive(false);
        });
    }

    public void OnClickTest3()
    {
        MGPurchaser.instance.BuyProduct(Util.GEM_BOX2, () => {
            _adsPopup.SetActive(false);
        });
    }

    public void OnClickShowAdsSkill()
    {
        AdNetworkManager.instance.ShowRewardAd(()=> {
            _adsPopup.SetActive(false);
        });
    }

    /// <summary>
    /// Does nothing unless ShowGoblin left an action pending. Clearing the action after invoking it
    /// makes later clicks no-ops.
    /// </summary>
    public void OnClickGoblin()
    {
        if(_goblinAction != null)
        {
            for (int i = 0; i < _bonusBtn.Count; i++)
            {
                _bonusBtn[i].SetActive(false);
            }
            _goGoblin.SetActive(false);
            _goblinAction.Invoke();
            _goblinAction = null;
        }
    }

    /// <summary>
    /// Updates the stage HUD for the current stage. Every tenth stage first heals through
    /// FullHp(0.4f) and shows a red stage number with no banner. The move hint is shown only while
    /// both the current and best stages are below 3.
    /// </summary>
    public void RefreshStage()
    {
        if(MNBattle.instance._stageNo % 10 == 0)
        {
            MNBattle.instance.FullHp(0.4f);
        }
        if(MNBattle.instance._stageNo < 3 && MNData.instance._bestStage < 3)
        {
            _txtAttackDesc.gameObject.SetActive(true);
        }else
        {
            _txtAttackDesc.gameObject.SetActive(false);
        }
        if(MNData.instance._bossMode == -1)
        {
            // The "/50" suffix disappears once the current or best stage passes 50. For example,
            // stage 12 with best 30 shows "12/50", and stage 52 shows "52".
            var s = "/50";
            if(MNBattle.instance._stageNo > 50 || MNData.instance._bestStage > 50)
            {
                s = "";
            }
            // The one-time "all stages cleared" notice appears only on reaching stage 51 when the
            // best stage is below 51.
            if(MNBattle.instance._stageNo == 51 && MNData.instance._bestStage < 51)
            {
                _txtStage.text = "<color=#FDA91A>" + MNBattle.instance._stageNo + "</color>" + s;
                if(Application.systemLanguage == SystemLanguage.Korean && !_test)
                {
                    _txtNextStage.text = "모든 스테이지 클리어 했습니다. 앞으로 무한 스테이지 입니다.";
                }else
                {
                    _txtNextStage.text = "所有的阶段都清除了，现在是无限的阶段.";
                }
                _cgNextStage.alpha = 0f;
                // The sequence only schedules the fade-out 2.5 seconds after the notice starts
                // fading in, keeping the notice up longer than the regular stage banner.
                var seq = DOTween.Sequence();
                seq.InsertCallback(2.5f, ()=> {
                    _cgNextStage.DOFade(0f, 0.3f);
                });
                _cgNextStage.DOFade(1f, 0.5f);
            }else
            {
                if(MNBattle.instance._stageNo % 10 == 0)
                {
                    _txtStage.text = "<color=red>" + MNBattle.instance._stageNo + "</color>" + s;
                }else
                {
                    _txtStage.text = "<color=#FDA91A>" + MNBattle.instance._stageNo + "</color>" + s;
                    if(Application.systemLanguage == SystemLanguage.Korean && !_test)
                    {
                        _txtNextStage.text = MNBattle.instance._stageNo + " 스테이지";
                    }else
                    {
                        _txtNextStage.text = "第" + MNBattle.instance._stageNo + "波";
                    }
                    _cgNextStage.alpha = 0f;
                    // A regular stage banner fades in for 0.5 seconds and out for 0.3 seconds with
                    // no hold in between.
                    _cgNextStage.DOFade(1f, 0.5f).OnComplete(()=> {
                        _cgNextStage.DOFade(0f, 0.3f);
                    });
                }
            }
            // Only normal stages save stage progress. Boss mode takes the else branch instead: a
            // fixed Lv.7 with a full bar and the boss grade as the stage text.
            MNData.instance.SetStageData();
        }else
        {
            _txtLv.text = "Lv.7";
            _sldExp.value = 1f;
            if(Application.systemLanguage == SystemLanguage.Korean && !_test)
            {
                _txtStage.text = "<color=red>" + MNData.instance._bossMode + "</color> 등급";
            }else
            {
                _txtStage.text = "<color=red>" + MNData.instance._bossMode + "</color>等级";
            }
        }
    }

    /// <summary>
    /// Activates two distinct bonus buttons chosen at random. The rejection loop needs at least two
    /// entries in _bonusBtn, otherwise it never finishes.
    /// </summary>
    public void ShowGoblin(System.Action action = null)
    {
        MGSound.instance.PlaySingleEff("Goblin", 1f);
        _cgGoblin.alpha = 0;
        var btnCount = _bonusBtn.Count;
        List<int> _numbers = new List<int>();
        while (true)
        {
            int rand = Random.Range(0, btnCount);
            if (_numbers.Contains(rand) == false)
            {
                _numbers.Add(rand);
                if (_numbers.Count == 2)
                {
                    break;
                }
            }
        }
        for (int i = 0; i < _numbers.Count; i++)
        {
            _bonusBtn[_numbers[i]].SetActive(true);
        }

        _goGoblin.SetActive(true);
        _cgGoblin.DOFade(1f, 0.5f);
        _goblinAction = action;
    }

    /// <summary>
    /// The 2-second hide timer has no SetUpdate(true), so it follows Time.timeScale and stalls
    /// while the game is paused.
    /// </summary>
    public void LevelUp()
    {
        _goLevelUp.SetActive(true);
        var seq = DOTween.Sequence();
        seq.InsertCallback(2f, ()=> {
            _goLevelUp.SetActive(false);
        });
    }

    public void RefreshExp()
    {
        // Kills any unfinished experience-bar tween so a new value doesn't race an older one.
        DOTween.Kill("Exp");
        if(MNBattle.instance.lv >= 13)
        {
            _txtLv.text = "最高Lv." + MNBattle.instance.lv;
            _sldExp.value = 1;
        }else
        {
            // A zero value snaps the bar to empty with no tween. Otherwise the bar animates to
            // myExp / GetNeedExp(), for example 30 / 120 = 0.25 over 0.5 seconds. From level 13
            // the bar is pinned full.
            if(MNBattle.instance.myExp == 0)
            {
                _sldExp.value = 0f;
            }else
            {
                float ratio = (float)MNBattle.instance.myExp / (float)MNBattle.instance.GetNeedExp() * 1.0f;
                _sldExp.DOValue(ratio, 0.5f).SetId("Exp");
            }
            _txtLv.text = "Lv." + MNBattle.instance.lv;
        }
    }

    /// <summary>
    /// Two timers that ignore timeScale run in parallel. At 1 second the shadow is opaque and the
    /// scene is rebuilt behind it. At 2 seconds the UI returns, the shadow lifts and endCallBack
    /// runs.
    /// </summary>
    public void ShowBgChange(System.Action endCallBack)
    {
        MGSound.instance.PlaySingleEff("NextStage", 1f);
        _txtBossName.gameObject.SetActive(false);
        _sprBgShadow.DOFade(1f, 1f).SetUpdate(true).OnComplete(()=> {
            _goBossIcon.SetActive(false);

            MNBattle.instance._myUnit.transform.position = new Vector2(0f, 5f);
            _goUiRoot.SetActive(false);
            for (int i = 0; i < _goBg.Length; i++)
            {
                _goBg[i].SetActive(false);
            }
            // From stage 50 the background is random. Below that, only stages 11, 21, 31 and 41
            // enable a fixed background (indices 1, 2, 0 and 3), and any other stage leaves every
            // background hidden.
            if(MNBattle.instance._stageNo >= 50)
            {
                _bgIdx = Random.Range(0, _goBg.Length);
                _goBg[_bgIdx].SetActive(true);
            }else
            {
                if(MNBattle.instance._stageNo == 11)
                {
                    _goBg[1].SetActive(true);
                }else if(MNBattle.instance._stageNo == 21)
                {
                    _goBg[2].SetActive(true);
                }else if(MNBattle.instance._stageNo == 31)
                {
                    _goBg[0].SetActive(true);
                }else if(MNBattle.instance._stageNo == 41)
                {
                    _goBg[3].SetActive(true);
                }
            }
        });
        var seq = DOTween.Sequence().SetUpdate(true);
        seq.InsertCallback(2f, ()=> {
            _goUiRoot.SetActive(true);
            _sprBgShadow.DOFade(0f, 0.5f).SetUpdate(true);
            endCallBack();
        });

    }

    /// <summary>
    /// Half-darkens the screen, then fades in the boss name. After 3 seconds, on a timer that
    /// ignores timeScale, it restores the UI, fades the name and shadow out and calls endCallBack.
    /// </summary>
    public void ShowBossUiFx(System.Action endCallBack, string name)
    {
        MGSound.instance.PlaySingleEff("BossAwake", 1f);
        SetBossName(name);
        _goBossIcon.SetActive(true);
        _goUiRoot.SetActive(false);
        _sprBgShadow.DOFade(0.7f, 0.5f).SetUpdate(true).OnComplete(()=> {
            _txtBossName.gameObject.SetActive(true);
            _cgBossName.alpha = 0f;
            _cgBossName.DOFade(1f, 0.5f);
        });
        var seq = DOTween.Sequence().SetUpdate(true);
        seq.InsertCallback(3f, ()=> {
            _goUiRoot.SetActive(true);
            _cgBossName.DOFade(0f, 0.5f);
            _sprBgShadow.DOFade(0f, 0.5f).SetUpdate(true);
            endCallBack();
        });
    }

    public UnitEntity GetMyEntity()
    {
        return _unitEntity;
    }

    /// <summary>
    /// Boss mode spends one of the limited offers per call (see _bossModeSkillCnt). Each offer
    /// activates three distinct random buttons, so _skillBtn must still hold at least three entries
    /// or the loop never ends.
    /// </summary>
    public void ShowSkill()
    {
        if(_bossModeSkillCnt <= 0 && MNData.instance._bossMode != -1)
        {
            MNBattle.instance.CreateEnemy2();
            return;
        }
        if(MNData.instance._bossMode != -1)
        {
            _bossModeSkillCnt--;
        }
        var btnCount = _skillBtn.Count;
        List<int> _numbers = new List<int>();
        while (true)
        {
            int rand = Random.Range(0, btnCount);
            if (_numbers.Contains(rand) == false)
            {
                _numbers.Add(rand);
                if (_numbers.Count == 3)
                {
                    break;
                }
            }
        }
        _cgSkill.alpha = 0;
        _cgSkill.DOFade(1f, 0.5f);
        for (int i = 0; i < _numbers.Count; i++)
        {
            _skillBtn[_numbers[i]].SetActive(true);
        }
        LevelUp();
        MGSound.instance.PlaySingleEff("LevelUp", 1f);
    }

    /// <summary>
    /// Hides every offered button, then drops the chosen one from the pool.
    /// </summary>
    public void RemoveBtnSkill(GameObject goSKillBtn)
    {
        for (int i = 0; i < _skillBtn.Count; i++)
        {
            _skillBtn[i].gameObject.SetActive(false);
        }
        _skillBtn.Remove(goSKillBtn);
    }

    public void OnPointerDownLeft()
    {
        _unitEntity.OnClickLeft();
    }

    public void OnPointerDownRight()
    {
        _unitEntity.OnClickRight();
    }

    public void OnClickJump()
    {
        _unitEntity.OnClickDash();
    }

    void OnClickDash()
    {
        _unitEntity.OnClickDash();
    }

    /// <summary>
    /// Restarts by reloading the active scene by name.
    /// </summary>
    public void OnClickRePlay()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Sets the localized name for the known boss identifiers. Any other name leaves the previous
    /// text in place.
    /// </summary>
    void SetBossName(string name)
    {
        if(name.Equals("Boss_DeathHunter"))
        {
            if(Application.systemLanguage == SystemLanguage.Korean && !_test)
            {
                _txtBossName.text = "데스 헌터";
            }else
            {
                _txtBossName.text = "死亡猎人";
            }
        }
        if(name.Equals("Boss_Griffin"))
        {
            if(Application.systemLanguage == SystemLanguage.Korean && !_test)
            {
                _txtBossName.text = "그리핀 헌터";
            }else
            {
                _txtBossName.text = "格里芬・亨特";
            }
        }
        if(name.Equals("Boss_Tauren"))
        {
            if(Application.systemLanguage == SystemLanguage.Korean && !_test)
            {
                _txtBossName.text = "타우렌";
            }else
            {
                _txtBossName.text = "牛头人";
            }
        }
        if(name.Equals("Boss_Dragon"))
        {
            if(Application.systemLanguage == SystemLanguage.Korean && !_test)
            {
                _txtBossName.text = "죽음의 드래곤";
            }else
            {
                _txtBossName.text = "死亡之龙";
            }
        }
        if(name.Equals("Boss_OrcChampion"))
        {
            if(Application.systemLanguage == SystemLanguage.Korean && !_test)
            {
                _txtBossName.text = "오크 워리어";
            }else
            {
                _txtBossName.text = "兽人战士";
            }
        }
    }
}
