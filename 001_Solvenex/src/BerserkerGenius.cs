/*
 * Puts the hero into a timed berserk state once its HP falls below 40%, multiplying attack damage
 * and raising move and animation speed, with an aura effect repeated while it lasts. TakeEffect
 * binds the hero and arms a single trigger. Update watches HP, counts the buff down and reverts
 * it. Stage-change notifications re-arm the trigger, and on boss stages this waits for the opening
 * painting to end. GoBallistic and StopEffect must stay paired: the second undoes exactly what the
 * first applied, and isBerserker ensures it does so only once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// 狂战士
	/// 血量低于40%时进入狂战状态，提升攻击力和速度，持续一段时间
    /// </summary>
    public class BerserkerGenius : Genius,Observer
    {
        private Hero owner;

        private DDSystem ddSystem;
        /// <summary>
        /// 是否能触发狂战士技能
        /// </summary>
        private bool isCanTrigger;
        public float damage_factor = 1.25f;
        /// <summary>
        /// Applied as a multiplier to animation speed but as an addition of (factor - 1) to
        /// moveSpeed_factor, so 1.25 adds 0.25.
        /// </summary>
        public float speedAdd_factor = 1.25f;
        /// <summary>
        /// 狂战士状态持续时间
        /// </summary>
        public List<int> duration_list;

        public GameObject inspire_effect_prefab;
        /// <summary>
        /// 是否在显示特效
        /// </summary>
        private bool isShowEffect;

        /// <summary>
        /// 狂战buff的计时器
        /// </summary>
        private float timer = -1;
        /// <summary>
        /// 显示狂战特效的计时器
        /// </summary>
        private float berserker_effect_timer;

        private GameObject effect_obj;


        /// <summary>
        /// boss关卡延时触发计时器
        /// </summary>
        private float delayTriggerTimer;

        /// <summary>
        /// 当前状态是否狂战士
        /// </summary>
        private bool isBerserker;

        protected override void Start()
        {
            base.Start();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            // Subscribes to stage changes so onNotify can re-arm the trigger; OnDestroy removes
            // the subscription.
            EffectiveStageChangeSub.GetInstance().addObserver(this);
        }

        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        public override void TakeEffect(Hero h)
        {
            base.TakeEffect(h);
            owner = h;
            // A timer of 0 means no buff is running; a positive timer is the remaining berserk
            // time in seconds.
            timer = 0;
            isShowEffect = false;
            // The trigger fires once and stays spent until the next stage change re-arms it.
            isCanTrigger = true;
        }

        protected override void Update()
        {
            if (owner == null)
            {
                return;
            }
            // While positive, this timer counts up and the rest of Update is skipped; once past 2
            // seconds it is set to -1 so the check stops matching.
            if (delayTriggerTimer > 0)
            {
                delayTriggerTimer += Time.deltaTime;
                if (delayTriggerTimer > 2)
                {
                    delayTriggerTimer = -1;
                }
                return;
            }
            base.Update();
            // Death ends the buff at once so the hero's factors are restored.
            if (isBerserker && !owner.IsAlive)
            {
                timer = 0;
                StopEffect();
            }

            // The casts avoid integer division: 30 of 100 HP gives 0.3, which is below the 0.4
            // threshold.
            float hp_percent = (float)owner.propertiesInspector.CurrentHp / (float)owner.propertiesInspector.maxHp;
            //如果没触发过，现在血量小于40%触发。触发的瞬间如果有狂战士状态，就延长持续时间
            if (isCanTrigger && hp_percent < 0.4f)
            {
                isCanTrigger = false;
                isShowEffect = true;
                // If a buff is already running, only its remaining time is reset to the full
                // duration, so the factors are not applied twice. Level must be at least 1, since
                // durations are indexed by Level - 1.
                if (timer > 0)//触发的瞬间如果有狂战就延长持续时间
                {
                    timer = duration_list[Level - 1];
                }
                else
                {
                    GoBallistic();
                }
            }
            if (isShowEffect)
            {
                // The aura is fetched again every 0.8 seconds; the timer starts at 0, so on first
                // use the aura appears on the triggering frame.
                berserker_effect_timer -= Time.deltaTime;
                if (berserker_effect_timer < 0)
                {
                    berserker_effect_timer = 0.8f;

                    GameObject buff_obj = ddSystem.effectsMgr.getEffectByName("getBerserkerBuff");
                    if (buff_obj != null)
                    {
                        Transform noumenon = owner.transform.Find("noumenon");
                        buff_obj.transform.parent = noumenon;
                        // Negating noumenon's local x cancels its horizontal offset, and
                        // -BodyHeight lowers the effect by the hero's body height.
                        buff_obj.transform.localPosition = new Vector3(-noumenon.transform.localPosition.x, -owner.BodyHeight, 0);
                        buff_obj.GetComponent<Entity>().changeDir(owner.getDir());
                    }
                }
            }

            //狂战士时间
            if (timer > 0)
            {
                timer -= Time.deltaTime;
                // StopEffect runs once, when the countdown crosses zero; timer then stays at or
                // below 0 until the next trigger.
                if (timer <= 0)
                {
                    StopEffect();
                }
            }
        }

        
        /// <summary>
        /// 关卡切换时重新允许触发，Boss关卡等待开场结束后再允许
        /// </summary>
        /// <param name="obEvent"></param>
        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.EffectiveStageChange)
            {
                Debug.LogWarning("BerserkerGenius onNotify");
                if (owner == null)
                {
                    return;
                }
                // Boss stages re-arm only after the opening painting finishes; other stages re-arm
                // at once.
                if (ddSystem.profileMgr.profileHolder.curStage.Contains("boss"))
                {
                    StartCoroutine(DelayTrigger());
                }
                else
                {
                    isCanTrigger = true;
                }
            }
        }

        /// <summary>
        /// After a half-second wait, checks the boss controller once per frame until it reports the
        /// painting over; without a controller the trigger is re-armed immediately.
        /// </summary>
        private IEnumerator DelayTrigger()
        {
            yield return new WaitForSeconds(0.5f);
            GameObject bossObj = GameObject.Find("BossStageCtrl");
            if (bossObj != null)
            {
                BossStageCtrl bossCtrl = bossObj.GetComponent<BossStageCtrl>();
                while (true)
                {
                    if (bossCtrl.IsEndPainting)
                    {
                        isCanTrigger = true;
                        break;
                    }
                    yield return new WaitForEndOfFrame();
                }
            }
            else
            {
                isCanTrigger = true;
            }
        }

        private void OnDestroy()
        {
            // Leaving the singleton subject subscribed would make it notify a destroyed component.
            ClearSelfFromSub();
        }

        public void ClearSelfFromSub()
        {
            EffectiveStageChangeSub.GetInstance().removeObserver(this);
        }

        private void GoBallistic()
        {
            // Marks the buff as active so StopEffect reverses it exactly once.
            isBerserker = true;
            // Animation speed is changed only when owner.IsOwner is true, and StopEffect checks
            // the same flag before undoing it.
            if (owner.IsOwner)
            {
                owner.multiplyAnimSpeedFactor(speedAdd_factor);
            }
            owner.moveSpeed_factor += speedAdd_factor - 1;
            owner.attack_damage_factor *= damage_factor;

            // Full duration for the current level, e.g. 7 seconds when duration_list is {5, 7, 9}
            // and Level is 2.
            timer = duration_list[Level - 1];

            GameObject buff_obj = ddSystem.effectsMgr.getEffectByName("getBerserkerBuff");
            Transform noumenon = owner.transform.Find("noumenon");
            buff_obj.transform.parent = noumenon;
            buff_obj.transform.localPosition = new Vector3(-noumenon.transform.localPosition.x, -owner.BodyHeight, 0);
            buff_obj.GetComponent<Entity>().changeDir(owner.getDir());

            // The inspire effect is a separate instance parented to the hero's tip and kept in
            // effect_obj so StopEffect can destroy it.
            effect_obj = GameObject.Instantiate(inspire_effect_prefab);
            effect_obj.transform.name = inspire_effect_prefab.transform.name;
            effect_obj.transform.parent = owner.tip;
            effect_obj.transform.localPosition = new Vector3(0, 0.3f, -0.1f);
            effect_obj.transform.localScale = new Vector3(1.4f, 1.4f, 1);
            effect_obj.transform.localRotation = inspire_effect_prefab.transform.localRotation;
        }

        private void StopEffect()
        {
            if (!isBerserker)
            {
                return;
            }
            isBerserker = false;
            if (owner.IsOwner)
            {
                // Multiplying by 1/1.25 = 0.8 undoes the earlier multiplication by 1.25.
                owner.multiplyAnimSpeedFactor(1 / speedAdd_factor);
            }
            isShowEffect = false;
            // Subtracting and dividing by the same amounts GoBallistic used restores both factors.
            owner.moveSpeed_factor -= speedAdd_factor - 1;
            owner.attack_damage_factor /= damage_factor;
            if (owner.tip != null && effect_obj != null)
            {
                Destroy(effect_obj);
            }
        }

        public override string Intro
        {
            get
            {
                // preNum is the current level's duration (0 at Level 0) and curNum is the next
                // level's, held at the last entry once capped; with {5, 7, 9}, Level 1 and
                // MaxLevel 3 they are 5 and 7.
                int preNum = Level == 0 ? 0 : (duration_list[Level - 1]);
                int curNum = Level >= MaxLevel ? duration_list[MaxLevel - 1] : (duration_list[Level]);
                string intro = string.Format(base.Intro, curNum, preNum);
                // As in the attribute talent, the next-level line is removed at the cap.
                if (Level >= MaxLevel)
                {
                    string[] split = intro.Split('\n');
                    intro = "";
                    for (int i = 0; i < split.Length; i++)
                    {
                        if (i != 1)
                        {
                            intro += split[i] + "\n";
                        }
                    }
                }
                return intro;
            }
        }
    }
}
