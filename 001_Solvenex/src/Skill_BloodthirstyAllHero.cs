/*
 * Gives the same timed berserk buff to every living hero on the owner's team. InitExtraObj applies
 * the factor changes and attaches an effect to each hero, keeping heroes and effects in parallel
 * lists at the same index. Update reverts and drops each hero that died, and ends everything when
 * none are left or duration_timer passes duration. The parameterless Over is guarded by isOver, so
 * DestroyObj can call it after a normal end without reverting twice.
 */
using DrareRix;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class Skill_BloodthirstyAllHero : ExtraObjInNet
    {
        public float duration;
        public float speedAdd_factor;
        public float damageAdd_factor;
        public GameObject inspire_effect_prefab;

     
        float duration_timer;

        bool isOver;

        List<HeroBase> buffHeros = new List<HeroBase>();
        List<GameObject> inspireEffects = new List<GameObject>();

        HeroBase ownerHero;
  
        protected override void InitExtraObj()
        {
            base.InitExtraObj();
   
            if (owner_net != null)
            {
                ownerHero = owner_net.GetComponent<HeroBase>();

            }
            // With no owning hero, Over runs on empty lists, which only marks the skill over and
            // sets destroy_timer.
            if(ownerHero == null)
            {
                Over();
                return;

            }

            // FindObjectsOfType returns active objects only, so inactive heroes of the team are
            // left out.
            var objs = Object.FindObjectsOfType<HeroBase>();

            foreach (var h in objs)
            {
                // Each matching hero has speedAdd_factor - 1 added to its speed and its damage
                // multiplied by damageAdd_factor; its animation speed changes only on its owning
                // side.
                if(h.IsAlive && h.MyTeamType == ownerHero.MyTeamType)
                {
                    buffHeros.Add(h);
                    if (h.IsOwner)
                    {
                        h.multiplyAnimSpeedFactor(speedAdd_factor);
                    }
                    h.moveSpeed_factor += speedAdd_factor - 1;
                    h.attack_damage_factor *= damageAdd_factor;


                    var inspire_effect_obj = Instantiate(inspire_effect_prefab);
                    inspire_effect_obj.transform.name = inspire_effect_prefab.transform.name;
                    inspire_effect_obj.transform.parent = h.tip;
                    inspire_effect_obj.transform.localPosition = new Vector3(0, 0.3f, -0.1f);
                    inspire_effect_obj.transform.localScale = inspire_effect_prefab.transform.localScale;
                    inspire_effect_obj.transform.localRotation = inspire_effect_prefab.transform.localRotation;

                    inspireEffects.Add(inspire_effect_obj);
                }
            }

 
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

          

            // Iterates backwards so the RemoveAt inside Over(i) does not skip the next hero.
            for (int i = buffHeros.Count - 1; i >= 0; i--)
            {
                if(!buffHeros[i].IsAlive)
                {

                    Over(i);
                }

            }

            // When every buffed hero has died, the skill ends at once instead of waiting for
            // duration.
            if(buffHeros.Count == 0)
            {
                Over();
                return;
            }

            duration_timer += Time.deltaTime;
            if (duration_timer > duration)
            {
                Over();
            }
 


        }

        /// <summary>
        /// Reverts one hero and removes index i from both lists together, which keeps them aligned;
        /// i must be valid for both lists.
        /// </summary>
        void Over(int i)
        {
            var h = buffHeros[i];
            var inspire_effect_obj = inspireEffects[i];


            if (inspire_effect_obj != null)
            {
                Destroy(inspire_effect_obj);
            }
            if (h != null)
            {
                if (h.IsOwner)
                {
                    h.multiplyAnimSpeedFactor(1f / speedAdd_factor);
                }
                h.moveSpeed_factor -= speedAdd_factor - 1;
                h.attack_damage_factor /= damageAdd_factor;
            }
            buffHeros.RemoveAt(i);
            inspireEffects.RemoveAt(i);

        }

        void Over()
        {
            if (isOver)
            {
                return;
            }
            isOver = true;
            Debug.LogWarning("Skill_BloodthirstyAllHero Over");


            // Iterates backwards again, so each RemoveAt leaves lower indices in place.
            for (int i = buffHeros.Count - 1; i >= 0; i--)
            {
                Over(i);

            }




            destroy_timer = 1;
        }

        /// <summary>
        /// Over runs before base.DestroyObj, so heroes are reverted even when the object is removed
        /// early.
        /// </summary>
        protected override void DestroyObj()
        {
            Over();
            base.DestroyObj();        
        }
        /// <summary>
        /// Only the timing and factor values are saved; buffHeros and inspireEffects are not.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("duration", duration);
            saveDict.SetAttribute("speedAdd_factor", speedAdd_factor);
            saveDict.SetAttribute("damageAdd_factor", damageAdd_factor);

            saveDict.SetAttribute("duration_timer", duration_timer);

            saveDict.SetAttribute("isOver", isOver);
        }
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("duration", out duration);
            saveDict.TryGetAttribute("speedAdd_factor", out speedAdd_factor);
            saveDict.TryGetAttribute("damageAdd_factor", out damageAdd_factor);

            saveDict.TryGetAttribute("duration_timer", out duration_timer);

            saveDict.TryGetAttribute("isOver", out isOver);
        }
    }
}
