/*
 * Buffs heroes standing in a totem's trigger and removes the buffs after they leave or when the
 * totem is destroyed. A collider tagged hero_shadow identifies a hero through its parent Creature.
 * On the first stay, the hero joins creatureList, and BeBerserker raises three factors and
 * attaches effect objects keyed by NetId. Leaving starts one DelayOver per hero, which after 2 s
 * destroys that hero's effects, reverses the factors and removes it from the list. OnDestroy
 * undoes every hero still listed at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class BerserkerTotemCollider : Entity
    {
        /// <summary>
        /// A hero stays listed until its DelayOver ends. Re-entering within those 2 s is ignored,
        /// and a later stay adds the hero back.
        /// </summary>
        private List<Creature> creatureList;
        private DamageInfo damageInfo;
        public GameObject inspire_effect_prefab;
        public GameObject inspire_halo_prefab;
        /// <summary>
        /// Effect and halo per hero NetId, destroyed when that hero's buff ends.
        /// </summary>
        private Dictionary<int, GameObject> inspire_effect_obj;
        private Dictionary<int, GameObject> inspire_halo_obj;
        private string berserker_effect_name = "getBerserkerBuff";
        private List<int> inspired_hero_id;
        /// <summary>
        /// Holds only the most recently started DelayOver, and is cleared when any delay finishes.
        /// </summary>
        private IEnumerator delayOver_enumerator;
        /// <summary>
        /// HashSet.Add returns false for a hero already waiting, so a second delay is never started
        /// for it.
        /// </summary>
        private HashSet<Creature> pendingOver_creatures = new HashSet<Creature>();
        public float speedAdd_factor;
        public float damageAdd_factor;
        private bool isRunning = false;

        protected override void Start()
        {
            base.Start();
            damageInfo = transform.GetComponent<DamageInfo>();
            // Sets a fixed damage of 10 on this object's DamageInfo.
            damageInfo.damage = 10;
            inspire_effect_obj = new Dictionary<int, GameObject>();
            inspire_halo_obj = new Dictionary<int, GameObject>();
            inspired_hero_id = new List<int>();
            delayOver_enumerator = null;
            creatureList = new List<Creature>();
            creatureList.Clear();
        }

        protected override void Update()
        {
            base.Update();
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            if (other.gameObject.CompareTag("hero_shadow"))
            {
                Creature other_creature = other.transform.parent.GetComponent<Creature>();
                // OnTriggerStay2D fires every physics step; this check buffs each hero once per
                // stay.
                if (creatureList.Contains(other_creature)) return;
                creatureList.Add(other_creature);
                BeBerserker(other_creature);
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.gameObject.CompareTag("hero_shadow"))
            {
                Creature other_creature = other.transform.parent.GetComponent<Creature>();
                if (creatureList.Contains(other_creature)) //if creatureList has removed when totem is dead.
                {
                    BerserkerOver(other);
                }
            }
        }


        private void BeBerserkerCirculate()
        {
            // isRunning lets the repeating coroutine start only once per totem.
            if (isRunning) return;
            isRunning = true;
            StartCoroutine(BeRecoverManyTimesDelay());
        }

        private IEnumerator BeRecoverManyTimesDelay()
        {
            while (true)
            {
                // Each 0.5 s pass calls BeBerserker again on every listed hero, multiplying the
                // factors again.
                for (int i = 0; i < creatureList.Count; i++)
                {
                    BeBerserker(creatureList[i]);
                }
                yield return new WaitForSeconds(0.5f);
            }
        }

        private void BeBerserker(Creature other)
        {
            Creature _creature = other;
            if (_creature != null)
            {
                GameObject effect_buff = ddSystem.effectsMgr.getEffectByName(berserker_effect_name);
                if (effect_buff != null)
                {
                    Transform parent = _creature.NoumenonTransform;
                    effect_buff.transform.parent = parent;
                    effect_buff.transform.localPosition = new Vector3(-parent.transform.localPosition.x, -_creature.BodyHeight, 0);
                }
                // For example, factor 1.5 multiplies animation speed by 1.5 and adds 0.5 to
                // moveSpeed_factor. The reversal divides by the same factors and subtracts the
                // same 0.5.
                _creature.multiplyAnimSpeedFactor(speedAdd_factor);
                _creature.moveSpeed_factor += speedAdd_factor - 1;
                _creature.attack_damage_factor *= damageAdd_factor;

                GameObject inspireEffect = GameObject.Instantiate(inspire_effect_prefab);
                // Only the first effect per NetId is recorded and attached to the tip, so
                // DelayOver can find and destroy it.
                if (!inspire_effect_obj.ContainsKey(other.NetId))
                {
                    inspire_effect_obj.Add(other.NetId, inspireEffect);
                    inspireEffect.transform.name = inspire_effect_prefab.transform.name;
                    inspireEffect.transform.parent = _creature.tip;
                    inspireEffect.transform.localPosition = new Vector3(0, 0.3f, -0.1f);
                    inspireEffect.transform.localScale = inspire_effect_prefab.transform.localScale;
                    inspireEffect.transform.localRotation = inspire_effect_prefab.transform.localRotation;
                }


                GameObject inspireHalo = GameObject.Instantiate(inspire_halo_prefab);
                if (!inspire_halo_obj.ContainsKey(other.NetId))
                {
                    inspire_halo_obj.Add(other.NetId, inspireHalo);
                    inspireHalo.transform.name = inspire_halo_prefab.transform.name;
                    inspireHalo.transform.parent = _creature.transform;
                    inspireHalo.transform.localPosition = new Vector3(0, 0.16f, 0.1f);
                    inspireHalo.transform.localScale = inspire_halo_prefab.transform.localScale;
                    inspireHalo.transform.localRotation = inspire_halo_prefab.transform.localRotation;
                }
            }
        }

        private void BerserkerOver(Collider2D other)
        {
            // Each hero who leaves gets its own delayed removal; a hero whose removal is already
            // pending is not queued again.
            Creature other_creature = other.transform.GetComponentInParent<Creature>();
            // StartCoroutine needs an active GameObject, so an inactive totem starts no delay.
            if (gameObject.activeInHierarchy && pendingOver_creatures.Add(other_creature))
            {
                delayOver_enumerator = DelayOver(other);
                StartCoroutine(delayOver_enumerator);
            }
            else
            {
                return;
            }
        }

        private IEnumerator DelayOver(Collider2D other)
        {
            // The creature is resolved before the wait. If it is destroyed meanwhile, Unity's null
            // check skips the reversal, but list cleanup still runs.
            Creature other_creature = other.transform.GetComponentInParent<Creature>();
            yield return new WaitForSeconds(2.0f);
            if (other_creature != null)
            {
                if (inspire_halo_obj.ContainsKey(other_creature.NetId) && inspire_halo_obj[other_creature.NetId] != null)
                {
                    // Detaching removes the halo from the hero at once, since Destroy completes
                    // only at the end of the frame.
                    inspire_halo_obj[other_creature.NetId].transform.parent = null;
                    Destroy(inspire_halo_obj[other_creature.NetId]);
                }
                if (inspire_effect_obj.ContainsKey(other_creature.NetId) && inspire_effect_obj[other_creature.NetId] != null)
                {
                    inspire_effect_obj[other_creature.NetId].transform.parent = null;
                    Destroy(inspire_effect_obj[other_creature.NetId]);
                }
                
                inspire_halo_obj.Remove(other_creature.NetId);
                inspire_effect_obj.Remove(other_creature.NetId);
                other_creature.multiplyAnimSpeedFactor(1f / speedAdd_factor);
                other_creature.moveSpeed_factor -= speedAdd_factor - 1;
                other_creature.attack_damage_factor /= damageAdd_factor;
            }
            // Removing the hero here lets its next OnTriggerStay2D add and buff it again.
            if (creatureList.Contains(other_creature))
            {
                creatureList.Remove(other_creature);
            }
            pendingOver_creatures.Remove(other_creature);
            delayOver_enumerator = null;
        }

        /// <summary>
        /// Same reversal as DelayOver, without the wait or detaching.
        /// </summary>
        private void BerserkerOverImmediately(Creature other)
        {
            Creature _other = other;
            if (_other != null)
            {
                if (inspire_halo_obj.ContainsKey(_other.NetId) && inspire_halo_obj[_other.NetId] != null)
                {
                    Destroy(inspire_halo_obj[_other.NetId]);
                }
                if (inspire_effect_obj.ContainsKey(_other.NetId) && inspire_effect_obj[_other.NetId] != null)
                {
                    Destroy(inspire_effect_obj[_other.NetId]);
                }
                inspire_halo_obj.Remove(_other.NetId);
                inspire_effect_obj.Remove(_other.NetId);
                _other.multiplyAnimSpeedFactor(1f / speedAdd_factor);
                _other.moveSpeed_factor -= speedAdd_factor - 1;
                _other.attack_damage_factor /= damageAdd_factor;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Heroes still waiting in DelayOver remain in creatureList, and their coroutines stop
            // with this object, so this loop undoes their buffs.
            for (int i = 0; i <= creatureList.Count - 1; ++i)
            {
                BerserkerOverImmediately(creatureList[i]);
            }
            creatureList.Clear();
            inspire_effect_obj.Clear();
            inspire_halo_obj.Clear();
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("isRunning", isRunning);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("isRunning", out isRunning);
        }
    }
}
