/*
 * Drives the shop popup. On open it hides the ad-removal offer once `_adsPass` is 1 and fills the
 * labels for the system language. One button buys ad removal through the purchaser and records it
 * both in player prefs and in `MNData`. The gem-box button adds four rate-7 gems in the purchase
 * callback. The third button adds four rate-11 gems at once. Both gem buttons then close the shop,
 * open the item popup and save.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupShop : MonoBehaviour

{
    public GameObject _itemPopup;
    public GameObject _goAdsCell;

    public Text _txtItem2;
    public Text _txtItem3;
    public Text _txtItemDesc2;
    public Text _txtItemDesc3;
    public Text _txtTitle;
    private void OnEnable() {
        // The ad-removal cell is only ever hidden here, never shown again, so its starting active
        // state comes from the scene.
        if(MNData.instance._adsPass == 1) {
            _goAdsCell.SetActive(false);
        }

        if (Application.systemLanguage == SystemLanguage.Korean && !CvsBattle.instance._test) {
            _txtTitle.text = "상점";
            _txtItem2.text = "USD 3.99  구매";
            _txtItem3.text = "USD 9.99  구매";
            _txtItemDesc2.text = "<color=#FF9D00>7등급</color> 보석 4개 지급";
            _txtItemDesc3.text = "<color=#FF371D>11등급</color> 보석 4개 지급";
        }
        else {
            _txtTitle.text = "宝石";
            _txtItem2.text = "免费";
            _txtItem3.text = "免费";
            _txtItemDesc2.text = "等级 <color=#FF9D00>7宝石</color> 4个";
            _txtItemDesc3.text = "等级 <color=#FF371D>11 宝石</color> 4 个";
        }
    }
    public void OnClose() {
        MGSound.instance.PlaySingleEff("click");
        gameObject.SetActive(false);
    }
    public void OnClickBuy1() {
        MGSound.instance.PlaySingleEff("click");
        MGPurchaser.instance.BuyProduct(Util.AD_REMOVE, () => {
            // `nameof` makes the key the field name "_adsPass", and the in-memory field is updated
            // alongside it.
            PlayerPrefEx.setInt(nameof(MNData.instance._adsPass), 1);
            MNData.instance._adsPass = 1;
            if (MNData.instance._adsPass == 1) {
                _goAdsCell.SetActive(false);
            }
        });
    }
    public void OnClickBuy2() {
        MGSound.instance.PlaySingleEff("click");
        MGPurchaser.instance.BuyProduct(Util.GEM_BOX1, () => {
            for (int i = 0; i < 4; i++) {
                Item item = new Item();
                // Each gem gets a random color from 1 to 4, since the integer `Random.Range`
                // excludes the upper bound.
                item._color = UnityEngine.Random.Range(1, 5);
                item._rate = 7;
                MNData.instance.AddItem(item);
            }
            // Closes the shop before opening the item popup, so the new gems are shown in the
            // inventory.
            gameObject.SetActive(false);
            _itemPopup.SetActive(true);
            MNData.instance.SaveData();
        });
    }
    public void OnClickBuy3() {
        MGSound.instance.PlaySingleEff("click");
        for (int i = 0; i < 4; i++) {
            Item item = new Item();
            item._color = UnityEngine.Random.Range(1, 5);
            item._rate = 11;
            MNData.instance.AddItem(item);
        }
        gameObject.SetActive(false);
        _itemPopup.SetActive(true);
        MNData.instance.SaveData();
    }
}
