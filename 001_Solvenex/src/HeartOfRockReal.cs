/*
 * Drops damaging rocks near monsters around the holder. Quakes start only on the master client,
 * either by a chance roll on each stage change or by pressing X. The coroutine picks targets and
 * positions on the master and sends each rock through an RPC to all clients. Every client, master
 * included, then spawns the same rock in RpcFallingRock. Starting a quake while one is running
 * stops the old coroutine first.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class HeartOfRockReal : PropTreasure, Observer
    {
        public Vector2 rock_count_range;
        public Vector2 rock_interval_range;
        public Vector2 rock_offset;
        public float max_rock_dis;
        public float cast_quake_percent;
        public GameObject rock_prefab;

        IEnumerator curQuakeProcess;

        protected override void PickUp()
        {
            base.PickUp();
            StageChangedSub.getSingleton().addObserver(this);
        }

        void OnDisable()
        {
            ClearSelfFromSub();
        }

        void Update()
        {
            // Pressing X starts a quake on the master client once the item is picked up.
            if (Input.GetKeyDown(KeyCode.X) && PhotonNetwork.IsMasterClient && props.isPickup)
            {
                StartEarthquake();
            }
        }

        public void onNotify(ObEvent obEvent)
        {
            if (!PhotonNetwork.IsMasterClient || !props.isPickup)
            {
                return;
            }

            if (obEvent.type == ObEventType.StageChanged)
            {
                // cast_quake_percent is a fraction compared with Random.value: 0.25 starts a quake
                // on about one stage change in four.
                if (Random.value > cast_quake_percent)
                {
                    return;
                }

                StartEarthquake();
            }
        }

        public void ClearSelfFromSub()
        {
            StageChangedSub.getSingleton().removeObserver(this);
        }

        void StartEarthquake()
        {
            if (curQuakeProcess != null)
            {
                StopCoroutine(curQuakeProcess);
            }

            curQuakeProcess = EarthquakeProcess();
            StartCoroutine(curQuakeProcess);
        }

        IEnumerator EarthquakeProcess()
        {
            yield return new WaitForSeconds(0.3f);

            // The monster list is taken once, after the 0.3 s wait; monsters spawned later are not
            // targeted, and null or dead entries are skipped below.
            List<Monster> allMonsters = new List<Monster>();
            foreach (Transform monster in ddSystem.stageCtrl.cur_stage.monster_layer)
            {
                allMonsters.Add(monster.GetComponent<Monster>());
            }

            // The count is a float and the loop runs while i is below it, so 3.4 gives four rounds
            // and 3.0 gives three.
            float rockCount = Random.Range(rock_count_range.x, rock_count_range.y);
            for (int i = 0; i < rockCount; i++)
            {
                // Candidates are rebuilt each round, so monsters that died or moved beyond
                // max_rock_dis from the owner drop out.
                List<Vector3> fallPosList = new List<Vector3>();
                foreach (var monster in allMonsters)
                {
                    if (monster == null || !monster.IsAlive || !monster.isBorn)
                    {
                        continue;
                    }

                    float dis = MyMath.DistanceYHalf(props.Owner.transform.position, monster.transform.position);
                    if (dis >= max_rock_dis)
                    {
                        continue;
                    }

                    fallPosList.Add(monster.transform.position);
                }

                if (fallPosList.Count > 0)
                {
                    Vector3 fallPos = fallPosList[Random.Range(0, fallPosList.Count)];
                    // Offsets are drawn between 0 and rock_offset on each axis, so the rock lands
                    // near the chosen monster rather than exactly on it.
                    fallPos.x += Random.Range(0, rock_offset.x);
                    fallPos.y += Random.Range(0, rock_offset.y);
                    DDSystem.FuncRpcVector3 fallingRock = new DDSystem.FuncRpcVector3(RpcFallingRock);
                    ddSystem.CallRpcByViewID(RpcTarget.All, fallingRock, photonView.ViewID, fallPos);
                }

                // The wait runs even when no monster was in range, so an empty round still uses up
                // one count.
                yield return new WaitForSeconds(Random.Range(rock_interval_range.x, rock_interval_range.y));
            }
        }

        void RpcFallingRock(Vector3 pos)
        {
            GameObject rock = GameObject.Instantiate(rock_prefab);
            rock.transform.position = pos;
            rock.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            DamageInfo damageInfo = rock.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
            damageInfo.tag = "mDamage_collider";
            // Rock damage equals the owner's attack as read on each client, and the collider
            // carries the owner's team type.
            damageInfo.damage = props.Owner.propertiesInspector.attack;
            damageInfo.attacker_team_type = props.Owner.MyTeamType;
            rock.GetComponent<HugeAxeTrap>().triggerTrap();
        }
    }
}
