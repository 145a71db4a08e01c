/*
 * Summons a projection of the owner's weapon type that deals damage, with extra shots for the gun
 * and staff. InitExtraObj computes atk_damage from the owner's attack and calls CastSummonGod.
 * CastSummonGod picks one coroutine by the hero's weapon category. Each coroutine instantiates
 * god_prefab, plays the matching animator state, fills in its DamageInfo and sets destroy_timer to
 * 3. For the spear, Update and the spear coroutine share the timer field to move the projection
 * forward in bursts. Save and restore cover only the damage values, isOver and timer.
 */
using System.Collections;
using System.Collections.Generic;
using static Solvenex.Debuff;
using static Solvenex.Equipment;
using UnityEngine;

namespace Solvenex
{

    public class Skill_GodWeapons : ExtraObjInNet
    {
        public float atk_damage_factor;
        [SerializeField]
        private GameObject god_prefab;

        [SerializeField]
        private GameObject gun_effect;

        [SerializeField]
        private GameObject gunfire_effect;
        [SerializeField]
        private GameObject staff_effect;
        private Animator god_animator;
        private Entity god_entity;
        private int atk_damage;
        private bool isOver = false;
        /// <summary>
        /// Movement budget for the spear projection: movement continues while timer is at least 0,
        /// and the spear coroutine refills it.
        /// </summary>
        private float timer = 2f;
        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            Creature creature = this.owner_net.GetComponent<Creature>();
            atk_damage = (int)(creature.propertiesInspector.attack * atk_damage_factor);
            CastSummonGod();
        }
        protected override void Update()
        {
            base.Update();
            if (!IsInitOver)
            {
                return;
            }
            if (isOver)
            {
                return;
            }
            UpdateAttackMoving();
        }

        private void UpdateAttackMoving()
        {
            // Moves 0.1 units along the projection's facing on each Update call, and only while
            // the hero's weapon is a spear.
            if (timer >=0 && OwnerHero.Weapon.category == EquipCategory.SPEAR)
            {
                timer -= Time.deltaTime;
                if (this.god_entity != null)
                {
                    this.god_entity.transform.position += new Vector3(0.1f * god_entity.getDir(), 0,0);
                }
            }
        }

        //召唤武器投影
        private void CastSummonGod()
        {
            if (OwnerHero == null)
            {
                return;
            }
            // Categories without a case here summon nothing, and InitExtraObj adds no other
            // effect.
            switch (OwnerHero.Weapon.category)
            {
                case EquipCategory.Bow:
                    Cast_Summon_Bow();
                    break;
                case EquipCategory.Dual_Sword:
                    Cast_Summon_DB();
                    break;
                case EquipCategory.GUN:
                    Cast_Summon_Gun();
                    break;
                case EquipCategory.SINGLE_HANDED_MELEE:
                    Cast_Summon_SHW();
                    break;
                case EquipCategory.SPEAR:
                    Cast_Summon_Spear();
                    break;
                case EquipCategory.STAFF:
                    Cast_Summon_Staff();
                    break;
                case EquipCategory.TWO_HANDED_MELEE:
                    Cast_Summon_THW();
                    break;
            }
        }

        //蓄力攻击
        private void Cast_Summon_Bow()
        {
            StartCoroutine(Cast_Summon_Bow_Process());
        }

        private IEnumerator Cast_Summon_Bow_Process()
        {
            // Every variant repeats this setup: spawn at this object's position under
            // temp_objs_layer, face its direction, and keep the entity and animator for later
            // movement.
            GameObject god_obj = Instantiate(god_prefab);
            god_obj.transform.position = transform.position;
            god_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            god_entity = god_obj.GetComponent<Entity>();
            god_entity.changeDir(getDir());
            god_animator = god_obj.GetComponent<Animator>();
            god_animator.Play("Base Layer.BOW", 0);
            DamageInfo de1 = god_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Damage, tag, team and creature are filled in only when damageSourceInfo exists;
            // otherwise the projection keeps the values from its prefab.
            if (damageSourceInfo != null)
            {
                // The multiplier depends on the weapon: with atk_damage 200, the bow deals 300,
                // dual swords 60, the gun 260, a one-handed weapon 220, a two-handed weapon 400,
                // the staff 120 and the spear 140.
                de1.damage = (int)(atk_damage* 1.5f);
                de1.tag = "mDamage_collider";
                de1.attacker_team_type = team_type;
                de1.creature = damageSourceInfo.owner;
            }
            
            destroy_timer = 3f;
            yield return null;
        }

