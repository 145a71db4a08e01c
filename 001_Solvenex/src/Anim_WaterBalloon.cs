/*
 * Flies a water balloon on a falling arc in the entity's facing direction, and bursts it on the
 * ground or against a wall. Update adds gravity to y_speed and moves the noumenon's height. When a
 * downward pass reaches 0.3, it cuts damage to 70 percent, attaches a debuff and plays hit.
 * isExplode ensures the burst happens once; y_speed and isExplode go through save and restore.
 */
using System;
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class Anim_WaterBalloon : FlyingObj
    {
        public float startHeight;
        public Debuff.DebuffType debuffType;
        public GameObject net_prefab;
        /// <summary>
        /// Update subtracts 20 per second, so the balloon rises for 0.5 s and peaks 2.5 above
        /// startHeight.
        /// </summary>
        private float y_speed = 10;
        private bool isExplode = false;

        protected override void Start()
        {
            base.Start();
            Vector3 pos = noumenon.localPosition;
            pos.y = startHeight;
            noumenon.localPosition = pos;
        }


        protected override void Update()
        {
            base.Update();
            if (isExplode) return;
            y_speed += -20 * Time.deltaTime;
            Vector3 trans_pos = transform.position;
            trans_pos.x += speed * Time.deltaTime * m_ent.getDir();
            transform.position = trans_pos;
            Vector3 pos = noumenon.localPosition;
            pos.y += y_speed * Time.deltaTime;
            noumenon.localPosition = pos;
            // Requiring y_speed < 0 stops a low startHeight from bursting on the way up.
            if (pos.y <= 0.3f && y_speed < 0)
            {
                DamageInfo damageinfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                // Damage 20 truncates to 14, and the debuff level is then 14 / 5 + 1 = 3.
                damageinfo.damage = (int)(damageinfo.damage * 0.7f);
                damageinfo.debuff_obj = Debuff.DebuffInfo.GetDebuffInfoByType(debuffType, (damageinfo.damage / 5) + 1, -1, -1);
                isExplode = true;
                animator.CrossFade("hit", 0.1f);
            }
        }

        protected override void collideWall(DIR collide_dir)
        {
            base.collideWall(collide_dir);
            Vector3 pos = noumenon.localPosition;
            pos.y = 0.3f;
            noumenon.localPosition = pos;
            // After a burst, a wall contact only repeats the height clamp and crossfade; damage is
            // not cut twice.
            if (!isExplode) ApplyBurstDamage();
            isExplode = true;
            animator.CrossFade("hit", 0.1f);
        }

        protected void unableMoveDir(DIR dir)
        {
            if (isExplode) return;
            Vector3 pos = noumenon.localPosition;
            pos.y = 0.3f;
            noumenon.localPosition = pos;
            ApplyBurstDamage();
            isExplode = true;
            animator.CrossFade("hit", 0.1f);
        }

        private void ApplyBurstDamage()
        {
            DamageInfo damageinfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            damageinfo.damage = (int)(damageinfo.damage * 0.7f);
            damageinfo.debuff_obj = Debuff.DebuffInfo.GetDebuffInfoByType(debuffType, (damageinfo.damage / 5) + 1, -1, -1);
        }

        /// <summary>
        /// Places net_prefab at the balloon's position under the stage's temporary-object layer;
        /// setting parent keeps that world position.
        /// </summary>
        private void EvtBornSlime()
        {
            if (net_prefab == null) return;
            GameObject net_go = UnityEngine.Object.Instantiate(net_prefab);
            net_go.transform.position = transform.position;
            net_go.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("y_speed", y_speed);
            saveDict.SetAttribute("isExplode", isExplode);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("y_speed", out y_speed);
            saveDict.TryGetAttribute("isExplode", out isExplode);
        }
    }
}
