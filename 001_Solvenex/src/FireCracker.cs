/*
 * Spawns and aims a prefab three units ahead of the owner in the same way as the bomb item. The
 * computed damage is quartered and no daily-task bonus applies, and the item is destroyed
 * afterwards.
 */
using UnityEngine;
namespace Solvenex
{

    public class FireCracker : PropActive
    {
        public GameObject bomb_prefab;
        public int bomb_damage = 30;
        public override void Use()
        {
            base.Use();
            GameObject bomb = GameObject.Instantiate(bomb_prefab) as GameObject;
            bomb.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            bomb.transform.localPosition = props.Owner.transform.localPosition;
            bomb.GetComponent<Entity>().changeDir(props.Owner.getDir());

            //位置
            Vector3 attack_pos = props.Owner.transform.localPosition;
            attack_pos.x += props.Owner.getDir() * 3;
            bomb.BroadcastMessage("MsgSetupAttackPos", attack_pos, SendMessageOptions.DontRequireReceiver);
            //攻击力
            DamageInfo damageInfo = bomb.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            int temp_damage=(int)((bomb_damage + props.Owner.Attribute.Attack) * props.Owner.actPropsDamageFactor);
			// Integer division drops the remainder: 30 plus 13 attack at factor 1 gives 43, and 43
			// / 4 is 10.
			damageInfo.damage = temp_damage /4;
            props.DestorySelf();

            // Ludeo 事件报告：玩家主动使用投掷道具（烟花）
            ND.LudeoManager.Instance?.ReportPlayerAction(ND.LudeoEvent.PlayerItemThrown);
        }
    }
}
