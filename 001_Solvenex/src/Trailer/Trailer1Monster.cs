/*
 * Picks which hero this monster attacks in the trailer and hands it to the MonsterAI on the same
 * object. Start caches the scene's system and trailer controller, so StartClash relies on Start
 * having run first.
 */
using UnityEngine;
using Solvenex;

namespace Trailer
{
    public class Trailer1Monster : MonoBehaviour
    {
        private DDSystem ddSystem;
        private Trailer1Ctrl trailer_ctrl;
        /// <summary>
        /// 0 targets the controller's middle_monster_target; 1 the hero_layer child with the
        /// highest y; -1 the one with the lowest y.
        /// </summary>
        public int focus_target_pos;
        private void Start()
        {
            this.ddSystem = GameObject.Find("system").GetComponent<Solvenex.DDSystem>();
            
            this.trailer_ctrl = GameObject.Find("Trailer1Ctrl").GetComponent<Trailer1Ctrl>();
        }
        public void StartClash()
        {
            Transform target_hero_node=null;
            if(focus_target_pos==0)
            {
                target_hero_node=trailer_ctrl.middle_monster_target;
            }
            else
            {
                // The first child seeds the pick and later children replace it only when higher or
                // lower. Any other nonzero value keeps the first child, and an empty hero_layer
                // leaves the target null.
                for (int i = 0; i < this.ddSystem.stageCtrl.cur_stage.hero_layer.childCount; i++)
                {
                    Transform hero_node = this.ddSystem.stageCtrl.cur_stage.hero_layer.GetChild(i);
                    if(target_hero_node==null)
                    {
                        target_hero_node=hero_node;
                        continue;
                    }
                    if(focus_target_pos==1)
                    {
                        if(hero_node.position.y>target_hero_node.position.y)
                        {
                            target_hero_node=hero_node;
                        }
                        continue;
                    }
                    if(focus_target_pos==-1)
                    {
                        if(hero_node.position.y<target_hero_node.position.y)
                        {
                            target_hero_node=hero_node;
                        }
                        continue;
                    }
                }
            }
            this.GetComponent<MonsterAI>().setAttackTarget(target_hero_node);
        }
    }
}
