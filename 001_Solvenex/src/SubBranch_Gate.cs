/*
 * A door in front of a sub-branch that is opened by paying or by bomb hits. It becomes
 * interactable once the current stage reports that all monsters are killed. In Money mode, paying
 * the price broadcasts OnEventOpenGate. In bomb mode, each hit lowers bombCost, swaps the knight
 * sprite and broadcasts the new count, and the door opens at zero. OpenDoor waits for the photon
 * view, runs at most once per instance, records the opening in the profile, opens the Gate, breaks
 * the object and then activates the SubBranch after a delay. If the saved profile says the door
 * was opened, Start replays the opening.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DrareRix;
namespace Solvenex
{
    public class SubBranch_Gate : SceneItem
    {
        //使用物品标准为通过捡拾上的风格
        public enum InteractonMode
        {
            Money,
            Bomb,
        }
        SubBranch sub_branch;
        Gate gate;
        public InteractonMode interactionMode;
        [HideInInspector]
        public int basePrice = 10;
        [HideInInspector]
        public int bombCost = 2;
        bool isOpened;
        public Sprite knight_level2_sprite;
        public Sprite knight_level3_sprite;
        protected override void Start()
        {
            base.Start();
            sub_branch = GetComponentInParent<SubBranch>();
            gate = GetComponent<Gate>();
            // The profile entry is looked up by the renamed branch name; a saved open door is
            // replayed one frame later with a 0.3-second delay before the branch activates.
            if (GameSettingMgr.singleton.isLoadProfile && ddSystem.profileMgr.profileHolder.GetSubBranchInfo(sub_branch.name).isHadOpenDoor)
            {
                StartCoroutine(LoadProfileOpenDoor());
            }
        }
        IEnumerator LoadProfileOpenDoor()
        {
            yield return new WaitForEndOfFrame();
            StartCoroutine(OpenDoor(0.3f));
        }

        [Photon.Pun.PunRPC]
        protected void OnEventOpenGate()
        {
            RpcOpenDoor(2);
        }
        [Photon.Pun.PunRPC]
        protected void OnEventBeAttackedByBomb(int bomb_cost_already)
        {
            if (bomb_cost_already == 2)
            {
                // Receivers redo the sprite swap from the count that was sent, so every client
                // ends on the same sprite as the sender.
                NoumenonTransform.GetComponent<SpriteRenderer>().sprite = knight_level2_sprite;
            }
            if (bomb_cost_already == 1)
            {
                NoumenonTransform.GetComponent<SpriteRenderer>().sprite = knight_level3_sprite;
            }
            if (bomb_cost_already <= 0)
            {
                RpcOpenDoor(0.3f);
            }
        }

        protected override void Update()
        {
            base.Update();
            if (isOpened)
            {
                return;
            }
            // Interaction is turned on every frame while the stage reports all monsters killed,
            // until the door is opened.
            if (ddSystem.stageCtrl.cur_stage.isAllMonserKill)
            {
                isCanInteraction = true;
            }
        }
        public override string GetItemIntro(string player_name)
        {
            return string.Format(itemIntro[GameSettingMgr.singleton.language], GetPrice());
        }
        public override void Interaction(int playerId)
        {
            if (isOpened)
            {
                return;
            }
            // playerId is a PhotonView ID and is resolved with PhotonView.Find; that view must
            // carry a Hero.
            Hero hero = Photon.Pun.PhotonView.Find(playerId).GetComponent<Hero>();
            if (interactionMode == InteractonMode.Money)
            {
                BagSystem bagSystem = ddSystem.bagMgr.GetBagSystem(hero.NetId);
                if (bagSystem.GetMoney() >= GetPrice())
                {
                    // The price is deducted by adding its negative value to the hero's money.
                    bagSystem.AddMoneyOnServer(-GetPrice(), true);

                    base.Interaction(playerId);
                    isCanInteraction = true;
                    // The RPC reaches this client as well and opens the door with a 2-second delay
                    // before the branch activates.
                    photonView.RPC("OnEventOpenGate", Photon.Pun.RpcTarget.All);
                }
                else
                {
                    hero.NotEnoughMoneyTalk();
                }
            }
        }
        public void RpcOpenDoor(float wait_time)
        {
            StartCoroutine(OpenDoor(wait_time));
        }
        IEnumerator OpenDoor(float waitTime = 0.3f)
        {
            yield return new WaitForEndOfFrame();
            // The loop checks once per frame until the photon view reports that it is active.
            while (!photonView.isActived)
            {
                yield return new WaitForEndOfFrame();
            }
            // This guard makes repeated open requests, such as an RPC together with a profile
            // replay, do the work only once.
            if (!isOpened)
            {
                isOpened = true;
                isCanInteraction = false;
                if (sub_branch != null)
                {
                    ddSystem.profileMgr.profileHolder.SetSubBranchInfo(sub_branch.name, true, false);
                    if (gate != null)
                    {
                        gate.OpenGate();
                    }
                    // Errors in this block are only logged, so the wait and SubBranchActive still
                    // run.
                    try
                    {
                        SceneItemCollideDetector collide = GetComponentInChildren<SceneItemCollideDetector>();
                        if (collide != null)
                        {
                            collide.enabled = false;
                        }
                        BreakableEntity breakable = GetComponent<BreakableEntity>();
                        if (breakable != null)
                        {
                            breakable.Break(getDir(), 20);
                        }
                        ddSystem.profileMgr.profileHolder.SetCurStageChest(transform.name, false);
                    }
                    catch (System.Exception ex)
                    {
                        Debug.LogError("SubBranch_Gate : " + ex.Message);
                    }
                    // waitTime is 2 for a paid opening and 0.3 for a bomb opening or a profile
                    // replay.
                    yield return new WaitForSeconds(waitTime);
                    sub_branch.SubBranchActive();
                }
            }

        }
        void OnEnable()
        {
            // When an opened gate is enabled again, the branch's camera limits are re-applied half
            // a second later.
            if (isOpened)
            {
                StartCoroutine(DelaySetCam());
            }
        }
        IEnumerator DelaySetCam()
        {
            yield return new WaitForSeconds(0.5f);
            sub_branch.ResetCameranOffset();
        }
        void BeAttackedByBomb()
        {
            bombCost--;
            if (bombCost == 2)
            {
                NoumenonTransform.GetComponent<SpriteRenderer>().sprite = knight_level2_sprite;
            }
            if (bombCost == 1)
            {
                NoumenonTransform.GetComponent<SpriteRenderer>().sprite = knight_level3_sprite;
            }
            photonView.RPC("OnEventBeAttackedByBomb", Photon.Pun.RpcTarget.All, bombCost);
        }
        int GetPrice()
        {
            // The price grows by 4 per level: with basePrice 10 at level 3 the door costs 22.
            return basePrice + 4 * (int)ddSystem.stageCtrl.level;
        }
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("isOpened", isOpened);
            saveDict.SetAttribute("interactionMode", (int)interactionMode);
            saveDict.SetAttribute("basePrice", basePrice);
            saveDict.SetAttribute("bombCost", bombCost);
        }
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {            
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("interactionMode", out int tempMode);
            // The mode is stored as an int and cast back to the enum here.
            interactionMode = (InteractonMode)tempMode;
            saveDict.TryGetAttribute("isOpened", out isOpened);
            saveDict.TryGetAttribute("basePrice", out basePrice);
            saveDict.TryGetAttribute("bombCost", out bombCost);

        }
    }
}
