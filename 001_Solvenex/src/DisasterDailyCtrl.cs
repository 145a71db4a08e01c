/*
 * Spawns daily-task hazards, thunderstorms or rockfalls, in waves while a game is running. Only
 * the master client runs the wave timer. Each wave is a coroutine that picks a position for each
 * hazard and sends it by RPC to all clients, and each client instantiates the chosen prefab there
 * under the current stage. ResetDisasterPrefab reads DailyTaskMgr to set which prefab is used and
 * how many spawn per wave. While enabled, the component is registered with ND.LudeoManager, which
 * saves and restores the wave counts, the timer and the chosen prefab name through SetSaveState
 * and RestoreState.
 */
namespace Solvenex
{
    using Photon.Pun;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    [RequireComponent(typeof(PhotonView))]
    public class DisasterDailyCtrl : MonoBehaviourPun, ND.IStateSaveable
    {
        /// <summary>
        /// Seconds between waves, drawn with the float Range, so any value from 5 to 15 with the
        /// defaults.
        /// </summary>
        public float born_interval_max = 15f;
        public float born_interval_min = 5f;
        /// <summary>
        /// The per-wave count uses the integer Range, whose upper bound is exclusive: 3 and 5 give
        /// 3 or 4 hazards.
        /// </summary>
        public int born_min_count = 3;
        public int born_max_count = 5;
        /// <summary>
        /// Seconds between hazards within one wave.
        /// </summary>
        public float per_born_interval = 2f;
        public int disaster_damage = 20;
        public GameObject thunderstorm_prefab;
        public GameObject rockfall_prefab;
        private float born_interval_timer;
        private DDSystem ddsystem;
        private GameObject select_prefab;

        private void OnEnable()
        {
            ND.LudeoManager.Instance?.RegisterStateSaveable(this);
        }

        private void OnDisable()
        {
            ND.LudeoManager.Instance?.DeregisterStateSaveable(this);
        }

        private void Start()
        {
            ddsystem = GameObject.Find("system").GetComponent<DDSystem>();
            this.born_interval_timer = UnityEngine.Random.Range(this.born_interval_min, this.born_interval_max);
            this.ResetDisasterPrefab();
            // Keeps this component's GameObject alive across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(this);
        }

