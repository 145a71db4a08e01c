/*
 * Places a straight row of crystal effects in front of the owner, one at a time. InitExtraObj
 * builds every spawn position up front from the start and step offsets, mirrored by facing. Update
 * then pops the front position each time cast_timer runs out and hands it to RpcCastCrystal, which
 * places an effect and copies the owner's damage stats onto it. When the list empties, casting
 * stops and destroy_timer is set. Save and restore keep only the count left and rebuild the
 * positions from the offsets.
 */
using System.Collections.Generic;
using UnityEngine;
using DrareRix;
using NetworkCommunicate;

namespace Solvenex{
    public class CrystalImpactCtrl:ExtraObjInNet{

        public GameObject crystal_prefab;

        //龙门水晶阵 参数
        public int crystal_num;//水晶的数量
        public Vector3 cast_start_offset;//放置第一个水晶的位置
        public Vector3 cast_next_offset;//放置下一个水晶的位置
        public float cast_interval;//每个水晶之间的间隔时间
        private float cast_timer;//上一个水晶释放的时间
        bool isOver;//技能是否产生结束了
        List<Vector3> crystal_pos_list;//每个元素是一个水晶 的出生位置
        protected override void InitExtraObj(){
            base.InitExtraObj();
            // The first crystal comes 0.05 s after init rather than a full cast_interval later.
            cast_timer = 0.05f;
            Random.InitState(m_seed);
            setupCrystalPosList();
        }

        protected override void Update(){
            base.Update();
            if(!IsInitOver){
                return;
            }
            if(isOver){
                return;
            }
            cast_timer -= Time.deltaTime;
            // At most one crystal is cast per frame; with cast_interval 0.2 and three crystals
            // they appear at about 0.05, 0.25 and 0.45 s.
            if(cast_timer < 0){
                Random.InitState(m_seed);
                m_seed ++;
                cast_timer = cast_interval;
                Vector3 pos = crystal_pos_list[0];
                crystal_pos_list.RemoveAt(0);
                RpcCastCrystal(pos);
                if(crystal_pos_list.Count == 0){
                    isOver = true;
                    destroy_timer = 1f; //销毁掉自己
                }
            }
        }

        //通知客户端 释放水晶
        void RpcCastCrystal(Vector3 cast_pos){
            GameObject crystal = ddSystem.effectsMgr.getEffectByName(crystal_prefab.name);
            crystal.transform.position = cast_pos;
            crystal.GetComponent<Entity>().changeDir(getDir());
            DamageInfo damageInfo = crystal.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // The owner must have a noumenon/damageObject child with a DamageInfo; each crystal
            // copies its tag, hard_value, damage and back_dis at the moment it is cast.
            DamageInfo owner_damage = getOwner().transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            damageInfo.tag = owner_damage.tag;
            damageInfo.attacker_team_type = team_type; 
            damageInfo.hard_value = owner_damage.hard_value;
            damageInfo.damage = owner_damage.damage;
            damageInfo.back_dis = owner_damage.back_dis;
            if(owner_net!=null)
                damageInfo.creature = owner_net.transform;
        }
        void setupCrystalPosList(){
            Random.InitState(m_seed);
            crystal_pos_list = new List<Vector3>();
            // Only x is multiplied by getDir(), so facing mirrors the offsets horizontally; start
            // offset (1,0,0) and next offset (0.5,0,0) with dir -1 and three crystals give x
            // offsets -1, -1.5 and -2.
            Vector3 dir = new Vector3(getDir(),1,1);
            Vector3 first_pos = this.transform.position + Vector3.Scale(cast_start_offset,dir);
            // The first position is always added, so the list holds at least one entry even when
            // crystal_num is zero or less.
            crystal_pos_list.Add(first_pos);
            //对于后续出生的点
            for(int i=1;i<crystal_num;i++){
                crystal_pos_list.Add(first_pos + i * Vector3.Scale(cast_next_offset,dir));
            }
        }



        /// <summary>
        /// 当前场景存档点
        /// </summary>
        /// <param name="saveDict">$.$creatureProperties.value.父物体.$saveDict.SetValue</param>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("crystal_num",crystal_num);
            saveDict.SetAttribute("cast_start_offset",cast_start_offset);
            saveDict.SetAttribute("cast_next_offset",cast_next_offset);
            saveDict.SetAttribute("cast_interval",cast_interval);
            saveDict.SetAttribute("cast_timer",cast_timer);
            saveDict.SetAttribute("isOver",isOver);
            saveDict.SetAttribute("crystal_left",crystal_pos_list != null ? crystal_pos_list.Count : crystal_num);
        }
        
        /// <summary>
        /// 回溯
        /// </summary>
        /// <param name="saveDict">$.$creatureProperties.value.父物体.$saveDict.value</param>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("crystal_num",out crystal_num);
            saveDict.TryGetAttribute("cast_start_offset",ref cast_start_offset);
            saveDict.TryGetAttribute("cast_next_offset",ref cast_next_offset);
            saveDict.TryGetAttribute("cast_interval",out cast_interval);
            saveDict.TryGetAttribute("cast_timer",out cast_timer);
            saveDict.TryGetAttribute("isOver",out isOver);
            saveDict.TryGetAttribute("crystal_left",out int crystal_left);
            setupCrystalPosList();
            // Positions are rebuilt from the current transform and facing, then the ones already
            // cast are dropped from the front: crystal_num 5 with crystal_left 2 removes the first
            // three.
            int cast_done = crystal_pos_list.Count - crystal_left;
            if(crystal_left > 0 && cast_done > 0){
                crystal_pos_list.RemoveRange(0, cast_done);
            }
        }
    }
}
