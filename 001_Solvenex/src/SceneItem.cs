/*
 * Base class for interactable scene objects. It returns the localized name and intro for the
 * current game language and stores random_seed in save data. The master client owns playerId and
 * isCanInteraction: their setters push changes to other clients by RPC. The RPC handlers do
 * nothing on the master, so its value wins. Subclasses hook interaction through Interaction and
 * IsCanInteractionChange.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Photon.Pun;
using OPS.Obfuscator.Attribute;
using DrareRix;

namespace Solvenex {
    public class SceneItem : Entity
    {
        //等级条件
        public ConditionLevel appear_condition;
        public DictionaryOfGameLanguageAndString itemName;
        public DictionaryOfGameLanguageAndString itemIntro;
        [NonSerialized]
        public int random_seed;
        [NonSerialized]
        public bool isNeedResetName = true;
        [HideInInspector]
        public bool IsNeedSave = false;

        private int m_player_id = -1;
        private bool m_isCanInteraction = true;



        public virtual string GetItemName() {
            return itemName[GameSettingMgr.singleton.language];
        }

        /// <summary>
        /// The base version ignores player_name and returns the intro for the current language.
        /// </summary>
        public virtual string GetItemIntro(string player_name) {
            return itemIntro[GameSettingMgr.singleton.language];
        }

        protected override void Awake() {
            base.Awake();
        }

        protected override void Start() {
            base.Start();
        }

        /// <summary>
        /// Waits for the end of the frame plus 0.1 s, then moves the item under the stage's other
        /// layer.
        /// </summary>
        protected IEnumerator toOtherLayerDelay() {
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(0.1f);
            transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
        }

        public virtual void Interaction(int playerId) {
        }

        public virtual bool IsCanInteraction() {
            return isCanInteraction;
        }

        /// <summary>
        /// Setting this on a non-master client changes only the local copy; the master's set
        /// reaches the others through RpcSetPlayerId.
        /// </summary>
        public int playerId {
            set {
                m_player_id = value;
                if (PhotonNetwork.IsMasterClient) {
                    photonView.RPC("RpcSetPlayerId", RpcTarget.Others, m_player_id);
                }
            }
            get {
                return m_player_id;
            }
        }

        [PunRPC]
        protected void RpcSetPlayerId(int player_id) {
            if (PhotonNetwork.IsMasterClient) {
                return;
            }
            m_player_id = player_id;
        }

        public bool isCanInteraction {
            set {
                if (m_isCanInteraction != value) {
                    // The hook runs before the new value is stored, so inside
                    // IsCanInteractionChange the getter still returns the old value. Setting the
                    // same value again does not call it but still re-sends the RPC on the master.
                    IsCanInteractionChange();
                }
                m_isCanInteraction = value;
                if (PhotonNetwork.IsMasterClient) {
                    photonView.RPC("RpcSetIsCanInteraction", RpcTarget.Others, m_isCanInteraction);
                }
            }
            get {
                return m_isCanInteraction;
            }
        }

        [PunRPC]
        protected void RpcSetIsCanInteraction(bool isCan) {
            if (PhotonNetwork.IsMasterClient) {
                return;
            }
            // Same ordering as the setter: the change hook fires only on a real change, and before
            // the field updates.
            if (m_isCanInteraction != isCan) {
                IsCanInteractionChange();
            }
            m_isCanInteraction = isCan;
        }

        protected virtual void IsCanInteractionChange() {
        }

        public override void SetSaveState(TorritroStateObject saveDict) {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("random_seed", random_seed);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict) {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("random_seed", out random_seed);
        }
    }
}
