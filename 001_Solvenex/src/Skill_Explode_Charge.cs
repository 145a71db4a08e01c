/*
 * Gives the hero weapon-charge blasts for a limited number of the hero's attacks. InitExtraObj
 * finds up to two charge particle systems under the hero's weapon paths, starts them, and
 * subscribes to CharacterAttackSub. After that, onNotify handles each attack event from this hero:
 * it spawns a damaging effect at the struck target, then closes a 0.3-second gate that Update
 * reopens. When the blast count reaches active_times, the effects stop, the subscription ends and
 * destroy_timer drops to 0.5. The save methods write and read back the counters and gate so a
 * restored charge resumes mid-sequence.
 */
using DrareRix;
using ND;
using UnityEngine;

namespace Solvenex
{
    public class Skill_Explode_Charge : ExtraObjInNet, Observer
    {

        /// <summary>
        /// Number of blasts before the charge ends; with 3, the third qualifying attack sets
        /// isOver.
        /// </summary>
        public int active_times;//引爆次使数
        public float damage_factor;//伤害系数
        public string explode_effect_name;//爆炸特效名

        /// <summary>
        /// Each path is searched under the hero transform for a WeaponImbue with a
        /// noumenon/explode_charge child; if any step is missing, that particle system stays null.
        /// </summary>
        public string weapon_path;
        public string weapon_path_option;//主武器和副武器充能特效节点路径
        private HeroBase hero;
        private ParticleSystem explode_charge_ps;//主武器充能特效系统
        private ParticleSystem explode_charge_ps_option;//副武器充能特效系统

        /// <summary>
        /// Counts the blasts fired so far and is compared against active_times after each one.
        /// </summary>
        private int active_timer = 0;//引爆计数
        private bool isOver = false;

        /// <summary>
        /// Blocks blasts while false; each blast clears it and Update sets it back once
        /// canActive_timer goes below zero.
        /// </summary>
        private bool canActive = false;//冷却
        private float canActive_timer = 0;

        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            // The hero is looked up here and used both to find the weapon nodes and, later, to
            // match attack events by name.
            hero = owner_net.GetComponent<HeroBase>();
            Transform weapon_obj = hero.transform.Find(weapon_path);
            if (weapon_obj != null)
            {
                var weapon_imbue = weapon_obj.GetComponentInChildren<WeaponImbue>();
                if (weapon_imbue != null)
                {
                    var ec_obj = weapon_imbue.transform.Find("noumenon/explode_charge");
                    if (ec_obj != null)
                    {
                        explode_charge_ps = ec_obj.GetComponent<ParticleSystem>();
                    }
                }
            }
            Transform weapon_obj_option = hero.transform.Find(weapon_path_option);
            if (weapon_obj_option != null)
            {
                var weapon_imbue_option = weapon_obj_option.GetComponentInChildren<WeaponImbue>();
                if (weapon_imbue_option != null)
                {
                    var ec_obj_option = weapon_imbue_option.transform.Find("noumenon/explode_charge");
                    if (ec_obj_option != null)
                    {
                        explode_charge_ps_option = ec_obj_option.GetComponent<ParticleSystem>();
                    }
                }
            }
            //充能效果
            if (explode_charge_ps != null)
            {
                explode_charge_ps.Play();
                var main = explode_charge_ps.main;
                main.startLifetime = main.startLifetime;
            }
            if (explode_charge_ps_option != null)
            {
                explode_charge_ps_option.Play();
                var main = explode_charge_ps_option.main;
                main.startLifetime = main.startLifetime;
            }
            // Subscribing last means attack events are handled only after both particle systems
            // have been resolved.
            CharacterAttackSub.GetInstance().addObserver(this);
            //冷却计时
            canActive = true;
            // Starts at 10 and is replaced by 0.5 when the charges run out or no charge effect
            // exists.
            destroy_timer = 10f;
        }

        protected override void Update()
        {
            base.Update();
            if (!IsInitOver)
            {
                return;
            }
            //冷却计时
            if (!canActive)
            {
                // Counts down from the 0.3 set on each blast, so a new blast can fire roughly 0.3
                // seconds after the previous one.
                canActive_timer -= Time.deltaTime;
                if (canActive_timer < 0)
                {
                    canActive = true;
                }
            }
        }

