/*
 * Spawns one burst of 18 fireballs in three rings around a point just ahead of the owning hero,
 * all at once in InitExtraObj. A single random start angle, drawn after seeding from m_seed, is
 * shared by every ring. The angle overload of BornFireBall turns degrees into a direction for the
 * vector overload. That overload builds the projectile and, on explosion, the ignition with its
 * own damage. Only tuning values are saved, since no progress field is kept.
 */
using UnityEngine;
using System;
using DrareRix;

namespace Solvenex
{
    public class Skill_BullExplosive : ExtraObjInNet
    {
        /// <summary>
        /// 火球
        /// </summary>
        public GameObject fireBallPrefab;
        /// <summary>
        /// 爆炸特效
        /// </summary>
        public GameObject ignitionPrefab;

        /// <summary>
        /// 点燃时间
        /// </summary>
        public float ignitionTime;
        /// <summary>
        /// 火球伤害倍率
        /// </summary>
        public float fireBallDmgFactor;
        /// <summary>
        /// 爆炸伤害倍率
        /// </summary>
        public float ignitionDmgFactor;

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            // destroy_timer is set before the owner check, so even with no owner it is set, and no
            // fireballs appear.
            destroy_timer = 1f;
            if (OwnerHero == null)
            {
                return;
            }

            Vector3 bornPos = OwnerHero.transform.position;
            // The burst centre sits 0.9 units along the sign from getDir().
            bornPos.x += OwnerHero.getDir() * 0.9f;
            UnityEngine.Random.InitState(m_seed);
            // The start angle is in degrees, from 0 to 180, and is shared by all three rings.
            float startAngle = UnityEngine.Random.Range(0f, 180f);
            // Three rings, each covering a full circle: 3 balls at 120° with speed 0.5 and gravity
            // 25, 6 at 60° with speed 2 and gravity 20, and 9 at 40° with speed 2.5 and gravity
            // 15. With startAngle 30 the first ring flies at 30°, 150° and 270°.
            for (int i = 0; i < 3; i++)
            {
                BornFireBall(bornPos, startAngle + 120 * i, 0.5f, 2, 25);
            }
            for (int i = 0; i < 6; i++)
            {
                BornFireBall(bornPos, startAngle + 60 * i, 2f, 2, 20);
            }
            for (int i = 0; i < 9; i++)
            {
                BornFireBall(bornPos, startAngle + 40 * i, 2.5f, 2, 15);
            }
        }


        void BornFireBall(Vector3 pos, float angle, float speed, float height, float g)
        {
            // Converts degrees to radians and then to a unit vector: 90 gives π/2 and direction
            // (0, 1).
            angle = (angle / 180) * Mathf.PI;
            Vector2 dir = Vector2.zero;
            dir.x = Mathf.Cos(angle);
            dir.y = Mathf.Sin(angle);
            BornFireBall(pos, dir.normalized, speed, height, g);
        }
        void BornFireBall(Vector3 pos, Vector2 dir, float speed, float height, float g)
        {
            if (fireBallPrefab == null)
            {
                return;
            }
            GameObject fireBall = GameObject.Instantiate(fireBallPrefab) as GameObject;
            fireBall.transform.position = pos;
            fireBall.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            // Every speed passed here is positive, so each fireball takes changeDir(1).
            if (speed > 0)
            {
                fireBall.GetComponent<Entity>().changeDir(1);
            }
            else
            {
                fireBall.GetComponent<Entity>().changeDir(-1);
            }
            DamageInfo damageInfo = fireBall.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            damageInfo.tag = "mDamage_collider";
            // The fireball's damage uses the owner's attack at spawn time. The ignition reads it
            // later, when the bullet explodes.
            damageInfo.damage = (int)(OwnerHero.propertiesInspector.attack * fireBallDmgFactor);
            Anim_Throwing_Bullet bullet_anim = fireBall.GetComponent<Anim_Throwing_Bullet>();
            bullet_anim.move_dir = dir;
            bullet_anim.speed = speed;
            bullet_anim.init_height = height;
            bullet_anim.gravity_a = g;
            bullet_anim.isServerObj = Photon.Pun.PhotonNetwork.IsMasterClient;
            fireBall.AddComponent<FadeInObj>();
            fireBall.GetComponent<FadeInObj>().fade_time = 0.3f;
            bullet_anim.onExplode += delegate
            {
                GameObject igni = GameObject.Instantiate(ignitionPrefab) as GameObject;
                igni.transform.position = bullet_anim.transform.position;
                igni.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                DamageInfo damageInfoIgni = igni.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                damageInfoIgni.tag = "mDamage_collider";
                damageInfoIgni.damage = (int)(OwnerHero.propertiesInspector.attack * ignitionDmgFactor);
                damageInfoIgni.hard_value = 0;
                damageInfoIgni.back_dis = 0;
                DelayAnimationTransition delayAnim = igni.GetComponent<DelayAnimationTransition>();
                if (delayAnim != null)
                {
                    delayAnim.delayTime = ignitionTime;
                }
            };
        }
        /// <summary>
        /// Saves only the three tuning values, under keys that must match RestoreState.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("ignitionTime", ignitionTime);
            saveDict.SetAttribute("fireBallDmgFactor", fireBallDmgFactor);
            saveDict.SetAttribute("ignitionDmgFactor", ignitionDmgFactor);

        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("ignitionTime", out ignitionTime);
            saveDict.TryGetAttribute("fireBallDmgFactor", out fireBallDmgFactor);
            saveDict.TryGetAttribute("ignitionDmgFactor", out ignitionDmgFactor);
        }
    }
}
