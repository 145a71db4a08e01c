/*
 * Defines the network token and serializable data record for pickup items, plus a dropper that
 * spawns them on the master client. Each public method of PropsDropSys returns null on any other
 * client. On the master, it asks the props manager on the DDSystem found in Start for one or more
 * item instances by kind, category or random condition, and passes each to DropItem. DropItem
 * places and activates the item and launches it through its DropEntity with a random direction and
 * speed.
 */
using Data;
using Photon.Pun;
using PhotonPlayerProperty;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 道具令牌
    /// </summary>
    public class PropsToken : EntityToken
    {
        /// <summary>
        /// Unboxes slot 2 with an int cast, so that slot must hold a boxed int. The setter writes
        /// into the same array the token holds.
        /// </summary>
        public int PropsId { get { return (int)data[2]; } set { data[2] = value; } }

        public PropsToken()
        {
            data = new object[3];
            // The three slots are fixed in this order, and PropsId depends on index 2.
            data[0] = 0;    //sync_seed
            data[1] = -1;   //type 用来区分产子还是掉落物 掉落物为-1
            data[2] = -1;   //道具id
        }

        public PropsToken(object[] data)
        {
            // Keeps the caller's array itself, so later PropsId writes change that array. It needs
            // at least three slots.
            this.data = data;
        }
    }

    /// <summary>
    /// Carries the same configuration fields as Props under the same names, next to the ItemInfo
    /// fields copied in Clone.
    /// </summary>
    [Serializable]
    public class PropsInfo : ItemInfo
    {
        public int drop_num;
        public bool isHasLevel;
        public bool isHadCurValue;
        public int drop_allow_player_num;

        public Props.PropsType props_type;
        public Props.ActiveCategory active_category;
        public Props.ActiveType m_activeType;
        public Props.PassiveType passive_type;
        public Props.ElfCategory elf_category;
        public Props.CommonCategory common_category;
        public Props.TreasureCategory treasure_category;
        public int hotfix_type;

        public override ItemInfo Clone()
        {
            // Assigns field by field into a new object. The result is typed ItemInfo, so callers
            // cast it back to PropsInfo to reach the props fields.
            return new PropsInfo
            {
                itemName = itemName,
                dropConditions = dropConditions,
                icon_name = icon_name,
                itemNameForShow = itemNameForShow,
                intro = intro,
                typeIndex = typeIndex,
                isCanDrop = isCanDrop,
                drop_num = drop_num,
                isHasLevel = isHasLevel,
                isHadCurValue = isHadCurValue,

                drop_allow_player_num = drop_allow_player_num,

                props_type = props_type,
                active_category = active_category,
                m_activeType = m_activeType,
                passive_type = passive_type,
                elf_category = elf_category,
                common_category = common_category,
                treasure_category = treasure_category,
                hotfix_type = hotfix_type,

                visible = visible,
            };
        }
    }

    //配置道具类
    public class PropsDropSys : MonoBehaviour
    {
        /// <summary>
        /// Null until Start runs, and every drop method dereferences it after the master check.
        /// </summary>
        DDSystem ddSystem;
        private void Start()
        {
            // GameObject.Find only sees active objects, so an active object named system with a
            // DDSystem must exist when Start runs.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        //普通被动道具掉落概率
        public int common_props_drop_prob = 10;

        /// <summary>
        /// 敌人死亡掉落道具
        /// </summary>
        /// <param name="mv"></param>
        public Props EnemyKilled(MonsterValue mv)
        {

            // Non-master clients drop nothing and get null, so the master alone decides drops.
            if (!PhotonNetwork.IsMasterClient)
            {
                return null;
            }

            // The int overload of Random.Range excludes 100, so the roll is 0 to 99. The drop
            // proceeds when the roll is at most the probability: with 10, rolls 0 to 10 pass, 11
            // chances in 100.
            if (UnityEngine.Random.Range(0, 100) > common_props_drop_prob)
            {
                return null;
            }
            // Enemy drops always use the StageIndex condition, unlike GetCommonProps where the
            // caller can choose.
            Props props = ddSystem.propsMgr.GetPassPropsByConditonRandom(Props.PassiveType.Common, ConditionLevel.StageIndex);
            if (null != props)
            {
                DropItem(props, mv.position);
            }
            return props;
        }

        /// <summary>
        /// 通过宝箱类型随机掉落道具
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="category"></param>
        public Props GetTreaturePropsByType(Vector3 pos, Props.TreasureCategory category)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return null;
            }
            Props props = ddSystem.propsMgr.getTreasureCloneByType(category);
            if (null != props)
            {
                DropItem(props, pos);
            }
            return props;
        }

        /// <summary>
        /// 通过主动道具类型掉落道具
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="category"></param>
        public List<Props> GetActivePropsByType(Vector3 pos, Props.ActiveCategory category)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return null;
            }
            // Every returned item starts at the same point, but DropItem rolls a separate
            // direction for each, so they spread out.
            List<Props> activeProps = ddSystem.propsMgr.GetActivedPropsByType(category);
            for (int i = 0; i < activeProps.Count; i++)
            {
                Props temp = activeProps[i];
                DropItem(temp, pos);
            }
            return activeProps;
        }

        /// <summary>
        /// 生成普通道具
        /// </summary>
        public Props GetCommonProps(Vector3 pos, ConditionLevel level = ConditionLevel.StageIndex)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return null;
            }
            Props props = ddSystem.propsMgr.GetPassPropsByConditonRandom(Props.PassiveType.Common, level);
            if (null != props)
            {
                DropItem(props, pos);
            }
            UnityEngine.Debug.Log(props);
            return props;
        }

        /// <summary>
        /// 生成精灵道具
        /// </summary>
        public Props GetElfProps(Vector3 pos, ConditionLevel level = ConditionLevel.StageIndex)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return null;
            }
            Props props = ddSystem.propsMgr.GetPassPropsByConditonRandom(Props.PassiveType.Elf, level);
            if (null != props)
            {
                DropItem(props, pos);
            }
            return props;
        }

        /// <summary>
        /// 生成宝箱道具
        /// </summary>
        public Props GetTreasureProps(Vector3 pos, ConditionLevel level = ConditionLevel.StageIndex)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return null;
            }
            Props props = ddSystem.propsMgr.GetPassPropsByConditonRandom(Props.PassiveType.Treasure, level);
            if (null != props)
            {
                DropItem(props, pos);
            }
            return props;
        }

        /// <summary>
        /// 生成主动道具
        /// </summary>
        public List<Props> GetActProps(Vector3 pos)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return null;
            }
            List<Props> actProps = ddSystem.propsMgr.GetActivePropsByRandom();
            for (int i = 0; i < actProps.Count; i++)
            {
                Props temp = actProps[i];
                DropItem(temp, pos);
            }
            return actProps;
        }

        /// <summary>
        /// 掉落物品
        /// </summary>
        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        private void DropItem(Item item, Vector3 pos)
        {
            // localPosition is relative to the parent, so pos matches a world position only when
            // the parent has an identity transform at the origin.
            item.transform.localPosition = pos;
            item.gameObject.SetActive(true);
            DropEntity entity = item.GetComponent<DropEntity>();
            // The int overload gives a whole number from 60 to 299, read as degrees clockwise from
            // straight up. The branches below turn it into degrees counterclockwise from the x
            // axis: 60 becomes 30, 180 becomes -90 and 270 becomes 180. Results 31 to 150 cannot
            // occur, so no item is thrown steeply upward.
            float angle = UnityEngine.Random.Range(60, 300);
            //将角度转化为坐标系角度
            if (angle <= 90)
            {
                angle = 90 - angle;
            }
            else if (angle >= 270)
            {
                angle = 180 - (angle - 270);
            }
            else
            {
                angle = -(angle - 90);
            }
            // Speed is a float from 1 to 3. For example, speed 2 at 30 degrees gives x about 1.73
            // and y 1.0.
            float v = UnityEngine.Random.Range(1f, 3f);
            float x = v * Mathf.Cos(angle * Mathf.Deg2Rad);
            float y = v * Mathf.Sin(angle * Mathf.Deg2Rad);
            // pos is passed again so DropEntity gets the start point along with the two
            // components.
            entity.Drop(x, y, pos);
        }
    }
}
