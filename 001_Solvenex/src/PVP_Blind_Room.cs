/*
 * Decides once per room, from a seed shared by name, whether the room goes dark for the round; if
 * it does, a BlindCoverCtrl cover is placed over it. BlindStart rolls the chance, waits until
 * every hero has joined plus one second, then instantiates the cover under this object. It hands
 * the cover the local player and the hero transforms. Update acts only once the cover is shown: it
 * tells the cover to finish when the PVP mode reports its end, and isOver keeps that from
 * happening twice.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using Solvenex;
using UnityEngine;

namespace Solvenex
{
    public class PVP_Blind_Room : MonoBehaviour
    {
        public GameObject blind_cover_prefab;
        private BlindCoverCtrl blind_cover;
        private GameObject blindObj = null;
        /// <summary>
        /// Chance in percent, tested with &lt;= against a roll of 0 to 99. A value of 100 always
        /// blinds; 0 still blinds on a roll of 0 (1 in 100).
        /// </summary>
        public int possible = 100;

        private DDSystem ddSystem;

        private bool isOver = false;
        private bool isShowCover = false;

        /// <summary>
        /// Public result of the roll for other code; not saved with the scene.
        /// </summary>
        [System.NonSerialized]
        public bool isBlind = false;
        // Start is called before the first frame update
        private void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            StartCoroutine(BlindStart());
        }

        private void Update()
        {
            if (!isShowCover)
            {
                return;
            }

            if (isOver)
            {
                return;
            }

            // pvpMode may be null here; the cover is told to finish only after IsEndMode turns
            // true.
            if (null != ddSystem.pvpMgr.pvpMode && ddSystem.pvpMgr.pvpMode.IsEndMode)
            {
                isOver = true;
                if (null != blind_cover)
                {
                    blind_cover.ToOver();
                }
            }

        }

        private IEnumerator BlindStart()
        {

            // The seed key is the active scene name plus this object's name, so each room gets its
            // own roll. Clients that receive the same synced seed reach the same result.
            int seed = ddSystem.GetSyncSeed(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + "." + transform.name);
            // The Random state is saved and restored around the roll, so seeding here does not
            // alter the random sequence used elsewhere.
            UnityEngine.Random.State old_seed = UnityEngine.Random.state;
            UnityEngine.Random.InitState(seed);
            int roll = UnityEngine.Random.Range(0, 100);
            UnityEngine.Random.state = old_seed;



            if (roll <= possible)
            {
                isBlind = true;
                // Waits frame by frame until the hero list reaches player_num; if fewer heroes
                // ever join, the cover never appears.
                while (ddSystem.heros.Count < GameSettingMgr.singleton.player_num)
                {
                    yield return new WaitForEndOfFrame();
                }


                yield return new WaitForSeconds(1);


                // Set before the cover exists, but Update only calls the cover through a null
                // check.
                isShowCover = true;
                blindObj = Instantiate(blind_cover_prefab);
                blindObj.transform.parent = transform;
                blind_cover = blindObj.GetComponent<BlindCoverCtrl>();
                blind_cover.owner = ddSystem.GetLocalPlayer().transform;



                // In local multiplayer, the first four heroes fill the four player slots in list
                // order. Online, only the hero this client owns is assigned, to f_player.
                for (int i = 0; i < ddSystem.heros.Count; i++)
                {
                    if (GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer)
                    {
                        if (i == 0)
                        {
                            blind_cover.f_player = ddSystem.heros[i].transform;
                        }
                        else if (i == 1)
                        {
                            blind_cover.s_player = ddSystem.heros[i].transform;
                        }
                        else if (i == 2)
                        {
                            blind_cover._3_player = ddSystem.heros[i].transform;
                        }
                        else if (i == 3)
                        {
                            blind_cover._4_player = ddSystem.heros[i].transform;
                        }
                    }
                    else if (GameSettingMgr.singleton.gameType == GameType.OnlineMutilPlayer && ddSystem.heros[i].IsOwner)
                    {
                        blind_cover.f_player = ddSystem.heros[i].transform;
                    }
                }
            }
            else
            {
                isBlind = false;
                // No cover: isOver is true from the start, so Update never checks for the end of
                // the mode.
                isOver = true;
            }

        }

        private IEnumerator BlindOverProcess()
        {
            yield return new WaitForSeconds(0.5f);

            if (null != blind_cover)
            {
                blind_cover.ToOver();
            }
        }
    }
}
