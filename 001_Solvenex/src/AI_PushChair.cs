/*
 * Scripts a monster's opening move before its normal AI takes over. When a hero comes within 8
 * units, it plays a discover animation for 0.6 s and then pushes the assigned chair along x for
 * push_time seconds. After that it enables MonsterAI aimed at that hero and disables itself. If
 * the chair is missing or inactive at any point, MonsterAI takes over at once.
 */
using UnityEngine;

namespace Solvenex
{
    public class AI_PushChair:MonoBehaviour
    {
        DDSystem ddSystem;
        MonsterAI monster_ai;
        Monster monster;
        Transform attack_target;
        public Transform chair;
        public float push_time = 0.45f;
        /// <summary>
        /// At 1 unit per second and the default push_time of 0.45 s, the monster and the chair each
        /// move about 0.45 units.
        /// </summary>
        float push_speed = 1.0f;
        public string push_stateName;
        Animator animator;
        Push_State state;
        float discover_timer;
        void Start()
        {
            monster = GetComponent<Monster>();
            monster_ai = GetComponent<MonsterAI>();
            // MonsterAI stays off until this script hands over control.
            monster_ai.enabled = false;
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            animator = GetComponent<Animator>();
        }
        private enum Push_State
        {
            NoTarget,
            Discover,
            Push,
            PushOver
        };
        // Update is called once per frame
        void Update()
        {
            if(chair==null||!chair.gameObject.activeInHierarchy)
            {
                monster_ai.enabled = true;
                this.enabled = false;
                return;
            }
            if (state == Push_State.NoTarget)
            {
                attack_target = MyAI.getNearestTransform(ddSystem.stageCtrl.cur_stage.hero_layer, transform, 8.0f);
                if (attack_target!=null)
                {
                    animator.CrossFade("discover", 0.1f);
                    discover_timer = 0.6f;
                    state = Push_State.Discover;
                    // A negative product of the x offset and the current facing means the hero is
                    // behind, so a turn is requested. The same test is applied to the chair when
                    // pushing starts.
                    if((attack_target.localPosition.x-transform.localPosition.x)*monster.getDir()<0)
                    {
                        monster.moveHandler.needTurn = true;
                    }
                }
            }
            else if (state == Push_State.Discover)
            {
                discover_timer -= Time.deltaTime;
                if(discover_timer<0)
                {
                    animator.CrossFade(push_stateName, 0.1f);
                    state = Push_State.Push;
                    if ((chair.localPosition.x - transform.localPosition.x) * monster.getDir() < 0)
                    {
                        monster.moveHandler.needTurn = true;
                    }
                }
            }
            else if (state == Push_State.Push)
            {
                // The direction points toward the chair's side and is recomputed each frame. Both
                // objects get the same x step, so the gap between them stays fixed.
                int dir = 1;
                if(chair.localPosition.x<transform.localPosition.x)
                {
                    dir = -1;
                }
                Vector3 pos = transform.localPosition;
                pos.x += dir * push_speed * Time.deltaTime;
                transform.localPosition = pos;

                pos = chair.localPosition;
                pos.x += dir * push_speed * Time.deltaTime;
                chair.localPosition = pos;

                // push_time is used up in place and is never reset. PushOver is set in the same
                // frame the script disables itself, so Update never handles that state.
                push_time -= Time.deltaTime;
                if(push_time<0)
                {
                    animator.CrossFade("idle", 0.1f);
                    state = Push_State.PushOver;
                    monster_ai.enabled = true;
                    monster_ai.setAttackTarget(attack_target);
                    this.enabled = false;
                }
            }
        }
    }
}