        private void Cast_Summon_DB()
        {
            StartCoroutine(Cast_Summon_DB_Process());
        }
        private IEnumerator Cast_Summon_DB_Process()
        {
            GameObject god_obj = Instantiate(god_prefab);
            god_obj.transform.position = transform.position;
            god_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            god_entity = god_obj.GetComponent<Entity>();
            god_entity.changeDir(getDir());
            god_animator = god_obj.GetComponent<Animator>();
            god_animator.Play("Base Layer.DB");
            DamageInfo de1 = god_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            if (damageSourceInfo != null)
            {
                // Dual swords use the lowest multiplier and the lowest hard_value, 5.
                de1.damage = (int)(atk_damage * 0.3f);
                de1.damage_width = 0.8f;
                de1.hard_value = 5;
                de1.tag = "mDamage_collider";
                de1.attacker_team_type = team_type;
                de1.creature = damageSourceInfo.owner;
            }
            destroy_timer = 3f;
            yield return null;

        }

        private void Cast_Summon_Gun()
        {
            StartCoroutine(Cast_Summon_Gun_Process());
        }
        private IEnumerator Cast_Summon_Gun_Process()
        {
            GameObject god_obj = Instantiate(god_prefab);
            god_obj.transform.position = transform.position;
            god_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            god_entity = god_obj.GetComponent<Entity>();
            god_entity.changeDir(getDir());
            god_animator = god_obj.GetComponent<Animator>();
            god_animator.Play("Base Layer.GUN", 0);
            DamageInfo de1 = god_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            if (damageSourceInfo != null)
            {
                de1.damage = (int)(atk_damage * 1.3f);
                de1.tag = "mDamage_collider";
                de1.attacker_team_type = team_type;
                de1.creature = damageSourceInfo.owner;
            }
            destroy_timer = 3f;
            // The bullet and the wide impact are created 0.78 seconds after the projection
            // appears.
            yield return new WaitForSeconds(0.78f);

            //影枪形态
            //弹道子弹
            GameObject gunfire_obj = Instantiate(gunfire_effect);
            gunfire_obj.transform.SetParent(ddSystem.stageCtrl.cur_stage.temp_objs_layer);
            gunfire_obj.transform.position = transform.position + new Vector3(3.2f * getDir(),1.5f,0);
            DamageInfo de2 = gunfire_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            de2.gameObject.tag = "mDamage_collider";
            de2.attacker_team_type = team_type;
            // The bullet and the impact use the hero's raw attack, not atk_damage: with attack 100
            // the bullet deals 70 and the impact 110.
            de2.damage = (int)(OwnerHero.propertiesInspector.attack * 0.7f);
            gunfire_obj.transform.GetComponent<Entity>().changeDir(getDir());
            gunfire_obj.GetComponent<Animator>().Play("fire_explode_effect");
            //弹道车
            GameObject lizi_obj = Instantiate(gun_effect);
            lizi_obj.transform.SetParent(ddSystem.stageCtrl.cur_stage.temp_objs_layer);
            // Facing right, the impact sits 3.6 units ahead and just above ground level, while the
            // bullet sits 3.2 ahead and 1.5 up.
            lizi_obj.transform.position = transform.position + new Vector3(3.6f * getDir(), 0.05f, 0);
            DamageInfo de3 = lizi_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            de3.gameObject.tag = "mDamage_collider";
            de3.attacker_team_type = team_type;
            de3.damage = (int)(OwnerHero.propertiesInspector.attack * 1.1f);
            de3.hard_value = 25;
            lizi_obj.transform.GetComponent<Entity>().changeDir(getDir());
            lizi_obj.GetComponent<Animator>().Play("Skill_wideImpact_EE_god");
        }

        private void Cast_Summon_SHW()
        {
            StartCoroutine(Cast_Summon_SHW_Process());
        }
        private IEnumerator Cast_Summon_SHW_Process()
        {
            GameObject god_obj = Instantiate(god_prefab);
            god_obj.transform.position = transform.position;
            god_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            god_entity = god_obj.GetComponent<Entity>();
            god_entity.changeDir(getDir());
            god_animator = god_obj.GetComponent<Animator>();
            god_animator.Play("Base Layer.SHW");
            DamageInfo de1 = god_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            if (damageSourceInfo != null)
            {
                de1.damage = (int)(atk_damage * 1.1f);
                de1.damage_width = 0.6f;
                de1.hard_value = 15;
                de1.tag = "mDamage_collider";
                de1.attacker_team_type = team_type;
                de1.creature = damageSourceInfo.owner;
            }
            destroy_timer = 3f;
            yield return null;
        }

        private void Cast_Summon_THW()
        {
            StartCoroutine(Cast_Summon_THW_Process());
        }
        private IEnumerator Cast_Summon_THW_Process()
        {
            GameObject god_obj = Instantiate(god_prefab);
            god_obj.transform.position = transform.position;
            god_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            god_entity = god_obj.GetComponent<Entity>();
            god_entity.changeDir(getDir());
            god_animator = god_obj.GetComponent<Animator>();
            god_animator.Play("Base Layer.THW");
            DamageInfo de1 = god_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            if (damageSourceInfo != null)
            {
                // The two-handed weapon has the highest multiplier and shares the widest
                // damage_width with the spear.
                de1.damage = (int)(atk_damage * 2.0f);
                de1.damage_width = 1f;
                de1.hard_value = 25;
                de1.tag = "mDamage_collider";
                de1.attacker_team_type = team_type;
                de1.creature = damageSourceInfo.owner;
            }
            destroy_timer = 3f;
            yield return null;
        }

