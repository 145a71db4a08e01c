/*
 * Decides once, with a seeded draw, whether to spawn a blind cover, and gives it the local
 * player's transform and those of up to four heroes. When the current stage reports all monsters
 * killed, the cover is told to finish half a second later. isOver marks both a skipped spawn and a
 * queued finish, so blind_cover is only used when it exists.
 */
using UnityEngine;
using System.Collections;

namespace Solvenex
{
    public class BlindRoom : MonoBehaviour
    {
        public int possible = 100;
        public GameObject blind_cover_prefab;

        BlindCoverCtrl blind_cover;
        private DDSystem ddSystem;

        bool isOver;

        // Use this for initialization
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            // The seed is keyed by the active scene name and this object's name, so the draw
            // depends on that key and not on earlier Random use.
            int random_seed = ddSystem.GetSyncSeed(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + "." + transform.name);
            Random.State commonState = Random.state;
			Random.InitState(random_seed);

			// Range(0, 100) gives 0..99, so possible 100 always passes and possible 50 lets 51
			// values through.
			if (Random.Range(0, 100) <= possible)
			{

	            blind_cover = GameObject.Instantiate(blind_cover_prefab).GetComponent<BlindCoverCtrl>();

	            blind_cover.owner = ddSystem.GetLocalPlayer().transform;
	            for (int i = 0; i < ddSystem.heros.Count; i++)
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
			}
			else
			{
				isOver = true;
			}
            // Restoring the saved state keeps the seeded draw from altering the shared Random
            // sequence.
            Random.state = commonState;
        }

        // Update is called once per frame
        void Update()
        {
            if (isOver)
            {
                return;
            }

            if (ddSystem.stageCtrl.cur_stage.isAllMonserKill)
            {
                isOver = true;
                StartCoroutine(BlindOverProcess());
            }
        }

        IEnumerator BlindOverProcess()
        {
            yield return new WaitForSeconds(0.5F);
            blind_cover.ToOver();
        }
    }
}