        //check attack
        public void onNotify(ObEvent obEvent)
        {
            // Called by CharacterAttackSub for each event; it ignores everything once finished or
            // while the cooldown gate is closed.
            if (isOver)
            {
                return;
            }
            if (!canActive)
            {
                return;
            }
            if (obEvent.type == ObEventType.CharacterAttack)
            {
                AttackInfo attackInfo = (AttackInfo)obEvent.obj;
                if (attackInfo != null)
                {
                    // The attacker is matched to the hero by transform name, so attacks by other
                    // characters do not trigger a blast.
                    if (attackInfo.attacker != null && attackInfo.attacker.name.Equals(hero.transform.name))
                    {
                        // If neither weapon has a charge effect, the else branch ends the skill on
                        // the hero's first attack without spawning anything.
                        if (explode_charge_ps != null || explode_charge_ps_option != null)
                        {
                            //根据攻击位置播露头特效
                            GameObject effect_obj = ddSystem.effectsMgr.getEffectByName(explode_effect_name);
                            // The blast appears at the struck target's position and faces the
                            // hero's direction.
                            effect_obj.transform.position = attackInfo.injurer.position;
                            effect_obj.GetComponent<Entity>().changeDir(hero.getDir());
                            DamageInfo effectDI = effect_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                            // FallenHunter heroes get the eDamage_collider tag and every other
                            // hero gets mDamage_collider.
                            if (hero is FallenHunter)
                            {
                                effectDI.tag = "eDamage_collider";
                            }
                            else
                            {
                                effectDI.tag = "mDamage_collider";
                            }
                            // The value is truncated: attack 33 with damage_factor 1.5 gives 49.5,
                            // stored as 49.
                            effectDI.damage = (int)(hero.propertiesInspector.attack * damage_factor);
                            effectDI.attacker_team_type = team_type;
                            // Closing the gate before counting keeps one attack event from
                            // producing more than one blast.
                            canActive = false;
                            canActive_timer = 0.3f;
                            active_timer++;
                            if (active_timer >= active_times)//引爆结束
                            {
                                isOver = true;
                                if (explode_charge_ps != null)
                                {
                                    explode_charge_ps.Stop();
                                }
                                if (explode_charge_ps_option != null)
                                {
                                    explode_charge_ps_option.Stop();
                                }
                                CharacterAttackSub.GetInstance().removeObserver(this);
                                // Returning here skips any further work for this event once the
                                // final blast has fired.
                                destroy_timer = 0.5f;
                                return;
                            }

                        }
                        else
                        {
                            isOver = true;
                            CharacterAttackSub.GetInstance().removeObserver(this);
                            destroy_timer = 0.5f;
                        }
                    }
                }
            }
        }

        protected override void DestroyObj()
        {
            base.DestroyObj();
            // Stops both charge effects even when the object is removed before every blast was
            // used.
            if (explode_charge_ps != null)
            {
                explode_charge_ps.Stop();
            }
            if (explode_charge_ps_option != null)
            {
                explode_charge_ps_option.Stop();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribes again in case the object is destroyed while still registered.
            ClearSelfFromSub();
        }

        public void ClearSelfFromSub()
        {
            CharacterAttackSub.GetInstance().removeObserver(this);
        }

        /********save**********/
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // Writes nine values; the three strings go through ParseToLudeoNull, and RestoreState
            // reverses that with ParseFromLudeoNull under the same keys.
            saveDict.SetAttribute("active_times", active_times);
            saveDict.SetAttribute("damage_factor", damage_factor);
            saveDict.SetAttribute("explode_effect_name", Utility.ParseToLudeoNull(explode_effect_name));
            saveDict.SetAttribute("weapon_path", Utility.ParseToLudeoNull(weapon_path));
            saveDict.SetAttribute("weapon_path_option", Utility.ParseToLudeoNull(weapon_path_option));
            saveDict.SetAttribute("active_timer", active_timer);
            saveDict.SetAttribute("isOver", isOver);
            saveDict.SetAttribute("canActive", canActive);
            saveDict.SetAttribute("canActive_timer", canActive_timer);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            // The hero and particle systems are not stored and are only looked up in InitExtraObj.
            saveDict.TryGetAttribute("active_times", out active_times);
            saveDict.TryGetAttribute("damage_factor", out damage_factor);
            saveDict.TryGetAttribute("explode_effect_name", out string _relativePath);
            explode_effect_name = Utility.ParseFromLudeoNull(_relativePath);
            saveDict.TryGetAttribute("weapon_path", out string __relativePath);
            weapon_path = Utility.ParseFromLudeoNull(__relativePath);
            saveDict.TryGetAttribute("weapon_path_option", out string ___relativePath);
            weapon_path_option = Utility.ParseFromLudeoNull(___relativePath);
            saveDict.TryGetAttribute("active_timer", out active_timer);
            saveDict.TryGetAttribute("isOver", out isOver);
            saveDict.TryGetAttribute("canActive", out canActive);
            saveDict.TryGetAttribute("canActive_timer", out canActive_timer);
        }
    }

}
