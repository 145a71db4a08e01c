/*
 * A networked skill object that turns both of the owner's weapon effect sprites red and heals the
 * owner once if the owner's attack lands on a living monster within a short window. InitExtraObj
 * sets this object's own damage from the owner's attack, sets destroy_timer to 3 seconds and
 * subscribes to character-attack events. Update counts duration_timer down from 0.6 seconds. Once
 * the timer goes negative, Update sets the sprites back to white and onNotify ignores further
 * hits. DestroyObj unsubscribes, and the save state keeps the factors, the remaining window and
 * the one-shot flag.
 */
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class Skill_Phatom_Atk : ExtraObjInNet, Observer
    {
        public float recovery_percent;
        public float damage_factor;
        public ParticleSystem hit_ps;

        /// <summary>
        /// Counted down in Update and checked in onNotify, so an attack event that arrives after it
        /// drops below zero gives no heal.
        /// </summary>
        private float duration_timer = 0.6f;//几秒时间用来判定命中

        /// <summary>
        /// Set on the first qualifying hit so the heal, particles and sound happen at most once per
        /// skill object.
        /// </summary>
        bool isOver = false;

        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            base.Update();
            if (duration_timer >= 0)
            {
                duration_timer -= Time.deltaTime;
            }
            else
            {
                // Once the window has passed, both sprites are set back to white on every later
                // frame, not only once, until the object is gone.
                this.owner_net.transform.Find("noumenon/Rhand/Rweapon/Reffect").GetComponent<SpriteRenderer>().color = Color.white;
                this.owner_net.transform.Find("noumenon/Lhand/Lweapon/Leffect").GetComponent<SpriteRenderer>().color = Color.white;
            }
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            Creature creature = this.owner_net.GetComponent<Creature>();
            DamageInfo h_damage_info = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            // Example: attack 120 with damage_factor 1.5 gives 180, and the int cast truncates any
            // fraction.
            h_damage_info.damage = (int)(creature.propertiesInspector.attack * damage_factor);
            destroy_timer = 3.0f;
            // From here on onNotify receives every character attack, and DestroyObj removes the
            // subscription again.
            CharacterAttackSub.GetInstance().addObserver(this);
            this.owner_net.transform.Find("noumenon/Rhand/Rweapon/Reffect").GetComponent<SpriteRenderer>().color = Color.red;
            this.owner_net.transform.Find("noumenon/Lhand/Lweapon/Leffect").GetComponent<SpriteRenderer>().color = Color.red;
        }

        protected override void DestroyObj()
        {
            base.DestroyObj();
            ClearSelfFromSub();
        }

        public void onNotify(ObEvent obEvent)
        {
            if (isOver)
            {
                return;
            }
            if (this.owner_net == null)
            {
                return;
            }
            if (duration_timer < 0)
            {
                return;
            }
            if (obEvent.type == ObEventType.CharacterAttack)
            {
                AttackInfo attackInfo = (AttackInfo)obEvent.obj;
                // The attacker is matched by name against the owner's transform name, so an
                // attacker with the same name also counts.
                if (attackInfo.attacker.name.Equals(this.owner_net.transform.name))
                {
                    Monster deadMonster = attackInfo.injurer.GetComponent<Monster>();
                    // Only a living monster triggers the heal, and a hit on anything without a
                    // Monster component is ignored.
                    if (deadMonster != null && deadMonster.IsAlive)
                    {
                        isOver = true;
                        hit_ps.Play();
                        Hero _owner = this.owner_net.GetComponent<Hero>();
                        // recovery_percent is used as a plain multiplier. Example: attack 200 with
                        // 0.1 heals 20 HP, and the same value is shown as a number over the owner.
                        int recovery_value = (int)(_owner.propertiesInspector.attack * this.recovery_percent);
                        _owner.propertiesInspector.CurrentHp += recovery_value;
                        _owner.DamageValueShow(recovery_value, false, Debuff.DebuffType.None);
                        //拾取治愈的特效
                        GameObject getSupplyEffect999 = ddSystem.effectsMgr.getEffectByName("getSupplyEffect");
                        // The supply effect is parented to this skill object but placed at the
                        // owner's position.
                        getSupplyEffect999.transform.parent = this.transform;
                        getSupplyEffect999.transform.position = _owner.transform.position;
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.pickup_supply.ToString(), false, false, true);
                    }
                }
            }
        }

        public void ClearSelfFromSub()
        {
            CharacterAttackSub.GetInstance().removeObserver(this);
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("recovery_percent", this.recovery_percent);
            saveDict.SetAttribute("damage_factor", this.damage_factor);
            // Saving the remaining window means a restored object keeps the time left for a hit
            // instead of restarting at 0.6 seconds.
            saveDict.SetAttribute("duration_timer", this.duration_timer);
            saveDict.SetAttribute("isOver", this.isOver);
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("recovery_percent",out recovery_percent);
            saveDict.TryGetAttribute("damage_factor", out damage_factor);
            saveDict.TryGetAttribute("duration_timer", out duration_timer);
            saveDict.TryGetAttribute("isOver", out isOver);
        }
    }
}
