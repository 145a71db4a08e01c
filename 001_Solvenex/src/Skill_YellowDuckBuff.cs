/*
 * Applies a timed buff to the owning hero. InitExtraObj adds criticalAdd to Critical, multiplies
 * attack_damage_factor by damageAdd_factor and attaches two effect objects. Update then spawns a
 * recurring effect until the hero dies or the duration passes. Over and DestroyObj can each undo
 * the stat changes, and isOver lets the undo run once, whichever comes first. Timers and isOver
 * are saved so a restored buff continues its remaining time.
 */
using UnityEngine;
using DrareRix;
using ND;

namespace Solvenex
{
    /// <summary>
    /// 持续一段时间的狂暴效果（提升暴击与攻击力）
    /// </summary>
    public class Skill_YellowDuckBuff : ExtraObjInNet
    {


        public float duration;
        public int criticalAdd; //暴击值
        public float damageAdd_factor;

        public GameObject inspire_effect_prefab;
        public GameObject inspire_halo_prefab;

        HeroBase hero;


        GameObject inspire_effect_obj;
        GameObject inspire_halo_obj;


        float berserker_effect_timer; //进入狂暴效果生成时间
        float duration_timer;
        bool isOver;
        string berserker_effect_name = "getYellowDuckBuff";
        protected override void Start()
        {
            base.Start();
            // An ownerNetId of 0 marks the buff as already over, so Update does nothing and
            // DestroyObj skips the undo.
            if (ownerNetId==0)
            {
                isOver = true;
            }
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            hero = base.owner_net.GetComponent<HeroBase>();
            if (hero == null)
            {
                //宠物或者技能召唤物不生效
                return;
            }
            hero.Attribute.Critical += criticalAdd;
            // The factor is multiplied here and divided on undo, so it returns to its start: 1.0 ×
            // 1.2 = 1.2, then 1.2 ÷ 1.2 = 1.0. PickUpRectfyProper is called after every change to
            // these stats.
            hero.attack_damage_factor *= damageAdd_factor;

            hero.PickUpRectfyProper();

            inspire_effect_obj = GameObject.Instantiate(inspire_effect_prefab);
            // Instantiate appends "(Clone)" to the name, and copying the prefab's name undoes
            // that.
            inspire_effect_obj.transform.name = inspire_effect_prefab.transform.name;

            // The effect rides on hero.tip and the halo on the hero's root. Each gets a fixed
            // local offset plus the prefab's scale and rotation.
            inspire_effect_obj.transform.parent = hero.tip;
            inspire_effect_obj.transform.localPosition = new Vector3(0, 0.3f, -0.1f);
            inspire_effect_obj.transform.localScale = inspire_effect_prefab.transform.localScale;
            inspire_effect_obj.transform.localRotation = inspire_effect_prefab.transform.localRotation;

            inspire_halo_obj = GameObject.Instantiate(inspire_halo_prefab);
            inspire_halo_obj.transform.name = inspire_halo_prefab.transform.name;
            inspire_halo_obj.transform.parent = hero.transform; 
            inspire_halo_obj.transform.localPosition = new Vector3(0f, 0.16f, 0.1f);
            inspire_halo_obj.transform.localScale = inspire_halo_prefab.transform.localScale;
            inspire_halo_obj.transform.localRotation = inspire_halo_prefab.transform.localRotation;

        }
        protected override void Update()
        {
            base.Update();
            // Nothing runs before init completes, after the buff ends, or with no hero.
            if (!IsInitOver)
            {
                return;
            }
            if (isOver)
            {
                return;
            }
            if(hero==null)
            {               
                return;
            }
            if(!hero.IsAlive)
            {
                Over();
                return;
            }

            duration_timer += Time.deltaTime;
            // With duration 5, the buff ends on the first frame after 5 of accumulated time.
            if(duration_timer>duration)
            {
                Over();
                return;
            }

            // berserker_effect_timer starts at 0, so the first effect appears on the first counted
            // frame and then every 0.8.
            berserker_effect_timer -= Time.deltaTime;
            if (berserker_effect_timer < 0)
            {
                berserker_effect_timer = 0.8f;
                GameObject effObj = ddSystem.effectsMgr.getEffectByName(berserker_effect_name);
                Transform noumenon = hero.transform.Find("noumenon");
                effObj.transform.parent=noumenon;
                // Negating the noumenon's local x cancels its own offset, and y is set to minus
                // BodyHeight in the noumenon's space.
                effObj.transform.localPosition = new Vector3(-noumenon.transform.localPosition.x, -hero.BodyHeight, -0.1f);
            }
        }
           
        void Over()
        {
            // isOver is set first, so later Update and DestroyObj calls skip the undo.
            isOver = true;

            Debug.LogWarning("Over");

            if (inspire_halo_obj != null)
            {
                // Each effect is unparented before Destroy, and the null checks cover effects that
                // were never created.
                inspire_halo_obj.transform.parent = null;
                GameObject.Destroy(inspire_halo_obj);
            }

            if (inspire_effect_obj != null)
            {
                inspire_effect_obj.transform.parent = null;
                GameObject.Destroy(inspire_effect_obj);
            }
            if (hero == null)
            {
                //宠物或者技能召唤物不生效
                return;
            }

            hero.Attribute.Critical -= criticalAdd;
            hero.attack_damage_factor /= damageAdd_factor;

            hero.PickUpRectfyProper();

            destroy_timer = 1f;
        }

        protected override void DestroyObj()
        {
            base.DestroyObj();
            // Undoes the buff only when Over has not already done so, which covers removal before
            // the duration ends.
            if (!isOver)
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
                    //宠物或者技能召唤物不生效
                    return;
                }

                hero.Attribute.Critical -= criticalAdd;
                hero.attack_damage_factor /= damageAdd_factor;
                hero.PickUpRectfyProper();
            }

        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("duration", duration);
            saveDict.SetAttribute("criticalAdd", criticalAdd);
            saveDict.SetAttribute("damageAdd_factor", damageAdd_factor);
            saveDict.SetAttribute("berserker_effect_name", Utility.ParseToLudeoNull(berserker_effect_name));
            saveDict.SetAttribute("berserker_effect_timer", berserker_effect_timer);
            saveDict.SetAttribute("duration_timer", duration_timer);
            // isOver is saved so that a restored buff that has already ended does not undo its
            // stats a second time.
            saveDict.SetAttribute("isOver", isOver);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("duration", out duration);
            saveDict.TryGetAttribute("criticalAdd", out criticalAdd);
            saveDict.TryGetAttribute("damageAdd_factor", out damageAdd_factor);
            saveDict.TryGetAttribute("berserker_effect_name", out string berserker_effect_name);
            this.berserker_effect_name = Utility.ParseFromLudeoNull(berserker_effect_name);
            saveDict.TryGetAttribute("berserker_effect_timer", out berserker_effect_timer);
            saveDict.TryGetAttribute("duration_timer", out duration_timer);
            saveDict.TryGetAttribute("isOver", out isOver);
        }
    }

}