        private void Cast_Summon_Staff()
        {
            StartCoroutine(Cast_Summon_Staff_Process());
        }
        private IEnumerator Cast_Summon_Staff_Process()
        {
            GameObject god_obj = Instantiate(god_prefab);
            god_obj.transform.position = transform.position;
            god_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            god_entity = god_obj.GetComponent<Entity>();
            god_entity.changeDir(getDir());
            god_animator = god_obj.GetComponent<Animator>();
            god_animator.Play("Base Layer.STAFF");
            DamageInfo de1 = god_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            if (damageSourceInfo != null)
            {
                de1.damage = (int)(atk_damage * 0.6f);
                de1.damage_width = 0.6f;
                de1.hard_value = 25;
                de1.tag = "mDamage_collider";
                de1.attacker_team_type = team_type;
                de1.creature = damageSourceInfo.owner;
            }
            destroy_timer = 3f;
            //9帧
            yield return new WaitForSeconds(0.6f);
            // Eight offsets around this object: left and right by 3, up and down by 1.3, and four
            // diagonals at ±1.5 horizontally and ±1 vertically; one bullet is spawned at each, 0.6
            // seconds after the summon.
            List<Vector3> benji = new List<Vector3>();
            benji.Add(new Vector3(-3,0,0));
            benji.Add(new Vector3(3, 0, 0));
            benji.Add(new Vector3(0, 1.3f,0));
            benji.Add(new Vector3(0, -1.3f, 0));
            benji.Add(new Vector3(-1.5f, 1f, 0));
            benji.Add(new Vector3(1.5f, 1f, 0));
            benji.Add(new Vector3(-1.5f, -1f, 0));
            benji.Add(new Vector3(1.5f, -1f, 0));
            for (int i = 0; i < benji.Count; i++)
            {
                //子弹
                GameObject staff_obj = Instantiate(staff_effect);
                staff_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                staff_obj.transform.position = transform.position + benji[i];
                DamageInfo de2 = staff_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                de2.transform.tag = "mDamage_collider";
                de2.attacker_team_type = team_type;
                // Each staff bullet deals the full raw attack, independent of atk_damage_factor.
                de2.damage = OwnerHero.propertiesInspector.attack;
                de2.hard_value = 15;
                de2.damage_width = 0.8f;
                // Electrical debuff strength uses integer division: attack 23 gives 23/5+1 = 5.
                de2.debuff_obj = DebuffInfo.GetDebuffInfoByType(DebuffType.Electrical, OwnerHero.propertiesInspector.attack/5+1, -1f, -1f);
            }
        }

        //突刺攻击
        private void Cast_Summon_Spear()
        {
            StartCoroutine(Cast_Summon_Spear_Process());
        }

        private IEnumerator Cast_Summon_Spear_Process()
        {
            GameObject god_obj = Instantiate(god_prefab);
            god_obj.transform.position = transform.position;
            god_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            god_entity = god_obj.GetComponent<Entity>();
            god_entity.changeDir(getDir());
            god_animator = god_obj.GetComponent<Animator>();
            god_animator.Play("Base Layer.SPEAR");
            DamageInfo de1 = god_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            if (damageSourceInfo != null)
            {
                // The spear multiplier is 0.7, with damage_width 1 and hard_value 15.
                de1.damage = (int)(atk_damage * 0.7f);
                de1.damage_width = 1f;
                de1.hard_value = 15;
                de1.tag = "mDamage_collider";
                de1.attacker_team_type = team_type;
                de1.creature = damageSourceInfo.owner;
            }
            //10帧第一次突刺
            destroy_timer = 3f;
            //9帧
            yield return new WaitForSeconds(0.63f);
            // Timer starts at 2 from its initializer, so the spear moves from the start; setting
            // it to 0.13 here stops movement near 0.76 seconds, and the second refill at about
            // 0.93 seconds gives another 0.13-second push.
            timer = 0.13f;
            yield return new WaitForSeconds(0.3f);
            timer = 0.13f;
        }

        /********save**********/
        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            // The spawned projections and bullets are not saved, only the values used to build and
            // move them.
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("atk_damage_factor", atk_damage_factor);
            saveDict.SetAttribute("atk_damage", atk_damage);
            saveDict.SetAttribute("isOver", isOver);
            saveDict.SetAttribute("timer", timer);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("atk_damage_factor", out atk_damage_factor);
            saveDict.TryGetAttribute("atk_damage", out atk_damage);
            saveDict.TryGetAttribute("isOver", out isOver);
            saveDict.TryGetAttribute("timer", out timer);
        }

    }

}
