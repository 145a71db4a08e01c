/*
 * Spawns a bomb from a prefab into the stage's temporary-object layer at the owner's position and
 * facing. It aims the bomb three units ahead of the owner, sets its damage and team, then destroys
 * the item.
 */
using UnityEngine;
namespace Solvenex
{

    public class Bomb : PropActive
    {
        public GameObject bomb_prefab;
        public int bomb_damage = 30;
        public override void Use()
        {
            base.Use();
            GameObject temp = GameObject.Instantiate(bomb_prefab) as GameObject;
            temp.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            temp.transform.localPosition = props.Owner.transform.localPosition;
            temp.GetComponent<Entity>().changeDir(props.Owner.getDir());

            //位置
            Vector3 v = props.Owner.transform.localPosition;
            v.x += props.Owner.getDir() * 3;
            temp.BroadcastMessage("MsgSetupAttackPos", v, SendMessageOptions.DontRequireReceiver);
            //攻击力
            DamageInfo damageInfo = temp.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Base damage plus attack, scaled by the owner's item factor and truncated: 30 plus 10
            // attack at factor 1.5 gives (int)(40 * 1.5) = 60.
            damageInfo.damage = (int)((bomb_damage + props.Owner.Attribute.Attack) * props.Owner.actPropsDamageFactor);
            if (DailyTaskMgr.Instance.IsDailyTask)
            {
                if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.SuperBomber))
                {
                    // The doubling is applied after the scaling, so the 60 above becomes 120.
                    damageInfo.damage *= 2;
                }
            }

            damageInfo.attacker_team_type = props.Owner.MyTeamType;
            props.DestorySelf();

            // Ludeo 事件报告：玩家主动使用投掷道具（炸弹）
            ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.PlayerItemThrown);

		}
    }
}
