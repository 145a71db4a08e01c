/*
 * 残影盔甲-等级一
 * 
 * 攻击：无
 * 
 * */

using UnityEngine;
using DrareRix;
using Photon.Pun;

namespace Solvenex
{
    /// <summary>
    /// Follows its owner without fighting. ResetTarget is not overridden, so Move always heads for
    /// the owner.
    /// </summary>
    public 
        class GhostArmourLevel1 : GhostArmourBase
    {

        protected override void Start()
        {
            base.Start();

            transform.parent = ddSystem.stageCtrl.cur_stage.
                props_layer;
        }

        public override void born()
        {
            base.born();
            if (owner!=null && owner.IsOwner)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Ghost_Servant);
            }
        }
        
        /// <summary>
        /// Example: a gap of (1, 0.4) scales to (1, 1.0), about 1.41 long, which is above 1.2, so
        /// it moves. Speed grows with (distance − 1.2)/1.5 without a cap. It turns to match the
        /// owner's facing, not its own heading.
        /// </summary>
        protected override void Move()
        {
            to_pos = owner.transform.localPosition;

            Vector3 diff = to_pos - transform.localPosition;
            Vector3 same_scale_diff = diff;//与比例相同的差值
            same_scale_diff.y *= 2.5f;
            float dist_target = same_scale_diff.magnitude;
            //目前正在最近的位置
            if (dist_target < min_dist_to_target)
            {
                return;
            }


            float speed = this.speed * (LastFlyEndInertia_time + (dist_target - min_dist_to_target) / 1.5f);
            diff = diff.normalized * speed;
            moveHandler.offset_x = diff.x;
            moveHandler.offset_y = diff.y;
           
            if (getDir() * owner.getDir() < 0)
            {
                moveHandler.needTurn = true;
            }
        }
    }
}
