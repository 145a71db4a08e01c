/*
 * Network skill object that spawns skull_num skull summons around itself on the master client,
 * then winds down. InitExtraObj uses isHasSpawn so spawning starts only once. It waits 0.1 seconds
 * in a coroutine, then BornSkull instantiates each skull as a master-owned network object tied to
 * the summoner's PhotonView. Positions avoid stage colliders tagged move_collider or wall unless
 * isInplace is set. The save hooks persist the spawn settings and isHasSpawn, so a restored object
 * does not spawn again.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using OPS.Obfuscator.Attribute;
using MyBox;
using BuildDataCache;
using Photon;
using Photon.Pun;
using ND;
using DrareRix;

namespace Solvenex
{
    public class Skill_Skull_Summon : ExtraObjInNet
    {
        public GameObject skull_prefab;
        public int skull_num;
        public bool isNeedBorn;
        public bool isInplace;
        /// <summary>
        /// Set on the first InitExtraObj and included in the saved state, which blocks repeated
        /// spawns.
        /// </summary>
        private bool isHasSpawn;

        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj()
        {
            if (!isHasSpawn)
            {
                isHasSpawn = true;

                base.InitExtraObj();

                // Spawning is limited to the master client.
                if (PhotonNetwork.IsMasterClient)
                {
                    StartCoroutine(BornSkullAndDestroySelfDelay());
                }
            }
        }

        protected override void Update()
        {
            base.Update();
        }

        private IEnumerator BornSkullAndDestroySelfDelay()
        {
            yield return new WaitForSeconds(0.1f);

            BornSkull();

            // destroy_timer is set only after the skulls exist.
            destroy_timer = 1f;
        }

        private void BornSkull()
        {
            // Picks a random starting side. +1 places the first skull above, -1 below, and the
            // side then alternates per skull.
            int down = 1;
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                down = -1;
            }

            // Obstacles are gathered once per cast: every BoxCollider2D under the current stage
            // tagged move_collider or wall.
            BoxCollider2D[] bs = ddSystem.stageCtrl.cur_stage.GetComponentsInChildren<BoxCollider2D>();
            List<BoxCollider2D> ob_bs = new List<BoxCollider2D>();
            for (int i = 0; i < bs.Length; i++)
            {
                if (bs[i] != null)
                {
                    if (bs[i].gameObject.CompareTag("move_collider") || bs[i].gameObject.CompareTag("wall"))
                    {
                        ob_bs.Add(bs[i]);
                    }
                }
            }

            for (int i = 0; i < skull_num; i++)
            {

                Vector3 bone_pos = transform.position;

                if (!isInplace)
                {
                    //x将会随机，但不会落在障碍物上
                    for (int j = 0; j < 10; j++)
                    {
                        // Up to 10 tries are made. If every candidate lands inside an obstacle,
                        // the skull spawns at the summon's own position.
                        Vector2 rand_v = bone_pos;

                        // x shifts 1 to 3 units left or right, never closer than 1 unit to the
                        // centre. For example, a summon at x=5 yields x in 2–4 or 6–8.
                        if (UnityEngine.Random.Range(0, 2) == 0)
                        {
                            rand_v.x = rand_v.x + UnityEngine.Random.Range(-3f, -1f);
                        }
                        else
                        {
                            rand_v.x = rand_v.x + UnityEngine.Random.Range(1, 3f);
                        }

                        // y shifts 0.2 to 1 units in the current up or down direction.
                        rand_v.y = rand_v.y + UnityEngine.Random.Range(0.2f, 1f) * down;

                        //不能落在障碍物里
                        bool can_spwan = true;
                        for (int k = 0; k < ob_bs.Count; k++)
                        {
                            if (ob_bs[k].OverlapPoint(rand_v))
                            {
                                can_spwan = false;
                                break;
                            }
                        }

                        if (can_spwan)
                        {
                            bone_pos = rand_v;
                            break;
                        }
                    }

                    // Flips the side so that consecutive skulls alternate above and below.
                    down *= -1;
                }

                EntityToken t = new EntityToken();
                // The instantiation data carries the summoner's PhotonView ID.
                t.sync_view_id = owner_net.GetComponent<PhotonView>().ViewID;
                GameObject bone = PunGameLobbyCtrl.InstantiateMasterObject(skull_prefab.name, bone_pos, Quaternion.identity, 0, t.data);
                bone.transform.position = bone_pos;

                AI_CharacterSummon_Monster monster = bone.GetComponent<AI_CharacterSummon_Monster>();
                if (monster != null)
                {
                    // Passes on whether the summon plays its birth sequence.
                    monster.isNeedBorn = isNeedBorn;
                }

                // Each skull faces the same way as the skill object.
                bone.GetComponent<Entity>().changeDir((int)getDir());
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            // Keys come from nameof, and RestoreState reads them by the same names, so the two
            // lists must stay field-for-field matched.
            saveDict.SetAttribute(nameof(skull_num), skull_num);
            saveDict.SetAttribute(nameof(isNeedBorn), isNeedBorn);
            saveDict.SetAttribute(nameof(isInplace), isInplace);
            saveDict.SetAttribute(nameof(isHasSpawn), isHasSpawn);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);

            saveDict.TryGetAttribute(nameof(skull_num), out skull_num);
            saveDict.TryGetAttribute(nameof(isNeedBorn), out isNeedBorn);
            saveDict.TryGetAttribute(nameof(isInplace), out isInplace);
            saveDict.TryGetAttribute(nameof(isHasSpawn), out isHasSpawn);
        }
    }
}
