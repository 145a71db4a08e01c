/*
 * Plays the title screen's opening animation and links animation steps to the main menu. Start
 * plays the animation only when LudeoManager holds no profile string. Three seconds later
 * DelayCheckAnim forces the looping state if the animator has left both start states.
 * ShowMainMenu, HideMainMenu and ShowTips look up UIMgr on UI_Root when it is missing and call the
 * matching MainMenu methods; only ShowTips tolerates a missing UI_Root or main menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class MainMenuAnim : MonoBehaviour
    {

        Animator animator;
        UIMgr uiMgr;
        // Start is called before the first frame update
        void Start()
        {
            if(GameObject.Find("UI_Root") != null)
            {
                // UI_Root may be absent here, so the other methods repeat this lookup when uiMgr
                // is still null.
                uiMgr = GameObject.Find("UI_Root").GetComponent<UIMgr>();
            }
             animator = this.GetComponent<Animator>();
            // Only a run without a profile string clears wasLudeoPlayback and plays the intro.
            if(ND.LudeoManager.Instance.ProfileString == null)
            {
                ND.LudeoManager.Instance.wasLudeoPlayback = false;
                OpenAnim();
            }
        }

        [OPS.Obfuscator.Attribute.DoNotRename]
        void ShowMainMenu()
        {
            if(uiMgr == null)
            {
                uiMgr = GameObject.Find("UI_Root").GetComponent<UIMgr>();
            }
            uiMgr.mainMenu.ShowMenu();
        }

        [OPS.Obfuscator.Attribute.DoNotRename]
        void HideMainMenu()
        {
            if (uiMgr == null)
            {
                uiMgr = GameObject.Find("UI_Root").GetComponent<UIMgr>();
            }
            uiMgr.mainMenu.HideMenu();
        }

        [OPS.Obfuscator.Attribute.DoNotRename]
        void ShowTips()
        {
            if (uiMgr == null && GameObject.Find("UI_Root") != null)
            {
                uiMgr = GameObject.Find("UI_Root").GetComponent<UIMgr>();
            }

            if (uiMgr != null && uiMgr.mainMenu != null)
            {
                uiMgr.mainMenu.ShowPressedTips();
            }
        }

        public void OpenAnim()
        {
            if(animator == null)
            {
                animator = this.GetComponent<Animator>();
            }
            // Blends into the start state over 0.1 of its normalized length, then schedules the
            // state check.
            animator.CrossFade("mainMenuStartAnim", 0.1f);
            StartCoroutine(DelayCheckAnim());
        }

        IEnumerator DelayCheckAnim()
        {
            yield return new WaitForSeconds(3f);
            if (animator == null)
            {
                animator = this.GetComponent<Animator>();
            }

            // Compares full-path hashes on layer 0, so both states must sit on Base Layer under
            // exactly these names.
            if(animator.GetCurrentAnimatorStateInfo(0).fullPathHash != Animator.StringToHash("Base Layer.mainMenuStartAnim")
                && animator.GetCurrentAnimatorStateInfo(0).fullPathHash != Animator.StringToHash("Base Layer.mainMenuStartAnim_loop"))
            {
                animator.Play("mainMenuStartAnim_loop", 0);
            }
        }
    }

}
