/*
 * Casts eight light beams on the stage's temporary object layer, 0.3 seconds apart, then sets a
 * one-second removal countdown. Each beam faces the owner's direction captured at cast start,
 * plays its impact animation and carries the mDamage_collider tag and the fixed `damage`. A
 * restored skill starts no new beams, and RestoreState sets the removal countdown if none is
 * pending.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DrareRix;

namespace Solvenex
{
    public class Skill_RuinKing_Beam : ExtraObjInNet
    {
        public GameObject beam_prefab;
        public int damage;

        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();

            // A restored skill has already cast its beams.
            if (!isRestored)
                StartCoroutine(CreateBeam_Process());
        }

        private IEnumerator CreateBeam_Process()
        {
            // Captured once, so turning during the cast does not change which way later beams
            // face.
            int dir = OwnerHero.getDir();
            for ( int i = 0; i < 8; i++ )
            {
                GameObject tmp_obj = GameObject.Instantiate(beam_prefab);
                tmp_obj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                tmp_obj.GetComponent<Entity>().changeDir( dir );
                // The x offset is -2.5 to -0.5 times this object's direction: 0.5 to 2.5 units
                // toward negative x for direction 1, toward positive x for -1. The y offset is
                // within ±0.5.
                tmp_obj.transform.position = transform.position + new Vector3(Random.Range(-2.5f, -0.5f) * getDir(), Random.Range(-0.5f, 0.5f), 0);
                tmp_obj.GetComponent<Animator>().Play("ImpactLight_takeEffect");
                tmp_obj.transform.tag = "mDamage_collider";
                tmp_obj.transform.Find("noumenon/damageObject").tag = "mDamage_collider";
                tmp_obj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = damage;

                yield return new WaitForSeconds(0.3f);
            }

            // Reached after all eight beams, about 2.4 seconds after the cast starts.
            destroy_timer = 1.0f;
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            // A skill saved mid-cast never reaches the end of its cast, so its removal is scheduled here.
            if (destroy_timer <= 0)
                destroy_timer = 1.0f;
        }
    }
}
