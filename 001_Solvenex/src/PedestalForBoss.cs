/*
 * Spawns one seeded reward equipment on a boss-stage pedestal and can drop the pedestal to a given
 * position on every client. Start builds a per-stage name, derives random_seed from it, and then
 * calls Init once. Only the master client creates the equipment. A loaded profile that reports
 * this name's chest state as false skips creation. RpcFallToGround (master) broadcasts
 * OnEventFallToGround, which plays the fall animation and moves the pedestal two frames later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using OPS.Obfuscator.Attribute;

namespace Solvenex {
    public class PedestalForBoss : SceneItem {

        /// <summary>
        /// Equipment names to choose from. It needs at least one entry, because Range(0, 0) returns
        /// 0 and itemList[0] would then be out of range.
        /// </summary>
        [SerializeField] private List<string> itemList;
        /// <summary>
        /// Set once creation has run or must be skipped, so Init spawns at most once.
        /// </summary>
        private bool isInit;

        protected override void Awake () {
            base.Awake();
        }

        protected override void Start() {
            base.Start();
            if (null == transform.parent) {
                // A pedestal spawned without a parent is put under the current stage's other
                // layer.
                transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
            }
            // Appending sibling index, level and stage index ties the name to this slot on this
            // stage, e.g. "Pedestal_3_2_1". The seed and the saved chest state are both keyed by
            // this string, so it must be set before either is read.
            name = name + "_" + transform.GetSiblingIndex().ToString() + "_" + ddSystem.stageCtrl.level.ToString() + "_" + ddSystem.stageCtrl.stageIndex.ToString();
            random_seed = ddSystem.GetSyncSeed(this.name);
            Debug.Log("random_seed " + random_seed);
            if (GameSettingMgr.singleton.isLoadProfile && !ddSystem.profileMgr.profileHolder.GetCurStageChestState(name)) {
                isInit = true;
            }
            Init();
        }

        private void Init() {
            if (isInit) return;
            isInit = true;
            if (!PhotonNetwork.IsMasterClient) return;
            UnityEngine.Random.State last_random = UnityEngine.Random.state;
            UnityEngine.Random.InitState(random_seed);
            int index = UnityEngine.Random.Range(0, itemList.Count);
            // The seeded Range call picks the entry, so the same seed yields the same equipment.
            Equipment weapon = ddSystem.equipMgr.getEquipmentCloneAndInit(itemList[index]);
            weapon.Sync_Seed = random_seed;
            weapon.gameObject.SetActive(true);
            // The weapon sits under the "noumenon" child at its origin and is not for sale.
            // ParentId links it to this pedestal's network view.
            weapon.transform.parent = transform.Find("noumenon");
            weapon.transform.localPosition = Vector3.zero;
            weapon.IsForSale = false;
            weapon.ParentId = photonView.ViewID;
            // Restoring the saved state keeps this seeded roll from shifting the random sequence
            // used by other code.
            UnityEngine.Random.state = last_random;
        }

        public void RpcFallToGround(Vector3 pos) {
            if (PhotonNetwork.IsMasterClient) {
                photonView.RPC("OnEventFallToGround", RpcTarget.All, pos);
            }
        }

        [PunRPC]
        protected void OnEventFallToGround(Vector3 pos) {
            GetComponent<Animator>().Play("fall");
            // The position is applied only after two end-of-frame waits, once the fall animation
            // has started.
            StartCoroutine(DelayShow(pos));
        }

        private IEnumerator DelayShow(Vector3 pos) {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            this.transform.position = pos;
        }
    }
}
