/*
 * Puts a randomly chosen line from the shared sacrifice dialog list into a text label, in the
 * current game language.
 */
using UnityEngine;
using TMPro;

namespace Solvenex
{
    public class EvilTalk : MonoBehaviour
    {
        public TextMeshProUGUI talking_text;
        public void Talking()
        {
            // If no label was assigned in the inspector, it is looked up on the child named Text
            // on first use.
            if (talking_text == null)
            {
                talking_text = transform.Find("Text").GetComponent<TextMeshProUGUI>();
            }

            // With integer bounds, Range excludes the upper bound, so the index stays inside the
            // list.
            int random = UnityEngine.Random.Range(0, NpcDialogCtrl.Instance.death_spirit_4_sacrifice_dialog.Count);
            talking_text.text = NpcDialogCtrl.Instance.death_spirit_4_sacrifice_dialog[random][GameSettingMgr.singleton.language];
        }
    }

}
