/*
 * After a monster hits the owner, lowers that monster's attack damage and move speed factors by
 * 0.3 each and attaches a visual effect to it. The item listens to the after-attack subject. A
 * list of monsters already affected keeps any monster from being weakened twice.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Solvenex
{
    /// <summary>
    /// 宁神油：受到怪物攻击后 使攻击者的伤害/速度下降30%
    /// </summary>
    public class PotionOfPacification : PropTreasure, Observer
    {
        public GameObject effect_prefab;

        /// <summary>
        /// Monsters already weakened by this item; used to apply the debuff once per monster.
        /// </summary>
        private List<Monster> effect_monster_list = new List<Monster>();

        void OnDestroy()
        {
            ClearSelfFromSub();
        }

        protected override void PickUp()
        {
            base.PickUp();

            CharacterBeAttackedAfterSub.GetInstance().addObserver(this);
        }

        public void ClearSelfFromSub()
        {
            CharacterBeAttackedAfterSub.GetInstance().removeObserver(this);
        }

        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.CharacterBeAttackedAfter)
            {
                if (props.Owner == null)
                    return;

                AttackInfo attackInfo = (AttackInfo)obEvent.obj;
                // Acts only when the owner is the one hit, matched by name, and an attacker
                // exists.
                if (attackInfo.injurer != null && 
                    attackInfo.injurer.name.Equals(props.Owner.transform.name) && 
                    attackInfo.attacker != null)
                {
                    Monster curMonster = attackInfo.attacker.GetComponent<Monster>();
                    if (curMonster != null)
                    {
                        Debug.LogWarning("monster atk hero : " + curMonster.gameObject.name);
                        TriggerEffect(curMonster);
                    }
                }
            }
        }


        void TriggerEffect(Monster monster)
        {
            // List.Remove drops only the first null entry, if there is one, before the membership
            // check.
            effect_monster_list.Remove(null);
            
            if (effect_monster_list.Contains(monster))
                return;

            // Monsters that opt out of debuffs are skipped without being listed, so they are
            // checked again on later hits.
            if(monster.m_isEffectByDebuff == false)
                return;
            
            Debug.LogWarning("TriggerEffect PotionOfPacification");
            
            effect_monster_list.Add(monster);
            // Subtracts from the current factor rather than setting it: 1.0 becomes 0.7.
            monster.attack_damage_factor -= 0.3f;
            monster.moveSpeed_factor -= 0.3f;
                
            GameObject effect = GameObject.Instantiate(effect_prefab);
            if (effect != null)
            {
                effect.transform.parent = monster.transform;
                // Parents the effect to the monster so it follows it, placed slightly below its
                // origin.
                effect.transform.localPosition = new Vector3(0, -0.1f, 0);
                effect.transform.localScale = Vector3.one;
            }
        }
    }
}
