/*
 * Heals the holder for a share of max HP on each monster kill the holder makes. After pickup, it
 * listens to EnemyKilledSub. On a MonsterKilled event whose attacker name equals the owner's name,
 * and while the owner is alive, it raises CurrentHp, shows the healed number and plays a supply
 * effect at the owner. The owner's client also raises the passive-trigger event. Nothing here
 * checks network ownership, so the heal runs on whichever client receives the notification.
 */
using UnityEngine;
using Photon.Pun;
namespace Solvenex
{
    public class VampireTooth : PropTreasure, Observer
    {


        public int gain_hp_percent_per_enemy = 2;

        protected override void Start()
        {
            base.Start();
        }

        protected override void PickUp()
        {
            base.PickUp();

            EnemyKilledSub.getSingleton().addObserver(this);
            Debug.Log("pick up vampire tooth");
        }

        void OnDestroy()
        {
            ClearSelfFromSub();
        }
        public void ClearSelfFromSub()
        {
            EnemyKilledSub.getSingleton().removeObserver(this);
        }

        public void onNotify(ObEvent obEvent)
        {



            if (obEvent.type == ObEventType.MonsterKilled)
            {


                if (obEvent.obj == null)
                {
                    return;
                }
                if (props.Owner == null)
                {
                    return;
                }
                MonsterValue monsterValue = (MonsterValue)obEvent.obj;
                if (monsterValue.attaker_name != this.props.Owner.name)
                {
                    return;
                }

                if (this.props.Owner.IsAlive)
                {
                    // Integer percent plus one. maxHp 250 at 2 gives 500/100 + 1 = 6, and maxHp 40
                    // gives 0 + 1 = 1, so each kill heals at least 1.
                    int add_value = this.props.Owner.propertiesInspector.maxHp * gain_hp_percent_per_enemy / 100 + 1;
                    this.props.Owner.propertiesInspector.CurrentHp = this.props.Owner.propertiesInspector.CurrentHp + add_value;
                    this.props.Owner.DamageValueShow(add_value, false, Debuff.DebuffType.None);


                    /*   effect show   */
                    GameObject getSupplyEffect = ddSystem.effectsMgr.getEffectByName("getSupplyEffect");
                    Transform noumenon = this.props.Owner.NoumenonTransform;
                    getSupplyEffect.transform.parent = noumenon;
                    // The local x cancels the noumenon's own x offset and y drops by BodyHeight,
                    // placing the effect under the owner rather than at the noumenon.
                    getSupplyEffect.transform.localPosition = new Vector3(-noumenon.transform.localPosition.x, -this.props.Owner.BodyHeight, 0);
                    /************************************************************************************/

                    if (this.props.Owner.IsOwner)
                    {
                        PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(this.props);
                    }

                }


            }

        }//end on notify

    }//end class
}
