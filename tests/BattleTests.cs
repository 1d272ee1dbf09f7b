/*
 * xUnit tests that drive the game through its buttons, keys and stick, then check the hero, the
 * enemies, the skills and the stage flow. Every test begins with Boot. It then reaches battle
 * through StartStageOne, StartAt or UnlockPick. Time is advanced with Host.Wait, Host.Key,
 * Host.Stick or Until polling before each assert. The static shortcuts below re-read
 * MNBattle.instance on every access, so they follow whatever battle the latest Boot produced.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BattleTests : GameTest
{
    static MNBattle B => MNBattle.instance;
    static UnitHero Hero => B._myUnit;
    static float X => Hero.GetPosition().x;
    /// <summary>
    /// The tests treat a fill of 0 as dash ready and a value above 0.7 as just used.
    /// </summary>
    static float Fill => Host.Find<Image>().Find(i => i.name == "_imgDashCoolTime").fillAmount;
    /// <summary>
    /// List.Find returns null when no enemy carries that name.
    /// </summary>
    static UnitEntity Unit(string name) => B._enemyList.Find(u => u.name == name);
    /// <summary>
    /// A null name counts every component of type T; otherwise only objects with that exact name
    /// are counted.
    /// </summary>
    static int Count<T>(string name = null) where T : Behaviour => Host.Find<T>().Count(c => name == null || c.name == name);

    /// <summary>From the lobby to the skill pick, unlocked by the reward ad.</summary>
    static void UnlockPick()
    {
        Click("_btnStart");
        // This waits past the zoom-out, which the start test shows is done by 1.1 seconds, so the
        // popup buttons exist before the click.
        Host.Wait(1.2f);
        Click("OnClickShowAdsSkill");
    }

    static void StartAt(int stage)
    {
        Click("_btnStart");
        Host.Wait(1.2f);
        // The stage number is set while the popup is still open, so the cancel that starts battle
        // begins at this stage instead of 1.
        B._stageNo = stage;
        Click("OnClickCancel");
    }

    [Fact]
    public void Lobby_shows_labels_best_stage_and_badge()
    {
        Boot();
        Assert.Equal(new[] { "전투하기", "보석함", "상점" }, new[] { Text("_txtBattleBtn"), Text("_txtGemBox"), Text("_txtShop") });
        Assert.Equal("최고 스테이지 : <color=#FDA91A>0</color>", Text("_txtBaseStage"));
        // The tests treat a null Text result as hidden; a fresh save has no new item, so the badge
        // stays off.
        Assert.Null(Text("_goItemNoti"));
        MNData.instance._bestStage = 12;
        MNData.instance.AddItem(new Item { _color = 1, _rate = 1 });
        // The best stage and the new item set above must carry into this second Boot, which also
        // switches the labels to Chinese.
        Boot(SystemLanguage.Chinese);
        Assert.Equal(new[] { "战斗", "装备", "宝石" }, new[] { Text("_txtBattleBtn"), Text("_txtGemBox"), Text("_txtShop") });
        Assert.Equal("最佳: <color=#FDA91A>12</color> 关", Text("_txtBaseStage"));
        Assert.NotNull(Text("_goItemNoti"));
    }

    [Fact]
    public void Start_hides_lobby_zooms_out_then_offers_ads_and_three_skills()
    {
        Boot();
        Click("_btnStart");
        // The lobby controls vanish at once, but the popup's cancel button only appears after the
        // zoom.
        Assert.False(Shown("_btnStart") || Shown("_btnItem") || Shown("_goShopBtn") || Text("_txtBaseStage") != null);
        Assert.False(Shown("OnClickCancel"));
        Host.Wait(1.1f);
        Assert.Equal(Util.MAX_CAM_SIZE, Camera.main.orthographicSize, 3);
        Assert.True(Shown("OnClickShowAdsSkill") && Shown("OnClickCancel"));
        Assert.Equal(3, Buttons("OnClickSkill").Count);
    }

    [Fact]
    public void Ad_pass_skips_the_ads_popup_and_the_pick_starts_stage_one()
    {
        Boot();
        MNData.instance._adsPass = 1;
        Click("_btnStart");
        Host.Wait(1.1f);
        // With the pass set, no ads popup appears, and the three skills are offered directly.
        Assert.False(Shown("OnClickCancel"));
        Click(Buttons("OnClickSkill")[0]);
        Assert.Equal(2, B._enemyList.Count);
    }

    [Fact]
    public void Reward_ad_unlocks_the_pick_and_cancel_starts_stage_one_bare()
    {
        Boot();
        UnlockPick();
        Assert.False(Shown("OnClickCancel"));
        Assert.Equal(3, Buttons("OnClickSkill").Count);
        // No enemies exist while the pick is open, so the stage only starts once a choice is made.
        Assert.Empty(B._enemyList);
        // A second Boot gives a fresh lobby to test the cancel path.
        Boot();
        StartStageOne();
        Assert.False(Shown("OnClickShowAdsSkill"));
        Assert.Empty(Buttons("OnClickSkill"));
        Assert.Equal(2, B._enemyList.Count);
        Assert.Equal("<color=#FDA91A>1</color>/50", Text("_txtStage"));
    }

    [Fact]
    public void Skill_pick_changes_the_hero_and_starts_stage_one()
    {
        Boot();
        UnlockPick();
        Click("OnClickSkillDamage");
        Assert.Empty(Buttons("OnClickSkill"));
        Assert.Equal(2, B._enemyList.Count);
        Assert.True(Until(() => Text("DamageText") != null));
        // The leading space is part of the label; the damage skill raises the usual 10 damage,
        // seen in the shooting test, to 12.
        Assert.Equal(" -12", Text("DamageText"));
    }

    [Fact]
    public void Picked_skills_never_come_back()
    {
        Boot();
        UnlockPick();
        // A large experience value keeps new offers coming. The loop stops after seven picks, or
        // when no offer appears within six seconds, which then fails the count check below.
        B.myExp = 10000;
        var picked = new List<string>();
        while (picked.Count < 7 && Until(() => Buttons("OnClickSkill").Count > 0, 6f))
        {
            var offer = Buttons("OnClickSkill");
            Assert.Equal(3, offer.Count);
            Assert.Empty(offer.Intersect(picked));
            picked.Add(offer[0]);
            Click(offer[0]);
        }
        Assert.Equal(7, picked.Count);
        // No exception may have escaped the engine loop during any of the picks.
        Assert.Null(EngineLoop.lastException);
    }

    [Fact]
    public void Stick_and_keys_move_the_hero_and_W_dashes()
    {
        Boot();
        StartStageOne();
        Host.Stick(1f, 0.5f);
        // Half a second at full stick moves the hero from 0 to 2, so walking speed is about 4
        // units per second; the A key then walks the same distance back.
        Assert.Equal(2f, X, 1);
        Host.Key(KeyCode.A, 0.5f);
        Assert.Equal(0f, X, 1);
        Assert.True(Until(() => Fill == 0f));
        float x = X;
        Host.Key(KeyCode.W, 0.4f);
        // A dash covers 2.5 units in the facing direction, and the cool-time bar refills from
        // nearly full.
        Assert.Equal(2.5f, Mathf.Abs(X - x), 1);
        Assert.True(Fill > 0.7f);
    }

    [Fact]
    public void Hero_stays_within_the_edges_and_dash_waits_for_its_cool_time()
    {
        Boot();
        StartStageOne();
        // Holding A keeps the hero pressed against the left edge, so the dash must stop at
        // _endPosLeft.
        Input.SetKey(KeyCode.A, true);
        Assert.True(Until(() => Fill == 0f));
        Click("OnClickJump");
        Host.Wait(0.4f);
        Assert.InRange(X, B._endPosLeft, B._endPosLeft + 0.1f);
        Input.SetKey(KeyCode.A, false);
        Host.Wait(0.2f);
        Host.Key(KeyCode.D, 0.25f);
        float x = X;
        Click("OnClickJump");
        Host.Wait(0.3f);
        // A second jump during the cool time must not move the hero.
        Assert.Equal(x, X, 1);
        Assert.True(Fill > 0f);
        Assert.True(Until(() => Fill == 0f));
        x = X;
        int dir = Hero.GetDirection();
        Click("OnClickJump");
        Host.Wait(0.4f);
        // The expected spot is the dash clamped to the edges; from x 1 facing right it is 3.5,
        // unless _endPosRight is smaller.
        Assert.Equal(Mathf.Clamp(x + 2.5f * dir, B._endPosLeft, B._endPosRight), X, 1);
    }

    [Fact]
    public void A_hit_stuns_the_hero_who_then_ignores_hits_awhile_and_while_dashing()
    {
        Boot();
        StartStageOne();
        var hit = new HitInfo { _damage = 5, _fontColor = Color.white };
        // The first 5-damage hit stuns and takes HP from 100 to 95. The hits at once and 0.2
        // seconds later are ignored.
        Hero.BeHit(hit);
        Assert.Equal(eState.Stun, Hero.GetState());
        Hero.BeHit(hit);
        Host.Wait(0.2f);
        Hero.BeHit(hit);
        Assert.Equal(95, Hero.GetHp());
        // After 0.8 seconds in total, the stun and the immunity have both ended, so the next hit
        // lands (95 to 90).
        Host.Wait(0.6f);
        Assert.NotEqual(eState.Stun, Hero.GetState());
        Hero.BeHit(hit);
        Assert.Equal(90, Hero.GetHp());
        Assert.True(Until(() => Fill == 0f));
        Host.Wait(0.8f);
        // A hit taken during a dash is ignored; the HP bar shows 90/100 as 0.9.
        Click("OnClickJump");
        Hero.BeHit(hit);
        Assert.Equal(90, Hero.GetHp());
        Assert.Equal(0.9f, Hero.GetComponentInChildren<Image>().fillAmount, 3);
    }

    [Fact]
    public void Standing_hero_shoots_the_nearest_enemy_in_range_with_damage_numbers()
    {
        Boot();
        StartStageOne();
        Host.Wait(0.3f);
        Assert.Equal(eState.Idle, Hero.GetState());
        // Stepping left makes the left orc the nearest target. It drops below its 30 HP with a -10
        // label, while the right one stays untouched.
        Host.Key(KeyCode.A, 0.25f);
        UnitEntity left = B._enemyList[0], right = B._enemyList[1];
        Assert.True(Until(() => left.GetHp() < 30, 2f));
        Assert.Equal(" -10", Text("DamageText"));
        Assert.Equal(30, right.GetHp());
        // Walking right turns the hero to face direction 1, and the shots then bring the right orc
        // to exactly 20.
        Host.Key(KeyCode.D, 0.4f);
        Assert.True(Until(() => Hero.GetState() == eState.Attack, 1f));
        Assert.Equal(1, Hero.GetDirection());
        Assert.True(Until(() => right.GetHp() == 20, 1f));
    }

    [Fact]
    public void Skills_add_moving_multi_guided_orbiting_and_grey_copy_shots()
    {
        Boot();
        StartStageOne();
        // Skills are granted by calling the handlers directly; with the move-attack skill the hero
        // keeps attacking while D is held.
        B.OnClickSkillMoveAttack();
        Input.SetKey(KeyCode.D, true);
        Assert.True(Until(() => Count<AssassinProjectile>() > 0, 1.5f));
        Assert.True(X > 1f && Hero.GetState() == eState.Attack);
        Input.SetKey(KeyCode.D, false);
        Assert.True(Until(() => Count<AssassinProjectile>() == 0));
        B.OnClickSkillMulti();
        // Multi plus guide makes four projectiles visible at once.
        B.OnClickSkillGuide();
        Assert.True(Until(() => Count<AssassinProjectile>() > 0));
        Assert.Equal(4, Count<AssassinProjectile>());
        B.OnClickSkillLoop();
        // Loop adds three orbiting projectiles, and copy shows the second spine, whose hits appear
        // as -5 labels with a low red channel.
        B.OnClickSkillCopy();
        Host.Wait(1f);
        Assert.Equal(3, Count<Projectile>("LoopProjectile"));
        Assert.True(B._spineCopy.gameObject.activeSelf);
        Assert.True(Until(() => Host.Find<DamageText>().Exists(d => d._textDamage.text == " -5" && d._textDamage.color.r < 0.5f)));
    }

    [Fact]
    public void Enemies_walk_to_the_hero_and_strike()
    {
        Boot();
        StartStageOne();
        Host.Wait(1f);
        // After a second, every enemy is within 7 units of the centre and still walking.
        Assert.All(B._enemyList, u => Assert.True(Mathf.Abs(u.GetPosition().x) < 7f && u.GetState() == eState.Move));
        Input.SetKey(KeyCode.A, true);
        // Walking left into the enemies draws one strike of 5, taking 100 to 95.
        Assert.True(Until(() => Hero.GetHp() < 100, 4f));
        Assert.Equal(95, Hero.GetHp());
        Assert.Contains(B._enemyList, u => u.GetState() == eState.Attack);
    }

    [Fact]
    public void Jumper_marks_its_landing_hunter_arcs_and_reaper_teleports()
    {
        Boot();
        // Stage 8 supplies the OrcDefender and the Reaper looked up here; Unit returns null if
        // either is absent.
        StartAt(8);
        var jumper = Unit("OrcDefender");
        var reaper = Unit("Reaper");
        Assert.True(Until(() => jumper.GetPosition().y > -1f, 2f));
        // An EndPos marker near the centre shows where the jumper will land.
        Assert.Contains(Host.Find<EndPos>(), e => Mathf.Abs(e.transform.position.x) < 1.5f);
        Assert.True(Until(() => Hero.GetHp() < 100, 1f));
        Assert.True(Until(() => Count<DeathHunterProjectile>() == 3, 4f));
        Assert.True(Count<EndPos>() >= 3);
        // The reaper ends within 0.1 of the hero, and exactly one reaper effect is shown.
        Assert.True(Until(() => Mathf.Abs(reaper.GetPosition().x - X) < 0.1f, 6f));
        Assert.Equal(1, Count<SpriteRenderer>("FX_Reaper"));
    }

    [Fact]
    public void Wolf_dashes_and_skull_bursts_on_death()
    {
        Boot();
        StartAt(6);
        var wolf = Unit("Wolf");
        var skull = Unit("Skull");
        Assert.True(Until(() => wolf.IsDash(), 4f));
        // The poison effect must appear within a second of the skull's death.
        Assert.True(Until(() => skull.IsDeath(), 12f));
        Assert.True(Until(() => Count<SpriteRenderer>("FX_Poison") == 1, 1f));
    }

    [Fact]
    public void Tauren_sends_a_wave_and_dragon_shots_hit()
    {
        Boot();
        StartAt(30);
        Assert.True(Until(() => Host.Find<WaveAttack>().Exists(w => w.transform.position.x < X), 11f));
        // A fresh Boot separates the stage 30 check from the stage 40 check.
        Boot();
        StartAt(40);
        Assert.True(Until(() => Count<WyvernProjectile>() > 0, 8f));
        Assert.True(Until(() => Hero.GetHp() < 100, 2f));
    }

    [Fact]
    public void Hit_enemies_flash_lose_hp_bar_and_are_removed_on_death()
    {
        Boot();
        StartStageOne();
        var orc = B._enemyList[0];
        Assert.True(Until(() => orc.GetHp() < 30));
        var block = new MaterialPropertyBlock();
        orc._spine.GetComponent<MeshRenderer>().GetPropertyBlock(block);
        // A recent hit leaves the _FillAlpha flash above 0.5; one 10-damage hit leaves the bar at
        // 20/30.
        Assert.True(block.GetFloat(Shader.PropertyToID("_FillAlpha")) > 0.5f);
        Assert.Equal(20f / 30f, orc.GetComponentInChildren<Image>().fillAmount, 3);
        Assert.True(Until(() => orc.IsDeath()));
        // At death the HP bar is removed and the blood effect shown. The destroyed object then
        // compares equal to null through Unity's overloaded operator.
        Assert.Null(orc.GetComponentInChildren<Image>());
        Assert.True(B._goBlood.activeSelf);
        Assert.True(Until(() => orc == null, 2f));
        Assert.Single(B._enemyList);
    }

    [Fact]
    public void Stage_label_counts_to_fifty_and_a_cleared_stage_starts_the_next()
    {
        Boot();
        StartStageOne();
        Assert.Equal("<color=#FDA91A>1</color>/50", Text("_txtStage"));
        Assert.Equal("1 스테이지", Text("_txtNextStage"));
        // The two stage-one orcs must be cleared within 10 seconds; clearing raises the best stage
        // to 2 and spawns two new enemies.
        Assert.True(Until(() => B._stageNo == 2, 10f));
        Assert.Equal("<color=#FDA91A>2</color>/50", Text("_txtStage"));
        Assert.Equal(2, B._enemyList.Count);
        Assert.Equal(2, MNData.instance._bestStage);
    }

    [Fact]
    public void Boss_stage_heals_40_percent_names_the_boss_whose_death_heals_then_background_changes()
    {
        Boot();
        StartStageOne();
        // Huge damage clears stage 9 quickly, and 10 HP makes the heal visible: entering boss
        // stage 10 adds 40 of the 100 maximum, giving 50.
        B._stageNo = 9;
        Hero._damage = 1000;
        Hero._hp = 10;
        Assert.True(Until(() => B._stageNo == 10, 6f));
        Assert.Equal(50, Hero.GetHp());
        Assert.NotNull(Text("_goBossIcon"));
        // The jump button is hidden while the boss is introduced; the boss then stands at the
        // right edge, and the stage label turns red.
        Assert.False(Shown("OnClickJump"));
        Host.Wait(1f);
        Assert.Equal("데스 헌터", Text("_txtBossName"));
        Assert.True(Until(() => B._enemyList.Count == 1, 3f));
        Assert.Equal("<color=red>10</color>/50", Text("_txtStage"));
        Assert.Equal(B._endPosRight, B._enemyList[0].GetPosition().x, 1);
        Assert.True(Until(() => B._stageNo == 11, 8f));
        // Killing the boss restores full HP. The pick and goblin reward follow, then the second of
        // the four backgrounds is active.
        Assert.Equal(100, Hero.GetHp());
        Click(Buttons("OnClickSkill")[0]);
        Click("OnClickGoblin");
        Host.Wait(2.1f);
        Assert.Equal(new[] { false, true, false, false }, CvsBattle.instance._goBg.Select(g => g.activeSelf));
        Assert.Equal("<color=#FDA91A>11</color>/50", Text("_txtStage"));
        Assert.Null(EngineLoop.lastException);
    }

    [Fact]
    public void Stage_51_shows_the_all_cleared_notice_and_the_best_stage_is_kept()
    {
        Boot();
        MNData.instance._bestStage = 50;
        StartAt(51);
        Assert.Equal("<color=#FDA91A>51</color>", Text("_txtStage"));
        // The notice and its alpha are read now and asserted at the end, because the next Boot
        // replaces this battle.
        string notice = Text("_txtNextStage");
        Host.Wait(1f);
        float alpha = CvsBattle.instance._cgNextStage.alpha;
        Boot();
        // Stage 51 was reached, so the best stage rises from 50 to 51 and survives the Boot.
        Assert.Equal("최고 스테이지 : <color=#FDA91A>51</color>", Text("_txtBaseStage"));
        StartStageOne();
        Assert.Null(Text("_txtAttackDesc"));
        Assert.Equal("모든 스테이지 클리어 했습니다. 앞으로 무한 스테이지 입니다.", notice);
        Assert.Equal(1f, alpha);
    }

    [Fact]
    public void Skin_02_hunters_fire_two_shots()
    {
        Boot();
        StartAt(16);
        // At the first moment any shot exists, exactly two are in flight.
        Assert.True(Until(() => Count<WyvernProjectile>() > 0, 6f));
        Assert.Equal(2, Count<WyvernProjectile>());
    }
}
