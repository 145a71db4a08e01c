using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// The evil earl of the prologue cutscene. His story NPC ends his talk through EndTalking, which
    /// closes the earl's dialog box; skipping the cutscene stops his coroutines.
    /// </summary>
    public class Chapter0_EvilEarl : MonoBehaviour
    {
        public DialogBox dialogBox;

        public void EndTalking()
        {
            if (dialogBox != null)
            {
                dialogBox.HideDialog();
            }
        }
    }
}
