/*
 * Summons a ghost companion whose form depends on props.level. PickUp and LevelUp run only on the
 * master client and delay spawning by one frame through ShowEffect, which calls SpawnObj. For
 * levels 1 to 3, SpawnObj creates a master-owned networked ghost. From level 2 it reuses the old
 * ghost's position and facing, falls back to the owner's position if the old ghost is dead, and
 * destroys the old one. Above level 3 it revives the level-3 ghost if needed and raises its share
 * of the owner's HP by 10.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    /// <summary>
    /// 影子护甲，不排除 后续会弄其他模式
    /// 目前只有这一种模式 1层为召唤怨影1，2层为怨影2，3层为怨影3
    /// </summary>
    public class GhostArmour : PropTreasure
    {
        /// <summary>
        /// Indexed by level minus one; SpawnObj reads indexes 0 to 2.
        /// </summary>
        public List<GameObject> ghost_prefab_list;
        /// <summary>
        /// The most recently spawned ghost. SpawnObj reads its position and facing and destroys it
        /// when the level changes.
        /// </summary>
        private GameObject current_ghost;

        // Start is called before the first frame update
        protected override void Start()
        {
            base.Start();
        }

        protected override void PickUp()
        {
            base.PickUp();
            // Non-master clients stop after the base pickup; the ghost is a networked object
            // created only by the master client.
            if (!PhotonNetwork.IsMasterClient) return;
            Vector3 pos;
            pos = props.Owner.transform.position;
            StartCoroutine(ShowEffect(pos));
        }
        void LevelUp()
        {
            if (!PhotonNetwork.IsMasterClient) return;
            if (null == props.Owner)
            {
                return;
            }
            // LevelUp needs an existing ghost, so it cannot make the first spawn; PickUp does that
            // instead.
            if(current_ghost == null)
            {
                Debug.LogError("Current Ghost is null");
                return;
            }
            // The level goes up before spawning so that SpawnObj sees the new value. Example: from
            // 1 to 2, the spawn point is the current ghost's position and the trigger is reported.
            props.level++;
            Vector3 pos;
            if (props.level == 1)
            {
                pos = props.Owner.transform.position;
            }
            else
            {
                pos = current_ghost.transform.position;
                if (props.Owner.IsOwner)
                {
                    PassivePropsTriggerSub.GetInstance().PassivePropsTrigger(props);
                }
            }

            StartCoroutine(ShowEffect(pos));
        }
        void SpawnObj()
        {
            // Facing defaults to 1 when there is no previous ghost to copy it from.
            int dir = 1;
            if(current_ghost != null)
            {
                dir = current_ghost.GetComponent<Entity>().getDir();
            }
            EntityToken token = new EntityToken();
            // Passes the owner's NetId to the spawned ghost as instantiation data.
            token.sync_view_id = props.Owner.NetId;
            switch (props.level)
            {
                case 1:
                    Vector3 born_pos = props.Owner.transform.position;
                    current_ghost= PunGameLobbyCtrl.InstantiateMasterObject(ghost_prefab_list[0].name, born_pos, Quaternion.identity, 0, token.data).gameObject;
                    // The level-1 ghost goes into the props layer; the level-2 and level-3 ghosts
                    // go into the hero layer.
                    current_ghost.transform.parent = ddSystem.stageCtrl.cur_stage.props_layer;                    
                    current_ghost.transform.position = born_pos;
                    
                    break;
                case 2:
                    Vector3 born_pos2 = props.Owner.transform.position;
                    if(null != current_ghost)
                    {
                        born_pos2 = current_ghost.transform.position;
                        // A dead ghost's position is not reused; the new ghost appears at the
                        // owner instead.
                        if (!current_ghost.GetComponent<GhostArmourBase>().IsAlive)
                        {
                            born_pos2 = props.Owner.transform.position;
                        }
                        current_ghost.GetComponent<Entity>().DestorySelf();
                    }
                    current_ghost = PunGameLobbyCtrl.InstantiateMasterObject(ghost_prefab_list[1].name, born_pos2, Quaternion.identity, 0, token.data).gameObject;
                    current_ghost.transform.parent = ddSystem.stageCtrl.cur_stage.hero_layer;
                    current_ghost.transform.position = born_pos2;
                    current_ghost.GetComponent<Entity>().changeDir(dir);
                    break;
                case 3:
                    Vector3 born_pos3 = props.Owner.transform.position;
                    if(null != current_ghost)
                    {
                        born_pos3 = current_ghost.transform.position;
                        if (!current_ghost.GetComponent<GhostArmourBase>().IsAlive)
                        {
                            born_pos3 = props.Owner.transform.position;
                        }
                        current_ghost.GetComponent<Entity>().DestorySelf();
                    }
                   
                    current_ghost = PunGameLobbyCtrl.InstantiateMasterObject(ghost_prefab_list[2].name, born_pos3, Quaternion.identity, 0, token.data).gameObject;
                    current_ghost.transform.parent = ddSystem.stageCtrl.cur_stage.hero_layer;
                    current_ghost.transform.position = born_pos3;
                    current_ghost.GetComponent<Entity>().changeDir(dir);
                    break;
                default:
                    // Levels above 3 expect current_ghost to carry GhostArmourLevel3. Each further
                    // level adds 10 to hp_percent_of_owner; for example, levels 4 and 5 add 20 in
                    // total.
                    GhostArmourLevel3 level3_ghost = current_ghost.GetComponent<GhostArmourLevel3>();
                    if (!level3_ghost.IsAlive)
                    {
                        level3_ghost.Reborn();
                    }
                    level3_ghost.hp_percent_of_owner += 10;
                    break;
            }
            // Every branch, the default one too, restarts the "born" animation from the beginning
            // on layer 0.
            current_ghost.GetComponent<Animator>().Play("born", 0, 0);
        }
     
        IEnumerator ShowEffect(Vector3 effect_pos)
        {
            // Spawning happens at the end of the frame in which the coroutine started, not
            // immediately.
            yield return new WaitForEndOfFrame();           
            SpawnObj();
        }

        public void MaxLevelPVP()
        {
            if (!ddSystem.pvpMgr.getIsPVPMode)
            {
                return;
            }
            // Sets the level directly to the prefab count without spawning anything; the next
            // spawn uses that level.
            props.level = ghost_prefab_list.Count;
        }
    }
}
