/*
 * Delays a sakura strike: after _delayTime seconds it stops its own particle system, spawns the
 * execute effect at its position in the stage's temp layer, sets that effect's damage, and
 * destroys itself two seconds later. isPlayerSkill picks between two coroutines that differ only
 * in damage. The non-player path uses a fixed 15 and the player path uses _damage; both use a hard
 * value of 10.
 */
using System.Collections;
using UnityEngine;

namespace Solvenex
{
    public class Skill_Hideyoshi_SakuraExecute : MonoBehaviour
    {
        [SerializeField]
        public GameObject _sakuraExecuteEffect;

        public float _delayTime = 1.1f;

        public int _damage = 60;

        private bool _isOver = false;

        private DDSystem _ddSystem;

        private ParticleSystem _particleSystem;

        public bool isPlayerSkill = false;

        private void Start()
        {
            // DDSystem is looked up from the object named "system", so that object must exist when
            // Start runs.
            _ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            _particleSystem = GetComponent<ParticleSystem>();
            if (!isPlayerSkill)
            {
                DoSakuraExecute(_delayTime);
                return;
            }
            DoSakuraExecute_PlayerSkill(_delayTime);
        }

        private void Update()
        {
        }

        private void DoSakuraExecute(float deltaTime)
        {
            StartCoroutine(DelaySakuraExecute(deltaTime));
        }

        private IEnumerator DelaySakuraExecute(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            _particleSystem.Stop();
            // About half of the strikes are mirrored by setting the effect's x scale to -1.
            bool isMirrored = UnityEngine.Random.value > 0.5f;
            GameObject executeEffect = UnityEngine.Object.Instantiate(_sakuraExecuteEffect, _ddSystem.stageCtrl.cur_stage.temp_objs_layer);
            executeEffect.transform.position = base.transform.position;
            if (isMirrored)
            {
                executeEffect.transform.SetLocalScaleX(-1f);
            }
            // The effect prefab must have a noumenon/damageObject child that carries DamageInfo.
            DamageInfo component = executeEffect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            component.damage = 15;
            component.hard_value = 10;
            yield return new WaitForSeconds(2f);
            // Destroy only takes effect at the end of the frame, so the object is detached from
            // its parent first.
            base.transform.parent = null;
            UnityEngine.Object.Destroy(base.gameObject);
        }

        private void DoSakuraExecute_PlayerSkill(float deltaTime)
        {
            StartCoroutine(DelaySakuraExecute_PlayerSkill(deltaTime));
        }

        private IEnumerator DelaySakuraExecute_PlayerSkill(float delayTime)
        {
            yield return new WaitForSeconds(delayTime);
            _particleSystem.Stop();
            bool isMirrored = UnityEngine.Random.value > 0.5f;
            GameObject executeEffect = UnityEngine.Object.Instantiate(_sakuraExecuteEffect, _ddSystem.stageCtrl.cur_stage.temp_objs_layer);
            executeEffect.transform.position = base.transform.position;
            if (isMirrored)
            {
                executeEffect.transform.SetLocalScaleX(-1f);
            }
            DamageInfo component = executeEffect.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            component.damage = _damage;
            component.hard_value = 10;
            yield return new WaitForSeconds(2f);
            base.transform.parent = null;
            UnityEngine.Object.Destroy(base.gameObject);
        }
    }
}
