/*
 * Spawns two copies of effect_prefab on the stage's temporary object layer near the owner hero:
 * the first 0.1 seconds after init, 0.1 units above, and the second 0.3 seconds later, 0.1 units
 * below. It then sets a one-second removal countdown. Start runs InitExtraObj directly and does
 * not call base.Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DrareRix;

namespace Solvenex
{
    public class Skill_Hideyoshi_Charge : ExtraObjInNet
    {
        public GameObject effect_prefab;

        protected override void Start()
        {
            InitExtraObj();
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();

            StartCoroutine(CreateSword_Process());
        }

        private IEnumerator CreateSword_Process()
        {
            yield return new WaitForSeconds(0.1f);
            {
                GameObject tmp_obj = GameObject.Instantiate(effect_prefab);
                tmp_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                // The position is read when the copy spawns, so each copy follows wherever the
                // hero is at that moment.
                tmp_obj.transform.position = OwnerHero.transform.position + new Vector3(0, 0.1f, 0);
            }

            yield return new WaitForSeconds(0.3f);
            {
                GameObject tmp_obj = GameObject.Instantiate(effect_prefab);
                tmp_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                tmp_obj.transform.position = OwnerHero.transform.position + new Vector3(0, -0.1f, 0);
            }

            destroy_timer = 1.0f;
        }
    }
}
