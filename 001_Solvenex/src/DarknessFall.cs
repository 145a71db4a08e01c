/*
 * Rolls once at Start whether to spawn a blind cover over the room, using a seed DDSystem derives
 * from the scene name plus this object's name. If the cover spawns, it gets the local player as
 * its owner and up to four hero transforms. Update then waits for the current stage to report all
 * monsters killed and, half a second later, tells the cover to finish.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Solvenex
{
    public class DarknessFall : MonoBehaviour
    {
        public int possible = 100;//每日任務出現機率
        public GameObject blind_cover_prefab;
        private BlindCoverCtrl blind_cover;
        private DDSystem ddSystem;
        private bool isOver;

        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            int seed = ddSystem.GetSyncSeed(SceneManager.GetActiveScene().name + "." + this.transform.name);
            // The previous Random state is restored after the roll, so the fixed seed does not
            // change later random draws elsewhere.
            var last_state = Random.state;
            Random.InitState(seed);
            // Range(0, 100) gives 0 to 99, so possible = 100 always spawns, and possible = 0 still
            // spawns on a roll of 0.
            if (Random.Range(0, 100) <= possible)
            {
                blind_cover = Instantiate<GameObject>(blind_cover_prefab).GetComponent<BlindCoverCtrl>();
                blind_cover.owner = ddSystem.GetLocalPlayer().transform;
                // Heroes past index 3 get no slot on the cover.
                for (int i = 0; i < ddSystem.heros.Count; i++)
                {
                    switch (i)
                    {
                        case 0:
                            blind_cover.f_player = ddSystem.heros[i].transform;
                            break;
                        case 1:
                            blind_cover.s_player = ddSystem.heros[i].transform;
                            break;
                        case 2:
                            blind_cover._3_player = ddSystem.heros[i].transform;
                            break;
                        case 3:
                            blind_cover._4_player = ddSystem.heros[i].transform;
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                // With no cover spawned, Update returns at once from now on.
                this.isOver = true;
            }
            Random.state = last_state;
        }

        void Update()
        {
            if (this.isOver)
            {
                return;
            }
            if (ddSystem.stageCtrl.cur_stage.isAllMonserKill)
            {
                // Set before the coroutine starts, so the cover is told to finish only once.
                this.isOver = true;
                StartCoroutine(this.BlindOverProcess());
            }
        }

        private System.Collections.IEnumerator BlindOverProcess()
        {
            yield return new WaitForSeconds(0.5f);
            this.blind_cover.ToOver();
        }
    }
}
