/*
 * Drops rocks at random free spots around the owner for `duration` seconds. InitExtraObj computes
 * attack-scaled damage, spawns a quake wave carrying that damage, tag and team, and collects the
 * stage's movement and wall colliders. Update waits for init to finish, accumulates elapsed time
 * and, every 0.3 to 1.0 seconds, picks a spot that avoids those colliders and calls
 * OnEventCastRockFall. That method spawns a rock trap with the same damage and team and triggers
 * it. Random is reseeded from m_seed before each cast, and m_seed advances by one per cast, so the
 * same starting seed reproduces the same positions and intervals.
 */
using System.Collections.Generic;
using UnityEngine;
using DrareRix;

namespace Solvenex
{
    public class Skill_RockFall : ExtraObjInNet
    {
        public float duration;
        public float atk_damage_factor;

        public GameObject rock_prefab;
        public GameObject quakeWave_prefab;

        private float duration_timer;
        private float cast_timer;
        private int atk_damage;
        private bool isOver;

        private List<BoxCollider2D> move_collide_list;

        protected override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// 初始化拓展对象
        /// </summary>

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            // The first rock falls 0.2 seconds after init; later gaps are random.
            cast_timer = 0.2f;

            Creature creature = owner_net.GetComponent<Creature>();
            atk_damage = (int)(creature.propertiesInspector.attack * atk_damage_factor);

            // 创建波
            GameObject quakeObj = GameObject.Instantiate(quakeWave_prefab);
            quakeObj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            quakeObj.transform.position = transform.position;
            DamageInfo damageInfo = quakeObj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            damageInfo.damage = atk_damage;
            damageInfo.tag = transform.Find("noumenon/damageObject").tag;
            damageInfo.attacker_team_type = team_type;

            // The collider list is a snapshot taken at init, so colliders added to the stage
            // afterwards are not avoided.
            BoxCollider2D[] collider_arr = ddSystem.stageCtrl.cur_stage.GetComponentsInChildren<BoxCollider2D>();
            move_collide_list = new List<BoxCollider2D>();
            for ( int i = 0; i < collider_arr.Length; i++ )
            {
                if ( collider_arr[i] != null )
                {
                    if ( collider_arr[i].gameObject.CompareTag("move_collider") || collider_arr[i].gameObject.CompareTag("wall") )
                    {
                        move_collide_list.Add( collider_arr[i] );
                    }
                }
            }
        }

        protected override void Update()
        {
            base.Update();
            if ( !IsInitOver )
                return;
            if ( isOver )
                return;

            duration_timer += Time.deltaTime;
            // The cast check below still runs in the frame that ends the skill, so a final rock
            // can drop in that same frame.
            if ( duration_timer > duration )
            {
                isOver = true;
                destroy_timer = 1.0f;
            }

            cast_timer -= Time.deltaTime;
            if ( cast_timer < 0 )
            {
                UnityEngine.Random.InitState(m_seed);
                m_seed++;
                // Rolled right after reseeding, so the next interval (0.3 to 1.0 seconds) is fixed
                // by the seed as well.
                cast_timer = UnityEngine.Random.Range(0.3f, 1.0f);
                // 寻找出生点
                Vector3 pos = owner_net.transform.position;

                // Up to 10 tries. Each has a 50% chance (values 0 to 4 out of 0 to 9) to go 1.5 to
                // 6 units right, otherwise 1.5 to 6 units left, plus up to ±2 in y. Owner at (10,
                // 0) could give (13.2, -1.1). If every try lands inside a collider, pos stays at
                // the owner's position.
                for ( int i = 0; i < 10; i++ )
                {
                    Vector3 random_pos = pos;
                    if ( UnityEngine.Random.Range(0, 10) < 5 )
                    {
                        random_pos.x += UnityEngine.Random.Range(1.5f, 6.0f);
                    }
                    else
                    {
                        random_pos.x += UnityEngine.Random.Range(-6.0f, -1.5f);
                    }

                    random_pos.y += UnityEngine.Random.Range(-2.0f, 2.0f);

                    bool canCast = true;
                    for ( int index = 0; index < move_collide_list.Count; index++ )
                    {
                        if ( move_collide_list[index] != null )
                        {
                            // OverlapPoint takes a Vector2, so the z of the candidate is ignored.
                            if ( move_collide_list[index].OverlapPoint(random_pos) )
                            {
                                canCast = false;
                                break;
                            }
                        }
                    }

                    if ( canCast )
                    {
                        pos = random_pos;
                        break;
                    }
                }

                // Rocks face this skill object's own direction, not the owner's.
                OnEventCastRockFall( pos, getDir() );
            }
        }

        private void OnEventCastRockFall( Vector3 pos, int dir )
        {
            pos.y -= 0.01f;
            GameObject rock = GameObject.Instantiate(rock_prefab);
            rock.transform.position = pos;
            rock.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            rock.GetComponent<Entity>().changeDir( dir );
            DamageInfo damageInfo = rock.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            damageInfo.damage = atk_damage;
            damageInfo.attacker_team_type = team_type;

            // Spawning only places the rock; triggerTrap starts its fall.
            rock.GetComponent<HugeAxeTrap>().triggerTrap();
        }

        public override void SetSaveState( TorritroStateObject saveDict )
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute("duration", duration);
            saveDict.SetAttribute("atk_damage_factor", atk_damage_factor);
            // Elapsed time, the next-cast countdown, computed damage and the finished flag are
            // saved, so a restored rockfall resumes where it left off.
            saveDict.SetAttribute( "duration_timer", duration_timer );
            saveDict.SetAttribute( "cast_timer", cast_timer );
            saveDict.SetAttribute( "atk_damage", atk_damage );
            saveDict.SetAttribute( "isOver", isOver );
        }

        public override void RestoreState( TorritroStateObjectRestore saveDict )
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute("duration", out duration);
            saveDict.TryGetAttribute("atk_damage_factor", out atk_damage_factor);
            saveDict.TryGetAttribute( "duration_timer", out duration_timer );
            saveDict.TryGetAttribute( "cast_timer", out cast_timer );
            saveDict.TryGetAttribute( "atk_damage", out atk_damage );
            saveDict.TryGetAttribute( "isOver", out isOver );
        }
    }
}
