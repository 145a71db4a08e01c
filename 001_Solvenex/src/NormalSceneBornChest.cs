/*
 * Spawns reward chests for a normal stage on the master client and drops them once every monster
 * is dead. After all clients load, chests are created off-screen at (1000, 1000): one normally, a
 * second when difficulty is above 2, and an extra one when a hero has IsCanBornOtherChest. Update
 * then waits for the kill and runs the drop steps, which broadcast RpcFallToGround with a target
 * position. The isBornChest and hasSpawnChest flags keep creation and the drop to a single pass,
 * whichever of the start and kill paths gets there first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace Solvenex {
    public class NormalSceneBornChest : MonoBehaviour {
        public GameObject chest_prefab;
        public List<Transform> born_pos;
        public GameObject chest_silver;
        public GameObject chest_golden;
        public int wooden_possibility;
        public int silver_possibility;
        public int golden_possibility;
        private DDSystem ddSystem;
        private bool hasSpawnChest = false;
        private GameObject chest_obj = null;
        private GameObject chest_obj_2 = null;
        /// <summary>
        /// Becomes true one second after Start, so Update ignores kills until then.
        /// </summary>
        private bool beginCheck = false;
        private float all_die_timer = 0;
        private GameObject other_chest_obj = null;
        private bool isBornChest = false;
        private float offset_x_obj2;
        private float offset_y_obj2;
        /// <summary>
        /// On a loaded profile the chest logic runs only if the profile has not recorded a dropped
        /// chest, so an already dropped chest is not made again. Non-master clients start only the
        /// check delay.
        /// </summary>
        void Start() {
            GameObject ddSystemGo = GameObject.Find("system");
            if (ddSystemGo != null) {
                ddSystem = ddSystemGo.GetComponent<DDSystem>();
            }
            if (GameSettingMgr.singleton.isLoadProfile == false) {
                if (PhotonNetwork.IsMasterClient) {
                    StartCoroutine(BornChestOnStartDelay());
                }
                StartCoroutine(BeginCheckDelay());
            } else {
                if ((ddSystem == null) || ddSystem.profileMgr.isHadDropChest == false) {
                    if (PhotonNetwork.IsMasterClient) {
                        StartCoroutine(BornChestOnStartDelay());
                    }
                    StartCoroutine(BeginCheckDelay());
                }
            }
        }

        private IEnumerator BornDelay() {
            yield return new WaitForSeconds(1.0f);
            if (chest_obj != null) {
                chest_obj.transform.position = born_pos[0].position;
            }
            if (chest_obj_2 != null) {
                chest_obj_2.transform.position = born_pos[0].position;
            }
        }

        private IEnumerator BeginCheckDelay() {
            yield return new WaitForSeconds(1.0f);
            beginCheck = true;
        }

        /// <summary>
        /// Master client only. Once isAllMonserKill holds, 0.5 seconds of frame time must add up
        /// before the drop, and isBornChest lets the drop start only once. If the start coroutine
        /// has not created chest_obj yet, InitNullChestToBorn creates the chests and drops them in
        /// one go; otherwise only the drop runs.
        /// </summary>
        void Update() {
            if (beginCheck == false) return;
            if (hasSpawnChest == true) return;
            if (PhotonNetwork.IsMasterClient) {
                if (ddSystem.stageCtrl.cur_stage.isAllMonserKill) {
                    if (all_die_timer < 0.5f) {
                        all_die_timer += Time.deltaTime;
                        return;
                    }
                    if (isBornChest == true) {
                        return;
                    }
                    isBornChest = true;
                    if (chest_obj == null) {
                        StartCoroutine(InitNullChestToBorn());
                    } else {
                        hasSpawnChest = true;
                        StartCoroutine(bornChestDelay());
                        ddSystem.profileMgr.IsKillMonster = true;
                    }
                }
            }
        }

        /// <summary>
        /// A "woodChest" prefab with both silver and golden set picks by weight: with weights 60,
        /// 30 and 10, a roll of 0–59 gives wooden, 60–89 silver and 90–99 golden. With all weights
        /// 0 the roll is 0 and falls through to golden. Any other prefab is always used as it is.
        /// </summary>
        private GameObject GetRandomChest() {
            GameObject rand_obj = null;
            if (((chest_prefab.name.Equals("woodChest")) && (chest_silver != null)) && (chest_golden != null)) {
                int rand_value;
                rand_value = UnityEngine.Random.Range(0, wooden_possibility + silver_possibility + golden_possibility);
                if (rand_value < wooden_possibility) {
                    rand_obj = chest_prefab;
                } else if (rand_value < (wooden_possibility + silver_possibility)) {
                    rand_obj = chest_silver;
                } else {
                    rand_obj = chest_golden;
                }
            } else {
                rand_obj = chest_prefab;
            }
            return rand_obj;
        }

        /// <summary>
        /// The extra chest reuses the prefab from the last random pick, and only the first hero
        /// with IsCanBornOtherChest causes it. Each created object is flagged IsNeedSave on its
        /// Chest, or on its PedestalForAward if it has no Chest.
        /// </summary>
        private void BornChestOnStart() {
            GameObject prefab = null;
            prefab = GetRandomChest();
            chest_obj = PunGameLobbyCtrl.InstantiateMasterObject(prefab.name, new Vector3(1000f, 1000f, 0f), Quaternion.identity, 0, null);
            chest_obj.transform.position = new Vector3(1000f, 1000f, 0f);
            if (DDSystem.GameDifficulty > 2) {
                prefab = GetRandomChest();
                chest_obj_2 = PunGameLobbyCtrl.InstantiateMasterObject(prefab.name, new Vector3(1000f, 1000f, 0f), Quaternion.identity, 0, null);
                chest_obj_2.transform.position = new Vector3(1000f, 1000f, 0f);
            }
            foreach (Hero hero in ddSystem.heros) {
                if (hero.IsCanBornOtherChest) {
                    other_chest_obj = PunGameLobbyCtrl.InstantiateMasterObject(prefab.name, new Vector3(1000f, 1000f, 0f), Quaternion.identity, 0, null);
                    other_chest_obj.transform.position = new Vector3(1000f, 1000f, 0f);
                    break;
                }
            }
            if (chest_obj != null) {
                Chest chest_temp = chest_obj.GetComponent<Chest>();
                PedestalForAward pedestal = chest_obj.GetComponent<PedestalForAward>();
                if (chest_temp != null) {
                    chest_temp.IsNeedSave = true;
                } else if (pedestal != null) {
                    pedestal.IsNeedSave = true;
                }
            }
            if (chest_obj_2 != null) {
                Chest chest_temp = chest_obj_2.GetComponent<Chest>();
                PedestalForAward pedestal = chest_obj_2.GetComponent<PedestalForAward>();
                if (chest_temp != null) {
                    chest_temp.IsNeedSave = true;
                } else if (pedestal != null) {
                    pedestal.IsNeedSave = true;
                }
            }
            if (other_chest_obj != null) {
                Chest chest_temp = other_chest_obj.GetComponent<Chest>();
                PedestalForAward pedestal = other_chest_obj.GetComponent<PedestalForAward>();
                if (chest_temp != null) {
                    chest_temp.IsNeedSave = true;
                } else if (pedestal != null) {
                    pedestal.IsNeedSave = true;
                }
            }
        }

        /// <summary>
        /// Polls once a second until every client has loaded, then creates the chests unless the
        /// kill path has already claimed creation through isBornChest.
        /// </summary>
        private IEnumerator BornChestOnStartDelay() {
            yield return new WaitForSeconds(1.0f);
            while (true) {
                if (ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
                    break;
                yield return new WaitForSeconds(1.0f);
            }
            if (isBornChest) yield break;
            BornChestOnStart();
        }

        /// <summary>
        /// Uses the same wait, then creates the chests and marks the kill in the profile. The drops
        /// follow with gaps of 0.5 and 1 second, and the second chest drops only above difficulty
        /// 2.
        /// </summary>
        private IEnumerator InitNullChestToBorn() {
            yield return new WaitForSeconds(1.0f);
            while (true) {
                if (ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
                    break;
                yield return new WaitForSeconds(1.0f);
            }
            BornChestOnStart();
            hasSpawnChest = true;
            ddSystem.profileMgr.IsKillMonster = true;

            yield return new WaitForSeconds(0.5f);
            bornChest();
            if (DDSystem.GameDifficulty > 2) {
                yield return new WaitForSeconds(1.0f);
                bornChest2();
            }
            yield return new WaitForSeconds(1.0f);
            BornOherChest();
        }

        private IEnumerator bornChestDelay() {
            yield return new WaitForSeconds(0.5f);
            bornChest();
            if (DDSystem.GameDifficulty > 2) {
                yield return new WaitForSeconds(1.0f);
                bornChest2();
            }
            yield return new WaitForSeconds(1.0f);
            BornOherChest();
        }

        /// <summary>
        /// When a second chest exists, the extra chest lands at twice the second chest's offset
        /// from the first; otherwise it lands at a fresh offset. Afterwards each hero's
        /// IsCanBornOtherChest is cleared and its fourLeafClover is triggered.
        /// </summary>
        private void BornOherChest() {
            if (other_chest_obj != null) {
                Vector3 bigChestPos = chest_obj.transform.position;
                if (chest_obj_2 != null) {
                    bigChestPos += new Vector3(offset_x_obj2 * 2f, offset_y_obj2 * 2f);
                } else {
                    // Uses the same offset rule as bornChest2.
                    float ox = UnityEngine.Random.Range(-1, 1);
                    float oy = UnityEngine.Random.Range(-0.7f, 0.7f);
                    ox = Mathf.Abs(ox) > 0.5f ? ox : 0.5f;
                    oy = Mathf.Abs(oy) > 0.4f ? oy : 0.4f;
                    bigChestPos += new Vector3(ox, oy);
                }
                other_chest_obj.BroadcastMessage("RpcFallToGround", bigChestPos);
                foreach (Hero hero in ddSystem.heros) {
                    if (hero.IsCanBornOtherChest) {
                        hero.IsCanBornOtherChest = false;
                        hero.fourLeafClover.Trigger();
                    }
                }
            }
        }

        private void bornChest2() {
            if ((DDSystem.GameDifficulty > 2) && (chest_obj_2 != null)) {
                Vector3 temp = chest_obj.transform.position;
                // Random.Range with int bounds -1 and 1 returns -1 or 0, so ox ends as -1 or 0.5.
                // oy keeps its value when it lies outside ±0.4 and otherwise becomes 0.4. Example:
                // rolls of 0 and -0.2 give an offset of (0.5, 0.4).
                float ox = UnityEngine.Random.Range(-1, 1);
                float oy = UnityEngine.Random.Range(-0.7f, 0.7f);
                ox = Mathf.Abs(ox) > 0.5f ? ox : 0.5f;
                oy = Mathf.Abs(oy) > 0.4f ? oy : 0.4f;
                // The offset is kept so BornOherChest can place the extra chest at twice this
                // distance.
                offset_x_obj2 = ox;
                offset_y_obj2 = oy;
                temp += new Vector3(ox, oy);
                chest_obj_2.BroadcastMessage("RpcFallToGround", temp);
            }
        }

        /// <summary>
        /// When the ChestKill daily task is active, a 20 in 100 roll drops the chest within ±0.5 of
        /// the owned hero, or near the origin if no hero is owned. Otherwise it goes to the
        /// born_pos point nearest to any hero. With no born_pos points or no heroes, the position
        /// stays at the origin.
        /// </summary>
        private void bornChest() {
            Vector3 bornPos = Vector3.zero;
            float closestDistance = float.MaxValue;
            bool isDeadBornBag = false;
            if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.ChestKill)) {
                if (UnityEngine.Random.Range(0, 100) < 20) {
                    isDeadBornBag = true;
                    Vector3 pos = Vector3.zero;
                    foreach (Hero hero in ddSystem.heros) {
                        if (hero.IsOwner) {
                            pos = hero.transform.position;
                        }
                    }
                    bornPos.x = pos.x + UnityEngine.Random.Range(-0.5f, 0.5f);
                    bornPos.y = pos.y + UnityEngine.Random.Range(-0.5f, 0.5f);
                }
            }

            if (isDeadBornBag == false) {
                foreach (Transform tempT in born_pos) {
                    foreach (Hero hero in ddSystem.heros) {
                        if (hero == null) continue;
                        float tempDist;
                        tempDist = MyMath.Distance(hero.transform.position, tempT.position);
                        if (tempDist < closestDistance) {
                            bornPos = tempT.position;
                            closestDistance = tempDist;
                        }
                    }
                }
            }
            if (chest_obj != null) {
                chest_obj.BroadcastMessage("RpcFallToGround", bornPos);
            }
        }
    }
}
