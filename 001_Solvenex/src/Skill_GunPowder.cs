/*
 * A powder keg left by the owner hero that either burns out after powderInterval seconds or
 * explodes when hit. InitExtraObj snapshots the owner's attack, registers the keg with the hero
 * through RecordGunPowder, starts the countdown and plays "born". Update counts down and, at
 * expiry, calls Disappear and plays "fall". BeHit calls Disappear, plays "hit" and writes the
 * blast damage into damageInfo. Disappear sets the flag and a one-second removal countdown, and
 * both paths go through it.
 */
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    /// <summary>
    /// 火藥(奈弥羅)
    /// </summary>
    public class Skill_GunPowder : ExtraObjInNet
    {
        public float powderInterval; // 火藥持續時間
        public float damageFactor; // 加成攻擊力的倍率 (計算公式：技能傷害值 = 攻擊力 * damageFactor)

        private bool _isDisappear = false; // 是否消失(不存在)
        /// <summary>
        /// Seconds left before the keg burns out on its own; restarts from powderInterval in
        /// InitExtraObj.
        /// </summary>
        private float _powderTimer; // 火藥持續時間計時器
        private int _bronAtk; // Owner被創生時的攻擊力值
        private HeroBase _owner;
        
        public bool IsDisappear // 火藥爆炸
        {
            get { return _isDisappear; }
            private set { _isDisappear = value; }
        }
        #region Override Method
        protected override void InitExtraObj()
        {
            base.InitExtraObj();

            if (owner_net == null)
                return;
            _owner = getOwner().GetComponent<HeroBase>();

            if (_owner == null)
                return;

            // 紀錄創生初始攻擊力,因為後面攻擊力會改變,所以先記住
            _bronAtk = _owner.propertiesInspector.attack;
            
            _owner.RecordGunPowder(this);

            _powderTimer = powderInterval;

            animator.Play("born");

        }

        protected override void Update()
        {
            base.Update();

            // Once the keg has gone, the countdown stops, so the "fall" animation plays at most
            // once.
            if (IsDisappear) return;

            _powderTimer -= Time.deltaTime;

            // The strict comparison means the timer must pass below zero; an interval of 0 still
            // expires on the first frame, since deltaTime is positive.
            if (_powderTimer < 0)
            {
                Disappear();
                animator.Play("fall");
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("powderInterval", powderInterval);
            saveDict.SetAttribute("damageFactor", damageFactor);
            saveDict.SetAttribute("_isDisappear", _isDisappear);
            saveDict.SetAttribute("_powderTimer", _powderTimer);
            saveDict.SetAttribute("_bronAtk", _bronAtk);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("powderInterval", out powderInterval);
            saveDict.TryGetAttribute("damageFactor", out damageFactor);
            saveDict.TryGetAttribute("_isDisappear", out _isDisappear);
            saveDict.TryGetAttribute("_powderTimer", out _powderTimer);
            saveDict.TryGetAttribute("_bronAtk", out _bronAtk);
        }
        
        #endregion

        /// <summary>
        /// 被打爆火藥
        /// </summary>
        /// <param name="damage">傷害</param>
        public void BeHit(int damage)
        {
            if (IsDisappear) return;

            Disappear();
            // The incoming hit damage is discarded: the blast is based on attack. It uses the
            // creation-time snapshot only when no owner was found.
            damage = _bronAtk;

            if (_owner != null)
            {
                // 使用目前的攻擊力去做計算
                damage = _owner.propertiesInspector.attack;
            }

            animator.Play("hit");
            
            // Worked example: an attack of 201 with a factor of 1.5 gives 301.5, which rounds up
            // to 302.
            damageInfo.damage = Mathf.CeilToInt(damage * damageFactor);
            // Stagger (hard value) is 0 in PvP mode and 10 otherwise.
            damageInfo.hard_value = ddSystem.pvpMgr.getIsPVPMode ? 0 : 10;
        }

        /// <summary>
        /// 火藥消失
        /// </summary>
        public void Disappear()
        {
            // The guard makes repeat calls do nothing, so a hit after burnout, or a burnout after
            // a hit, cannot trigger twice.
            if (IsDisappear) return;

            IsDisappear = true;
            destroy_timer = 1;
        }
    }
}
