/*
 * Keeps at most one randomly chosen group of objects per stage and dismisses the rest. Start
 * builds a name key, and DelayInit waits until every client has loaded the scene. It then seeds
 * Random from DDSystem with level, stage index and that key and runs InitResult, which drops
 * groups above the current game round and picks one survivor. Dismissed networked objects are
 * queued in wait_detach_list; Update reparents and hides them each frame, and ClearObjsProcess
 * later destroys them through PhotonNetwork. StopInit or DestroySelf before the wait ends cancel
 * the pick.
 */
using UnityEngine;
using System.Collections;
using Photon.Pun;
using System.Collections.Generic;

namespace Solvenex
{

    public class PossibleChoiceObject : PossibleObjectBase
    {
        /// <summary>
        /// One candidate group: every entry of obj_list appears with the group, while only one
        /// random entry of possible_obj_list does. game_round is the lowest game round in which the
        /// group may be chosen.
        /// </summary>
        [System.Serializable]
        public class PossibleList
        {
            public List<GameObject> obj_list;
            public List<GameObject> possible_obj_list;
            public int game_round = 1;

            public PossibleList()
            {
                obj_list = new List<GameObject>();
                possible_obj_list = new List<GameObject>();

                if(game_round == 0)
                {
                    game_round = 1;
                }
            }

            /// <summary>
            /// Only deactivates; unlike setActive it neither moves nor queues anything and draws no
            /// random numbers.
            /// </summary>
            public void Disable(PossibleChoiceObject pco)
            {
                for (int i = 0; i < possible_obj_list.Count; i++)
                {
                    GameObject obj = possible_obj_list[i];
                    if (obj != null)
                    {
                        obj.SetActive(false);
                    }
                }

                for (int i = 0; i < obj_list.Count; i++)
                {
                    GameObject obj = obj_list[i];
                    if (obj != null)
                    {
                        obj.SetActive(false);
                    }
                }
            }

            /// <summary>
            /// The pick index is drawn even when isActive is false, and each dismissed object draws
            /// two more numbers for its position. Under the seeded state in InitResult, the count
            /// of dismissed objects therefore shifts every later draw.
            /// </summary>
            public void setActive(bool isActive, PossibleChoiceObject pco)
            {
                int choice_index = 0;
                if(possible_obj_list.Count > 0)
                {
                    choice_index = Random.Range(0, possible_obj_list.Count);
                }

                for (int i = 0; i < possible_obj_list.Count; i++)
                {
                    GameObject obj = possible_obj_list[i];
                    if (obj != null)
                    {
                        // An entry is dismissed when the group is off or when it lost the pick;
                        // with three entries and choice_index 1, entries 0 and 2 are dismissed.
                        if (isActive == false || i != choice_index)
                        {
                            obj.transform.parent = pco.transform;
                            // Integer Range excludes the upper bound, so x and y land in 200..399.
                            obj.transform.position = new Vector3(Random.Range(200, 400), Random.Range(200, 400), 0);

                            // true includes inactive children, so views on hidden parts are queued
                            // too. AddWaitDettachObj is private to the outer class but reachable
                            // from this nested class.
                            PhotonView[] pvs = obj.GetComponentsInChildren<PhotonView>(true);
                            foreach (var p in pvs)
                            {
                                if (p != null)
                                {
                                    pco.AddWaitDettachObj(p);
                                }
                            }
                            // An object without any PhotonView is simply hidden; one with a view
                            // stays active so it can be destroyed later, and IsSyncPos is cleared
                            // on every Entity beneath it.
                            if (pvs.Length == 0)
                            {
                                obj.SetActive(false);
                            }
                            else
                            {
                                Entity[] entitys = obj.GetComponentsInChildren<Entity>(true);
                                foreach (var e in entitys)
                                {
                                    if (e != null)
                                    {
                                        e.IsSyncPos = false;
                                    }
                                }
                            }

                            // Without the includeInactive flag only active nested
                            // PossibleObjectBase components are found, and the object's own
                            // component counts too.
                            PossibleObjectBase[] pos = obj.GetComponentsInChildren<PossibleObjectBase>();
                            foreach (var o in pos)
                            {
                                if (o != null)
                                {
                                    o.DisableAllObject();
                                }
                            }
                        }
                        else
                        {
                            obj.SetActive(true);
                        }
                    }
                }


                // obj_list has no pick: all its entries follow isActive together and are dismissed
                // the same way as losing possible entries.
                for (int i = 0; i < obj_list.Count; i++)
                {
                    GameObject obj = obj_list[i];
                    if (obj != null)
                    {
                        if (isActive == false)
                        {
                            obj.transform.parent = pco.transform;
                            obj.transform.position = new Vector3(Random.Range(200, 400), Random.Range(200, 400), 0);

                            PhotonView[] pvs = obj.GetComponentsInChildren<PhotonView>(true);
                            foreach (var p in pvs)
                            {
                                if (p != null)
                                {
                                    pco.AddWaitDettachObj(p);
                                }
                            }
                            if (pvs.Length == 0)
                            {
                                obj.SetActive(false);
                            }
                            else
                            {
                                Entity[] entitys = obj.GetComponentsInChildren<Entity>(true);
                                foreach (var e in entitys)
                                {
                                    if (e != null)
                                    {
                                        e.IsSyncPos = false;
                                    }
                                }
                            }

                            PossibleObjectBase[] pos = obj.GetComponentsInChildren<PossibleObjectBase>();
                            foreach (var o in pos)
                            {
                                if (o != null)
                                {
                                    o.DisableAllObject();
                                }
                            }
                        }
                        else
                        {
                            obj.SetActive(true);
                        }
                    }
                }
            }

