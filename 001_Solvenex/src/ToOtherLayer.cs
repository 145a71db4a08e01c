/*
 * Moves this object under the current stage's other_layer after it has existed for a while. If a
 * PhotonView is present, both timers pause while its isActived flag is false. The object is
 * reparented when the 2-second timer runs out and again when the 10-second timer runs out, each
 * time only if a current stage exists.
 */
using Photon.Pun;


using UnityEngine;
using UnityEngine.Rendering;



namespace Solvenex

{
    public class ToOtherLayer : MonoBehaviour

    {

        private float timer = 2.0f;

        private float timer_confirm = 10;



        private bool isHasPun = false;



        private PhotonView pt_ent;



        void Start()

        {

            pt_ent = GetComponent<PhotonView>();

            if (pt_ent != null)

            {

                isHasPun = true;

            }

        }



        void Update()

        {

            if (isHasPun)

            {

                // Returning here skips the countdowns, so the delays are counted only from frames
                // where the view is active.
                if (!pt_ent.isActived)

                {

                    return;

                }

            }





            if (timer > 0)

            {

                timer -= Time.deltaTime;

                if (timer <= 0.0f)

                {



                    // The system object is looked up by name at the moment of the move instead of
                    // being cached.
                    DDSystem dd_system = GameObject.Find("system").GetComponent<DDSystem>();




                    if (dd_system.stageCtrl.cur_stage != null)

                    {



                        this.gameObject.transform.parent = dd_system.stageCtrl.cur_stage.other_layer.transform;



                    }



                }

            }



            // The 10-second pass reparents again, so any parent the object has been given since
            // the first move is replaced too.
            if (timer_confirm > 0)

            {

                timer_confirm -= Time.deltaTime;

                if (timer_confirm <= 0.0f)

                {



                    DDSystem dd_system = GameObject.Find("system").GetComponent<DDSystem>();



                    if (dd_system.stageCtrl.cur_stage != null)

                    {



                        this.gameObject.transform.parent = dd_system.stageCtrl.cur_stage.other_layer.transform;



                    }



                }

            }

        }

    }

}
