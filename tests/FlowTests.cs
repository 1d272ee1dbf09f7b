/*
 * Tests of the flow around battle: experience and level-ups, the goblin reward, continuing after
 * death, replay, gem merging and equipping, boss mode, the shop and restarting from saved prefs.
 * Bag and Gems read the inventory that MNData keeps. Die and Pick drive the battle. Out captures
 * console output so ad and billing log lines can be checked, and GemLines keeps the gem lines from
 * Host.Show for comparison.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FlowTests : GameTest
{
    static MNBattle B => MNBattle.instance;
    static List<Item> Bag => MNData.instance._myItemSlotList;
    /// <summary>
    /// Counts the inventory slots that hold a gem; empty slots stay in the list as null items.
    /// </summary>
    static int Gems => Bag.FindAll(x => !x.IsNull()).Count;

    /// <summary>
    /// Polls for up to 15 seconds and fails the test if the condition never holds.
    /// </summary>
    static void Await(System.Func<bool> done) => Assert.True(Until(done, 15f));

    static void Die()
    {
        bool dead = false;
        // Hits are repeated because a stunned or dashing hero ignores them. The latch stops
        // further hits once BeHit has returned true for the killing one.
        Await(() => dead = dead || B._myUnit.BeHit(new HitInfo { _damage = 9999 }));
    }

    /// <summary>
    /// Clicks the first offered skill; the indexer throws if no offer is shown.
    /// </summary>
    static void Pick() => Click(Buttons("OnClickSkill")[0]);

    /// <summary>
    /// Writes colour and grade straight into an existing slot, bypassing the gem box UI.
    /// </summary>
    static void Put(List<Item> list, int i, int color, int rate)
    {
        list[i]._color = color;
        list[i]._rate = rate;
    }

    static void Gem(int i, int color, int rate)
    {
        Assert.Equal(color, Bag[i]._color);
        Assert.Equal(rate, Bag[i]._rate);
    }

    static string Out(System.Action act)
    {
        var old = System.Console.Out;
        var w = new StringWriter();
        System.Console.SetOut(w);
        // The finally block restores the console even when the action throws, so later tests keep
        // their output.
        try { act(); } finally { System.Console.SetOut(old); }
        return w.ToString();
    }

    static List<string> GemLines() => Host.Show().FindAll(l => l.StartsWith("gem "));

    [Fact]
    public void Exp()
    {
        Boot();
        StartStageOne();
        Await(() => B.myExp > 0);
        Host.Wait(0.6f);
        // After the first kill the label reads Lv.1 and the bar is a third full.
        Assert.Equal("Lv.1", Text("_txtLv"));
        Assert.Contains("slider _sldExp: 0.33", Host.Show());
        B.lv = 12;
        // Level 12 with 30 experience short of the next level makes the next kills cross into
        // level 13.
        B.myExp = B.GetNeedExp() - 30;
        B._enemyList[0].BeHit(new HitInfo { _damage = 9999 });
        Await(() => B._stageNo == 2);
        B._enemyList[0].BeHit(new HitInfo { _damage = 9999 });
        Host.Wait(0.25f);
        B._enemyList[1].BeHit(new HitInfo { _damage = 9999 });
        Await(() => B.lv == 13);
        Host.Wait(0.6f);
        // At 13 the label gains a different prefix and the bar stays full. LEVEL UP shows with no
        // skill offer, and experience is reset to 0.
        Assert.Equal("最高Lv.13", Text("_txtLv"));
        Assert.Contains("slider _sldExp: 1.00", Host.Show());
        Assert.Equal("LEVEL UP", Text("_goLevelUp"));
        Assert.Empty(Buttons("OnClickSkill"));
        Assert.Equal(0, B.myExp);
    }

    [Fact]
    public void PickBeforeGoblin()
    {
        Boot();
        StartStageOne();
        B._stageNo = 5;
        B.myExp = 15;
        // Exp 15 is enough for level 2, so the level-up offer appears before the goblin.
        Await(() => Buttons("OnClickSkill").Count == 3);
        Assert.Equal(2, B.lv);
        Host.Wait(1f);
        Assert.False(Shown("OnClickGoblin"));
        // The goblin buttons stay hidden, and no enemies spawn, until a skill is chosen.
        Assert.Empty(B._enemyList);
        Pick();
        var bonus = Host.Find<Button>().FindAll(b => b.name == "OnClickGoblin");
        Assert.Equal(2, bonus.Count);
        bonus[0].onClick.Invoke();
        // Both buttons are invoked directly, yet only one gem is granted and the stage advances
        // just once, to 6 with four enemies.
        bonus[1].onClick.Invoke();
        Assert.Equal(1, Gems);
        Assert.Equal(6, B._stageNo);
        Assert.Equal(4, B._enemyList.Count);
    }

    [Fact]
    public void Goblin()
    {
        Boot();
        StartStageOne();
        B._stageNo = 5;
        Await(() => Shown("OnClickGoblin"));
        Assert.Equal(2, Buttons("OnClickGoblin").Count);
        Assert.Empty(B._enemyList);
        Click("OnClickGoblin");
        Assert.Equal(1, Bag[0]._rate);
        // The goblin gem is grade 1 in one of the four colours and is flagged as new.
        Assert.InRange(Bag[0]._color, 1, 4);
        Assert.True(Bag[0]._noti);
        Assert.Empty(Buttons("OnClickGoblin"));
        Assert.Equal(6, B._stageNo);
        Assert.NotEmpty(B._enemyList);
    }

    [Fact]
    public void Continue()
    {
        Boot();
        StartStageOne();
        Die();
        Assert.Equal("10", Text("_txtCnt"));
        Assert.Equal("AD", Text("_goAds"));
        Assert.Equal("이어하기", Text("_txtContinue"));
        Host.Wait(2.5f);
        // The countdown starts at 10, and after 2.5 seconds reads 7 or 8. Time.timeScale 0 shows
        // the game is paused, so this counter must run on unscaled time.
        Assert.InRange(int.Parse(Text("_txtCnt")), 7, 8);
        Assert.Equal(0f, Time.timeScale);
        var o = Out(() => { Click("OnClickContinue"); Host.Wait(0.4f); });
        Assert.Contains("reward ad", o);
        Assert.False(Shown("OnClickContinue"));
        // Continuing plays a reward ad, restores 100 HP and unpauses.
        Assert.Equal(100, B._myUnit._hp);
        Assert.Equal(1f, Time.timeScale);
        Host.Wait(2.1f);
        Die();
        // A second death offers no continue, and the lobby returns within half a second.
        Assert.False(Shown("OnClickContinue"));
        Host.Wait(0.5f);
        Assert.True(Shown("_btnStart"));
    }

    [Fact]
    public void ContinueEnds()
    {
        Boot();
        StartStageOne();
        Die();
        Host.Wait(9.5f);
        // The offer is still shown at 9.5 seconds and gone, back at the lobby, one second later.
        Assert.True(Shown("OnClickContinue"));
        Host.Wait(1f);
        Assert.True(Shown("_btnStart"));
        StartStageOne();
        Die();
        var o = Out(() => { Click("OnClickCancel"); Host.Wait(0.5f); });
        // Declining logs the lose-screen ad, returns to the lobby and unpauses.
        Assert.Contains("[ad] AD_Screen_Lose", o);
        Assert.True(Shown("_btnStart"));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void Replay()
    {
        Boot();
        StartStageOne();
        Await(() => B._stageNo == 2);
        Click("OnClickRePlay");
        Assert.True(Shown("_btnStart"));
        // Replay resets the camera, the stage and the enemies; the stage 2 record is kept.
        Assert.Equal(Util.MIN_CAM_SIZE, Camera.main.orthographicSize);
        Assert.Equal(1, B._stageNo);
        Assert.Empty(B._enemyList);
        Assert.Equal("최고 스테이지 : <color=#FDA91A>2</color>", Text("_txtBaseStage"));
        StartStageOne();
        Assert.Equal(2, B._enemyList.Count);
        Assert.Equal("<color=#FDA91A>1</color>/50", Text("_txtStage"));
    }

    [Fact]
    public void GemBox()
    {
        Boot();
        Click("_btnItem");
        for (int i = 0; i < 5; i++) { Click("AddItem"); }
        // Five added gems are all grade 1 and flagged new.
        Assert.Equal(5, Bag.FindAll(x => x._rate == 1 && x._noti).Count);
        Assert.Contains(GemLines(), l => l.StartsWith("gem _slotList[4]: colour ") && l.EndsWith(" grade 1 new"));
        Host.Drag("_slotList[0]", "_slotList[9]");
        Assert.True(Bag[0].IsNull());
        Assert.Equal(1, Bag[9]._rate);
        var idx = new List<int> { 9, 1, 2, 3, 4 };
        // With five gems in at most four colours, two must share a colour, so a and b are always
        // found.
        int a = idx.Find(i => idx.Exists(j => j != i && Bag[j]._color == Bag[i]._color));
        int b = idx.FindLast(j => j != a && Bag[j]._color == Bag[a]._color);
        int c = Bag[a]._color;
        Host.Drag("_slotList[" + a + "]", "_slotList[" + b + "]");
        Assert.True(Bag[a].IsNull());
        Gem(b, c, 2);
        // Merging two grade 1 gems leaves grade 2 in the target and empties the source. Equipping
        // then saves it to PlayerPrefs as "colour,2,...".
        Host.Drag("_slotList[" + b + "]", "_mySlotList[0]");
        Assert.Contains("gem _mySlotList[0]: colour " + c + " grade 2", GemLines());
        Assert.StartsWith(c + ",2,", PlayerPrefs.GetString("_mySlotList"));
        Click("_btnClose");
        StartStageOne();
        var h = B._myUnit;
        // One grade 2 gem raises damage 10 to 16 for colour 1, HP 100 to 140 for colour 2, and
        // attack speed 1 to 1.2 for colour 3.
        Assert.Equal(c == 1 ? 16 : 10, h._damage);
        Assert.Equal(c == 2 ? 140 : 100, h._maxHp);
        Assert.Equal(c == 3 ? 1.2f : 1f, h._attackSpeed, 3);
    }

    [Fact]
    public void GemRules()
    {
        Boot();
        var boss = MNData.instance._bossSlotList;
        Put(Bag, 0, 1, 13);
        Put(Bag, 1, 1, 13);
        Put(Bag, 2, 1, 12);
        Put(Bag, 3, 2, 12);
        Put(Bag, 4, 1, 12);
        Put(Bag, 5, 4, 2);
        for (int i = 0; i < 3; i++) { Put(boss, i, i + 1, 3); }
        Click("_btnItem");
        Assert.False(Shown("_goBossBtn"));
        // Grade 13 onto grade 13 does not merge; neither does grade 12 onto another colour or onto
        // a grade 13.
        Host.Drag("_slotList[0]", "_slotList[1]");
        Host.Drag("_slotList[2]", "_slotList[3]");
        Host.Drag("_slotList[2]", "_slotList[0]");
        Gem(0, 1, 13);
        Gem(1, 1, 13);
        Gem(2, 1, 12);
        Gem(3, 2, 12);
        Assert.Contains("gem _slotList[2]: colour 1 grade 12", GemLines());
        // Only two grade 12 gems of the same colour merge, giving 13 and emptying the source.
        Host.Drag("_slotList[4]", "_slotList[2]");
        Gem(2, 1, 13);
        Assert.True(Bag[4].IsNull());
        Host.Drag("_slotList[5]", "_bossSlotList[3]");
        Assert.Equal(2, boss[3]._rate);
        // With boss slots graded 3, 3, 3 and 2, the boss button stays hidden.
        Assert.False(Shown("_goBossBtn"));
    }

    [Fact]
    public void WornBonus()
    {
        Boot();
        var my = MNData.instance._mySlotList;
        Put(my, 0, 1, 2);
        Put(my, 1, 2, 1);
        Put(my, 2, 3, 3);
        Put(my, 3, 4, 5);
        // Gems in the bag and the boss slots must not count; only the worn slots give bonuses.
        Put(Bag, 0, 1, 5);
        Put(MNData.instance._bossSlotList, 0, 2, 4);
        // The hero is fetched before the stage starts and still holds the new stats, so starting a
        // stage keeps the same unit.
        var h = B._myUnit;
        StartStageOne();
        Assert.Equal(16, h._damage);
        Assert.Equal(120, h._maxHp);
        Assert.Equal(120, h._hp);
        Assert.Equal(1.3f, h._attackSpeed, 3);
        Host.Key(KeyCode.A, 0.5f);
        // Movement speed rose from the 4 units per second seen in battle to 4.5, so half a second
        // reaches -2.25.
        Assert.Equal(-2.25f, h.GetPosition().x, 2);
    }

    [Fact]
    public void BossMode()
    {
        Boot();
        Click("_btnItem");
        for (int i = 0; i < 4; i++) { Click("AddItem"); }
        for (int i = 0; i < 4; i++) { Host.Drag("_slotList[" + i + "]", "_bossSlotList[" + i + "]"); }
        // Four grade 1 gems in the boss slots offer a grade 1 boss battle.
        Assert.Equal("1등급 보스 전투", Text("_txtBoss"));
        Click("_goBossBtn");
        // Starting the battle consumes the boss gems and closes the gem box.
        Assert.True(MNData.instance._bossSlotList.TrueForAll(x => x.IsNull()));
        Assert.False(Shown("AddItem"));
        Host.Wait(2.6f);
        Assert.Equal("<color=red>1</color> 등급", Text("_txtStage"));
        Assert.Equal("Lv.7", Text("_txtLv"));
        // Boss mode starts at level 7, giving seven picks before the boss arrives.
        for (int i = 0; i < 7; i++) { Pick(); }
        Assert.Empty(Buttons("OnClickSkill"));
        Host.Wait(1f);
        Assert.Equal("데스 헌터", Text("_txtBossName"));
        Host.Wait(2.2f);
        var boss = Assert.Single(B._enemyList);
        Assert.Equal("Boss_DeathHunter", boss.name);
        Assert.Equal(150, boss._maxHp);
        boss.BeHit(new HitInfo { _damage = 9999 });
        Await(() => Shown("_btnStart"));
        // Killing the 150 HP boss returns to the lobby, clears _bossMode to -1 and leaves the best
        // stage at 0.
        Assert.Equal(-1, MNData.instance._bossMode);
        Assert.Equal("최고 스테이지 : <color=#FDA91A>0</color>", Text("_txtBaseStage"));
    }

    [Fact]
    public void Shop()
    {
        Boot();
        Click("_goShopBtn");
        Assert.Equal("상점", Text("_txtTitle"));
        Assert.Equal("USD 3.99  구매", Text("_txtItem2"));
        Assert.Equal("<color=#FF371D>11등급</color> 보석 4개 지급", Text("_txtItemDesc3"));
        // Unpaid purchases only log their product IDs and grant nothing.
        var o = Out(() => { Click("OnClickBuy1"); Click("OnClickBuy2"); });
        Assert.Contains("[billing] ad_remove: unpaid", o);
        Assert.Contains("[billing] gem_box: unpaid", o);
        Assert.Equal(0, MNData.instance._adsPass);
        Assert.Equal(0, Gems);
        Assert.True(Shown("OnClickBuy1"));
        Click("OnClickBuy3");
        // The third item grants four grade 11 gems without payment, closes the shop and shows them
        // as new.
        Assert.Equal(4, Bag.FindAll(x => x._rate == 11).Count);
        Assert.False(Shown("OnClose"));
        Assert.Equal(4, GemLines().FindAll(l => l.EndsWith("grade 11 new")).Count);
    }

    [Fact]
    public void PaidGemBox()
    {
        Boot();
        // Clears the gem box instance, so buying must open the gem box itself.
        PopupItem._instance = null; // as at launch: the gem box not opened yet
        Click("_goShopBtn");
        MGPurchaser.instance._answerPaid = true;
        Click("OnClickBuy2");
        // A paid gem box grants four grade 7 gems and shows the gem box.
        Assert.Equal(4, Bag.FindAll(x => x._rate == 7).Count);
        Assert.False(Shown("OnClose"));
        Assert.True(Shown("AddItem"));
    }

    [Fact]
    public void AdPass()
    {
        Boot(SystemLanguage.Chinese);
        Click("_goShopBtn");
        Assert.Equal("宝石", Text("_txtTitle"));
        MGPurchaser.instance._answerPaid = true;
        Click("OnClickBuy1");
        // Buying the ad pass sets the flag and hides its buy button.
        Assert.Equal(1, MNData.instance._adsPass);
        Assert.False(Shown("OnClickBuy1"));
        Click("OnClose");
        Click("_btnStart");
        Host.Wait(1.2f);
        Assert.False(Shown("OnClickCancel"));
        Pick();
        Die();
        Assert.Equal("继续", Text("_txtContinue"));
        // With the pass the continue shows no AD mark, plays no reward ad and still restores 100
        // HP.
        Assert.Null(Text("_goAds"));
        var o = Out(() => Click("OnClickContinue"));
        Assert.DoesNotContain("reward ad", o);
        Assert.Equal(100, B._myUnit._hp);
        Assert.False(Shown("OnClickContinue"));
    }

    [Fact]
    public void AdsPopupBuy()
    {
        Boot();
        Click("_btnStart");
        Host.Wait(1.2f);
        // The ads popup's three buttons buy the same products as the shop; unpaid, they change
        // nothing.
        var o = Out(() => { Click("OnClickTest1"); Click("OnClickTest2"); Click("OnClickTest3"); });
        Assert.Contains("[billing] ad_remove: unpaid", o);
        Assert.Contains("[billing] gem_box: unpaid", o);
        Assert.Contains("[billing] gem_box2: unpaid", o);
        Assert.True(Shown("OnClickTest1"));
        Assert.Equal(0, MNData.instance._adsPass);
        Assert.Equal(0, Gems);
        MGPurchaser.instance._answerPaid = true;
        Click("OnClickTest3");
        // A paid third purchase closes the ads popup.
        Assert.False(Shown("OnClickCancel"));
    }

    [Fact]
    public void Restart()
    {
        Boot();
        Click("_btnItem");
        for (int i = 0; i < 3; i++) { Click("AddItem"); }
        Host.Drag("_slotList[1]", "_mySlotList[2]");
        Host.Drag("_slotList[2]", "_bossSlotList[1]");
        var gems = GemLines();
        Click("_btnClose");
        MGPurchaser.instance._answerPaid = true;
        Click("_goShopBtn");
        Click("OnClickBuy1");
        Click("OnClose");
        Click("_btnStart");
        Host.Wait(1.2f);
        Pick();
        Await(() => B._stageNo == 2);
        // Rebooting from the saved prefs must keep the best stage, the ad pass and every gem line
        // exactly as before.
        Host.Boot(SystemLanguage.Korean, _prefs);
        Assert.Equal("최고 스테이지 : <color=#FDA91A>2</color>", Text("_txtBaseStage"));
        Click("_goShopBtn");
        Assert.False(Shown("OnClickBuy1"));
        Click("OnClose");
        Click("_btnItem");
        Assert.Equal(3, gems.Count);
        Assert.Equal(gems, GemLines());
    }
}
