/*
 * Routes potion tips to one of two tip boxes taken from the first two children, which must both
 * carry PotionTipsBox. In local multiplayer, player 0's tip goes to the left box and player 1's to
 * the right one, and other player indices show nothing. Every other game type uses the left box.
 */
using UnityEngine;
namespace Solvenex
{
    public class PotionTipsMgr : MonoBehaviour
    {
        private PotionTipsBox tipBox_1,tipBox_2;
        private Vector3 left_pos = new Vector3(-770, -368, 0);
        private Vector3 right_pos = new Vector3(660, -368, 0);
        // Start is called before the first frame update
        void Start()
        {
            tipBox_1 = transform.GetChild(0).GetComponent<PotionTipsBox>();
            tipBox_2 = transform.GetChild(1).GetComponent<PotionTipsBox>();
        }

        [OPS.Obfuscator.Attribute.DoNotRename]
        public void ShowTips(Hero h,string tips)
        {
            if(GameSettingMgr.singleton.gameType == GameType.LocalMutilPlayer)
            {
                if(h.PlayerIndex== 0)
                {
                    tipBox_1.ShowTip(tips);
                    // The position is set after ShowTip, which is what activates the box.
                    tipBox_1.transform.localPosition = left_pos;
                }
                else if(h.PlayerIndex == 1)
                {
                    tipBox_2.ShowTip(tips);
                    tipBox_2.transform.localPosition = right_pos;
                }
            }
            else
            {
                tipBox_1.ShowTip(tips);
                tipBox_1.transform.localPosition = left_pos;
            }
        }

        public void HideAll()
        {
            tipBox_1.Hide();
            tipBox_2.Hide();
        }
    }

}