        public void ResetDisasterPrefab()
        {
           // With both tasks on level_3 the result is rockfall with one fewer hazard per wave (2
           // or 3 by default). On other levels thunderstorm wins when both tasks are active. With
           // neither task active, select_prefab keeps whatever value it had.
           if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.Thunderstorm) && DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.Rockfalll)&& ddsystem.stageCtrl.level == StageLevel.level_3)//Three round
            {
                this.select_prefab = rockfall_prefab;
                born_min_count--;
                born_max_count--;
            }
            else if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.Thunderstorm))
            {
                this.select_prefab = thunderstorm_prefab;
            }
            else if (DailyTaskMgr.Instance.CheckDailyTask(DailyTaskMgr.DailyTaskType.Rockfalll))
            {
                this.select_prefab = rockfall_prefab;
                born_min_count--;
                born_max_count--;
            }
        }

        private void Update()
        {
            // Non-master clients stop here and only receive RPCs. The timer also pauses during
            // stage changes and while input is outside the GAME layer.
            if (!PhotonNetwork.IsMasterClient || !ddsystem.IsPlayingGame || ddsystem.stageCtrl.IsStageChanging ||
                ddsystem.inputCtrl.inputLayer != InputController.InputLayer.GAME)
            {
                return;
            }
            if (ddsystem.isHerosDie() && PhotonNetwork.IsMasterClient)
            {
                PhotonNetwork.Destroy(transform.GetComponent<PhotonView>());
            }
            // The countdown is frozen while the local player is talking.
            if (ddsystem.GetLocalPlayer().m_isTalking)
            {
                return;
            }
            if (born_interval_timer > 0f)
            {
                born_interval_timer -= Time.deltaTime;
            }
            else
            {
                born_interval_timer = UnityEngine.Random.Range(born_interval_min, born_interval_max);
                StartCoroutine(BornTimer(UnityEngine.Random.Range(born_min_count, born_max_count)));
            }
        }

        private IEnumerator BornTimer(int born_count)
        {
            int count = born_count;
            // Post-decrement makes the loop run exactly born_count times, and not at all for zero
            // or less.
            while (count-- > 0)
            {
                // Ends the wave once the PhotonView is gone, for example after the object has been
                // network-destroyed.
                if (photonView == null)
                {
                    break;
                }
                Vector2 v = GetPosition();
                // The position is drawn on the master and sent with the RPC, so every client, the
                // master included, spawns at the same point.
                photonView.RPC("RpcBornDisaster", RpcTarget.All, v);
                yield return new WaitForSeconds(per_born_interval);
            }
        }

        private Vector2 GetPosition()
        {
            // A roll of 0 to 19 out of 0 to 99 gives a 20% chance to target a random hero, within
            // ±1 on x and ±0.5 on y. A null or dead hero falls through to the area pick below.
            if (UnityEngine.Random.Range(0, 100) < 20)
            {
                Hero rand_hero = ddsystem.heros[UnityEngine.Random.Range(0, ddsystem.heros.Count)];
                if (rand_hero != null && rand_hero.IsAlive)
                {
                    return new Vector2(UnityEngine.Random.Range(rand_hero.transform.position.x - 1f, rand_hero.transform.position.x + 1f), UnityEngine.Random.Range(rand_hero.transform.position.y - 0.5f, rand_hero.transform.position.y + 0.5f));
                }
            }
            // left_center and right_center become the minimum and maximum corners of the heroes'
            // local positions. For example, heroes at (2, 0) and (6, 1) give x between −3 and 11
            // and y between −2 and 3.
            Vector2 left_center = new Vector2(1000f, 1000f);
            Vector2 right_center = new Vector2(-1000f, -1000f);
            foreach (Hero h in ddsystem.heros)
            {
                Transform t = h.transform;
                if (t.localPosition.x < left_center.x)
                {
                    left_center.x = t.localPosition.x;
                }
                if (t.localPosition.y < left_center.y)
                {
                    left_center.y = t.localPosition.y;
                }
                if (t.localPosition.x > right_center.x)
                {
                    right_center.x = t.localPosition.x;
                }
                if (t.localPosition.y > right_center.y)
                {
                    right_center.y = t.localPosition.y;
                }
            }
            return new Vector2(UnityEngine.Random.Range(left_center.x - 5f, right_center.x + 5f), UnityEngine.Random.Range(left_center.y - 2f, right_center.y + 2f));
        }

        [PunRPC]
        public void RpcBornDisaster(Vector2 pos)
        {
            // Runs on every client, so the master also spawns its own copy here.
            GameObject disaster = UnityEngine.Object.Instantiate(select_prefab);
            disaster.transform.position = pos;
            disaster.transform.parent = ddsystem.stageCtrl.cur_stage.temp_objs_layer;
            // The prefab must have a child at noumenon/damageObject with a DamageInfo, whose
            // damage is overwritten with disaster_damage.
            disaster.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = disaster_damage;

            //由每日任務生成 如果是雷劈的話 必須手動發射
            if (disaster.GetComponent<HugeAxeTrap>())
            {
                disaster.GetComponent<HugeAxeTrap>().triggerTrap();
            }
        }

        public virtual void SetSaveState(DrareRix.TorritroStateObject saveDict)
        {
            // These attribute keys must match the ones read in RestoreState.
            saveDict.SetAttribute("born_min_count", born_min_count);
            saveDict.SetAttribute("born_max_count", born_max_count);
            saveDict.SetAttribute("born_interval_timer", born_interval_timer);
            saveDict.SetAttribute("select_prefab", ND.Utility.ParseToLudeoNull(this.select_prefab.name));
            saveDict.SetAttribute("path", ND.Utility.ParseToLudeoNull(ND.Utility.GetGameObjectPath(this.gameObject, true, false)));
            saveDict.SetAttribute("key", ND.Utility.ParseToLudeoNull(this.GetKey()));
        }
        public void PreRestoreState(DrareRix.TorritroStateObjectRestore saveDict) { }

        public virtual void RestoreState(DrareRix.TorritroStateObjectRestore saveDict)
        {
            saveDict.TryGetAttribute("born_min_count", out this.born_min_count);
            saveDict.TryGetAttribute("born_max_count", out this.born_max_count);
            saveDict.TryGetAttribute("born_interval_timer", out this.born_interval_timer);
            string prefab_name = "";
            saveDict.TryGetAttribute("select_prefab", out prefab_name);
            // If the saved name matches one of the two prefab fields, that asset replaces the
            // result of the scene lookup.
            this.select_prefab = GameObject.Find(
                ND.Utility.ParseFromLudeoNull(prefab_name)
            );
            if (prefab_name == rockfall_prefab.name)
            {
                this.select_prefab = rockfall_prefab;
            }
            else if (prefab_name == thunderstorm_prefab.name)
            {
                this.select_prefab = thunderstorm_prefab;
            }

        }

        public GameObject GetRootObject()
        {
            return this.gameObject;
        }
        public string GetKey()
        {
            return ND.Utility.GetGameObjectPath(this.gameObject, true, true);
        }
    }
}
