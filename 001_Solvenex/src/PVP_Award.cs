/*
 * Spawns a random piece of equipment at this object's position once the PVP round is ready. Update
 * polls every frame until the PVP manager has a mode, the stage controller has a mode transform,
 * and a PossibleChoiceObject beneath that transform reports IsComplete. It then latches and calls
 * Init a single time. Init asks for the item only on the master client and only when isBornEquip
 * is set.
 */
using Photon.Pun;
using UnityEngine;


namespace Solvenex {
    public class PVP_Award : MonoBehaviour {

        private DDSystem ddSystem;
        private PVPStageCtrl pvpStageCtrl;
        public bool isBornEquip;
        public Equipment.EquipType equipType;

        /// <summary>
        /// Set before Init is called, so the readiness checks stop after their first success.
        /// </summary>
        private bool isInit = false;

        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            pvpStageCtrl = GameObject.Find("PVP_StageCtrl").GetComponent<PVPStageCtrl>();
        }

        void Update() {

            if(ddSystem.pvpMgr.pvpMode == null)
            {
                return;
            }

            if(isInit) {
                return;
            }

            Transform t_modeTrans = pvpStageCtrl.modeTrans;
            if(t_modeTrans == null) {
                return;
            }

            PossibleChoiceObject t_possibleChoiceObject = t_modeTrans.GetComponentInChildren<PossibleChoiceObject>();
            if(t_possibleChoiceObject != null && t_possibleChoiceObject.IsComplete) {
                isInit = true;
                Init();
            }
   
        }

        private void Init() {

            // Other clients never request an item here.
            if(PhotonNetwork.IsMasterClient){
                Item t_item = null;
                if(isBornEquip){
                    t_item = ddSystem.equipMgr.GetEquipmentByConditionRandom(equipType, ConditionLevel.StageLevel);
                }
                if(t_item != null) {
                    t_item.transform.localPosition = this.transform.localPosition;
                }
            }

        }
    }
}
