/*
 * Base for NPCs with a one-time first-meeting dialog. Talking steps through m_firstMeetDialog one
 * sentence per call. When it is done, the NPC is marked met, its detection box shrinks and the
 * EndFirstMeeting hook runs for subclasses to override. An interrupted meeting restarts from its
 * first sentence.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Solvenex
{
    public class SpecialNpcFunction : NpcFunction
    {
        /// <summary>
        /// Not serialized, so Unity never stores it and it starts false.
        /// </summary>
        [System.NonSerialized]
        public bool m_isMeet;
        public List<DictionaryOfGameLanguageAndString> m_firstMeetDialog;
        private int m_firstMeetIndex;
        /// <summary>
        /// Set when NextFirstMeetSentence returns the last sentence, e.g. index 2 of three. Talking
        /// uses it to wait for that sentence's box before closing.
        /// </summary>
        bool isEndFirstMeetDialog;
        protected BoxCollider2D detectCollider;

        public string NextFirstMeetSentence()
        {
            if (m_firstMeetIndex + 1 >= m_firstMeetDialog.Count)
            {
                isEndFirstMeetDialog = true;
            }
            return m_firstMeetDialog[m_firstMeetIndex++][GameSettingMgr.singleton.language];
        }
        public bool IsEndFirstMeetDialog()
        {
            if (m_firstMeetIndex >= m_firstMeetDialog.Count)
            {
                return true;
            }
            return false;
        }
        public bool IsHasFirstMeetDialog()
        {
            return m_firstMeetDialog.Count > 0;
        }
        public void ResetFirstMeet()
        {
            m_firstMeetIndex = 0;
        }

        public override void Start()
        {
            base.Start();
            // Expects a "detection" child with a BoxCollider2D; ScaleDetectorSize later resizes
            // this collider.
            detectCollider = transform.Find("detection").GetComponent<BoxCollider2D>();
        }

        protected void ScaleDetectorSize()
        {
            // Shrinks the detection box to 1.5 by 1.2, centred on the object, once the meeting is
            // over.
            detectCollider.size = new Vector2(1.5f, 1.2f);
            detectCollider.offset = Vector2.zero;
        }

        public override bool Talking(bool isNeedTurn = false)
        {
            if (!m_isMeet)
            {
                if (IsHasFirstMeetDialog())
                {
                    // Closes once every sentence has been given out and either the last box has
                    // finished or skipping cleared the flag. A press during the last sentence
                    // therefore skips its text, and the next press closes.
                    if (IsEndFirstMeetDialog() && (!isEndFirstMeetDialog || npc.dialogBox.isTalkingEnd))
                    {
                        npc.m_isTalking = false;
                        m_isMeet = true;
                        ScaleDetectorSize();
                        EndFirstMeeting();
                        EndTalking();
                    }
                    else
                    {
                        npc.m_isTalking = true;
                        if (null == npc.dialogBox)
                        {
                            npc.Talking(NextFirstMeetSentence(), false, focus_hero.isUseJoystick, isNeedTurn);
                        }
                        else if (npc.dialogBox.isTalkingEnd)
                        {
                            npc.Talking(NextFirstMeetSentence(), false, focus_hero.isUseJoystick, isNeedTurn);
                        }
                        else
                        {
                            if (isEndFirstMeetDialog)
                            {
                                isEndFirstMeetDialog = false;
                            }
                            npc.dialogBox.EndTaking();
                        }
                    }
                    npcAnim.talking();
                    return true;
                }
                else
                {
                    // Without any first-meeting dialog the hook still runs, but m_isMeet stays
                    // false and false is returned.
                    EndFirstMeeting();
                    return false;
                }
            }
            return false;
        }

        public virtual void FirstMeetting()
        {

        }
        protected virtual void EndFirstMeeting()
        {
            
        }

        public override void InterruptTalking()
        {
            base.InterruptTalking();
            if (!IsEndFirstMeetDialog())  // 第一次见面 对话打断
            {
                // Rewinds only when the dialog was not fully given out, so an interrupted meeting
                // starts over on the next talk.
                m_firstMeetIndex = 0;
            }
        }
    }
}
