/*
 * Shows possible_obj with a seeded chance once every client has loaded the scene, or else
 * dismisses it. Dismissal moves it under the current stage and stops its Entity's position sync.
 * It is then hidden, or, when it carries a PhotonView, kept for ClearObjProcess to destroy locally
 * a few seconds later. Update reparents the kept view under the current stage every frame.
 */
using UnityEngine;
using System.Collections;
using Photon.Pun;

namespace Solvenex
{
    public class PossibleSelectObject : PossibleObjectBase
    {
        public GameObject possible_obj;
        public int possible = 50;

        int random_seed;
        private bool isComplete;
        private DDSystem ddSystem;
        public PhotonView wait_dettach_obj;
        private string sign_name;
        private PhotonView obj_pv;

        void Awake()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        void InitResult()
        {
            // Without a target there is no draw, and isComplete stays false.
            if(null == possible_obj)
			{
				return;
			}

            Random.State commonState = Random.state;
			Random.InitState(random_seed);

            // With possible 50, values 0..49 show the object and 50..99 dismiss it.
            if (Random.Range(0, 100) < possible)
            {
                possible_obj.SetActive(true);
            }
            else
            {
                DisableObj();
            }

            Random.state = commonState;
            isComplete = true;
        }

        void DisableObj()
        {
            possible_obj.transform.parent = ddSystem.stageCtrl.cur_stage.transform;
            possible_obj.transform.position = new Vector3(Random.Range(200, 400), Random.Range(200, 400), 0);

            // Only the Entity on possible_obj itself is checked, not those on its children.
            Entity e = possible_obj.GetComponent<Entity>();
            if (e != null)
            {
                e.IsSyncPos = false;
            }

            if (obj_pv != null)
            {
                wait_dettach_obj = obj_pv;
            }
            else
            {
                possible_obj.SetActive(false);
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

            // Only a PhotonView on possible_obj itself counts; views on its children are not
            // looked at.
            obj_pv = possible_obj.GetComponent<PhotonView>();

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

            if (this.gameObject.activeSelf)
            {
                StartCoroutine(ClearObjProcess());
            }
        }

        /// <summary>
        /// Waits 1 second, then until every client has loaded, then 2 to 3 unseeded seconds; a
        /// shown object does not set wait_dettach_obj here.
        /// </summary>
        IEnumerator ClearObjProcess()
        {
            yield return new WaitForSeconds(1.0F);
            do
            {
                yield return new WaitForEndOfFrame();
            } while (ddSystem.stageCtrl.isEveryClientsLoadSceneOver == false);
            yield return new WaitForSeconds(Random.Range(2.0F, 3.0F));
            if (wait_dettach_obj != null && wait_dettach_obj.isActived)
            {
                MonoBehaviour.Destroy(wait_dettach_obj.gameObject);
            }
        }

        void Update()
        {
            UpdateDettachObj();
        }

        /// <summary>
        /// Runs each frame once a view is stored, reparenting it under whichever stage is current.
        /// </summary>
        void UpdateDettachObj()
        {
            if (wait_dettach_obj == null)
            {
                return;
            }
            wait_dettach_obj.transform.parent = ddSystem.stageCtrl.cur_stage.transform;
        }

        /// <summary>
        /// Only hides; unlike DisableObj it neither moves nor queues the object.
        /// </summary>
        public override void DisableAllObject()
        {
            base.DisableAllObject();
            possible_obj.SetActive(false);
        }
    }
}
