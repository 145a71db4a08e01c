/*
 * Totem entity that sits in the stage's temp layer, plays its born clip, and then lets the
 * AnimEvtLoop animation event replay idle a limited number of times before it switches to die.
 * Start fixes the totem's damage at 10 and keeps a copy in atk_damage. RpcCastCrystal passes that
 * damage, along with the tag and team, to a pooled lightning effect placed at a given point and
 * facing the totem's direction. The loop count and animator state are saved and restored.
 */
using Photon.Pun;
using UnityEngine;

namespace Solvenex
{
    public class Skill_Lighting_Totem : Entity
    {
        public GameObject lightling_prefab;

        [SerializeField]
        private int loop_time_limits = 5;

        private int loop_times;

        protected Animator _animator;

        private DamageInfo _damageInfo;

        public float cast_interval;

        private float cast_timer;

        private bool isOver;

        private int atk_damage;

        protected override void Start()
        {
            base.Start();
            loop_times = 0;
            _animator = GetComponent<Animator>();
            base.transform.SetParent(ddSystem.stageCtrl.cur_stage.temp_objs_layer);
            // The damage object is looked up under the first child, so that child must contain
            // damageObject.
            _damageInfo = base.transform.GetChild(0).Find("damageObject").GetComponent<DamageInfo>();
            _damageInfo.damage = 10;
            atk_damage = _damageInfo.damage;
            _animator.Play("Base Layer.born", 0, 0f);
        }

        protected override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Called from an animation event. With loop_time_limits at 5, calls one through six replay
        /// idle and raise loop_times to 6; the seventh call sees 6 &gt; 5 and plays die.
        /// </summary>
        private void AnimEvtLoop()
        {
            if (loop_times > loop_time_limits)
            {
                _animator.Play("Base Layer.die", 0, 0f);
            }
            else
            {
                loop_times++;
                _animator.Play("Base Layer.idle", 0, 0f);
            }
        }

        private void RpcCastCrystal(Vector3 cast_pos)
        {
            // The effect is fetched from the effects manager by the prefab's name rather than
            // instantiated here.
            GameObject effectByName = ddSystem.effectsMgr.getEffectByName(lightling_prefab.name);
            effectByName.transform.position = cast_pos;
            effectByName.GetComponent<Entity>().changeDir(getDir());
            DamageInfo component = effectByName.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            component.tag = _damageInfo.tag;
            // atk_damage mirrors the totem's own damage, set in Start.
            component.damage = atk_damage;
            component.attacker_team_type = _damageInfo.attacker_team_type;
        }

        public override void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("loop_times", loop_times);
            if (_animator)
            {
                saveDict.SetAttribute("animFullPathHash", _animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
                saveDict.SetAttribute("normalizedTime", _animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
                saveDict.SetAttribute("loop", _animator.GetCurrentAnimatorStateInfo(0).loop);
            }
        }

        public override void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            // loop_times is restored before the animator block because that block can return
            // early.
            saveDict.TryGetAttribute("loop_times", out loop_times);
            if (_animator)
            {
                int stateHash = 0;
                float normalizedTime = 0f;
                bool isLoop = false;
                saveDict.TryGetAttribute("animFullPathHash", out stateHash);
                saveDict.TryGetAttribute("normalizedTime", out normalizedTime);
                saveDict.TryGetAttribute("loop", out isLoop);
                // A saved time above 1 resumes at the end of the clip; otherwise a looping state
                // keeps only its fractional part.
                if (normalizedTime > 1f)
                {
                    _animator.Play(stateHash, 0, 1f);
                    return;
                }
                if (isLoop)
                {
                    normalizedTime %= 1f;
                }
                _animator.Play(stateHash, 0, normalizedTime);
            }
        }
    }
}
