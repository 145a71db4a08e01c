/*
 * Names the fighting NPC after its parent, the level and the stage index, so the name can key its
 * saved state. On the owner, it sets Sync_Seed from that saved state or from a fresh roll, then
 * seeds Random with the seed rounded toward zero to a multiple of 100.
 */
using UnityEngine;
using Solvenex.Function;

namespace Solvenex
{
    public class FightingNpc : Teammate
    {
        protected override void Start()
        {
            base.Start();
            if (transform.parent != null)
            {
                transform.name = "FightNpc_" + transform.parent.name + "_" + ddSystem.stageCtrl.level.ToString() + "_" + ddSystem.stageCtrl.stageIndex.ToString();
            }
            else
            {
                transform.name = "FightNpc_" + ddSystem.stageCtrl.level.ToString() + "_" + ddSystem.stageCtrl.stageIndex.ToString();
            }
            if (IsOwner)
            {
                int temp = 100;
                if (GameSettingMgr.singleton.isLoadProfile)
                {
                    Sync_Seed = ddSystem.profileMgr.profileHolder.GetCurStageNPCState(transform.name);
                   
                    temp = Sync_Seed / 100 * 100;
                }
                else
                {
                    Sync_Seed = Random.Range(int.MinValue + 1, int.MaxValue - 1);
                    // Seeds from -9 to 9 become 100, which also rules out 0, the value
                    // FightingKnightNpcFunction waits on.
                    if (Sync_Seed < 10 && Sync_Seed > -10)
                    {
                        Sync_Seed = 100;
                    }
                   
                    // Integer division truncates toward zero, so 12345 becomes 12300 and -12345
                    // becomes -12300.
                    temp = Sync_Seed / 100 * 100;
                    
                }
                Random.InitState(temp);
            }
            ddSystem.profileMgr.profileHolder.SetCurStageNPC(transform.name, Sync_Seed);
        }
    }
}
