/*
 * For duration seconds, spawns holy arrow prefabs into the stage's temporary object layer at short
 * random intervals. Each cast prefers a discovered monster within 8 units of the owner, then a
 * hero from another team, and aims at that target with a random facing. With no target, it drops
 * one arrow at a random spot near the owner, facing 1. Arrow damage is fixed once at init from the
 * owner's attack. Every client runs this, with no master-client check.
 */
using UnityEngine;
using DrareRix;
using Photon.Pun;

namespace Solvenex
{
    public class Skill_HolyArrowFall : ExtraObjInNet
    {
        public float duration;

        public float atk_damage_factor;

        public GameObject holyArrow_prefab;

        float duration_timer;

        float cast_timer;

        /// <summary>
        /// Computed once in InitExtraObj, so later changes to the owner's attack do not affect
        /// arrows.
        /// </summary>
        int atk_damage;

        bool isOver;
        
        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj ()
        {
            base.InitExtraObj();

            // The first cast happens 0.2 s after init.
            cast_timer = 0.2f;
            Creature owner_creature = owner_net.GetComponent<Creature>();
            // The cast truncates toward zero; for example, an attack of 40 with a factor of 1.26
            // gives 50.4, which becomes 50.
            atk_damage = (int)(owner_creature.propertiesInspector.attack * atk_damage_factor);

        }

        protected override void Update()
        {
            base.Update();

            if (!IsInitOver) { return; }

            if (isOver)
            {
                return;
            }

            duration_timer += Time.deltaTime;
            // Casting still happens on the frame that ends the skill.
            if (duration_timer > duration)
            {
                isOver = true;
                destroy_timer = 1f;
            }

            cast_timer -= Time.deltaTime;
            if (cast_timer < 0)
            {
                // Reseeding Unity's shared generator from m_seed and then bumping m_seed makes the
                // draws in each cast depend on the seed and the cast count, not on earlier Random
                // use. It also changes the generator state seen by any later Random calls.
                Random.InitState(m_seed);
                m_seed++;

                Transform aim = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.monster_layer, owner_net.transform, 8f);
                if (aim == null)
                {
                    aim = MyAI.getRandomTransformDiscoveredWithOtherTeam(ddSystem.stageCtrl.cur_stage.hero_layer, owner_net.transform, 8f, team_type);
                }

                if (aim != null)
                {
                    cast_timer = Random.Range(0.1f, 1f);
                    int temp_dir = 1;
                    // Range(0, 2) returns 0 or 1, so each direction has an even chance.
                    if (Random.Range(0, 2) == 0)
                    {
                        temp_dir = -1;
                    }
                    OnEventCastArrow(aim.position, temp_dir);
                }
                else
                {
                    // With no target, the next cast comes a little sooner. The arrow lands within
                    // ±3 in x and ±1.5 in y of the owner.
                    cast_timer = Random.Range(0.1f, 0.8f);
                    Vector3 temp_pos = owner_net.transform.position;
                    temp_pos.x += Random.Range(-3f, 3f);
                    temp_pos.y += Random.Range(-1.5f, 1.5f);
                    OnEventCastArrow(temp_pos, 1);
                }
            }
        }

        private void OnEventCastArrow(Vector3 pos, int dir)
        {
            pos.y -= 0.01f;

            GameObject temp_arrow = GameObject.Instantiate(holyArrow_prefab);
            temp_arrow.transform.position = pos;
            // Arrows are children of the stage layer, not of this skill object.
            temp_arrow.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            temp_arrow.GetComponent<Entity>().changeDir(dir);

            DamageInfo temp_damageInfo = temp_arrow.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            temp_damageInfo.damage = atk_damage;
            // The arrow takes its tag from this object's own "noumenon/damageObject" child, which
            // must exist.
            temp_damageInfo.tag = this.transform.Find("noumenon/damageObject").tag;
            temp_damageInfo.attacker_team_type = team_type;

        }


        public override void SetSaveState (TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute ("duration", duration);
            saveDict.SetAttribute ("atk_damage_factor", atk_damage_factor);
            saveDict.SetAttribute ("duration_timer", duration_timer);
            saveDict.SetAttribute ("cast_timer", cast_timer);
            saveDict.SetAttribute ("atk_damage", atk_damage);
            saveDict.SetAttribute ("isOver", isOver);
        }

        public override void RestoreState (TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("duration", out duration);
            saveDict.TryGetAttribute("atk_damage_factor", out atk_damage_factor);
            saveDict.TryGetAttribute("duration_timer", out duration_timer);
            saveDict.TryGetAttribute("cast_timer", out cast_timer);
            saveDict.TryGetAttribute("atk_damage", out atk_damage);
            saveDict.TryGetAttribute("isOver", out isOver);

        }

    }
}
