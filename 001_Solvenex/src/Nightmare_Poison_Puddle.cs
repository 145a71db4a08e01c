/*
 * Runs a poison area that crossfades to its end animation after loop_duration seconds and hurts
 * heroes standing in it. A collider tagged hero_shadow that enters is damaged at once and recorded
 * with the real time. Update damages each recorded creature again once a second has passed since
 * its stamp, and leaving removes it. Saving stores the remaining duration, and restoring restarts
 * the countdown from it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using OPS.Obfuscator.Attribute;
using DrareRix;

namespace Solvenex
{
    public class Nightmare_Poison_Puddle : Entity
    {
        [SerializeField]
        private float loop_duration = 5;
        private int loop_times;
        protected Animator _animator;
        /// <summary>
        /// Maps each creature inside to the realtimeSinceStartup of its last hit.
        /// </summary>
        private Dictionary<Creature, float> creatureTriggerTimeDict;
        private Coroutine destroyCoroutine;
        protected override void Start()
        {
            base.Start();
            loop_times = 0;
            _animator = GetComponent<Animator>();
            creatureTriggerTimeDict = new Dictionary<Creature, float>();
            destroyCoroutine = StartCoroutine(DelayDestroy());
        }

        IEnumerator DelayDestroy(){
            // Uses scaled Time.deltaTime, while damage ticks use unscaled real time, so time scale
            // changes affect only the duration.
            while (loop_duration > 0){
                loop_duration -= Time.deltaTime;
                yield return null;
            }
            _animator.CrossFade("Base Layer.end", 0.1f);
        }

        protected override void Update(){
            base.Update();
            List<Creature> dicKey = new List<Creature>();   
            // Example: entering at 10.0 hits at once, and the first Update at or after 11.0 hits
            // again and restamps. Stamps are updated after the loop, not while the keys are being
            // enumerated.
            foreach (var key in creatureTriggerTimeDict.Keys)
            {
                if (key != null && Time.realtimeSinceStartup - creatureTriggerTimeDict[key] >=1.0f)
                {
                    DamageInPuddle(key);
                    dicKey.Add(key);

                }
            }   
            for(int i = 0; i < dicKey.Count; i++){     
                creatureTriggerTimeDict[dicKey[i]] = Time.realtimeSinceStartup;
            }

        }


        [DoNotRename]
		private void OnTriggerEnter2D(Collider2D other){
            Debug.LogWarning("enter");
			if(other.gameObject.CompareTag("hero_shadow")){
                Creature other_creature = other.transform.GetComponentInParent<Creature>();
                // A creature already present is not added or hit again, so a second entry while
                // inside deals no extra hit.
                if (!creatureTriggerTimeDict.ContainsKey(other_creature))
                {
                    creatureTriggerTimeDict.Add(other_creature, Time.realtimeSinceStartup);                    
                    DamageInPuddle(other_creature);
                }
			}
		}

        private void OnTriggerExit2D(Collider2D other){
			if(other.gameObject.CompareTag("hero_shadow")){
                Creature other_creature = other.transform.GetComponentInParent<Creature>();
                if (creatureTriggerTimeDict.ContainsKey(other_creature))
                {
                    creatureTriggerTimeDict.Remove(other_creature);                  
                }
			}
		}

        private void DamageInPuddle(Creature other_creature){
            Debug.LogWarning("BBB");
            if (other_creature != null)
                {
                    var effObj = ddSystem.effectsMgr.getEffectByName("beHitPoison");
                    if (effObj!=null)
                    {
                        Transform eff_parent = other_creature.NoumenonTransform;
                        effObj.transform.SetParent(eff_parent);
                        // The offset cancels the noumenon's local x and lowers the effect by
                        // BodyHeight; the effect faces the puddle's direction.
                        effObj.transform.localPosition=new Vector3(-eff_parent.transform.localPosition.x, -other_creature.BodyHeight, 0);
                        effObj.GetComponent<Entity>().changeDir(getDir());
                    }

                    
                    // 5% of max HP, truncated: 340 gives 17, 50 gives 2.
                    int _hp = (int)(other_creature.propertiesInspector.maxHp * 0.05f);
                    other_creature.DamageCalculateByDebuff(_hp,null);
                    other_creature.DamageValueShow(-_hp, false,Debuff.DebuffType.None);
                    other_creature.HardValueHandle(0, 0, new Vector3(-other_creature.getDir(), 0, 0), 0.2f, 10, 0.8f);
                }
        }

        public override void SetSaveState (DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState (saveDict);
            saveDict.SetAttribute(nameof(loop_duration), loop_duration);
        }

        public override void RestoreState (DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState (saveDict);
            saveDict.TryGetAttribute(nameof(loop_duration), out loop_duration);
            // Restarting makes the countdown resume from the restored loop_duration instead of
            // running a second coroutine alongside.
            StopCoroutine(destroyCoroutine);
            destroyCoroutine = StartCoroutine(DelayDestroy());
        }

    }
}
