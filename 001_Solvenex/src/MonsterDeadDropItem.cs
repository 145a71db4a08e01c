/*
 * Rolls loot when its monster dies. At Start it subscribes to the shared EnemyKilledSub subject
 * and compares every MonsterKilled event with this object's name and position to find the monster
 * that was killed. On the master client it then rolls drops for treasure props, equipment and an
 * active prop of one category, spawning them at the monster's position. It unsubscribes when
 * destroyed.
 */
using OPS.Obfuscator.Attribute;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class MonsterDeadDropItem : MonoBehaviour, Observer
    {
        public List<Props> pass_treature_props_list;    //该怪物死亡掉落的道具
        public int drop_props_prob_without = 5;
        public int drop_props_prob_had = 20;

        public List<Equipment> equip_list;  //该怪物死亡掉落的装备
        public int drop_equip_prop = 5;     //装备掉落几率
        
        public Props.ActiveCategory active_props_type;  //该怪物死亡掉落的主动道具
        public float drop_activeProps_prob;         //主动道具的掉落概率

        private DDSystem ddSystem;
        // Use this for initialization
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            EnemyKilledSub.getSingleton().addObserver(this);
        }

        public void onNotify(ObEvent obEvent)
        {
            //敌人被击杀
            if (obEvent.type == ObEventType.MonsterKilled)
            {
                MonsterValue mv = (MonsterValue)obEvent.obj;
                // Every subscriber receives each kill, so name plus position singles out this
                // monster. Unity's Vector3 equality is approximate, and two same-named monsters at
                // the same spot would both drop.
                if (transform.name == mv.name && transform.position == mv.position)
                {
                    DropItem();
                }
            }
        }

        [DoNotRenameAttribute]
        public void DropItem()
        {
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                return;
            }

            //掉落道具
            if (pass_treature_props_list != null)
            {
                for (int i = 0; i < pass_treature_props_list.Count; i++)
                {
                    int random = Random.Range(0, 100);
                    // The chance depends on the player's bags: 5 percent by default when the prop
                    // is not owned, 20 when it is owned below level 3, and 0 from level 3 up.
                    int prop = drop_props_prob_without;
                    Item item = ddSystem.bagMgr.IsHadItemInAllBag(pass_treature_props_list[i].name);
                    if (item != null)   //如果已经有了该道具
                    {
                        if ((item as Props).level < 3)      //且等级低于恶魔契约
                        {
                            prop = drop_props_prob_had;
                        }
                        else
                        {
                            prop = 0;
                        }
                    }
                    if (random < prop)
                    {
                        // Drops by the prop's treasure category rather than by the listed prop
                        // itself.
                        ddSystem.itemDropSys.props_dropSys.GetTreaturePropsByType(transform.localPosition, pass_treature_props_list[i].treasure_category);
                    }
                }
            }
            
            //掉落装备
            if (equip_list != null)
            {
                for (int i = 0; i < equip_list.Count; i++)
                {
                    // Each listed equipment rolls independently, so with two entries at 5 percent
                    // both can drop.
                    if (Random.Range(0, 100) < drop_equip_prop)
                    {
                        ddSystem.itemDropSys.equip_dropSys.GetEquipByName(equip_list[i].itemName, transform.localPosition);
                    }
                }
            }

            //掉落主动道具
            if (Random.Range(0, 100) < drop_activeProps_prob)
            {
                // One roll for the active prop. The float chance is compared with an integer
                // 0..99, so 2.5 succeeds on 0, 1 and 2, a 3 percent chance.
                ddSystem.itemDropSys.props_dropSys.GetActivePropsByType(transform.localPosition, active_props_type);
            }
        }

        public void ClearSelfFromSub()
        {
            EnemyKilledSub.getSingleton().removeObserver(this);
        }

        /// <summary>
        /// Removing itself on destroy keeps the subject from notifying a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            ClearSelfFromSub();
        }
    }

}
