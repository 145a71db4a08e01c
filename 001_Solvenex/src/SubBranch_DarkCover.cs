/*
 * Registers with its parent SubBranch in Start, and when the branch activates it fades every child
 * sprite to full transparency. Each frame the alpha drops by Time.deltaTime, so a sprite starting
 * at alpha 1 takes about one second. As soon as any one sprite reaches zero, all sprites are set
 * to zero and the coroutine ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace Solvenex
{
    public class SubBranch_DarkCover : MonoBehaviour
    {
        SubBranch sub_branch;
        SpriteRenderer[] sr_arr;

        // Start is called before the first frame update
        void Start()
        {
            sub_branch = GetComponentInParent<SubBranch>();
            // The SubBranch is used without a check, so this object must have one above it.
            sub_branch.sub_branch_darkCover = this;
            sr_arr = GetComponentsInChildren<SpriteRenderer>();
        }

        public void BranchActive()
        {
            Debug.LogWarning("BranchActive");
            StartCoroutine(darkCover_FadeOut());
        }
        IEnumerator darkCover_FadeOut()
        {
            while (true)
            {
                bool is_fadeOut = false;
                for (int i = 0; i < sr_arr.Length; i++)
                {
                    if (sr_arr[i] != null)
                    {
                        Color color = sr_arr[i].color;
                        color.a -= Time.deltaTime;
                        if (color.a < 0)
                        {
                            color.a = 0;
                            is_fadeOut = true;
                        }
                        sr_arr[i].color = color;
                    }
                }
                // Sprites that started with a higher alpha would still be visible at that point;
                // this pass clears them together.
                if (is_fadeOut)
                {
                    for (int i = 0; i < sr_arr.Length; i++)
                    {
                        if (sr_arr[i] != null)
                        {
                            Color color = sr_arr[i].color;
                            color.a = 0;
                            sr_arr[i].color = color;
                        }
                    }
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
