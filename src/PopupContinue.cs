/*
 * Shows a continue offer when the player loses, pausing the game and running a 10-second countdown
 * on unscaled time. If the gauge fills before the player chooses, both countdown tweens are killed
 * and the game returns to the lobby. Continuing kills the same tweens, plays a reward ad when
 * `_adsPass` is 0, then resurrects the player, hides the popup and restores time. `cnt` records
 * how many continues were used, so only the first appearance makes the offer; a later appearance
 * cancels at once.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PopupContinue : MonoBehaviour {
    public Image _imgGauge;
    public Text _txtCnt;
    
    public Text _txtContinue;
    public Text _txtCancel;

    public GameObject _goAds;
    /// <summary>
    /// Number of continues used on this popup instance; `ContinueGame` raises it after each revive.
    /// </summary>
    int cnt = 0;
    void Awake() {
        if (Application.systemLanguage == SystemLanguage.Korean && !CvsBattle.instance._test) {
            _txtContinue.text = "이어하기";
            _txtCancel.text = "포기하기";
        }
        else {
            _txtContinue.text = "继续";
            _txtCancel.text = "放弃";
        }
    }
    void OnEnable() {
        if (cnt == 0) {
            // Pausing via `timeScale` is why both countdown tweens below call `SetUpdate(true)`,
            // which runs them on unscaled time.
            Time.timeScale = 0;
            _goAds.SetActive(MNData.instance._adsPass == 0);
            // Fills the gauge from its current amount to 1 over 10 seconds; if nothing stops it
            // first, the completion callback sends the player to the lobby.
            _imgGauge.DOFillAmount(1, 10).SetEase(Ease.Linear).SetUpdate(true).SetId("Continue").OnComplete(() => {
                DOTween.Kill("Continue");
                DOTween.Kill("ContinueCount");
                CvsBattle.instance.GoLobby();
            });

            // Counts the label down from 10 to 0 over the same 10 seconds, tagged "ContinueCount"
            // so every exit path can kill it.
            DOTweenEx.DOTextInt(_txtCnt, 10, 0, 10, (x) => _txtCnt.text = x.ToString()).SetEase(Ease.Linear).SetUpdate(true).SetId("ContinueCount");
        }
        else {
            // A second loss within the same popup instance gets no offer: it goes straight to the
            // cancel path.
            OnClickCancel();
            gameObject.SetActive(false);
        }
    }
    void ContinueGame() {
        DOTween.Kill("Continue");
        DOTween.Kill("ContinueCount");
        MNBattle.instance.Resurrection();
        gameObject.SetActive(false);
        Time.timeScale = 1;
        cnt++;
    }
    public void OnClickContinue() {
        DOTween.Kill("Continue");
        DOTween.Kill("ContinueCount");
        if (MNData.instance._adsPass == 0) {
            AdNetworkManager.instance.ShowRewardAd(() => {
                // Waits 0.3 seconds of unscaled time after the ad callback before reviving, since
                // `timeScale` is still 0 at this point.
                DOTween.Sequence().InsertCallback(0.3f, ContinueGame).SetUpdate(true);
            });
        }
        else {
            ContinueGame();
        }
    }
    public void OnClickCancel() {
        DOTween.Kill("ContinueCount");
        DOTween.Kill("Continue");
        gameObject.SetActive(false);
        Time.timeScale = 1;
        CvsBattle.instance.GoLobby();

        SDK.ShowAD(ADType.AD_Screen_Lose);
    }
}
