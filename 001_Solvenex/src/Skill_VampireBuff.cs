/*
 * Gives the owner hero a timed lifesteal aura. InitExtraObj registers this object as an observer
 * of CharacterAttackSub and attaches an effect at the hero's tip. onNotify heals the owner Hero on
 * each CharacterAttack event whose attacker has the owner's name and whose injurer is a living
 * Monster, then shows the amount and plays a supply effect and sound. Update ends the aura when
 * the hero dies or duration_timer passes duration, spawning the berserker effect every 0.8 seconds
 * until then. Over and DestroyObj unregister the observer, DestroyObj only when Over has not run.
 */
using DrareRix;
using ND;
using UnityEngine;

namespace Solvenex
{
    //吸血光环：英雄攻击怪物时按攻击力的比例回复HP
    public class Skill_VampireBuff : ExtraObjInNet , Observer
    {
        public float recovery_percent;
        public ParticleSystem hit_ps;
        public float duration;
        public GameObject inspire_effect_prefab;
   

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
            // Without an owner the aura is marked over from the start, so Update and onNotify do
            // nothing.
            if (ownerNetId == 0)
            {
                isOver = true;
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

            // Registration happens only once a HeroBase is found, which is why Over and DestroyObj
            // skip removal when hero is null.
            CharacterAttackSub.GetInstance().addObserver(this);
   


            inspire_effect_obj = Instantiate(inspire_effect_prefab);
            inspire_effect_obj.transform.name = inspire_effect_prefab.transform.name;
            inspire_effect_obj.transform.parent = hero.tip;
            inspire_effect_obj.transform.localPosition = new Vector3(0, 0.3f, -0.1f);
            inspire_effect_obj.transform.localScale = inspire_effect_prefab.transform.localScale;
            inspire_effect_obj.transform.localRotation = inspire_effect_prefab.transform.localRotation;
        }

       
        public void onNotify(ObEvent obEvent)
        {
        
          
            // Events keep arriving until the observer is removed, so these checks stop healing
            // once the aura has ended or the owner is gone.
            if (isOver)
            {
                return;
            }
            if (owner_net == null)
            {
                return;

            }

            if(duration_timer < 0)
            {
                return;
            }
            if (obEvent.type == ObEventType.CharacterAttack)
            {
                AttackInfo attackInfo = (AttackInfo)obEvent.obj;
                // The attacker is matched against the owner by object name, not by reference.
                if (attackInfo.attacker.name.Equals(owner_net.transform.name))
                {
                    Monster sfc = attackInfo.injurer.GetComponent<Monster>();
                    if (sfc != null && sfc.IsAlive)
                    {
                        Hero h;
                        h = owner_net.GetComponent<Hero>();
                        // The heal is attack times recovery_percent, truncated toward zero. Attack
                        // 120 at 0.15 heals 18, and attack 5 at 0.15 heals 0.
                        int recoveryHp = (int)(h.propertiesInspector.attack * recovery_percent);
                        h.propertiesInspector.CurrentHp += recoveryHp;
                        h.DamageValueShow(recoveryHp, false, Debuff.DebuffType.None);

                        // Each qualifying hit spawns its own supply effect and plays its own
                        // sound.
                        var supply_effect = ddSystem.effectsMgr.getEffectByName("getSupplyEffect");
                        supply_effect.transform.parent = h.transform;
                        supply_effect.transform.localPosition = new Vector3(0, 0, -0.2f);

                        ddSystem.audioMgr.playSoundEffect(AudioCategory.pickup_supply.ToString(), false, false, true);
                    }
             

                    

                }
            }
        }
        public void ClearSelfFromSub()
        {
            CharacterAttackSub.GetInstance().removeObserver(this);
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

            if (hero == null)
            {
                return;
            }

            if (!hero.IsAlive)
            {
                Over();
                return;
            }

            // Timing matches the berserk buff: the aura ends when duration_timer exceeds duration,
            // and with berserker_effect_timer starting at 0 the first effect spawns on the first
            // running frame.
            duration_timer += Time.deltaTime;
            if (duration_timer > duration)
            {
                Over();
            }
            else
            {
                berserker_effect_timer -= Time.deltaTime;
                if (berserker_effect_timer < 0)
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
        /// Setting isOver first stops onNotify from healing even before the observer is removed,
        /// and keeps DestroyObj from unregistering again.
        /// </summary>
        void Over()
        {
            isOver = true;

          
            Debug.LogWarning("Over");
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

            ClearSelfFromSub();

            destroy_timer = 1;

        }
        /// <summary>
        /// base.DestroyObj runs first here, and the cleanup then unregisters the observer if the
        /// aura was removed before Over.
        /// </summary>
        protected override void DestroyObj()
        {

            base.DestroyObj();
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
                    return;
                }

                ClearSelfFromSub();
            }
            
        }

        /// <summary>
        /// The hero link, the observer registration and the effect object are not saved; isOver
        /// records whether the aura had ended.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
      
            saveDict.SetAttribute("recovery_percent", recovery_percent);
            saveDict.SetAttribute("duration", duration);

            saveDict.SetAttribute("berserker_effect_name", berserker_effect_name.ParseToLudeoNull());
            saveDict.SetAttribute("berserker_effect_timer", berserker_effect_timer);
            saveDict.SetAttribute("duration_timer", duration_timer);

            saveDict.SetAttribute("isOver", isOver);
        }
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("recovery_percent", out recovery_percent);
            saveDict.TryGetAttribute("duration", out duration);

            saveDict.TryGetAttribute("berserker_effect_name", out string berserker_effect_name);
            this.berserker_effect_name = berserker_effect_name.ParseFromLudeoNull();
            saveDict.TryGetAttribute("berserker_effect_timer", out berserker_effect_timer);
            saveDict.TryGetAttribute("duration_timer", out duration_timer);

            saveDict.TryGetAttribute("isOver", out isOver);
        }
    }
}
