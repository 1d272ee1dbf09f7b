using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Saved player data: gem slots, best stage, ad pass and boss mode. Kept across Battle reloads; a copy
/// built by a reload destroys itself. Slot lists are saved as "color,rate,noti;..." strings.
/// </summary>
public class MNData : MonoBehaviour
{
    public static MNData instance;
    public List<Item> _myItemSlotList = new List<Item>();
    public List<Item> _mySlotList = new List<Item>();
    public List<Item> _bossSlotList = new List<Item>();
    public int _bestStage;
    public int _adsPass;
    public int _bossMode = -1;
    public bool _isNoti;

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        LoadData();
    }

    void LoadData()
    {
        _myItemSlotList = LoadList(nameof(_myItemSlotList), Util.MAX_ITEM_SLOT);
        _mySlotList = LoadList(nameof(_mySlotList), Util.MAX_MY_SLOT);
        _bossSlotList = LoadList(nameof(_bossSlotList), Util.MAX_BOSS_SLOT);
        _bestStage = PlayerPrefs.GetInt(nameof(_bestStage), 0);
        _adsPass = PlayerPrefs.GetInt(nameof(_adsPass), 0);
    }

    List<Item> LoadList(string key, int count)
    {
        var list = new List<Item>();
        string[] datas = PlayerPrefs.GetString(key, "").Split(';');
        for (int i = 0; i < count; i++)
        {
            var item = new Item();
            string[] values = i < datas.Length ? datas[i].Split(',') : new string[0];
            if (values.Length == 3)
            {
                int.TryParse(values[0], out item._color);
                int.TryParse(values[1], out item._rate);
                item._noti = values[2] == "1";
            }
            list.Add(item);
        }
        return list;
    }

    string ListToString(List<Item> list)
    {
        return string.Join(";", list.ConvertAll(x => x._color + "," + x._rate + "," + (x._noti ? 1 : 0)));
    }

    public void SaveData()
    {
        PlayerPrefs.SetString(nameof(_myItemSlotList), ListToString(_myItemSlotList));
        PlayerPrefs.SetString(nameof(_mySlotList), ListToString(_mySlotList));
        PlayerPrefs.SetString(nameof(_bossSlotList), ListToString(_bossSlotList));
        PlayerPrefs.SetInt(nameof(_bestStage), _bestStage);
        PlayerPrefs.SetInt(nameof(_adsPass), _adsPass);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Puts a copy of the gem, marked new, in bag slot idx or the first empty one; a full bag drops it.
    /// </summary>
    public void AddItem(Item item, int idx = -1)
    {
        if (idx < 0)
        {
            idx = _myItemSlotList.FindIndex(x => x.IsNull());
        }
        if (idx < 0 || idx >= _myItemSlotList.Count)
        {
            return;
        }
        _myItemSlotList[idx].CopyData(item);
        _myItemSlotList[idx]._noti = true;
        _isNoti = true;
        SaveData();
    }

    /// <summary>
    /// On reaching a stage: the best stage is the highest one reached.
    /// </summary>
    public void SetStageData()
    {
        if (_bossMode == -1 && MNBattle.instance._stageNo > _bestStage)
        {
            _bestStage = MNBattle.instance._stageNo;
        }
        SaveData();
    }

    int GetWornRate(int color)
    {
        int sum = 0;
        for (int i = 0; i < _mySlotList.Count; i++)
        {
            if (!_mySlotList[i].IsNull() && _mySlotList[i]._color == color)
            {
                sum += _mySlotList[i]._rate;
            }
        }
        return sum;
    }

    public int GetItemDamage()
    {
        return GetWornRate(1) * 3;
    }

    public int GetItemHp()
    {
        return GetWornRate(2) * 20;
    }

    public int GetItemAtkSpeed()
    {
        return GetWornRate(3);
    }

    public int GetItemMoveSpd()
    {
        return GetWornRate(4);
    }
}
