/*
 * Runs a gem inventory screen with three groups of slots: general, the player's own, and boss
 * slots. Each group is bound by index to its matching list in `MNData`. A press selects the slot
 * under the pointer, a drag moves that slot's item under the popup, and a release drops it. A drop
 * onto an empty slot moves the gem, onto a matching gem merges the two by raising its rate, and
 * anywhere else sends it back. After every drop the data is saved and the boss slots are checked.
 * When enough boss slots hold gems of one nonzero rate, the boss button appears; pressing it
 * consumes those gems and starts a boss stage.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class PopupItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IEndDragHandler
{
    public GameObject _goMergeFx;
    public GameObject _goBossBtn;
    public Camera _cam;
    public List<CellSlot> _slotList = new List<CellSlot>();
    public List<CellSlot> _mySlotList = new List<CellSlot>();
    public List<CellSlot> _bossSlotList = new List<CellSlot>();

    CellSlot _selectSlot;
    /// <summary>
    /// Rate of the gems currently qualifying for a boss fight, or -1 when none qualify;
    /// `BossModeCheck` sets it.
    /// </summary>
    int _bossGrade = -1;
    public Text _txtTitle;
    public Text _txtBoss;
    public Text _txtMergeDesc;
    public Text _txtBossDesc;
    public Button _btnClose;

    public static PopupItem _instance;
    void Awake() {
        _instance = this;

        if (Application.systemLanguage == SystemLanguage.Korean && !CvsBattle.instance._test) {
            _txtTitle.text = "보석함";
            _txtMergeDesc.text = "같은 보석을 드래그, 겹치면 <color=#FFD647>등급 업</color>";
            _txtBossDesc.text = "같은 등급의 보석을 올리면,  <color=#FFD647>보스전</color>";
        }
        else {
            _txtTitle.text = "装备";
            _txtMergeDesc.text = "同等级的宝石<color=#FFD647>合成更高级宝石</color>";
            _txtBossDesc.text = "4个同级宝石\n<color=#FFD647>开启挑战Boss</color>";
        }
    }


    void OnEnable()
    {
        _goMergeFx.SetActive(false);
        RefreshUI();
        MNData.instance._isNoti = false;
        // Recomputed on open so the boss button matches the saved boss slots.
        _bossGrade = BossModeCheck();
    }
    void Update()
    {

    }
    public void AddItem() {
        Item item = new Item();
        // The integer overload of `Random.Range` excludes its upper bound, so the color is 1 to 4.
        item._color = UnityEngine.Random.Range(1, 5);
        item._rate = 1;

        MNData.instance.AddItem(item, -1);
        RefreshUI();
    }
    public void RefreshUI() {
        // Binds each UI slot to the data entry at the same index, so each `MNData` list must be at
        // least as long as its UI list.
        for (int i = 0; i < _slotList.Count; i++) {
            _slotList[i]._idx = i;
            _slotList[i]._isMySlot = false;
            if (_slotList[i]._uiItem != null)
                _slotList[i]._uiItem.Init(MNData.instance._myItemSlotList[i]);
        }
        for (int i = 0; i < _mySlotList.Count; i++) {
            _mySlotList[i]._idx = i;
            _mySlotList[i]._isMySlot = true;
            if (_mySlotList[i]._uiItem != null)
                _mySlotList[i]._uiItem.Init(MNData.instance._mySlotList[i]);
        }
        for (int i = 0; i < _bossSlotList.Count; i++) {
            _bossSlotList[i]._idx = i;
            _bossSlotList[i]._isMySlot = false;
            if (_bossSlotList[i]._uiItem != null)
                _bossSlotList[i]._uiItem.Init(MNData.instance._bossSlotList[i]);
        }
    }
    public void OnClickBossMode() {
        // Empties every boss slot and saves before the fight starts, so the qualifying gems are
        // spent.
        for(int i = 0; i < _bossSlotList.Count; i++) {
            _bossSlotList[i]._uiItem.RemoveItem();
        }
        MNData.instance.SaveData();

        MNData.instance._bossMode = _bossGrade;
        // Boss stages start at 50 and step by 10 per grade; grade 3 gives stage 50 + 30 = 80.
        MNBattle.instance._stageNo = 50 + MNData.instance._bossMode * 10;
        CvsBattle.instance.StartGame();
        CvsBattle.instance.ShowBgChange(() => {
            CvsBattle.instance.RefreshStage();
            DOTween.Sequence().InsertCallback(0.5f, () => {
                CvsBattle.instance.ShowSkill();
            });
        });
        // Closes the popup through its close button so that button's own listeners also run.
        _btnClose.onClick.Invoke();
    }
    /// <summary>
    /// Converts the screen point through `_cam` and tests it against each slot's rect. Groups are
    /// checked in the order general, own, boss, and the first hit is returned. Returns null when no
    /// slot contains the point.
    /// </summary>
    public CellSlot SelectSlot(Vector3 pos) {
        for (int i = 0; i < _slotList.Count; i++)
        {
            if(RectTransformUtility.RectangleContainsScreenPoint(_slotList[i]._rt, _cam.ScreenToWorldPoint(pos))) {
                return _slotList[i];
            }
        }
        for (int i = 0; i < _mySlotList.Count; i++) {
            if (RectTransformUtility.RectangleContainsScreenPoint(_mySlotList[i]._rt, _cam.ScreenToWorldPoint(pos))) {
                return _mySlotList[i];
            }
        }
        for (int i = 0; i < _bossSlotList.Count; i++) {
            if (RectTransformUtility.RectangleContainsScreenPoint(_bossSlotList[i]._rt, _cam.ScreenToWorldPoint(pos))) {
                return _bossSlotList[i];
            }
        }
        return null;
    }
    public void OnDrag(PointerEventData eventData) {
        if (_selectSlot != null && !_selectSlot._uiItem._itemData.IsNull()) {
            // Reparents the dragged item to the popup so it can move freely across all slot
            // groups.
            _selectSlot._uiItem.transform.SetParent(transform);
            _selectSlot._uiItem.transform.position = _cam.ScreenToWorldPoint(eventData.position);
        }
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        if (_selectSlot == null || _selectSlot._uiItem._itemData.IsNull()) {
            return;
        }
        bool isMerge = false;
        CellSlot selectSlot = SelectSlot(eventData.position);
        // Dropped back on its own slot: only the item visual returns home.
        if (selectSlot == _selectSlot) {
            _selectSlot._uiItem.transform.SetParent(_selectSlot.transform);
        }
        else if (selectSlot != null && selectSlot._uiItem._itemData.IsNull()) {
            // Empty target: the data is copied over and the source slot is cleared, which moves
            // the gem.
            selectSlot._uiItem._itemData.CopyData(_selectSlot._uiItem._itemData);
            selectSlot._uiItem.RefreshUI();
            _selectSlot._uiItem.RemoveItem();
            _selectSlot._uiItem.transform.SetParent(_selectSlot.transform);
        }
        else if (selectSlot != null && selectSlot._uiItem != null && !Util.IsMaxGemRate(_selectSlot._uiItem._itemData)) {
            if (selectSlot._uiItem._itemData.ContainData(_selectSlot._uiItem._itemData)) {
                // Turning the effect off and then on restarts it even when it is still playing
                // from a previous merge.
                _goMergeFx.SetActive(false);
                _goMergeFx.SetActive(true);
                _goMergeFx.transform.position = selectSlot.transform.position;
                
                selectSlot._uiItem._itemData._rate += 1;
                selectSlot._uiItem.RefreshUI();
                _selectSlot._uiItem.RemoveItem();
                _selectSlot._uiItem.transform.SetParent(_selectSlot.transform);

                MGSound.instance.PlaySingleEff("gemMerge");
                isMerge = true;
            }
            _selectSlot._uiItem.transform.SetParent(_selectSlot.transform);
        }
        else
            _selectSlot._uiItem.transform.SetParent(_selectSlot.transform);

        if(!isMerge)
            MGSound.instance.PlaySingleEff("gemDrop");

        _selectSlot._uiItem.SetActiveInfo(false);
        // Snaps the item visual back to the center of its slot, whatever branch ran above.
        _selectSlot._uiItem.transform.localPosition = new Vector3(0, 0, 0);
        _selectSlot = null;
        MNData.instance.SaveData();

        // Any drop can change the boss slots, so the boss button is re-evaluated each time.
        _bossGrade = BossModeCheck();
    }
    /// <summary>
    /// The first boss slot's rate is the reference; 0 means that slot is empty, so the button hides
    /// and -1 is returned. Each slot with the same rate, the first included, adds to the count. For
    /// example, rates 5,5,5,5 give a count of 4; if that reaches `MAX_BOSS_SLOT`, the button shows
    /// a grade-5 label and 5 is returned.
    /// </summary>
    public int BossModeCheck() {
        int cnt = 0;
        int rate = 0;
        for(int i = 0; i < _bossSlotList.Count; i++) {
            if(i == 0) {
                rate = _bossSlotList[i]._uiItem._itemData._rate;
                if (rate == 0) {
                    _goBossBtn.SetActive(false);
                    return -1;
                }
                else
                    cnt++;
            }
            else if(rate == _bossSlotList[i]._uiItem._itemData._rate) {
                cnt++;
            }
        }
        if(cnt >= Util.MAX_BOSS_SLOT) {
            if (Application.systemLanguage == SystemLanguage.Korean && !CvsBattle.instance._test)
                _txtBoss.text = rate + "등급 보스 전투";
            else
                _txtBoss.text = rate + "级Boss之战";
            _goBossBtn.SetActive(true);
            return rate;
        }
        _goBossBtn.SetActive(false);
        return -1;
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        _selectSlot = SelectSlot(eventData.position);
        if (_selectSlot != null && !_selectSlot._uiItem._itemData.IsNull()) {
            _selectSlot._uiItem.SetActiveInfo(true);
        }
    }
    public void OnPointerUp(PointerEventData eventData) {
        // Routing pointer-up through the drop logic resolves a tap without a drag. Whichever
        // handler runs second finds `_selectSlot` null and returns early.
        OnEndDrag(eventData);
    }

    public void MergeCheck() {

    }
}
