/*
 * Raises three timed waves of bayonet objects in front of the owner, aimed by its facing.
 * InitExtraObj stores a damage value from the owner's attack and starts Cast_Bayonet_Process. That
 * coroutine spawns one bayonet, then two, then three, 0.3 s apart; each is owned by the same
 * network owner, gets the damage tag, damage and hard_value 25, and plays its Skill_soulGate
 * animation. After another 0.3 s the object sets destroy_timer. Update only gates on base
 * initialisation and isOver.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DrareRix;
using NetworkCommunicate;

namespace Solvenex{
    public class StanderBayonetCtrl:ExtraObjInNet{

        public GameObject bayonet_prefab;
        //强制立正
        public float atk_damage_factor;//攻击力倍率
        bool isOver;//技能是否产生结束了
        int atk_damage;
        List<Vector3> bayonet_pos_list;//每个元素是一个尖刺 的出生位置

        protected override void Start(){
            base.Start();
        }

        protected override void InitExtraObj(){
            base.InitExtraObj();

            if(owner_net!=null){
                HeroBase owner= owner_net.GetComponent<HeroBase>();
                if(owner!=null){
                    // Attack 40 with atk_damage_factor 1.5 stores 60 after truncation; this value
                    // is saved and restored with the object.
                    atk_damage = (int)(owner.propertiesInspector.attack * atk_damage_factor);
                }
            }else{
            // When owner_net is null, the coroutine started below falls back to this object's
            // position and a base attack of 30.
            atk_damage = (int)(30 * atk_damage_factor);
            }
            // A coroutine runs up to its first yield inside StartCoroutine, so the first wave
            // appears in the same frame as initialisation.
            StartCoroutine(Cast_Bayonet_Process());
        }


        /// <summary>
        /// Update does no casting of its own; the coroutine drives the waves.
        /// </summary>
        protected override void Update(){
            base.Update();
            if(!IsInitOver){
                return;
            }
            if(isOver){
                return;
            }
        }

        IEnumerator Cast_Bayonet_Process(){
            // Centre, facing and attack are read once when the coroutine starts, so every wave is
            // placed around the same point even if the owner moves.
            Vector3 center_pos = owner_net != null ? owner_net.transform.position : transform.position;
            // With an owner present, both OwnerHero and a Hero component on owner_net are
            // required, since facing and attack come from them.
            int dir =  owner_net != null ? OwnerHero.getDir() : 1;
            int damage = owner_net != null ? owner_net.GetComponent<Hero>().propertiesInspector.attack : 30;
            //第一波
            GameObject bayonet = GameObject.Instantiate(bayonet_prefab);
            // Every bayonet prefab must carry an ExtraObjInNet so it can take the owner's network
            // id before it is placed.
            bayonet.GetComponent<ExtraObjInNet>().MsgSetupOwner(ownerNetId);
            bayonet.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            // Wave positions relative to the centre for dir 1 are (1,0); then (2,0.5) and
            // (2,-0.5); then (3,1), (3,0) and (3,-1). dir -1 mirrors x.
            bayonet.transform.position = center_pos + new Vector3(dir,0,0);
            // Unity requires mDamage_collider to be defined in the project's tag list, or setting
            // the tag throws.
            bayonet.transform.Find("noumenon/damageObject").tag = "mDamage_collider";
            DamageInfo b_damageInfo = bayonet.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Damage is the attack read above times atk_damage_factor, truncated: 40 × 1.25 gives
            // 50 for each bayonet.
            b_damageInfo.damage = (int)(damage * atk_damage_factor);
            b_damageInfo.hard_value = 25;
            bayonet.transform.GetComponent<Animator>().Play("Skill_soulGate");
            // Waves start at 0, 0.3 and 0.6 s after init, and destroy_timer is set at 0.9 s.
            yield return new WaitForSeconds(0.3f);
            GameObject bayonet_2 = GameObject.Instantiate(bayonet_prefab);
            bayonet_2.GetComponent<ExtraObjInNet>().MsgSetupOwner(ownerNetId);
            bayonet_2.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            bayonet_2.transform.position = center_pos + new Vector3(2 * dir, 0.5f, 0) ;
            bayonet_2.transform.Find("noumenon/damageObject").tag = "mDamage_collider";
            DamageInfo b_damageInfo2 = bayonet_2.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            b_damageInfo2.damage = (int)(damage * atk_damage_factor);
            b_damageInfo2.hard_value = 25;
            bayonet_2.transform.GetComponent<Animator>().Play("Skill_soulGate");
            // The spawns within one wave happen at the same instant, with no wait between them.
            GameObject bayonet_3 = GameObject.Instantiate(bayonet_prefab);
            bayonet_3.GetComponent<ExtraObjInNet>().MsgSetupOwner(ownerNetId);
            bayonet_3.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            bayonet_3.transform.position = center_pos + new Vector3(2 * dir, -0.5f, 0) ;
            bayonet_3.transform.Find("noumenon/damageObject").tag = "mDamage_collider";
            DamageInfo b_damageInfo3 = bayonet_3.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            b_damageInfo3.damage = (int)(damage * atk_damage_factor);
            b_damageInfo3.hard_value = 25;
            bayonet_3.transform.GetComponent<Animator>().Play("Skill_soulGate");
            yield return new WaitForSeconds(0.3f);
            GameObject bayonet_a = GameObject.Instantiate(bayonet_prefab);
            bayonet_a.GetComponent<ExtraObjInNet>().MsgSetupOwner(ownerNetId);
            bayonet_a.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            bayonet_a.transform.position = center_pos + new Vector3(3 * dir, 1, 0) ;
            bayonet_a.transform.Find("noumenon/damageObject").tag = "mDamage_collider";
            DamageInfo b_damageInfoa = bayonet_a.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            b_damageInfoa.damage = (int)(damage * atk_damage_factor);
            b_damageInfoa.hard_value = 25;
            bayonet_a.transform.GetComponent<Animator>().Play("Skill_soulGate");
            GameObject bayonet_4 = GameObject.Instantiate(bayonet_prefab);
            bayonet_4.GetComponent<ExtraObjInNet>().MsgSetupOwner(ownerNetId);
            bayonet_4.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            bayonet_4.transform.position = center_pos + new Vector3(3 * dir, 0, 0) ;
            bayonet_4.transform.Find("noumenon/damageObject").tag = "mDamage_collider";
            DamageInfo b_damageInfo4 = bayonet_4.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            b_damageInfo4.damage = (int)(damage * atk_damage_factor);
            b_damageInfo4.hard_value = 25;
            bayonet_4.transform.GetComponent<Animator>().Play("Skill_soulGate");
            GameObject bayonet_5 = GameObject.Instantiate(bayonet_prefab);
            bayonet_5.GetComponent<ExtraObjInNet>().MsgSetupOwner(ownerNetId);
            bayonet_5.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            bayonet_5.transform.position = center_pos + new Vector3(3 * dir, -1, 0) ;
            bayonet_5.transform.Find("noumenon/damageObject").tag = "mDamage_collider";
            DamageInfo b_damageInfo5 = bayonet_5.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            b_damageInfo5.damage = (int)(damage * atk_damage_factor);
            b_damageInfo5.hard_value = 25;
            bayonet_5.transform.GetComponent<Animator>().Play("Skill_soulGate");
            yield return new WaitForSeconds(0.3f);

            destroy_timer = 1f; //销毁掉自己
        }

        /// <summary>
        /// 当前场景存档点
        /// </summary>
        /// <param name="saveDict">$.$creatureProperties.value.父物体.$saveDict.SetValue</param>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // Only atk_damage_factor, isOver and atk_damage are kept in the save state.
            saveDict.SetAttribute("atk_damage_factor",atk_damage_factor);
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
            saveDict.TryGetAttribute("atk_damage_factor",out atk_damage_factor);
            saveDict.TryGetAttribute("isOver",out isOver);
            saveDict.TryGetAttribute("atk_damage",out atk_damage);
        }
    }
}