            /// <summary>
            /// Locally destroys every GameObject that carries a PhotonView inside either list;
            /// objects without one are left in place.
            /// </summary>
            public void DestroySelf()
            {
                for (int i = 0; i < possible_obj_list.Count; i++)
                {
                    GameObject obj = possible_obj_list[i];
                    if (obj != null)
                    {
                        PhotonView[] pvs = obj.GetComponentsInChildren<PhotonView>(true);
                        foreach (var p in pvs)
                        {
                            GameObject.Destroy(p.gameObject);
                        }
                    }
                }

                for (int i = 0; i < obj_list.Count; i++)
                {
                    GameObject obj = obj_list[i];
                    if (obj != null)
                    {
                        PhotonView[] pvs = obj.GetComponentsInChildren<PhotonView>(true);
                        foreach (var p in pvs)
                        {
                            GameObject.Destroy(p.gameObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// InitResult removes the groups above the current round, so indexes after it differ from
        /// the inspector order.
        /// </summary>
        public List<PossibleList> possibleObjs_list;

        private int random_seed;
        private PhotonView punEnt;

        private bool isComplete;
        public bool IsComplete
        {
            get
            {
                return isComplete;
            }
        }
        
        private DDSystem ddSystem;

        /// <summary>
        /// PhotonViews of dismissed objects waiting to be reparented, hidden and finally destroyed.
        /// </summary>
        private List<PhotonView> wait_detach_list;
        /// <summary>
        /// Parent name plus "-" plus own name, so same-named objects under different parents get
        /// different seeds.
        /// </summary>
        private string sign_name;
        private int m_selected_index;

        void Awake()
        {
            punEnt = this.GetComponent<PhotonView>();
            wait_detach_list = new List<PhotonView>();
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        /// <summary>
        /// Hides every group without moving or queueing anything; a parent group's setActive calls
        /// it when this object is dismissed along with that group.
        /// </summary>
        public override void DisableAllObject()
        {
            base.DisableAllObject();

            for (int i = 0; i < possibleObjs_list.Count; i++)
            {
                if (possibleObjs_list[i] != null)
                {
                    possibleObjs_list[i].Disable(this);
                }
            }
        }

        /// <summary>
        /// Marks the object complete so DelayInit returns before any pick is made.
        /// </summary>
        public void StopInit()
        {
            isComplete = true;
        }
        /// <summary>
        /// Also cancels a pending pick, then locally destroys the networked parts of every group.
        /// </summary>
        public void DestroySelf()
        {
            isComplete = true;

            foreach (PossibleList p in possibleObjs_list)
            {
                p.DestroySelf();
            }
        }

        /// <summary>
        /// Runs once, after the seed is set. All draws here, including the positions of dismissed
        /// objects, come from the seeded sequence before the shared state is restored.
        /// </summary>
        void InitResult()
        {
            Random.State commonState = Random.state;

            Random.InitState(random_seed);
            // Groups whose game_round exceeds this are dismissed and removed, walking backwards so
            // RemoveAt skips nothing; with round 2, groups marked 1 or 2 stay and one marked 3
            // goes.
            int gameRound = ddSystem.gameDataMgr.GetGameRound();

            // 삭제
            for (int i = possibleObjs_list.Count - 1; i >= 0; i--)
            {
                if (possibleObjs_list[i].game_round > gameRound)
                {
                    possibleObjs_list[i].setActive(false, this);
                    possibleObjs_list.RemoveAt(i);
                }
            }

            // Range(0, n) gives 0..n-1 among the remaining groups. With none left it returns 0,
            // the loop does nothing and SelectedObject would index an empty list.
            int circle_obj_index = Random.Range(0, possibleObjs_list.Count);
            m_selected_index = circle_obj_index;
            for (int i = 0; i < possibleObjs_list.Count; i++)
            {
                if (i != circle_obj_index)
                {
                    possibleObjs_list[i].setActive(false, this);
                }
                else
                {
                    possibleObjs_list[i].setActive(true, this);
                }
            }

            Random.state = commonState;
            isComplete = true;
        }

        // Use this for initialization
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

            StartCoroutine(DelayInit());
        }

        IEnumerator DelayInit()
        {
            while (true)
            {
                // Polled at each end of frame; the seed is only requested after every client has
                // loaded the scene.
                if (ddSystem.stageCtrl.isEveryClientsLoadSceneOver)
                {
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
            // If StopInit or DestroySelf ran during the wait, the groups are left untouched.
            if (isComplete)
            {
                yield break;
            }
            random_seed = ddSystem.GetSyncSeed(ddSystem.stageCtrl.level + "-" + ddSystem.stageCtrl.stageIndex + "-" + sign_name);
            InitResult();
            StartCoroutine(ClearObjsProcess());
        }

        /// <summary>
        /// Waits one second, then again until every client has loaded, then 2 to 3 seconds drawn
        /// from the unseeded state. After that it destroys, through PhotonNetwork.Destroy, each
        /// queued view that is still non-null and reports isActived.
        /// </summary>
        IEnumerator ClearObjsProcess()
        {
            yield return new WaitForSeconds(1.0F);
            do
            {
                yield return new WaitForEndOfFrame();
            } while (ddSystem.stageCtrl.isEveryClientsLoadSceneOver == false);
            yield return new WaitForSeconds(Random.Range(2.0F, 3.0F));

            for (int i = wait_detach_list.Count - 1; i >= 0; i--)
            {
                PhotonView pv = wait_detach_list[i];
                if (pv != null && pv.isActived)
                {
                    PhotonNetwork.Destroy(pv.gameObject);
                }
            }
        }

        void Update()
        {
            UpdateDettachObj();
        }

        /// <summary>
        /// Valid only after InitResult; before it, index 0 refers to the unpruned list.
        /// </summary>
        public PossibleList SelectedObject
        {
            get
            {
                return possibleObjs_list[m_selected_index];
            }
        }

        void AddWaitDettachObj(PhotonView be)
        {
            wait_detach_list.Add(be);
        }

        /// <summary>
        /// Dismisses every group, the selected one included, with draws from the current Random
        /// state.
        /// </summary>
        public void DettachAllObj()
        {
            for (int i = 0; i < possibleObjs_list.Count; i++)
            {
                possibleObjs_list[i].setActive(false, this);
            }
        }

        /// <summary>
        /// Each frame this moves queued views under the current stage's transform and deactivates
        /// them, overriding the parent set in setActive.
        /// </summary>
        void UpdateDettachObj()
        {
            for (int i = 0; i < wait_detach_list.Count; i++)
            {
                if (wait_detach_list[i] != null && wait_detach_list[i].transform != null)
                {
                    wait_detach_list[i].transform.parent = ddSystem.stageCtrl.cur_stage.transform;
                    if (wait_detach_list[i])
                    {
                        wait_detach_list[i].gameObject.SetActive(false);
                    }
                }
            }
            // List.Remove drops at most one matching entry per call, so entries equal to null are
            // cleared one per frame.
            wait_detach_list.Remove(null);
        }
    }
}
