/*
 * Applies a timed berserk buff to the owner hero. InitExtraObj raises the hero's move speed and
 * attack damage factors, speeds up its animation when the hero is the owner, and attaches an
 * effect at its tip and a halo on it. Update ends the buff when the hero dies or duration_timer
 * passes duration, and until then spawns the berserker effect under the hero's noumenon every 0.8
 * seconds. Over undoes the factor changes and removes the attached objects. DestroyObj does the
 * same only when Over has not run, so each change is reverted once.
 */
using DrareRix;
using ND;
using UnityEngine;

namespace Solvenex
{
  
    public class Skill_Bloodthirsty : ExtraObjInNet
    {
        public float duration;
        public float speedAdd_factor;
        public float damageAdd_factor;
        public GameObject inspire_effect_prefab;
        public GameObject inspire_halo_prefab;

        HeroBase hero;
        GameObject inspire_effect_obj;
        GameObject inspire_halo_obj;

        private float berserker_effect_timer;

        private float duration_timer;

        bool isOver;
        string berserker_effect_name = "getBerserkerBuff";
        protected override void Start()
        {
            base.Start();
            // Without an owner the buff is marked over, so Update never runs it and DestroyObj
            // reverts nothing.
            if (ownerNetId == 0)
            {
                isOver = true;
                return;
            }
        }
        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            hero = owner_net.GetComponent<HeroBase>();
            
            if (hero == null)
            {
                return;
            }
            if(hero.IsOwner)
            {
                // Animation speed is changed only on the owning side, while the factors below are
                // changed everywhere.
                hero.multiplyAnimSpeedFactor(speedAdd_factor);

            }
            // Speed is added and damage is multiplied. A speedAdd_factor of 1.5 adds 0.5 and a
            // damageAdd_factor of 2 doubles damage, and the revert subtracts and divides by the
            // same amounts.
            hero.moveSpeed_factor += speedAdd_factor - 1;
            hero.attack_damage_factor *= damageAdd_factor;



            // The copy keeps the prefab's name, scale and rotation, sits 0.3 above the hero's tip,
            // and lives until Over or DestroyObj destroys it.
            inspire_effect_obj = Instantiate(inspire_effect_prefab);
            inspire_effect_obj.transform.name = inspire_effect_prefab.transform.name;
            inspire_effect_obj.transform.parent = hero.tip;
            inspire_effect_obj.transform.localPosition = new Vector3(0, 0.3f, -0.1f);
            inspire_effect_obj.transform.localScale = inspire_effect_prefab.transform.localScale;
            inspire_effect_obj.transform.localRotation = inspire_effect_prefab.transform.localRotation;


            inspire_halo_obj = Instantiate(inspire_halo_prefab);
            inspire_halo_obj.transform.name = inspire_halo_prefab.transform.name;
            inspire_halo_obj.transform.parent = hero.transform;
            inspire_halo_obj.transform.localPosition = new Vector3(0, 0.16f, 0.1f);
            inspire_halo_obj.transform.localScale = inspire_halo_prefab.transform.localScale;
            inspire_halo_obj.transform.localRotation = inspire_halo_prefab.transform.localRotation;
        }

        protected override void Update()
        {
            base.Update();
            if(!IsInitOver)
            {
                return;
            }
            if (isOver)
            {
                return;
            }

            if (hero == null)
            {
                return;
            }
            if(!hero.IsAlive)
            {
                isOver = true;
                Over();
                return;
            }
          
            // The buff ends only once duration_timer strictly exceeds duration.
            duration_timer += Time.deltaTime;
            if (duration_timer > duration)
            {
                isOver = true;
                Over();
            }
            else
            {
                // berserker_effect_timer starts at 0, so the first effect spawns on the first
                // running frame and then every 0.8 seconds.
                berserker_effect_timer -= Time.deltaTime;
                if(berserker_effect_timer < 0)
                {
                    berserker_effect_timer = 0.8f;
                    var ps = ddSystem.effectsMgr.getEffectByName(berserker_effect_name);
                    var noumenon = hero.transform.Find("noumenon");
                    ps.transform.parent = noumenon;
                    ps.transform.localPosition = new Vector3(-noumenon.transform.localPosition.x, -hero.BodyHeight, -0.1f);
                }
            }


        }
        /// <summary>
        /// Called only after isOver is set, so DestroyObj later skips its own revert; setting
        /// destroy_timer to 1 hands the object to the base class's timed destruction.
        /// </summary>
        void Over()
        {
            Debug.LogWarning("Over");
            if (inspire_halo_obj != null)
            {
                // Detaching before Destroy takes the object out of the hero's hierarchy at once,
                // since Unity completes Destroy only at the end of the frame.
                inspire_halo_obj.transform.parent = null;
                Destroy(inspire_halo_obj);
            }

            if (inspire_effect_obj != null)
            {
                inspire_effect_obj.transform.parent = null;
                Destroy(inspire_effect_obj);
            }
            if (hero == null)
            {
                return;
            }

            if (hero.IsOwner)
            {
                hero.multiplyAnimSpeedFactor(1f / speedAdd_factor);
            }
            hero.moveSpeed_factor -= speedAdd_factor - 1;
            hero.attack_damage_factor /= damageAdd_factor;

            destroy_timer = 1;

        }

        /// <summary>
        /// Covers removal before the buff ended and reverts the same changes as Over.
        /// </summary>
        protected override void DestroyObj()
        {
            base.DestroyObj();
            if(!isOver)
            {
                if (inspire_halo_obj != null)
                {
                    inspire_halo_obj.transform.parent = null;
                    Destroy(inspire_halo_obj);
                }

                if (inspire_effect_obj != null)
                {
                    inspire_effect_obj.transform.parent = null;
                    Destroy(inspire_effect_obj);
                }
                if (hero == null)
                {
                    return;
                }

                if (hero.IsOwner)
                {
                    hero.multiplyAnimSpeedFactor(1f / speedAdd_factor);
                }
                hero.moveSpeed_factor -= speedAdd_factor - 1;
                hero.attack_damage_factor /= damageAdd_factor;
            }
          
        }
        /// <summary>
        /// The hero link and attached objects are not saved; isOver tells a restore whether the
        /// buff was still running.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("duration", duration);
            saveDict.SetAttribute("speedAdd_factor", speedAdd_factor);
            saveDict.SetAttribute("damageAdd_factor", damageAdd_factor);
       

            saveDict.SetAttribute("berserker_effect_name", berserker_effect_name.ParseToLudeoNull());
            saveDict.SetAttribute("berserker_effect_timer", berserker_effect_timer);
            saveDict.SetAttribute("duration_timer", duration_timer);

            saveDict.SetAttribute("isOver", isOver);
        }
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("duration", out duration);
            saveDict.TryGetAttribute("speedAdd_factor", out speedAdd_factor);
            saveDict.TryGetAttribute("damageAdd_factor", out damageAdd_factor);

            saveDict.TryGetAttribute("berserker_effect_name", out string berserker_effect_name);
           this.berserker_effect_name = berserker_effect_name.ParseFromLudeoNull();
            saveDict.TryGetAttribute("berserker_effect_timer", out berserker_effect_timer);
            saveDict.TryGetAttribute("duration_timer", out duration_timer);

            saveDict.TryGetAttribute("isOver", out isOver);
        }
    }
}
