/*
 * Moves a black-hole skill object along its facing during the first 40% of its animation. Between
 * 10% and 80% it pulls opposing creatures toward itself by adding to their moveHandler offsets.
 * LateUpdate collects targets from the monster layer, or from the hero layer when an enemy cast
 * it. Each living, mobile creature is added once by instance id when it comes within 5 units and
 * is dropped only past 6. When the animation finishes, Update marks the skill over and sets
 * destroy_timer to 2, and collideWall stops travel when a wall is hit in the moving direction.
 */
using DrareRix;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class Skill_BlackHole : ExtraObjInNet
    {
        public float move_speed;
        public float suction;//吸引力
        /// <summary>
        /// Capture radius. Tracked creatures are released only beyond influence_range + 1, so a
        /// creature hovering near 5 is not added and dropped every frame.
        /// </summary>
        const float influence_range = 5f;
        Animator skill_animator;bool isOver;
        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            skill_animator = GetComponent<Animator>();
        }

       
 
        /// <summary>
        /// The two lists run in parallel. The id list holds transform instance ids and is what
        /// keeps a creature from being added twice.
        /// </summary>
        List<Creature> influenced_creature_list = new List<Creature>();
        List<int> influenced_id_list = new List<int>();
        protected override void Update()
        {
            base.Update();
            if(isOver)
            {
                return;
            }
            if(!IsInitOver)
            {
                return;
            }
            var skill_info = skill_animator.GetCurrentAnimatorStateInfo(0);
            // Once normalizedTime passes 1 the animation has played through once, and isOver then
            // also stops the movement branch for good.
            if (skill_info.normalizedTime > 1f)
            {
                isOver = true;
                destroy_timer = 2f;        
            }
            else if(skill_info.normalizedTime < 0.4f)
            {
                var p = transform.position;
                // getDir gives the facing sign, so speed 3, facing -1 and a 0.02 s frame move the
                // object 0.06 to the left.
                p.x += move_speed * getDir() * Time.deltaTime;
                transform.position = p;
            }
        }

        private void LateUpdate()
        {
            if (ddSystem == null)
            {
                return;
            }
            if (ddSystem.stageCtrl == null)
            {
                return;
            }
            if (ddSystem.stageCtrl.cur_stage == null || ddSystem.stageCtrl.cur_stage.monster_layer == null || ddSystem.stageCtrl.cur_stage.hero_layer == null)
            {
                return;
            }
            if (skill_animator == null)
            {
                return;
            }

            var skill_info = skill_animator.GetCurrentAnimatorStateInfo(0);
            // The pull runs only from 10% to 80% of the animation, and this check has no isOver
            // guard, so it follows the animator alone.
            if (skill_info.normalizedTime > 0.1f && skill_info.normalizedTime < 0.8f)
            {//技能开始时
                var monster_layer = ddSystem.stageCtrl.cur_stage.monster_layer;
                // An enemy-cast black hole pulls heroes instead of monsters.
                if (ownerType == Creature.CreatureType.Enemy)
                {
                    monster_layer = ddSystem.stageCtrl.cur_stage.hero_layer;
                }
      
                for(int i = 0; i < monster_layer.childCount; i++)
                {
                    var t = monster_layer.GetChild(i);
                    if(t == null)
                    {
                        continue;
                    }
                    if(!t.gameObject.activeSelf)
                    {
                        continue;
                    }

                    if(influenced_id_list.Contains(t.GetInstanceID()))
                    {
                        continue;
                    }

                    //距离不是特别远   5
                    if(MyMath.DistanceYHalf(transform.position,t.position) < influence_range)
                    {
                       Creature c = t.GetComponent<Creature>();
                        // Creatures that cannot move (MoveSpeed 0) or are dead are never pulled.
                        if(c != null && c.MoveSpeed != 0 && c.IsAlive)
                        {
                            influenced_creature_list.Add(c);
                            influenced_id_list.Add(t.GetInstanceID());

                        }
                       
                    }

                }



                // Only one out-of-range creature is removed per frame, the last one found; any
                // others are dropped on later frames.
                Creature sub = null;
                for (int i = 0; i < influenced_creature_list.Count; i++)
                {
                    Creature c = influenced_creature_list[i];
                    if(c == null)
                    {
                        continue;
                    }
                    if(c.moveHandler == null)
                    {

                        continue;
                    }

                    var c_Transform = c.transform;
                    // Measured with MyMath.DistanceYHalf just like capture, so capture and release
                    // compare one measure.
                    var distance = MyMath.DistanceYHalf(transform.position, c_Transform.position);



                    if (distance > influence_range + 1)
                    {
                        //要删除的
                        sub = c;
                        continue;
                    }



                    // Pull falls off linearly with distance. At 1 unit it is the full suction, at
                    // 3.5 it is 0.75 of it, at the 6-unit release point it is 0.5, and closer than
                    // 1 unit it rises above suction.
                    var tem_suction = suction * (1 - 0.5f * ((distance - 1) / influence_range));
                   
                    // Faster creatures are pulled harder. The factor is MoveSpeed over 2.5,
                    // clamped to 0.7–1.3, so speed 5 gives 1.3 and speed 1 gives 0.7.
                    var effect_factor = c.MoveSpeed / 2.5f;
                    if(effect_factor > 1.3f)
                    {
                        effect_factor = 1.3f;
                    }
                    else if(effect_factor < 0.7f)
                    {
                        effect_factor = 0.7f;
                    }
                    tem_suction = tem_suction * effect_factor;

                    // The direction is normalized in 3D before the cast drops z, and the offset is
                    // added once per frame without deltaTime scaling.
                    var add = (Vector2)(transform.position - c_Transform.position).normalized;
                    c.moveHandler.offset_x += add.x * tem_suction;
                    c.moveHandler.offset_y += add.y * tem_suction;

                }

                if (sub != null)
                {
                    influenced_creature_list.Remove(sub);
                    influenced_id_list.Remove(sub.transform.GetInstanceID());
                }

  

            }//技能开始时

        }

        /// <summary>
        /// Zeroing move_speed halts travel for the rest of the skill, and that zero is what
        /// SetSaveState records.
        /// </summary>
        void collideWall(DIR dir)
        {
            if (dir == DIR.RIGHT)
            {
                if (getDir() > 0)
                {
                    move_speed = 0;
                }
            }
            else if (dir == DIR.LEFT)
            {
                if (getDir() < 0)
                {
                    move_speed = 0;
                }
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("move_speed", move_speed);
            saveDict.SetAttribute("suction", suction);
            saveDict.SetAttribute("isOver", isOver);
        }
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("move_speed", out move_speed);
            saveDict.TryGetAttribute("suction", out suction);
            saveDict.TryGetAttribute("isOver", out isOver);
        }
    }
}
