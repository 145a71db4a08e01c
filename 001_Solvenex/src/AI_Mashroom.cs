/*
 * Drives a stationary shooting monster. It starts an attack animation on a timer and retargets the
 * nearest hero once a second. It attacks faster when that hero is close, and it plays its death
 * animation once when its breakable entity's blood reaches zero.
 */
using UnityEngine;

namespace Solvenex
{
    public class AI_Mashroom:MonoBehaviour
    {
        public int damage;
        public float shoot_interval;
        float shoot_timer;
        Transform target;
        float target_reset_timer;
        Animator m_animator;
        DDSystem ddSystem;
        BreakableEntity breakableEntity;
        bool isDied;
        // Use this for initialization
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            m_animator = GetComponent<Animator>();
            breakableEntity = GetComponent<BreakableEntity>();
            // Copies the inspector damage value into the child damage object's DamageInfo.
            transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = damage;
        }

        // Update is called once per frame
        void Update()
        {
            if (!ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
            {
                return;
            }
            if (ddSystem.stageCtrl.cur_stage == null)
            {
                return;
            }
            if (isDied)
            {
                return;
            }
            // The die animation starts here, and this frame stops after it. Later frames stop
            // at the isDied check.
            if (breakableEntity.m_blood <= 0)
            {
                isDied = true;
                m_animator.CrossFade("die", 0.1f);
                return;
            }

            // Both timers start at 0, so the first frame starts an attack and also searches for a
            // target.
            shoot_timer -= Time.deltaTime;
            if (shoot_timer < 0)
            {
                m_animator.CrossFade("attack0", 0.1f);
                shoot_timer = shoot_interval;
            }
            target_reset_timer -= Time.deltaTime;
            if(target_reset_timer<0)
            {
                target_reset_timer = 1;
                target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, this.transform);
                if (target == null)
                {
                    // When no hero is found, the frame ends here and the distance speed-up below
                    // is skipped.
                    return;
                }
                Creature target_creature = target.GetComponent<Creature>();
                if (target_creature != null)
                {
                    if (!target_creature.IsAlive)
                    {
                        target = null;
                        // A dead nearest hero is dropped, and the next attack is pushed back by
                        // 0.5 s.
                        shoot_timer += 0.5f;
                    }
                }
            }
            // A near hero makes the timer run faster: 1.5 times as fast under 8 units and twice as
            // fast under 4. For example, with a 3 s interval and a hero 3 units away, attacks come
            // about every 1.5 s.
            if(target!=null)
            {
                float dist = MyMath.DistanceYHalf(this.transform.position, target.position);
                if(dist<8)
                {
                    shoot_timer -= Time.deltaTime * 0.5f;
                }
                if(dist<4)
                {
                    shoot_timer -= Time.deltaTime * 0.5f;
                }
            }
        }
    }
}
