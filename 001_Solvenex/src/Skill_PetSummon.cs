/*
 * Summons a pet three units ahead of the skill object, then creates a quake wave at the pet.
 * InitExtraObj fixes atk_damage from the owner's attack and starts the coroutine unless the skill
 * was restored. The pet deals damage at once. After 0.45 seconds, a wider wave with the same
 * damage appears under it, and destroy_timer is set 2 seconds later. The save methods persist the
 * factor, the computed damage and isOver.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{

    public class Skill_PetSummon : ExtraObjInNet
    {
        public float atk_damage_factor;

        public GameObject pet_prefab;
        public GameObject quakeWave_prefab;
        private int atk_damage;
        private bool isOver = false;
        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            Creature creature = this.owner_net.GetComponent<Creature>();
            // Truncated: attack 45 with atk_damage_factor 1.5 gives 67.
            atk_damage = (int)(creature.propertiesInspector.attack * atk_damage_factor);
            // A restored skill has already summoned its pet and wave.
            if (!isRestored)
                CastSummonPet(transform.position + new Vector3(3 * this.getDir(),0,0), this.getDir());
        }

        protected override void Update()
        {
            base.Update();
            if (!IsInitOver)
            {
                return;
            }

        }

        //召唤宠物
        private void CastSummonPet(Vector3 pos, int dir)
        {
            StartCoroutine(CastSummonPet_Process(pos, dir));
        }

        private IEnumerator CastSummonPet_Process(Vector3 pos, int dir)
        {
            // The pet sits 0.01 below the target point, and the wave sits 0.02 below the pet.
            pos.y -= 0.01f;
            //关于关键帧动画内置函数 => 兼容内容：召唤宠物类
            GameObject pet_obj = Instantiate(pet_prefab);
            pet_obj.transform.position = pos;
            pet_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            // The pet faces -dir, back toward the caster, because it is placed 3 units ahead along
            // dir.
            pet_obj.GetComponent<Entity>().changeDir(-dir);
            DamageInfo de1 = pet_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            de1.damage = atk_damage;
            de1.attacker_team_type = team_type;
            if (damageSourceInfo != null)
            {
                de1.creature = damageSourceInfo.owner;
            }
            //10帧创建伤害判定物体
            isOver = true;
            // isOver is set as soon as the pet exists, before the wave or the 0.45-second wait.
            yield return new WaitForSeconds(0.45f);
            //生成震荡波伤害判定
            GameObject quakeWave_obj = Instantiate(quakeWave_prefab);
            quakeWave_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            // The wave starts at the pet's current position, so it follows the pet if the pet has
            // moved during the wait.
            quakeWave_obj.transform.position = pet_obj.transform.position + new Vector3(0,-0.02f,0);
            quakeWave_obj.transform.localScale = quakeWave_obj.transform.localScale * 1.2f;
            DamageInfo de2 = quakeWave_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            de2.damage = atk_damage;
            // The wave copies this object's damage tag, while the pet keeps the tag from its
            // prefab.
            de2.tag = transform.Find("noumenon/damageObject").tag;
            de2.attacker_team_type = team_type;

            // The wave's FlyingObj gets this skill's damageSourceInfo even when it is null.
            quakeWave_obj.GetComponent<FlyingObj>().damageSourceInfo = damageSourceInfo;
            
            yield return new WaitForSeconds(2f);
            // Removal is scheduled only after the wave has had 2 seconds.
            destroy_timer = 1;
        }

        /********save**********/
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            // The pet and wave objects are not saved, only the values used to create them.
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("atk_damage_factor", atk_damage_factor);
            saveDict.SetAttribute("atk_damage", atk_damage);
            saveDict.SetAttribute("isOver", isOver);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            // A skill saved mid-cast never reaches the end of its cast, so its removal is scheduled here.
            if (destroy_timer <= 0)
                destroy_timer = 1;
            saveDict.TryGetAttribute("atk_damage_factor", out atk_damage_factor);
            saveDict.TryGetAttribute("atk_damage", out atk_damage);
            saveDict.TryGetAttribute("isOver", out isOver);
        }
    }

}
