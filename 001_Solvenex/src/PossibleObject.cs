/*
 * Keeps or dismisses this whole GameObject with a seeded draw once every client has loaded the
 * scene. Start collects all PhotonViews beneath it. A dismissed object is moved under the current
 * stage and queued by those views. It is hidden at once if it has no views; otherwise it stays
 * active with position sync off until ClearObjsProcess destroys the views' objects locally a few
 * seconds later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;

namespace Solvenex
{
    public class PossibleObject : PossibleObjectBase
    {
        public int possible = 80;

        int random_seed;
        private bool isComplete;
        private DDSystem ddSystem;

        List<PhotonView> wait_detach_list;
        List<PhotonView> objs_pv_list;
        private string sign_name;

        void Awake()
        {
            wait_detach_list = new List<PhotonView>();
            objs_pv_list = new List<PhotonView>();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        public override void DisableAllObject()
        {
            base.DisableAllObject();
            this.gameObject.SetActive(false);
        }

        void InitResult()
        {
            Random.State commonState = Random.state;
			Random.InitState(random_seed);

            // The object is dismissed when the draw reaches possible: with 80, values 0..79 keep
            // it and 80..99, 20 of 100, dismiss it.
            if (Random.Range(0, 100) >= possible)
            {
                DisableObj();
            }
            Random.state = commonState;

            isComplete = true;
        }

        /// <summary>
        /// Runs under the seeded state, so its position draws come from the same sequence; x and y
        /// fall in 200..399.
        /// </summary>
        void DisableObj()
        {
            this.transform.parent = ddSystem.stageCtrl.cur_stage.transform;
            this.transform.position = new Vector3(Random.Range(200, 400), Random.Range(200, 400), 0);

            foreach (var p in objs_pv_list)
            {
                if (p != null)
                {
                    wait_detach_list.Add(p);
                }
            }
            if (objs_pv_list.Count == 0)
            {
                this.gameObject.SetActive(false);
            }
            else
            {
                Entity[] entitys = this.GetComponentsInChildren<Entity>(true);
                foreach (var e in entitys)
                {
                    if (e != null)
                    {
                        e.IsSyncPos = false;
                    }
                }
            }
        }

        void Start()
        {
            if (transform.parent != null)
            {
                sign_name = transform.parent.name + "-" + transform.name;
            }
            else
            {
                sign_name = transform.name;
            }

            // Collected before any dismissal and including inactive children; DisableObj relies on
            // this list to choose between hiding and queueing.
            PhotonView[] pvs = this.GetComponentsInChildren<PhotonView>(true);
            foreach (var p in pvs)
            {
                if (p != null)
                {
                    objs_pv_list.Add(p);
                }
            }

            StartCoroutine(DelayInit());
        }

        IEnumerator DelayInit()
        {
            while (true)
            {
                if (ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
                {
                    break;
                }
                yield return new WaitForSeconds(0.1F);
            }

            random_seed = ddSystem.GetSyncSeed(ddSystem.stageCtrl.level + "-" + ddSystem.stageCtrl.stageIndex + "-" + sign_name);
            InitResult();
            // A dismissal without PhotonViews deactivates this object, so no clean-up starts. A
            // kept object starts the clean-up with an empty queue, so it destroys nothing.
            if (this.gameObject.activeSelf)
            {
                StartCoroutine(ClearObjsProcess());
            }
        }

        /// <summary>
        /// Waits 2 seconds, then until every client has loaded, then 2 to 3 unseeded seconds, and
        /// locally destroys each queued view's GameObject that reports isActived.
        /// </summary>
        IEnumerator ClearObjsProcess()
        {
            yield return new WaitForSeconds(2.0F);
            while (true)
            {
               if (ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
                {
                    break;
                }
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForSeconds(Random.Range(2.0F, 3.0F));
            for (int i = wait_detach_list.Count - 1; i >= 0; i--)
            {
                PhotonView pv = wait_detach_list[i];
                if (pv != null && pv.isActived)
                {
                    MonoBehaviour.Destroy(pv.gameObject);
                }
            }
        }

        void Update()
        {
            UpdateDettachObj();
        }

        /// <summary>
        /// Only reparents; unlike PossibleChoiceObject it neither hides nor prunes queued views.
        /// </summary>
        void UpdateDettachObj()
        {
            for (int i = 0; i < wait_detach_list.Count; i++)
            {
                if (wait_detach_list[i] != null && wait_detach_list[i].transform != null)
                {
                    wait_detach_list[i].transform.parent = ddSystem.stageCtrl.cur_stage.transform;
                }
            }
        }
    }
}
