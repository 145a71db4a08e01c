/*
 * Plays the intro cutscene: it locks input, waits until every client has loaded the scene, shows a
 * surprise bubble over each hero and clears every bag item's owner. It then activates one soul-fly
 * object per hero while the camera pans right. Each soul flight reports back through
 * FlyToBossAnim_1_End, and once the count reaches the hero count the second camera phase starts
 * and the flights begin their second leg; FlyToBossAnim_2_End counts those finishes in the same
 * way.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class DeathSpiritFinalAnim : MonoBehaviour
    {
        public List<GameObject> soulFly_list;
        public GameObject astonish_tip_prefab;

        DDSystem ddSystem;

        int flyAnim1_over_num;
        int flyAnim2_over_num;
        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            StartCoroutine(FlyToBossAnim_1());
        }

        IEnumerator FlyToBossAnim_1()
        {
            // Input is ignored three times over the first second, and the UI is hidden only after
            // two more frames.
            ddSystem.inputCtrl.IgnoreInput(true);
            yield return new WaitForSeconds(0.5f);
            ddSystem.inputCtrl.IgnoreInput(true);
            yield return new WaitForSeconds(0.5f);
            ddSystem.inputCtrl.IgnoreInput(true);

            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            UIMgr.Instance.gameUI.Hide();            //隐藏主界面
            // Polls every 0.1 seconds until every client has finished loading the scene.
            while (true)
            {
                if (ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
                    break;
                yield return new WaitForSeconds(0.1f);
            }
            // Each hero gets a position-sync delay of 30, is put into idle, and gets its own
            // bubble under its tip transform. The bubble's name loses the "(Clone)" suffix and it
            // plays its appear animation.
            foreach (var hero in ddSystem.heros)
            {
                hero.ResetSyncPosTimer = 30;
                hero.ToIdleState();
                GameObject astonish_tip_obj = Instantiate(astonish_tip_prefab);
                GameObjectProcessor.ChangeObjectSortingLayer(astonish_tip_obj, "Effect");
                astonish_tip_obj.transform.name = astonish_tip_obj.transform.name.Replace("(Clone)", "");
                astonish_tip_obj.transform.parent = hero.tip;
                astonish_tip_obj.transform.localPosition = Vector3.zero;
                astonish_tip_obj.GetComponent<Animator>().Play("dialogBox_appear");
            }

            ddSystem.bagMgr.ChangeAllBagItemOwnerToNull();//放开物品持有人

            // Soul-fly objects match heroes by index, so soulFly_list needs at least as many
            // entries as there are heroes.
            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                soulFly_list[i].SetActive(true);
            }
            ddSystem.camCtrl.beginCamAct(DIR.RIGHT, 0.0f, 3.0f);
            yield return new WaitForSeconds(5f);
            ddSystem.camCtrl.beginCamAct(DIR.RIGHT, 2f, 15);

        }

        /// <summary>
        /// Counts finished first flights. The second phase starts once the count reaches the hero
        /// count, so with two heroes the second call starts it.
        /// </summary>
        public void FlyToBossAnim_1_End()
        {
            flyAnim1_over_num++;
            if (flyAnim1_over_num >= ddSystem.heros.Count)
            {
                StartCoroutine(FlyToBossAnim_2());
            }
        }
        /// <summary>
        /// Waits one frame, then pans and jumps the camera to (3, 1.9), pans again, and stops
        /// camera follow two seconds later before the soul flights start their second leg.
        /// </summary>
        IEnumerator FlyToBossAnim_2()
        {
            yield return new WaitForEndOfFrame();

            ddSystem.camCtrl.beginCamAct(DIR.RIGHT, 15f, 3f);
            yield return new WaitForSeconds(1f);
            Camera.main.transform.position = new Vector3(3f, 1.9f, -10);
            ddSystem.camCtrl.beginCamAct(DIR.RIGHT, 15, 2f);
            yield return new WaitForSeconds(2f);
            ddSystem.camCtrl.StopCamFollow();

            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                soulFly_list[i].GetComponent<SoulFlyAnim>().StartFlyToBossAnim_2();
            }
        }
        /// <summary>
        /// Counts finished second flights the same way; reaching the hero count only logs a
        /// warning.
        /// </summary>
        public void FlyToBossAnim_2_End()
        {
            flyAnim2_over_num++;
            if (flyAnim2_over_num >= ddSystem.heros.Count)
            {
                Debug.LogWarning("FlyToBossAnim_2_End");
            }
        }
    }
}
