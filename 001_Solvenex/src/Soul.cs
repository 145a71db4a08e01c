/*
 * Implements a soul pickup worth value. A local pickup credits every hero's bag and soul
 * statistics, and records Soul_Reaper achievement progress only on the client that owns the
 * picking player's PhotonView.
 */
using UnityEngine;
using Solvenex;
using Photon.Pun;
public class Soul : Item
{

    public int value;

    override protected void Start()
    {
        base.Start();
    }

    public override bool PickUpOnLocal(int player_id)
    {
        if (ddSystem == null)
            return false;

        // Every non-null hero is credited, not only the picker. The statistics update even when a
        // hero has no bag.
        foreach(var h in ddSystem.heros)
        {
            if (h == null)
                continue;

            var bag = ddSystem.bagMgr.GetBagSystem(h.NetId);
            StatisticsData.Instance.GetStatisticsPersonalData(h.GetStatID()).pick_soul += value;
            if (bag != null)
                bag.AddSoul(value);
        }            

        // player_id is looked up as a PhotonView ID.
        var photonView = PhotonView.Find(player_id);
        if (photonView != null && photonView.IsMine)
            ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Soul_Reaper, value);
        return true;
    }
}
