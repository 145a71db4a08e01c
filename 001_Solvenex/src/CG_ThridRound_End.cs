/*
 * Runs when the closing scene after round three starts: it clears the scene-change overlay and
 * re-parents every hero under the system object at local position (100,100,0).
 * ChangeToStatisticsUI opens the game-over statistics screen.
 */
using UnityEngine;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
    public class CG_ThridRound_End : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            UIMgr uiMgr = GameObject.Find("UI_Root").GetComponent<UIMgr>();
            uiMgr.sceneChange.Empty();
            DDSystem ddsystem = GameObject.Find("system").GetComponent<DDSystem>();
            foreach (Hero h in ddsystem.heros)
            {
                h.transform.parent = ddsystem.transform;
                h.transform.localPosition = new Vector3(100,100,0);
            }
        }

        [DoNotRenameAttribute]
        void ChangeToStatisticsUI()
        {
            GameObject.Find("UI_Root").GetComponent<UIMgr>().gameOverMenu.ShowStatisticsUI();
        }
    }

}
