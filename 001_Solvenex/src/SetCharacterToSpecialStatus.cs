/*
 * Polls each frame until the PVP mode exists, is a PVPSpecialStatusMode and reports IsInit, then
 * applies the status chosen in the Inspector once.
 */
using UnityEngine;

namespace Solvenex
{
    public class SetCharacterToSpecialStatus : MonoBehaviour
    {
        public PVPSpecialStatusMode.StatusType specialStatus;

        DDSystem ddSystem;
        bool isInit;

        void Start()
        {
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
        }

        void Update()
        {
            if (!isInit && ddSystem.pvpMgr.pvpMode != null && ddSystem.pvpMgr.pvpMode is PVPSpecialStatusMode && ddSystem.pvpMgr.pvpMode.IsInit)
            {
                // Set before the call, so the status is applied only once for each component.
                isInit = true;

                PVPSpecialStatusMode special = (PVPSpecialStatusMode)ddSystem.pvpMgr.pvpMode;
                special.SetStatusType(specialStatus);
            }
        }
    }
}
