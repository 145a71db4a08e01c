/*
 * Story NPC for the EvilEarl tutorial that talks through two localized dialog lists. Pressing
 * PickUp, calling StartTalk or the delayed check runs CastStartTalk, which advances
 * m_defaultDialog one sentence at a time. It cuts short a sentence still on screen, plays a laugh
 * when the last line starts, and once that line has finished ends the talk here and on
 * Chapter0_EvilEarl. One stored coroutine reruns CastStartTalk after 10 or 5 seconds, so the
 * dialog moves on without input. CastFailedTalking plays the castFailDialog lines four seconds
 * apart and then ends the talk.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering;


namespace Solvenex

{

    public class StoryNPC_Chapter0EvilEarl : StoryNPC

    {

        //慢慢的教学-变身EvilEarl



        public List<DictionaryOfGameLanguageAndString> m_defaultDialog;

        /// <summary>
        /// NextSentence post-increments this index, so each call consumes one entry and IsEndDialog
        /// turns true after the last one.
        /// </summary>
        int m_currentDialogIndex = 0;



        private Animator animator;



        private Chapter0_EvilEarl chapter0_EvilEarl;





        public List<DictionaryOfGameLanguageAndString> castFailDialog;

        /// <summary>
        /// This index is never reset in this class. Once every line has been shown, a later
        /// CastFailedTalking skips straight to EndTalking.
        /// </summary>
        int m_currentCastFailDialogIndex = 0;



        public string NextSentence()

        {



            // Looks up the entry for the current language from GameSettingMgr.
            return m_defaultDialog[m_currentDialogIndex++][GameSettingMgr.singleton.language];



        }



        public bool IsEndDialog()

        {

            if (m_currentDialogIndex >= m_defaultDialog.Count)

                return true;

            return false;

        }



        public bool IsHasDialog()

        {

            if (m_defaultDialog.Count > 0)

                return true;

            return false;

        }





        public string NextCastFailSentence()

        {



            return castFailDialog[m_currentCastFailDialogIndex++][GameSettingMgr.singleton.language];



        }



        public bool IsEndCastFailDialog()

        {

            if (m_currentCastFailDialogIndex >= castFailDialog.Count)

                return true;

            return false;

        }



        public bool IsHasCastFailDialog()

        {

            if (castFailDialog.Count > 0)

                return true;

            return false;

        }



        protected override void Start()

        {

            base.Start();



            animator = this.GetComponent<Animator>();

            chapter0_EvilEarl = this.GetComponent<Chapter0_EvilEarl>();



        }



        protected override void ButtomPressed(InputController.KeyType key)

        {

            base.ButtomPressed(key);



         



            if (InputController.KeyType.PickUp == key)

            {

                CastStartTalk();

            }

        }







        protected void CastStartTalk()

        {

            if (IsHasDialog())

            {





                // Ends only when every line has been handed out and the box reports the last one
                // has finished showing.
                if (IsEndDialog() && dialogBox.isTalkingEnd)

                {





                    //停止播放对话



                    EndTalking();





                    chapter0_EvilEarl.EndTalking();



                }

                else

                {





                    animator.CrossFade("talking", LastFlyEndInertia_time);







                    // With no dialog box yet, the first sentence starts directly.
                    if (null == dialogBox)

                    {

                        Talking(NextSentence(), false, isUseJoystick);



                        StartTalkChecking(10f);





                    }

                    else if (dialogBox.isTalkingEnd)

                    {

                        Talking(NextSentence(), false, isUseJoystick);



                        if (IsEndDialog())

                        {

                            // The laugh starts together with the final line, because IsEndDialog
                            // turns true right after NextSentence hands it out.
                            ddSystem.audioMgr.playSoundEffect("evil_laugh", false, false, true);



                        }



                        StartTalkChecking(10f);

                    }

                    else

                    {

                        // Pressing while a sentence is still showing ends it early and schedules
                        // the next check sooner, after 5 s.
                        dialogBox.EndTaking();



                        StartTalkChecking(5f);

                    }





                }





            }

        }



        IEnumerator DelayCheckTalkingIEnumerator;

        private void StartTalkChecking(float waitTime)

        {

            // Stopping the previous check leaves only one pending delayed call, so repeated
            // presses do not stack timers.
            if (DelayCheckTalkingIEnumerator != null)

            {

                StopCoroutine(DelayCheckTalkingIEnumerator);



            }

            DelayCheckTalkingIEnumerator = DelayCheckTalking(waitTime);

            StartCoroutine(DelayCheckTalkingIEnumerator);

        }





        IEnumerator DelayCheckTalking(float waitTime)

        {



            yield return new WaitForSeconds(waitTime);



            CastStartTalk();



        }



        override public void PlayerCtrl()

        {

            base.PlayerCtrl();





        }







        public void StartTalk()

        {



          



            CastStartTalk();



        }





        public void CastFailedTalking()

        {



            if (IsHasCastFailDialog())

            {







                animator.CrossFade("talking", LastFlyEndInertia_time);





                StartCoroutine(CastFailedTalkingTimer());





            }



        }



        IEnumerator CastFailedTalkingTimer()

        {





            // With three fail lines, this shows one every 4 s and calls EndTalking after about 12
            // s.
            while (!IsEndCastFailDialog())

            {



               if(!IsEndCastFailDialog())

                {



                    animator.CrossFade("talking", LastFlyEndInertia_time);



                    Talking(NextCastFailSentence(), true, isUseJoystick);



                    yield return new WaitForSeconds(4.0f);

                }



            }







            EndTalking();







        }



    }

}
