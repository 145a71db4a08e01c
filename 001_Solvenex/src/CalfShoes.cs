/*
 * Picking it up adds 1 defence to the owner's propertiesInspector and Attribute. While subscribed,
 * it sets real_damage to 0 on hits against the owner from attackers whose names start with "sting"
 * or "mine_plant", and reports the trigger from the owning client.
 */
using UnityEngine;

namespace Solvenex {
public class CalfShoes : PropTreasure, Observer
    {
        //需编辑数值
        public int damage_reduce_percent        = 100;

        protected override  void PickUp()
        {
            base.PickUp();
            //订阅
            CharacterBeAttackedSub.GetInstance().addObserver(this);
            props.Owner.propertiesInspector.defence += 1;
            props.Owner.Attribute.Defence += 1;

        }

        #region 观察者接口
        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.CharacterBeAttacked)
            {

                if (obEvent.obj == null)
                    return;
                if (props.Owner == null)
                    return;


                AttackInfo attackInfo = (AttackInfo)obEvent.obj;
                // The hit is matched to the owner by comparing the injurer's name with the owner's
                // transform name.
                if (!attackInfo.injurer.name.Equals(props.Owner.transform.name))
                    return;


                // The two prefixes cannot both match one name, so at most one branch runs per hit.
                if(attackInfo.attacker != null && attackInfo.attacker.name.StartsWith("sting"))
                {
                    attackInfo.real_damage = 0;
                    if (props.Owner.IsOwner)
                        PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
                }
                if (attackInfo.attacker != null && attackInfo.attacker.name.StartsWith("mine_plant"))
                {
                    attackInfo.real_damage = 0;
                    if (props.Owner.IsOwner)
                        PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
                }
            }

        }

        private void OnDestroy()
        {
            ClearSelfFromSub();
        }

        public void ClearSelfFromSub()
        {
            CharacterBeAttackedSub.GetInstance().removeObserver(this);
        }
        #endregion 
    }
}
