/*
 * Holds one monster's map name, world position, last attacker and attack action, and drop chances,
 * and saves part of this data through IStateSaveable. SetSaveState writes selected fields under
 * keys prefixed 'monsterValue.', and RestoreState reads the same keys back into the fields.
 * Strings go through ParseToLudeoNull on save and ParseFromLudeoNull on restore. It is a plain
 * class, not a component, so it offers no root object or key.
 */
using ND;
using DrareRix;
using UnityEngine;

namespace Solvenex
{
	public class MonsterValue : IStateSaveable
	{
        public string name;                     //所属地图
        public Vector3 position;                 //怪物在世界中的坐标
        public string attaker_name;             //最后一次打他的人的名字
        public string attacker_action_name;     //最后一次打的动作名字，是技能还是普攻
		public int equipDropProp;               //掉落装备的概率
        public int potionDropProp;               //掉落药剂的概率 10000进制
        public int coinDropNum;                  //掉落金币数量
        public int coinDropProp;                 //掉落金币的概率
        public int supplyDropProp;               //掉落补给物的概率
        public int commonPropsDropProp;               //掉落普通道具的概率

        #region 属性保存

        public void SetSaveState(TorritroStateObject saveDict)
        {
            saveDict.SetAttribute("monsterValue.name", name.ParseToLudeoNull());
			saveDict.SetAttribute("monsterValue.position", this.position);
			saveDict.SetAttribute("monsterValue.attaker_name", this.attaker_name.ParseToLudeoNull());
			saveDict.SetAttribute("monsterValue.attacker_action_name", this.attacker_action_name.ParseToLudeoNull());
			// Only the equip and coin drop chances are saved; RestoreState leaves the potion,
			// supply and common-item chances and coinDropNum untouched, so they keep their current
			// values.
			saveDict.SetAttribute("monsterValue.equipDropProp", this.equipDropProp);
			saveDict.SetAttribute("monsterValue.coinDropProp", this.coinDropProp);
		}

        /// <summary>
        /// Nothing has to run before RestoreState, so this is empty.
        /// </summary>
        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {

        }

        public void RestoreState(TorritroStateObjectRestore saveDict)
        {
            saveDict.TryGetAttribute("monsterValue.name", out string nameRead);
            name = nameRead.ParseFromLudeoNull();

            saveDict.TryGetAttribute("monsterValue.position", out this.position);

            saveDict.TryGetAttribute("monsterValue.attaker_name", out string attakerNameRead);
            attaker_name = attakerNameRead.ParseFromLudeoNull();

            saveDict.TryGetAttribute("monsterValue.attacker_action_name", out string attackerNameRead);
            attacker_action_name = attackerNameRead.ParseFromLudeoNull();

            saveDict.TryGetAttribute("monsterValue.equipDropProp", out this.equipDropProp);
            saveDict.TryGetAttribute("monsterValue.coinDropProp", out this.coinDropProp);
		}

        /// <summary>
        /// Returns null, as the class is not attached to any GameObject.
        /// </summary>
        public GameObject GetRootObject()
        {
			return null;
        }

        public string GetKey()
        {
			return null;
        }

		#endregion
	}
}
