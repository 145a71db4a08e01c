/*
 * Shows an arrow pointing to one stage exit, with a chance that depends on level, each time the
 * stage changes. On the master client a stage-change notification rolls the chance and, after one
 * second, sends an RPC with the stage controller's room index to all clients. RpcShowTips then
 * creates the arrow beside that exit after one more second. tips_obj holds the arrow for the
 * current stage and is cleared on each stage change, so a new arrow can be shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;

namespace Solvenex
{
    /// <summary>
    /// 开启罗盘告诉罗盘方向
    /// </summary>
    public class CompassGenius : Genius,Observer
    {
        public GameObject room_tips_prefab;

        private DDSystem ddSystem;

        /// <summary>
        /// 找到传送门的概率
        /// </summary>
        public List<int> find_room_percent_list;

        private Hero owner;

        private GameObject tips_obj;

        protected override void Start()
        {
            base.Start();

            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            EffectiveStageChangeSub.GetInstance().addObserver(this);
        }

        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        public override void TakeEffect(Hero h)
        {
            base.TakeEffect(h);
            owner = h;
        }

        public void onNotify(ObEvent obEvent)
        {
            if (obEvent.type == ObEventType.EffectiveStageChange)
            {
                if (owner == null)
                {
                    return;
                }
                // Clearing the reference lets RpcShowTips place a new arrow in the new stage.
                tips_obj = null;
                ShowRoom();
            }
        }

        public override string Intro
        {
            get
            {
                int preNum = Level == 0 ? 0 : (find_room_percent_list[Level - 1]);
                // {0} is the next level's percent and {1} the current one, and the next-level line
                // is dropped at the cap.
                int curNum = Level >=MaxLevel?find_room_percent_list[MaxLevel-1]:(find_room_percent_list[Level]);
                string intro = string.Format(base.Intro, curNum, preNum);
                if (Level >= MaxLevel)
                {
                    string[] split = intro.Split('\n');
                    intro = "";
                    for (int i = 0; i < split.Length; i++)
                    {
                        if (i != 1)
                        {
                            intro += split[i] + "\n";
                        }
                    }
                }
                return intro;
            }
        }

        private void OnDestroy()
        {
            ClearSelfFromSub();
        }


        public void ClearSelfFromSub()
        {
            EffectiveStageChangeSub.GetInstance().removeObserver(this);
        }

        /// <summary>
        /// 根据概率显示出口方向
        /// </summary>
        private void ShowRoom()
        {
            if (owner == null)
            {
                return;
            }
            //如果是在选关界面不触发
            if (SceneManager.GetActiveScene().name.Contains("chapter"))
            {
                return;
            }
            // Only the master client rolls, and every client gets the same outcome through the
            // RPC.
            if (PhotonNetwork.IsMasterClient)
            {
                // Level must be at least 1 for this index. Random.Range with ints excludes 100 and
                // yields 0 to 99, so a percent of 30 hits on 30 of those 100 values.
                int space = find_room_percent_list[Level - 1];
                if (Random.Range(0, 100) < space)
                {
                    StartCoroutine(DelayShowRoom());
                }
            }
        }

        private IEnumerator DelayShowRoom()
        {
            yield return new WaitForSeconds(1f);
            // A RoomIndex of -1 sends nothing.
            if (ddSystem.stageCtrl.RoomIndex != -1)
            {
                ddSystem.photonView.RPC("RpcCompassGeniusTrigger", RpcTarget.All, ddSystem.stageCtrl.RoomIndex);
            }
        }

        public void RpcShowTips(int room_index, bool isShowwithOwner = false)
        {
            // Looked up here as well in case Start has not yet run on this component.
            if (ddSystem==null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
            if (!isActiveAndEnabled)
            {
                tips_obj = null;
            }
            // An existing arrow blocks a second one for the same stage.
            if (tips_obj == null)
            {
                StartCoroutine(ShowTips(room_index));
            }
        }

        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        private IEnumerator ShowTips(int room_index)
        {
            yield return new WaitForSeconds(1f);
            Debug.LogWarning("ShowTips");
            GameStage cur_stage = ddSystem.stageCtrl.cur_stage;
            if (cur_stage != null)
            {
                // room_index must be a valid index into the stage's exit_ways.
                StageWay way = cur_stage.exit_ways[room_index];
                tips_obj = Instantiate(room_tips_prefab);
                tips_obj.transform.parent = cur_stage.item_layer;
                Vector3 way_pos = way.transform.localPosition;

                // The arrow is turned to face the exit's direction and placed one unit back from
                // the exit on that axis; an exit with input DOWN gets a 180-degree turn and y + 1.
                switch (way.inputToMove)
                {
                    case DIR.DOWN:
                        tips_obj.transform.Rotate(0, 0, 180);
                        way_pos.y += 1;
                        break;
                    case DIR.UP:
                        tips_obj.transform.Rotate(0, 0, 0);
                        way_pos.y -= 1;
                        break;
                    case DIR.LEFT:
                        tips_obj.transform.Rotate(0, 0, 90);
                        way_pos.x += 1;
                        break;
                    case DIR.RIGHT:
                        tips_obj.transform.Rotate(0, 0, -90);
                        way_pos.x -= 1;
                        break;
                }
                tips_obj.transform.localPosition = way_pos;
            }
        }
    }
}
