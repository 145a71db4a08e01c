/*
 * Fires a timed barrage of arcing fireballs from the owning hero. After init, Update releases one
 * volley of three fireballs each time the accumulated time passes the next 0.1 step, until
 * fireBallCastCount volleys have gone out. Each volley reseeds Unity's global Random from m_seed
 * and then advances m_seed, so the angles and speeds follow from the seed. BornFireBall builds
 * each projectile and hooks its explosion to spawn ignitionPrefab. The save methods carry the
 * tuning values and the volley progress.
 */
using UnityEngine;
using System;
using DrareRix;

namespace Solvenex
{
    public class Skill_BullCharge: ExtraObjInNet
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
        /// <summary>
        /// 释放火球次数
        /// </summary>
        public int fireBallCastCount;

        float _timer;
        int _castCount;
        /// <summary>
        /// Threshold for the next volley. It starts at 0.1 and grows by 0.1 per volley, so with
        /// fireBallCastCount 3 the volleys go out as _timer passes 0.1, 0.2 and 0.3.
        /// </summary>
        float _nextFireBallTime;

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            _nextFireBallTime = 0.1f;
            destroy_timer = 1f;
        }

        protected override void Update()
        {
            base.Update();
            _timer += Time.deltaTime;
            // At most one volley fires per frame, even if a long frame jumps past several
            // thresholds. A fireBallCastCount of zero or less fires nothing.
            if (_timer < _nextFireBallTime || _castCount >= fireBallCastCount)
            {
                return;
            }

            // With no owner the volley is neither fired nor counted, and it is retried on the next
            // frame.
            if (OwnerHero == null)
            {
                return;
            }
            // Seeding before the draws ties this volley to m_seed. Adding a draw of 0 to 99 to
            // m_seed gives the next volley a different sequence.
            UnityEngine.Random.InitState(m_seed);
            m_seed += UnityEngine.Random.Range(0, 100);
            for (int i = 0; i < 3; i++)
            {
                float angle = UnityEngine.Random.Range(0, Mathf.PI * 2);
                // The x term is stretched by 4 so directions lean horizontal, and its sign is then
                // forced opposite to getDir(). Example: angle π/3 gives (2, 0.866); with getDir()
                // 1 this becomes (-2, 0.866), normalized to about (-0.918, 0.397).
                Vector3 pos = new Vector3(4 * Mathf.Cos(angle), Mathf.Sin(angle));
                pos.x = -Mathf.Abs(pos.x) * OwnerHero.getDir();
                BornFireBall(OwnerHero.transform.position, pos.normalized, UnityEngine.Random.Range(0.6f, 2.5f), 2, UnityEngine.Random.Range(15f, 20f));

            }

            _nextFireBallTime += 0.1f;
            _castCount++;
        }

        /// <summary>
        /// 发射火球
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="dir"></param>
        /// <param name="speed"></param>
        /// <param name="height"></param>
        /// <param name="g"></param>
        void BornFireBall(Vector3 pos, Vector2 dir, float speed, float height, float g)
        {
            if (fireBallPrefab == null)
            {
                return;
            }
            GameObject fireBall = GameObject.Instantiate(fireBallPrefab) as GameObject;
            fireBall.transform.position = pos;
            fireBall.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            // Speeds passed from Update are at least 0.6, so those fireballs always take
            // changeDir(1).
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
            // The cast truncates: attack 57 with factor 1.5 gives 85.5, which is stored as 85.
            damageInfo.damage = (int)(OwnerHero.propertiesInspector.attack * fireBallDmgFactor);
            Anim_Throwing_Bullet bullet_anim = fireBall.GetComponent<Anim_Throwing_Bullet>();
            bullet_anim.move_dir = dir;
            bullet_anim.speed = speed;
            bullet_anim.init_height = height;
            bullet_anim.gravity_a = g;
            bullet_anim.isServerObj = Photon.Pun.PhotonNetwork.IsMasterClient;
            fireBall.AddComponent<FadeInObj>();
            fireBall.GetComponent<FadeInObj>().fade_time = 0.3f;
            // The handler runs on explosion and reads OwnerHero's attack at that moment. It places
            // the ignition at the bullet's position with no hard_value or back_dis, and passes it
            // ignitionTime if it has a DelayAnimationTransition.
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
        /// Saves _timer, _castCount and _nextFireBallTime along with the tuning, so a restored
        /// charge resumes mid-barrage. The keys must match RestoreState.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("ignitionTime", ignitionTime);
            saveDict.SetAttribute("fireBallDmgFactor", fireBallDmgFactor);
            saveDict.SetAttribute("ignitionDmgFactor", ignitionDmgFactor);
            saveDict.SetAttribute("fireBallCastCount", fireBallCastCount);
            saveDict.SetAttribute("_timer", _timer);
            saveDict.SetAttribute("_castCount", _castCount);
            saveDict.SetAttribute("_nextFireBallTime", _nextFireBallTime);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("ignitionTime", out ignitionTime);
            saveDict.TryGetAttribute("fireBallDmgFactor", out fireBallDmgFactor);
            saveDict.TryGetAttribute("ignitionDmgFactor", out ignitionDmgFactor);
            saveDict.TryGetAttribute("fireBallCastCount", out fireBallCastCount);
            saveDict.TryGetAttribute("_timer", out _timer);
            saveDict.TryGetAttribute("_castCount", out _castCount);
            saveDict.TryGetAttribute("_nextFireBallTime", out _nextFireBallTime);
        }
    }
}
