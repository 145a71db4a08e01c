/*
 * Base cyclops AI that can start dormant and wake only once the stage has few enough monsters.
 * With isNeedBorn set, Start parks the monster in the "unactivated" pose and Update skips all base
 * AI. Update then waits delayCheck_timer seconds, checks the monster layer's child count each
 * frame, and switches the AI on with the born animation. Instantiation data with sync_seed 1 plays
 * "born" right away instead. Only the runtime flag and timer are saved; subclasses add their own
 * state on top.
 */
using UnityEngine;
using Photon.Pun;
using Newtonsoft.Json;
using LitJson;
using DrareRix;

namespace Solvenex
{
    public class AI_Cyclops_Basic : MonsterAI
    {
        [Header("初始出生状态配置")]
        public int remaining_number_to_born = 100; // 等待怪物数量
        private bool isStartAi = true;// 是否开始ai
        public float delayCheck_timer = 3;// 等待倒计时
        public bool isNeedBorn;

        protected override void Start()
        {
            base.Start();

            if (isNeedBorn)
            {
                // The clip starts at normalized time 0.1, not at its very beginning.
                isStartAi = false;

                monsterAnim.animator.Play("unactivated", 0, 0.1f);

            }
            else
            {
                isStartAi = true;
            }

            if (photonView.InstantiationData != null)
            {
                EntityToken pdt = new EntityToken(photonView.InstantiationData);

                if (pdt.sync_seed == 1)
                {
                    var anim = GetComponent<Animator>();
                    // Forcing one Update right after Play applies the first frame of "born"
                    // immediately, instead of waiting for the next animator tick.
                    anim.Play("born", 0, 0);
                    anim.Update(Time.deltaTime);                  
                }
            }
        }


        protected override void Update()
        {
            if (isStartAi == false)
            {
                if (delayCheck_timer > 0)
                {
                    // No wake check runs until the delay has fully counted down.
                    delayCheck_timer -= Time.deltaTime;

                    return;
                }

                if (ddSystem.stageCtrl.cur_stage.monster_layer.childCount <= remaining_number_to_born)
                {
                    isStartAi = true;

                    monsterAnim.born();

                }
                // While dormant, every frame returns here, so base.Update (targeting, moving,
                // attacking) never runs.
                return;
            }

            base.Update();
        }
        //======================================================
        public override void SetSaveState(TorritroStateObject saveDict)
        {         
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("isStartAi", isStartAi);
            saveDict.SetAttribute("delayCheck_timer", delayCheck_timer);        
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {         
            base.RestoreState(saveDict);         
                  
            // Restores whether the AI was awake and the remaining delay, so a dormant monster
            // resumes its countdown rather than restarting it.
            saveDict.TryGetAttribute("isStartAi", out isStartAi);
            saveDict.TryGetAttribute("delayCheck_timer", out delayCheck_timer);          

        }


    }
}
