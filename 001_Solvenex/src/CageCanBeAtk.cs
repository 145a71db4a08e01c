/*
 * Holds an Npc captive until a BreakableEntity on the same object breaks. Start finds the Npc and
 * switches off its "detection" child, NpcMoveAI, NpcFrightenedMove and interaction. ReleaseNpc
 * switches them back on. Update watches the entity and, the first time it reports broken, asks
 * every client to release the Npc through an RPC on the Npc's PhotonView. Break does the breaking
 * and releasing locally instead. Enabling and disabling the cage shows or hides the Npc, and only
 * isBroken is written into a save.
 */
using Photon.Pun;
using UnityEngine;
using Solvenex;

using DrareRix;

using ND;

/// <summary>
/// 笼子，会阻挡怪物行动
/// </summary>
public class CageCanBeAtk : MonoBehaviour, IStateSaveable
{
    public Npc npc;

    /// <summary>
    /// Remembers whether NpcMoveAI was enabled before the cage turned it off, so ReleaseNpc
    /// re-enables it only if it had been on.
    /// </summary>
    bool npc_move_ai_origin;

    BreakableEntity m_ent;
    /// <summary>
    /// isBroken stops Update from sending the release RPC more than once. isReleaseNpc is set only
    /// by Break, after which both Break and RpcReleaseNpc return at once.
    /// </summary>
    bool isBroken = false;
    bool isReleaseNpc = false;

    void Awake()
    {
        Application.quitting += Quitting;
    }

    void OnDestroy()
    {
        Application.quitting -= Quitting;
    }

    void Start()
    {
        if (npc == null)
        {
            // Expects the cage to have a parent. The Npc is searched for among the parent's
            // descendants, so the cage and the Npc can be siblings.
            npc = gameObject.transform.parent.GetComponentInChildren<Npc>();
        }

        if (npc != null)
        {
            //移除detection
            Transform detection_trans = npc.transform.Find("detection");
            if (detection_trans != null)
            {
                detection_trans.gameObject.SetActive(false);
            }

            //移除NpcMoveAI组件
            NpcMoveAI npc_ai = npc.GetComponent<NpcMoveAI>();
            if (npc_ai != null)
            {
                npc_move_ai_origin = npc_ai.enabled;
                npc_ai.enabled = false;
            }

            //移除NpcFrightenedMove
            NpcFrightenedMove nfm = npc.GetComponent<NpcFrightenedMove>();
            if (nfm != null)
            {
                nfm.enabled = false;
            }

            //设置NpcFunction为false
            NpcFunction nf = npc.GetComponent<NpcFunction>();
            if (nf != null)
            {
                nf.SetIsCanInteraction(false);
            }
        }

        m_ent= GetComponent<BreakableEntity>();
    }

    private void Update()
    {
        // Breaking is detected by polling. The first frame the entity reports broken flips
        // isBroken, so the RPC goes out once.
        if (!isBroken && m_ent != null && m_ent.IsBreak)
        {
            isBroken = true;

            RpcReleaseNpc();
        }
    }

    void OnDisable()
    {
        LudeoManager.Instance?.DeregisterStateSaveable(this);

        BreakableEntity _ent = GetComponent<BreakableEntity>();
        // When the cage is disabled while still intact, the captive Npc is hidden with it. A
        // broken cage leaves the released Npc active.
        if (_ent != null && !_ent.IsBreak && npc != null)
        {
            npc.gameObject.SetActive(false);
        }
    }

    void OnEnable()
    {
        LudeoManager.Instance?.RegisterStateSaveable(this);

        if (npc != null)
        {
            npc.gameObject.SetActive(true);
        }
    }

    void Quitting()
    {
        // Clearing npc on application quit makes OnDisable and OnEnable skip the Npc during
        // shutdown.
        npc = null;
    }

    void RpcReleaseNpc()
    {
        if (isReleaseNpc)
        {
            return;
        }

        if (npc != null)
        {
            // The release runs on all clients through the Npc's own RPC handler, not through this
            // component's ReleaseNpc.
            npc.photonView.RPC("RpcReleaseNpc", RpcTarget.All);
        }
        else
        {
            Debug.LogError(name + " npc is null");
        }
       
    }

    public void Break()
    {
        if (isReleaseNpc)
        {
            return;
        }

        isBroken = true;
        isReleaseNpc = true;

        if (m_ent != null)
        {
            m_ent.Break(1, 4);
        }

        ReleaseNpc();
    }

    #region State Save/Restore

    public void SetSaveState(TorritroStateObject saveDict)
    {  
        saveDict.SetAttribute("isBroken", isBroken);

        saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(GetRootObject(), true, false)));
        saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));
    }

    public void PreRestoreState(TorritroStateObjectRestore saveDict)
    {
        
    }

    public void RestoreState(TorritroStateObjectRestore saveDict)
    {
        // Only isBroken is read back. A restored true keeps Update from sending the release RPC
        // again.
        saveDict.TryGetAttribute("isBroken", out isBroken);
    }

    void ReleaseNpc()
    {
        if (npc != null)
        {
            //恢复detection
            Transform detection_trans = npc.transform.Find("detection");
            if (detection_trans != null)
            {
                detection_trans.gameObject.SetActive(true);
            }

            //恢复NpcMoveAI组件
            NpcMoveAI npc_ai = npc.GetComponent<NpcMoveAI>();
            if (npc_ai != null && npc_move_ai_origin)
            {
                npc_ai.enabled = true;
            }

            //恢复NpcFrightenedMove
            NpcFrightenedMove nfm = npc.GetComponent<NpcFrightenedMove>();
            if (nfm != null)
            {
                nfm.enabled = true;
            }

            NpcFunction nf = npc.GetComponent<NpcFunction>();
            if (nf != null)
            {
                // Interaction is turned back on only if the Npc's object is active in the
                // hierarchy.
                if (nf.gameObject.activeInHierarchy)
                {
                    nf.SetIsCanInteraction(true);
                }
                
            }
        }
    }

    public GameObject GetRootObject()
    {
        return gameObject;
    }

    public string GetKey()
    {
        // The key is the object's path with both flags true. The saved "path" uses the same object
        // with flags (true, false).
        return Utility.GetGameObjectPath(gameObject, true, true);
    }

    #endregion
}
