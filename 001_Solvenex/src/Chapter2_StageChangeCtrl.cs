/*
 * Moves every hero from the gate to the next stage's exit point. TranslateToNextStage turns input
 * off, pans the camera right, removes every tutorial panel and starts SetupToNextStage. Half a
 * second later the coroutine puts the heroes near gate_exit facing right, moves the camera behind
 * the exit, pans again and starts the optional tutorial object. Position syncing is switched back
 * on only after another half second.
 */
using System.Collections;
using UnityEngine;

namespace Solvenex
{
    public class Chapter2_StageChangeCtrl : MonoBehaviour
    {
        public Transform gate;

        public Transform gate_exit;

        private DDSystem ddSystem;
        public GameObject tutor_obj;

        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        public void TranslateToNextStage()
        {
            BeforeStageChangeSub.getInstance().BeforeStageChange(null);
            // Input is left ignored during the move, and nothing in this class restores it.
            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.IGNORE;

            Camera.main.GetComponent<CameraCtrl>().beginCamAct(DIR.RIGHT, 100, 0.5f);

            var all_tutor_uis = UIMgr.Instance.GetComponentsInChildren<TutorUI>();
            foreach (var tutor in all_tutor_uis)
            {
                Destroy(tutor.gameObject);
            }

            StartCoroutine(SetupToNextStage());
        }

        private IEnumerator SetupToNextStage()
        {
            yield return new WaitForSeconds(0.5f);
            foreach (var hero in ddSystem.heros)
            {
                hero.toNextStage(true);
                hero.setToNextStageParam(1, new Vector3(2f, 0, 0), true);
                var new_vec = gate_exit.transform.position;
                // The y offset lies in -0.5 to 0.2, and its absolute value also pushes x to the
                // right; for example -0.4 gives y-0.4 and x+0.4, so the heroes don't all land on
                // one point.
                var add_y = UnityEngine.Random.Range(-0.5f, 0.2f);
                new_vec.y += add_y;
                new_vec.x += Mathf.Abs(add_y);
                hero.transform.position = new_vec;
                hero.changeDir(1);
            }
            var cam_vec = Camera.main.transform.position;
            // The camera starts 15 units left of the exit and level with it, before the next
            // rightward pan.
            cam_vec.x = gate_exit.transform.position.x - 15f;
            cam_vec.y = gate_exit.transform.position.y;
            Camera.main.transform.position = cam_vec;
            Camera.main.GetComponent<CameraCtrl>().beginCamAct(DIR.RIGHT, 100f, 0.135f);

            if (tutor_obj != null)
            {
                tutor_obj.SendMessage("StatrTutor");
            }

            // Sync is turned back on after the positions are set; RpcTranslateToHall turned it off
            // before the move started.
            yield return new WaitForSeconds(0.5f);
            foreach (var hero in ddSystem.heros)
            {
                hero.IsSyncPos = true;
            }
        }
    }
}
