/* 
 * 残影盔甲-等级二
 * 
 * 备注：如死亡原地躺倒隐藏，下一场景重新生成
 * 
 * 
 * */

using UnityEngine;
using DrareRix;
using Photon.Pun;
namespace Solvenex
{
    /// <summary>
    /// A companion with stats scaled from its owner. It moves toward the nearest enemy, or toward
    /// the owner when none is near.
    /// </summary>
    public
        class GhostArmourLevel2 : GhostArmourBase
    {
        public int hp_percent_of_character = 50;
        public int defence_percent_of_owner = 50;
        /// <summary>
        /// Percentage of max HP restored, or granted on revival, each time NewStage runs.
        /// </summary>
        public int hp_add_percent = 30;

        protected override void Start()
        {
            base.Start();

            transform.parent = ddSystem.stageCtrl.cur_stage.
                hero_layer;
        }

        public override void born()
        {
            base.born();
            // Example: an owner maxHp of 300 gives 150, and CurrentHp starts full.
            propertiesInspector.maxHp = hp_percent_of_character* owner.propertiesInspector.maxHp / 100;
            propertiesInspector.defence = defence_percent_of_owner * owner.propertiesInspector.defence / 100;
            propertiesInspector.CurrentHp = propertiesInspector.maxHp;
        }

        protected override void Move()
        {
            if (target == null)
            {
                to_pos = owner.transform.localPosition;
            }
            else
            {
                to_pos = target.transform.localPosition;
            }
            MoveAroundToTarget();
        }



        void MoveAroundToTarget()
        {
            Vector3 diff = to_pos - transform.localPosition;

            Vector3 same_scale_diff = diff;//与比例相同的差值
            same_scale_diff.y *= 2.5f;
            float dist_target = same_scale_diff.magnitude;
            //目前正在最近的位置
            if (dist_target < min_dist_to_target)
            {
                return;
            }


            // Same scaled-distance test as Level1, but the speed factor grows by (distance −
            // 1.2)/2.5 and is capped at 1.7. For example, a distance of 3.7 adds 1 before the cap.
            // It turns to face its own horizontal heading.
            float speed = this.speed * Mathf.Min(LastFlyEndInertia_time + ((dist_target - min_dist_to_target) / 2.5f),1.7f);
            diff = diff.normalized * speed;
            moveHandler.offset_x = diff.x;
            moveHandler.offset_y = diff.y;
           
            if (getDir() * diff.x < 0)
            {
                moveHandler.needTurn = true;
            }
        }
        

        /// <summary>
        /// Searches only when the input layer equals its default value. It tries the nearest
        /// monster within 8 of the owner first, then the nearest other-team creature within 8 of
        /// the armour itself.
        /// </summary>
        protected override void ResetTarget()
        {
            if (ddSystem.inputCtrl.inputLayer == default(InputController.InputLayer))
            { }
            else
            {
                return;
            }

            target = MyAI.getNearestTransform(monster_layer,
                owner.transform, 8);

            if (null == target)
            {
                target=MyAI.getNearestTransformWtihOtherTeam(hero_layer, transform, 8, 
                    owner.MyTeamType);
            }
        }

        protected override void NewStage()
        {
            base.NewStage();

            if (null == owner)
            {
                return;
            }
            //重新设置全盔甲
            propertiesInspector.maxHp = hp_percent_of_character* owner.propertiesInspector.maxHp / 100;
            propertiesInspector.defence = defence_percent_of_owner * owner.propertiesInspector.defence / 100;
            // A living armour heals hp_add_percent of the new max HP; a dead one revives with only
            // that amount, e.g. 30% of 150 is 45.
            if (IsAlive)
            {
                propertiesInspector.CurrentHp += Mathf.CeilToInt( 
                     propertiesInspector.maxHp* hp_add_percent/100);
            }
            else
            {
                IsAlive = true;
                propertiesInspector.CurrentHp =
                     Mathf.CeilToInt(propertiesInspector.maxHp * hp_add_percent / 100);
            }
        }
    }
}
