/*
 * Casts a scattered fan of crystal effects in front of the owner at jittered intervals.
 * InitExtraObj fixes the damage from the owner's attack and, seeded from m_seed, picks the spawn
 * points by rejection sampling. Update pops one point whenever cast_timer runs out and passes it
 * to RpcCastCrystal, which places the effect with this object's damage tag, the stored atk_damage
 * and the team. Every random draw starts from InitState(m_seed), so the same seed gives the same
 * points and timings.
 */
using System.Collections.Generic;
using UnityEngine;
using DrareRix;
using NetworkCommunicate;

namespace Solvenex{
    public class CrystalWallCtrl:ExtraObjInNet{

        public GameObject crystal_prefab;
        //龙门水晶墙 参数
        public int crystal_num;//水晶的数量
        public int area_angle_half;//区域半角
        public float area_min_dist;//区域最小距离
        public float area_max_dist;//区域最大距离
        public float crystal_min_interval;//水晶之间最小距离
        public float cast_interval;//每个水晶之间的间隔时间
        public float atk_damage_factor;//攻击力倍率
        private float cast_timer;//上一个水晶释放的时间
        bool isOver;//技能是否产生结束了
        List<Vector3> crystal_pos_list;//每个元素是一个水晶 的出生位置
        int atk_damage;

        protected override void Start(){
            base.Start();
        }

        protected override void InitExtraObj(){
            base.InitExtraObj();
            cast_timer = 0.05f;

            if(owner_net!=null){
                HeroBase owner= owner_net.GetComponent<HeroBase>();
                if(owner!=null){
                    // Truncated to int: attack 40 with atk_damage_factor 1.5 gives 60. An owner
                    // without HeroBase leaves atk_damage at its current value, 0 on a fresh
                    // object.
                    atk_damage = (int)(owner.propertiesInspector.attack * atk_damage_factor);
                }
            }else{
            atk_damage = (int)(30 * atk_damage_factor);
            }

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
            if(cast_timer < 0){
                Random.InitState(m_seed);
                m_seed ++;
                // Reseeding and then incrementing m_seed makes each delay depend only on the seed:
                // cast_interval 0.5 gives a wait between 0.4 and 0.6 s.
                cast_timer = Random.Range(0.8f,1.2f) * cast_interval;//下一个时间位置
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
            damageInfo.tag = this.damageInfo.tag;
            damageInfo.damage = atk_damage;
            damageInfo.attacker_team_type = team_type; 
        }

        void setupCrystalPosList(){
            Random.InitState(m_seed);
            crystal_pos_list = new List<Vector3>();
            int dir = getDir();
            var map_center = this.transform.position;
            map_center.y -= 0.05f;//临时的 防止贴着地面出生
            //第一次的出生点  放在最中间
            Vector3 first_pos = map_center;
            // The first point sits straight ahead at area_min_dist on the lowered centre line.
            first_pos.x += dir * area_min_dist;
            crystal_pos_list.Add(first_pos);
            int try_times = 0;//超过试探这么多次判定 选点失败
            int upDown = 1;
            // Range(0,2) on ints returns 0 or 1, picking at random whether the first scattered
            // point goes above or below the centre line.
            if(Random.Range(0,2) == 0){
                upDown = -1;
            }
            //从第二次出生开始
            do{
                //随机到一个点，判定距离已有点是否足够远，如果够，就造个点
                float dis = Random.Range(area_min_dist,area_max_dist);//出生点距离
                // Both bounds are ints, so the int overload is used: a whole number of degrees
                // from 0 to area_angle_half minus one.
                float angle = Random.Range(0,area_angle_half);//出生点 与中心点连线 与横线的夹角
                Vector3 new_pos = map_center;
                // Polar offset from the centre: dis 2, angle 30, dir 1 and upDown -1 move the
                // point about 1.73 right and 1.0 down.
                new_pos.x += dir * dis * Mathf.Cos(angle * Mathf.Deg2Rad);
                new_pos.y += upDown * dis * Mathf.Sin(angle * Mathf.Deg2Rad);
                bool chk_ok = true;
                //检查是否和目前已存在的 每个点距离足够远
                if(new_pos.y > ddSystem.stageCtrl.cur_stage.up_ground_y + 0.5f){
                    chk_ok = false;
                }
                else{
                    for(int i=0;i<crystal_pos_list.Count;i++){
                        if(MyMath.Distance(new_pos,crystal_pos_list[i])<crystal_min_interval){
                            chk_ok = false;
                            break;
                        }
                    }
                }
                if(chk_ok){
                    // upDown flips only when a point is accepted, so accepted points alternate
                    // above and below the centre line.
                    upDown *= -1;
                    crystal_pos_list.Add(new_pos);
                    if(crystal_pos_list.Count >= crystal_num){
                        break;
                    }
                }
                try_times ++;
            }while(try_times <= 50);
        }



        /// <summary>
        /// 当前场景存档点
        /// </summary>
        /// <param name="saveDict">$.$creatureProperties.value.父物体.$saveDict.SetValue</param>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("crystal_num",crystal_num);
            saveDict.SetAttribute("area_angle_half",area_angle_half);
            saveDict.SetAttribute("area_min_dist",area_min_dist);
            saveDict.SetAttribute("area_max_dist",area_max_dist);
            saveDict.SetAttribute("crystal_min_interval",crystal_min_interval);
            saveDict.SetAttribute("cast_interval",cast_interval);
            saveDict.SetAttribute("atk_damage_factor",atk_damage_factor);
            saveDict.SetAttribute("cast_timer",cast_timer);
            saveDict.SetAttribute("isOver",isOver);
            saveDict.SetAttribute("atk_damage",atk_damage);
        }
        
        /// <summary>
        /// 回溯
        /// </summary>
        /// <param name="saveDict">$.$creatureProperties.value.父物体.$saveDict.value</param>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("crystal_num",out crystal_num);
            saveDict.TryGetAttribute("area_angle_half",out area_angle_half);
            saveDict.TryGetAttribute("area_min_dist",out area_min_dist);
            saveDict.TryGetAttribute("area_max_dist",out area_max_dist);
            saveDict.TryGetAttribute("crystal_min_interval",out crystal_min_interval);
            saveDict.TryGetAttribute("cast_interval",out cast_interval);
            saveDict.TryGetAttribute("atk_damage_factor",out atk_damage_factor);
            saveDict.TryGetAttribute("cast_timer",out cast_timer);
            saveDict.TryGetAttribute("isOver",out isOver);
            saveDict.TryGetAttribute("atk_damage",out atk_damage);
        }
    }
}
