/*
 * Ice charge buff. On init it turns on ice effects found under the hero's weapon and shield imbues
 * and computes damage from the hero's attack. Then, for duration seconds, each frame checks
 * whether the hero is attacking or counter-attacking. A match starts a chain of ice waves that
 * move forward from where the hero stood: one wave for an attack, three for a counter-attack. A
 * cooldown of effectInterval then blocks the next chain. When duration runs out, or on destroy,
 * the hand effects are switched off. Timers, wave progress and the captured position and facing go
 * into save state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class Skill_IceCharge : Solvenex.ExtraObjInNet
    {
        public float duration = 15;
        public float effectInterval = 1.5f;
        public float damageFactor = 0.5f;
        public float iceWaveDis = 0.8f;
        public float iceWaveInterval = 0.18f;
        public float iceWavePushingDis = 2.2f;
        public string iceWaveEffectName;

        private float curDuration;
        private float curWaveTimer;
        private int damage;
        HeroAnim heroAnim;
        private int curWaveNum;
        private float curPushingDis;

        public string weaponPath = "noumenon/Lhand/Lweapon";
        public string shieldPath = "noumenon/Rhand/Rweapon";
        public string effectPath = "noumenon/ice_charge";
        Transform heroLeftHandEffect;
        Transform heroRightHandEffect;
        int heroCurDir;
        Vector3 heroCurPosition;

        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            heroAnim = OwnerHero.anim;
            curDuration = duration;
            // The first chain can start 0.3 s after init; later chains wait effectInterval.
            curWaveTimer = 0.3f;
            curWaveNum = 0;

            damage = (int)(OwnerHero.propertiesInspector.attack * damageFactor);
            heroLeftHandEffect = FindEffectTransform(weaponPath, effectPath);
            heroRightHandEffect = FindEffectTransform(shieldPath, effectPath);
            if (heroLeftHandEffect != null)
            {
                heroLeftHandEffect.gameObject.SetActive(true);
            }
            if (heroRightHandEffect != null)
            {
                heroRightHandEffect.gameObject.SetActive(true);
            }
            heroCurPosition = OwnerHero.transform.position;
            heroCurDir = OwnerHero.getDir();
        }

        // Update is called once per frame
        protected override void Update()
        {
            base.Update();
            // Per-frame work runs only while destroy_timer is at or below -1; once it is set to 1
            // below, frames return here while it stays above -1.
            if (destroy_timer > -1.0)
                return;
            if (curDuration > 0)
            {
                curDuration -= Time.deltaTime;
            }
            else
            {
                destroy_timer = 1.0f;
                if (heroLeftHandEffect == null)
                {
                    return;
                }
                if (heroLeftHandEffect != null)
                {
                    heroLeftHandEffect.gameObject.SetActive(false);
                }
                if (heroRightHandEffect != null)
                {
                    heroRightHandEffect.gameObject.SetActive(false);
                }
                return;
            }
            IceWaveStrike();
        }

        protected override void OnDestroy()
        {
            if (heroLeftHandEffect == null)
            {
                base.OnDestroy();
                return;
            }
            if (heroLeftHandEffect != null)
            {
                heroLeftHandEffect.gameObject.SetActive(false);
            }
            if (heroRightHandEffect != null)
            {
                heroRightHandEffect.gameObject.SetActive(false);
            }
            base.OnDestroy();
        }

        private void IceWaveStrike()
        {
            if (curWaveTimer > 0)
            {
                curWaveTimer -= Time.deltaTime;
                return;
            }
            // Each new chain restarts its wave count and push distance from zero.
            curWaveNum = 0;
            curPushingDis = 0;
            // An attack counts only during the first half of its current animation state; a
            // counter-attack counts at any point.
            if (heroAnim.isAttacking() && heroAnim.cur_stateInfo.normalizedTime < 0.5f)
            {
                // Position and facing are captured when the chain starts, so every wave lines up
                // with where the hero stood even if the hero then moves.
                heroCurPosition = OwnerHero.transform.position;
                heroCurDir = OwnerHero.getDir();
                StartCoroutine(IEIceWaveStrike(1));
            }
            else if(heroAnim.isCounterAttack())
            {
                heroCurPosition = OwnerHero.transform.position;
                heroCurDir = OwnerHero.getDir();
                StartCoroutine(IEIceWaveStrike(3));
            }
        }
        IEnumerator IEIceWaveStrike(int maxWaves)
        {
            // The cooldown is reset on every step, including the final one that stops. The next
            // chain can therefore begin only effectInterval after the chain's last wait ends; with
            // defaults, 1.5 s after the last 0.18 s gap.
            this.curWaveTimer = effectInterval;
            // Example for maxWaves 3: waves spawn while curWaveNum is 0, 1 and 2, and the call
            // with 3 stops.
            if (this.curWaveNum > maxWaves - 1)
                yield break;
            this.BornEffect();
            yield return new WaitForSeconds(iceWaveInterval);
            // Push distance grows after each wave, so with defaults the waves land 0.8, 3.0 and
            // 5.2 units ahead.
            curPushingDis += iceWavePushingDis;
            curWaveNum++;
            StartCoroutine(IEIceWaveStrike(maxWaves));
        }

        private void BornEffect()
        {
            if (ddSystem == null)
            {
                return;
            }
            GameObject liveEffectPrefab = ddSystem.effectsMgr.getEffectByName(iceWaveEffectName);
            // The effect takes the sign of its x scale from the captured facing and keeps its
            // size.
            liveEffectPrefab.transform.SetLocalScaleX(heroCurDir * Mathf.Abs(liveEffectPrefab.transform.localScale.x));
            liveEffectPrefab.transform.position = (Vector2)heroCurPosition + new Vector2(iceWaveDis + curPushingDis, 0) * heroCurDir;
            // When damage truncates to 0, the effect is still placed but its DamageInfo is left
            // unchanged.
            if (damage > 0)
            {
                var damageInfo = liveEffectPrefab.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                if (damageInfo != null)
                {
                    damageInfo.damage = damage;
                    damageInfo.tag = "mDamage_collider";
                    damageInfo.attacker_team_type = team_type;
                    damageInfo.creature = OwnerHero.transform;
                }
            }
        }

        /// <summary>
        /// Looks for a WeaponImbue anywhere under the given hand path and returns its child at
        /// effectPath, or null if either one is missing.
        /// </summary>
        private Transform FindEffectTransform(string objPath, string effectPath)
        {
            WeaponImbue weaponImbue = null;
            if (OwnerHero.transform.Find(objPath) != null)
            {
                weaponImbue = OwnerHero.transform.Find(objPath).GetComponentInChildren<WeaponImbue>();
            }
            if (weaponImbue == null)
                return null;
            return weaponImbue.transform.Find(effectPath);
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("curDuration", curDuration);
            saveDict.SetAttribute("curWaveTimer", curWaveTimer);
            saveDict.SetAttribute("curWaveNum", curWaveNum);
            saveDict.SetAttribute("curPushingDis", curPushingDis);
            saveDict.SetAttribute("heroCurDir", heroCurDir);
            saveDict.SetAttribute("heroCurPosition", heroCurPosition);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("curDuration", out curDuration);
            saveDict.TryGetAttribute("curWaveTimer", out curWaveTimer);
            saveDict.TryGetAttribute("curWaveNum", out curWaveNum);
            saveDict.TryGetAttribute("curPushingDis", out curPushingDis);
            saveDict.TryGetAttribute("heroCurDir", out heroCurDir);
            saveDict.TryGetAttribute("heroCurPosition", out heroCurPosition);
        }
    }
}
