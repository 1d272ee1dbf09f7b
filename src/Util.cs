/*
 * Shared game constants and static helpers: a camera-shake coroutine, state classification, pooled
 * effect and attack spawners, and Attack, which applies one HitInfo to each eligible target in a
 * collider.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public static class Util
{
    public static float MAX_CAM_SIZE = 3.75f;
    public static float MIN_CAM_SIZE = 2.8f;
    public static int MAX_GEM_RATE = 13;
    public static int MAX_ITEM_SLOT = 28;
    public static int MAX_MY_SLOT = 4;
    public static int MAX_BOSS_SLOT = 4;
    public static string SCENE_LOBBY = "Lobby";
    public static string SCENE_BATTLE = "Battle";
    public static string AD_REMOVE = "ad_remove";
    public static string GEM_BOX1 = "gem_box";
    public static string GEM_BOX2 = "gem_box2";
    public static float GROUND_POS_Y = -1.533f;

    public static bool IsMaxGemRate(Item item)
    {
        // The check is inclusive, so a rate of exactly 13 counts as maxed.
        if (item._rate >= MAX_GEM_RATE)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Must be run as a coroutine. After the delay, the camera is offset by a random amount each
    /// frame, and the offsets build on the current position rather than the origin. Once the
    /// duration has elapsed the camera snaps back to its original x and y.
    /// </summary>
    public static IEnumerator NewEarthQuake(float _dur, float delay = 0.5f, float factor = 0.2f)
    {
        yield return new WaitForSeconds(delay);

        float duration = _dur;
        Transform camera = Camera.main.transform;
        Vector3 originPos = camera.position;
        while (duration > 0)
        {
            duration -= Time.deltaTime;
            camera.position = new Vector3(camera.position.x + Random.Range(-factor, factor), camera.position.y + Random.Range(-factor, factor), originPos.z);
            yield return null;
        }
        camera.position = new Vector3(originPos.x, originPos.y, originPos.z);
    }

    public static bool IsAttackState(eState state)
    {
        switch (state)
        {
            case eState.Attack:
            // MoveEnd is treated as an attack state along with Attack and Attack4.
            case eState.MoveEnd:
            case eState.Attack4:
                return true;
        }
        return false;
    }
    public static bool IsMoveState(eState state)
    {
        switch (state)
        {
            case eState.Move:
            case eState.Run:
                return true;
        }
        return false;
    }

    public static void OnColliderAttack(UnitEntity unitEntity, Vector2 collSize, Vector3 pos)
    {
        var goColliderAttack = MNObjectPool.instance.PopFromPool("ColliderAttack");
        goColliderAttack.transform.localScale = new Vector3(1f, 1f, 1f);
        goColliderAttack.transform.position = pos;
        goColliderAttack.GetComponent<ColliderAttack>().Attack(unitEntity, collSize);
    }

    public static void FxEndPos(Vector2 pos, float time, float size = 0.7f)
    {
        var goEndPos = MNObjectPool.instance.PopFromPool("EndPos");
        goEndPos.transform.localScale = new Vector3(1f, 1f, 1f);
        goEndPos.transform.position = pos;
        goEndPos.GetComponent<EndPos>().Init(time, size);
    }

    public static void StartFX(Vector3 pos, string fxName = "", float scale = 1f, int direction = 1)
    {
        // An empty effect name spawns nothing.
        if (fxName.Length <= 0)
        {
            return;
        }
        var goFx = MNObjectPool.instance.PopFromPool(fxName);
        goFx.transform.position = pos;
        // direction multiplies only the x scale, so -1 mirrors the effect horizontally.
        goFx.transform.localScale = new Vector3(scale * direction, scale, scale);
        goFx.gameObject.SetActive(true);
    }

    /// <summary>
    /// Dead, dashing and already-listed targets are skipped. onKillObj runs once, on the first
    /// BeHit that returns true. onRemoveObj and onHitEffect each run at most once, after the first
    /// target that is not skipped. Every later call sees them as null.
    /// </summary>
    public static void Attack(AttackRangeColl attackCollider, HitInfo hitInfo, System.Action onRemoveObj = null, System.Action onKillObj = null, List<UnitEntity> hitList = null, System.Action onHitEffect = null)
    {
        for (int i = 0; i < attackCollider.GetTargetList().Count; i++)
        {
            var entity = attackCollider.GetTargetList()[i];
            if (entity.IsDeath())
            {
                continue;
            }
            if (entity.IsDash())
            {
                continue;
            }
            if (hitList != null && hitList.Contains(entity))
            {
                continue;
            }
            // Once onKillObj is null, every hit takes the else branch whatever BeHit returns.
            if (entity.BeHit(hitInfo) && onKillObj != null)
            {
                onKillObj.Invoke();
                onKillObj = null;
            }
            else
            {
                if (hitList != null)
                {
                    if (hitInfo._projectileType == eProjectileType.Loop)
                    {
                        // A looping projectile drops the entity from hitList after 0.5s, so the
                        // same target can be hit again on a later lap.
                        DOTween.Sequence().InsertCallback(0.5f, () =>
                        {
                            if (entity != null && hitList.Contains(entity))
                            {
                                hitList.Remove(entity);
                            }
                        });
                    }
                    hitList.Add(entity);
                }

            }
            if (onRemoveObj != null)
            {
                onRemoveObj.Invoke();
                onRemoveObj = null;
            }
            if (onHitEffect != null)
            {
                onHitEffect.Invoke();
                onHitEffect = null;
            }
        }
    }
}
