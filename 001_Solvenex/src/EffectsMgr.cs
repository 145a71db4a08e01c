/*
 * Pools effect GameObjects by name. getEffectByName returns a cached inactive instance or
 * instantiates the matching prefab, and tracks it in effects_working. Each Update moves at most
 * one finished effect (can_reues set) back into effects_cache, deactivated and parented under the
 * manager. A stage change destroys everything in both collections, and an oversized cache is
 * trimmed. Lookups rely on an effect's GameObject name equalling its prefab name, which is why
 * "(Clone)" is removed when a prefab is instantiated.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Solvenex
{
    public class EffectsMgr : MonoBehaviour, Observer
    {
        /// <summary>
        /// A requested name must match a prefab's name exactly for the prefab to be instantiated.
        /// </summary>
        public List<GameObject> effects_prefab = null;
        /// <summary>
        /// Effects that have been handed out and not yet returned to the cache.
        /// </summary>
        private List<Effect> effects_working = null;
        /// <summary>
        /// Inactive effects ready for reuse, grouped by GameObject name.
        /// </summary>
        private Dictionary<string, List<Effect>> effects_cache = null;
        private DDSystem ddSystem;
        void Awake()
        {
            // Registers for stage-change notices in Awake; OnDestroy removes the registration.
            StageChangedSub.getSingleton().addObserver(this);
        }

        // Use this for initialization
        void Start()
        {
            // The collections are built here, so getEffectByName, Update and onNotify need Start
            // to have run first.
            this.effects_working = new List<Effect>();
            this.effects_cache = new Dictionary<string, List<Effect>>();
            this.ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        // Update is called once per frame
        void Update()
        {
            // effects_cache.Count counts distinct names, not the cached effects themselves.
            if (this.effects_working.Count > 50 && this.effects_cache.Count > 100)
            {
                Debug.LogError("EffectsMgr: too much objs. May be a Bug!!");
            }
            // With more than 100 names cached, each list longer than 20 has its entries from index
            // 20 onward destroyed, and then the list is emptied entirely.
            if (this.effects_cache.Count > 100)
            {
                foreach (var list_effect in this.effects_cache.Values)
                {
                    if (list_effect.Count > 20)
                    {
                        for (int i = 20; i < list_effect.Count; ++i)
                        {
                            Effect t_effect = list_effect[i];
                            if (t_effect != null && t_effect.gameObject != null)
                            {
                                GameObject.Destroy(t_effect.gameObject);
                            }
                        }
                        list_effect.RemoveAll(x => true);
                    }
                }


            }
            {
                // Returns at most one finished effect per frame, the first found in
                // effects_working; others wait for later frames.
                Effect t_effect = null;
                foreach (var item in this.effects_working)
                {
                    if (item != null && item.can_reues)
                    {
                        t_effect = item;
                        break;
                    }
                }
                if (null != t_effect)
                {
                    this.effects_working.Remove(t_effect);
                    if (!this.effects_cache.ContainsKey(t_effect.name))
                    {
                        this.effects_cache.Add(t_effect.name, new List<Effect>());
                    }
                    this.effects_cache[t_effect.name].Add(t_effect);
                    // Deactivated and moved under the manager, so it stays alive for reuse.
                    t_effect.gameObject.SetActive(false);
                    t_effect.transform.parent = this.transform;
                }
                else
                {
                    this.effects_working.Remove(t_effect);
                }
            }
        }

        /// <summary>
        /// Limits copies of one effect in the same area. Working effects with this name within 3
        /// units of effPos are counted, measured against their localPosition. Above maxSameEffect,
        /// one of them is restarted and returned instead of a new one. With the default of 3, a
        /// request that finds 4 nearby picks one of those 4 at random.
        /// </summary>
        public GameObject getEffectByName(string name, Vector3 effPos, int maxSameEffect = 3)
        {
            List<Effect> t_sameEffectList = new List<Effect>();
            foreach (Effect item in this.effects_working)
            {
                if (item != null && item.name.Equals(name) && Vector3.Distance(effPos, item.transform.localPosition) < 3f)
                {
                    t_sameEffectList.Add(item);
                }
            }

            if (t_sameEffectList.Count > maxSameEffect)
            {
                int t_rd = UnityEngine.Random.Range(0, t_sameEffectList.Count);
                GameObject t_target = t_sameEffectList[t_rd].gameObject;
                Animator t_animator = t_target.GetComponent<Animator>();

                // An effect with an Animator restarts the clip that matches its name. Other names
                // with an Animator come back unchanged. Without an Animator, the effect is
                // re-enabled and its init runs again.
                if (t_animator != null)
                {
                    if (t_target.name.Equals("beSlashed_s"))
                    {
                        if (t_animator != null)
                        {
                            t_animator.Play("effect_beSlashed_s");
                        }
                    }
                    if (t_target.name.Equals("beHit"))
                    {
                        if (t_animator != null)
                        {
                            t_animator.Play("effect_beHit");
                        }
                    }
                    if (t_target.name.Equals("beStab"))
                    {
                        if (t_animator != null)
                        {
                            t_animator.Play("effect_arrow");
                        }
                    }
                    if (t_target.name.Equals("beSlashed"))
                    {
                        if (t_animator != null)
                        {
                            t_animator.Play("effect_beSlashed");
                        }
                    }
                    if (t_target.name.Equals("beSlashed_more"))
                    {
                        if (t_animator != null)
                        {
                            t_animator.Play("effect_beSlashed");
                        }
                    }
                    if (t_target.name.Equals("beScratch"))
                    {
                        if (t_animator != null)
                        {
                            t_animator.Play("effect_beScratch");
                        }
                    }
                }
                else
                {
                    Effect t_effcet = t_target.GetComponent<Effect>();
                    if (t_effcet != null)
                    {
                        t_effcet.gameObject.SetActive(true);
                        t_effcet.init();
                    }
                }


                // The reused effect is returned where it already is; effPos only serves the nearby
                // count.
                return t_target;
            }
            
            return getEffectByName(name);
        }

        public GameObject getEffectByName(string name)
        {
            if (this.effects_cache.ContainsKey(name))
            {
                // Walks the list from the end so RemoveAt does not shift entries not yet visited.
                // Destroyed effects, which compare equal to null, are dropped on the way.
                for (int i = this.effects_cache[name].Count - 1; i >= 0; --i)
                {
                    Effect t_effect = this.effects_cache[name][i];
                    if (t_effect == null)
                    {
                        this.effects_cache[name].RemoveAt(i);
                    }
                    else
                    {
                        if(t_effect.name.Equals(name))
                        {
                            //制造被设置了时间速率的特效
                            if (this.ddSystem.stageCtrl.cur_stage == null)
                            {
                                t_effect.transform.parent = null;
                            }
                            else
                            {
                                t_effect.transform.parent = this.ddSystem.stageCtrl.cur_stage.effect_layer;
                            }
                            t_effect.gameObject.SetActive(true);
                            // init runs after SetActive to restart the reused effect, which then
                            // moves from the cache to effects_working.
                            t_effect.init();
                            this.effects_cache[name].RemoveAt(i);
                            this.effects_working.Add(t_effect);
                            return t_effect.gameObject;
                        }
                    }
                }
            }
            foreach (var item in this.effects_prefab)
            {
                if (item != null && name.Equals(item.name))
                {
                    // A new instance runs init through Effect.Start, so it is not called here.
                    GameObject t_effect = GameObject.Instantiate(item);
                    //制造被设置了时间速率的特效
                    if (this.ddSystem.stageCtrl.cur_stage == null)
                    {
                        t_effect.transform.parent = null;
                    }
                    else
                    {
                        t_effect.transform.parent = this.ddSystem.stageCtrl.cur_stage.effect_layer;
                    }
                    // Removes Unity's "(Clone)" suffix so the name matches the cache key when the
                    // effect is returned.
                    t_effect.name = t_effect.name.Replace("(Clone)", "");
                    this.effects_working.Add(t_effect.GetComponent<Effect>());
                    return t_effect;
                }
            }
            // null when no prefab has this name.
            return null;
        }

        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.StageChanged)
            {
                // On a stage change every working and cached effect is destroyed and both
                // collections are emptied, so later requests instantiate from prefabs.
                for (int i = 0; i < effects_working.Count; ++i)
                {
                    Effect t_effect = effects_working[i];
                    if (t_effect != null && t_effect.gameObject != null)
                    {
                        GameObject.Destroy(t_effect.gameObject);
                    }
                }
                effects_working.Clear();

                foreach (var list_effect in this.effects_cache.Values)
                {
                    foreach(var effect in list_effect)
                    {
                        if (effect != null && effect.gameObject != null)
                        {
                            GameObject.Destroy(effect.gameObject);
                        }
                    }
                }
                effects_cache.Clear();
            }
        }

        void OnDestroy()
        {
            ClearSelfFromSub();
        }

        public void ClearSelfFromSub()
        {
            StageChangedSub.getSingleton().removeObserver(this);
        }

        public string[] getAllEffect()
        {
            // Same length and order as effects_prefab; empty prefab slots give empty strings.
            string[] t_effects = new string[effects_prefab.Count];
            for (int i = 0; i < effects_prefab.Count; ++i)
            {
                if (effects_prefab[i] != null)
                {
                    t_effects[i] = effects_prefab[i].name;
                } else
                {
                    t_effects[i] = ""; 
                }
            }
            return t_effects;
        }
    }
}
