/*
 * Provides the shared base behaviour for scene objects: save and restore of transform and sync
 * values, Photon sync of position and facing, per-frame movement from buffered offsets, and timed
 * fade, flash and destroy sequences. Awake creates entity_state and moveHandler, and the restore
 * methods, the RPC-backed properties and Update all use these. Start caches the "noumenon" and
 * "shadow" children, measures body size, seeds network values and attaches a SortingObj. Each
 * Update, the owner copies its transform into entity_state, which OnPhotonSerializeView sends to
 * other clients. Remote copies ease toward that state through SyncPos, with ramping lerp factors
 * and lock timers, and every copy then runs UpdateMove.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using ND;
using DrareRix;
using OPS.Obfuscator.Attribute;

namespace Solvenex
{
/// <summary>
/// Base class of all objects in this deep dungeons game.
/// Including bolt(player), creature(monster), npc, decoration, etc.
/// apRoot:
/// |- noumenon
/// ||- cap
/// ||- ornament
/// |- shadow
/// 
/// if Entity has a body collider, its collider means a apRoot's child( eg:"noumenon")。
/// 
/// How to use,how to save? Use it like Monobehaviour. This object will be saved when it was in the scene.
/// The saving way is Automatically achieved. When this object was instantiated by another objects,It cannot be saved now.
/// </summary>
public class Entity : MonoBehaviourPun, IPunObservable, IStateSaveable
{
    #region IStateSaveable

    /// <summary>
    /// Writes each value under a fixed string key. RestoreState reads the same keys, so renaming a
    /// key in one method means renaming it in the other. The nested moveHandler writes its keys
    /// with a "moveHandler." prefix into the same dictionary, which keeps them apart from the
    /// entity's own keys.
    /// </summary>
    public virtual void SetSaveState(TorritroStateObject saveDict)
    {
        saveDict.SetAttribute("position", transform.position);
        saveDict.SetAttribute("localEulerAngles", transform.localEulerAngles);
        saveDict.SetAttribute("scale", transform.localScale);

        saveDict.SetAttribute("_isInstantiatedInScene", _isInstantiatedInScene);


        if (photonView)
            saveDict.SetAttribute("photonView.viewID", photonView.ViewID);

        // Both values are hierarchy paths passed through the same null conversion. "path" is built
        // with (true, false) flags and "key" comes from GetKey with (true, true), so the two
        // strings can differ. After OnDestroy, GetKey returns an empty string.
        saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(gameObject, true, false)));
        saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));
        // Sibling index and parent name are recorded next to the path, so the save also holds
        // where the object sat in the hierarchy.
        saveDict.SetAttribute("siblingIndex", transform.GetSiblingIndex());

        if (transform.parent)
        {
            saveDict.SetAttribute("parent", Utility.ParseToLudeoNull(transform.parent.name));
        }

        //独立记录noumenon(躯体)的位置，用于异步无pun联机时躯体与身体分离的问题
        if (m_NoumenonTransform)
        {
            // The noumenon child's world position is stored on its own because it can differ from
            // the root plus its original local offset. RestoreState puts it back after the root.
            saveDict.SetAttribute("m_NoumenonTransform.position", m_NoumenonTransform.transform.position);
        }

        saveDict.SetAttribute("_isDestroyed", _isDestroyed);

        saveDict.SetAttribute("isSortingComplex", isSortingComplex);
        saveDict.SetAttribute("isMustSorting", isMustSorting);
        saveDict.SetAttribute("isNeedUpdateBodySize", isNeedUpdateBodySize);
        saveDict.SetAttribute("isSyncNoumenon_y", isSyncNoumenon_y);

        saveDict.SetAttribute("isChapterEntity", isChapterEntity);
        saveDict.SetAttribute("isSyncPos", isSyncPos);
        saveDict.SetAttribute("isSyncPosUsingLerp", isSyncPosUsingLerp);
        saveDict.SetAttribute("resetSyncPosUsingLerpTimer", resetSyncPosUsingLerpTimer);
        saveDict.SetAttribute("resetSyncPosTimer", resetSyncPosTimer);
        saveDict.SetAttribute("syncPosLerpFactor_increasing_timer", syncPosLerpFactor_increasing_timer);
        saveDict.SetAttribute("syncPosLerpFactor_increasing_duration", syncPosLerpFactor_increasing_duration);
        saveDict.SetAttribute("syncPosLerpFactor_decreasing_timer", syncPosLerpFactor_decreasing_timer);
        saveDict.SetAttribute("syncPosLerpFactor_decreasing_duration", syncPosLerpFactor_decreasing_duration);
        saveDict.SetAttribute("syncPosLerpFactor_decreasing_waitTimer", syncPosLerpFactor_decreasing_waitTimer);
        saveDict.SetAttribute("m_max_Estimatespeed", m_max_Estimatespeed);
        saveDict.SetAttribute("m_old_max_Estimatespeed", m_old_max_Estimatespeed);
        saveDict.SetAttribute("m_extrapolatedPositionFactor", m_extrapolatedPositionFactor);
        saveDict.SetAttribute("m_extrapolatedPosition_timer", m_extrapolatedPosition_timer);
        saveDict.SetAttribute("m_extrapolatedPosition_duration", m_extrapolatedPosition_duration);
        saveDict.SetAttribute("m_extraEstimateFactor_basedOnPing", m_extraEstimateFactor_basedOnPing);
        saveDict.SetAttribute("m_OldNetworkPositions_size", m_OldNetworkPositions_size);

        saveDict.SetAttribute("m_LastSerializeTime", m_LastSerializeTime);
        saveDict.SetAttribute("initName", Utility.ParseToLudeoNull(initName));

        saveDict.SetAttribute("isWatingDestroySelf", isWatingDestroySelf);
        saveDict.SetAttribute("isFadingOut", isFadingOut);

        //moveHandler
        if (moveHandler != null)
        {
            // The handler and state objects are written into the same saveDict as the entity, not
            // into separate records.
            moveHandler.SetSaveState(saveDict);
        }

        //entity_state
        if (entity_state != null)
        {
            entity_state.SetSaveState(saveDict);
        }

        saveDict.SetAttribute("m_isCanMove", m_isCanMove);
    }
    public virtual void RestoreState(TorritroStateObjectRestore saveDict)
    {
        // Restore order matters. Scalar flags and timers come first, then the nested handler and
        // state, then a saved destroyed flag ends restoration early. Only after that is the
        // transform applied. moveHandler and entity_state are dereferenced without null checks, so
        // Awake must have run before this is called.
        saveDict.TryGetAttribute("_isDestroyed", out _isDestroyed);
        saveDict.TryGetAttribute("isSortingComplex", out isSortingComplex);
        saveDict.TryGetAttribute("isMustSorting", out isMustSorting);
        saveDict.TryGetAttribute("isNeedUpdateBodySize", out isNeedUpdateBodySize);
        saveDict.TryGetAttribute("isSyncNoumenon_y", out isSyncNoumenon_y);


        saveDict.TryGetAttribute("isChapterEntity", out isChapterEntity);
        saveDict.TryGetAttribute("isSyncPos", out isSyncPos);
        saveDict.TryGetAttribute("isSyncPosUsingLerp", out isSyncPosUsingLerp);
        saveDict.TryGetAttribute("resetSyncPosUsingLerpTimer", out resetSyncPosUsingLerpTimer);
        saveDict.TryGetAttribute("resetSyncPosTimer", out resetSyncPosTimer);
        saveDict.TryGetAttribute("syncPosLerpFactor_increasing_timer", out syncPosLerpFactor_increasing_timer);
        saveDict.TryGetAttribute("syncPosLerpFactor_increasing_duration", out syncPosLerpFactor_increasing_duration);
        saveDict.TryGetAttribute("syncPosLerpFactor_decreasing_timer", out syncPosLerpFactor_decreasing_timer);
        saveDict.TryGetAttribute("syncPosLerpFactor_decreasing_duration", out syncPosLerpFactor_decreasing_duration);
        saveDict.TryGetAttribute("syncPosLerpFactor_decreasing_waitTimer", out syncPosLerpFactor_decreasing_waitTimer);
        saveDict.TryGetAttribute("m_max_Estimatespeed", out m_max_Estimatespeed);
        saveDict.TryGetAttribute("m_old_max_Estimatespeed", out m_old_max_Estimatespeed);
        saveDict.TryGetAttribute("m_extrapolatedPositionFactor", out m_extrapolatedPositionFactor);
        saveDict.TryGetAttribute("m_extrapolatedPosition_timer", out m_extrapolatedPosition_timer);
        saveDict.TryGetAttribute("m_extrapolatedPosition_duration", out m_extrapolatedPosition_duration);
        saveDict.TryGetAttribute("m_extraEstimateFactor_basedOnPing", out m_extraEstimateFactor_basedOnPing);
        saveDict.TryGetAttribute("m_OldNetworkPositions_size", out m_OldNetworkPositions_size);
        // With an out argument the callee must assign the field whether or not the key exists. The
        // ref form used here starts from the current value, so the same method can leave that
        // value in place.
        saveDict.TryGetAttribute("m_LastSerializeTime", ref m_LastSerializeTime);

        string attributeString;
        saveDict.TryGetAttribute("initName", out attributeString);
        initName = Utility.ParseFromLudeoNull(attributeString);

        saveDict.TryGetAttribute("isWatingDestroySelf", out isWatingDestroySelf);
        saveDict.TryGetAttribute("isFadingOut", out isFadingOut);
        saveDict.TryGetAttribute("m_LastSerializeTime", ref m_LastSerializeTime);


        //moveHandler
        moveHandler.RestoreState(saveDict);

        //entity_state
        entity_state.RestoreState(saveDict);

        saveDict.TryGetAttribute("m_isCanMove", out m_isCanMove);

        // An entity saved as destroyed is removed again on restore, and its transform is never
        // touched.
        if (_isDestroyed)
        {
            Destroy(this.gameObject);
            return;
        }

        // The current transform values are passed by ref as defaults, so a missing key leaves that
        // component of the transform as it is.
        Vector3 pos = this.transform.position;
        saveDict.TryGetAttribute("position", ref pos);

        Vector3 localEulerAngles = this.transform.localEulerAngles;
        saveDict.TryGetAttribute("localEulerAngles", ref localEulerAngles);

        Vector3 scale = this.transform.localScale;
        saveDict.TryGetAttribute("scale", ref scale);

        transform.position = pos;
        transform.localEulerAngles = localEulerAngles;
        transform.localScale = scale;

        // The noumenon is placed after the root. Moving the root drags its children along, so
        // placing the child first would let the root assignment shift it away from the saved spot.
        if (m_NoumenonTransform)
        {
            Vector3 noumenonPos = m_NoumenonTransform.transform.position;
            saveDict.TryGetAttribute("m_NoumenonTransform.position", ref noumenonPos);
            m_NoumenonTransform.transform.position = noumenonPos;
        }
    }
    /// <summary>
    /// In the first awake,to achieve special operation.
    /// </summary>
    /// <param name="saveDict"></param>
    public virtual void PreRestoreState(TorritroStateObjectRestore saveDict)
    {
        //moveHandler
        moveHandler.PreRestoreState(saveDict);

        //entity_state
        entity_state.PreRestoreState(saveDict);
    }

    /// <summary>
    /// The save record is tied to this component's own game object, and GetKey identifies it by its
    /// hierarchy path.
    /// </summary>
    public GameObject GetRootObject()
    {
        return this.gameObject;
    }

    public virtual string GetKey()
    {
        // Returns an empty string once OnDestroy has set _isDestroyed, so a destroyed entity no
        // longer produces its path as a key.
        if (_isDestroyed) return "";
        return ND.Utility.GetGameObjectPath(gameObject, true, true);
    }

    #endregion

    #region Isntantiated state saving helper

    /// <summary>
    /// Public flag written into the save under its own name.
    /// </summary>
    public bool _isInstantiatedInScene = false;
    /// <summary>
    /// 被销毁后还需要标记存档覆写，类似数据下次会覆写到quitGameData中。
    /// </summary>
    private bool _isDestroyed = false;
    #endregion

    #region Sorting Functions 排序相关
    //Roder in Layer follows sequence of y.
    // 排序方式按照y递减排序 (画面左上角z=-2,会被y=-0.01的的z=-1的(画面左下角的)层的排序挡住,决定采用反向排序方式)
    //为保证切换画面时墙输出在后方，需要将"other"层先命名为"other"层的值-5,完成墙的物体实例化后改正

    //user defined,if true,not only complex sorting(grass,etec)
    public bool isSortingComplex=false;

    //user defined,if obj have complex children,you can define in the extral gameobject as sortingObject,
    public GameObject sortingObject;

    /// <summary>
    /// Start adds a SortingObj only when this is true and the object has none yet.
    /// </summary>
    public bool isNeedSorting = true;

    //noumenon和stage地图如果有平滑移动，mimic需要开启,否则贴图会有别于地图。
    [NonSerialized]
    public bool isSyncNoumenon_y=true;

    /// <summary>
    /// Set from DDSystem.Instance in Awake. If it is still null, OnPhotonSerializeView looks for a
    /// "system" object as a fallback. The flashing coroutines go through it to reach the current
    /// stage's item and other layers.
    /// </summary>
    protected DDSystem ddSystem;
    /// <summary>
    /// For bolt & creature, it is "noumenon" object.
    /// </summary>
    protected Transform m_NoumenonTransform;
    /// <summary>
    /// For bolt & creature, it is "noumenon" object's BoxCollider2D.
    /// </summary>
    protected BoxCollider2D m_bodyCollider; //it is component of noumenon.
    /// <summary>
    /// if true, IsInCamera always returns true.
    /// </summary>
    private bool isMustSorting = false;

    /// <summary>
    ///  shadow object, it is child of apRoot.
    /// </summary>
    protected Transform m_shadowTransform;
    /// <summary>
    /// shadow object's BoxCollider2D, it is component of shadow.
    /// </summary>
    protected BoxCollider2D m_shadowCollider;
    /// <summary>
    /// Body size of object, It is usually used in the gameplay of collision.
    /// <para>x is shadow width, y is noumenon width, z is shadow height.</para>
    /// </summary>
    protected Vector3 m_bodySize;
    /// <summary>
    /// These accessors expose children cached in Start, and Update refreshes them for creatures.
    /// They stay null until Start runs, or when the child or its BoxCollider2D is missing.
    /// </summary>
    public BoxCollider2D BodyCollider => m_bodyCollider;
    public Transform NoumenonTransform => m_NoumenonTransform;
    public BoxCollider2D ShadowCollider => m_shadowCollider;
    public Transform ShadowTransform => m_shadowTransform;
    /// <summary>
    /// Example: a body collider whose top is at y=1.8 on a root at y=0.3 gives y=1.5, and a shadow
    /// collider 0.8 wide and 0.4 tall gives x=0.8 and z=0.4.
    /// </summary>
    public Vector3 BodySize
    {
        get
        {
            return m_bodySize;
        }
    }

    /// <summary>
    /// if true, this entity will update bodysize during runtime.
    /// </summary>
    private bool isNeedUpdateBodySize = false;
    /// <summary>
    /// Noumenon local position captured once in Start, before any runtime movement of the child.
    /// </summary>
    private Vector3 m_noumenon_originLocalPos;
    public Vector3 M_noumenon_originLocalPos
    {
        get
        {
            return m_noumenon_originLocalPos;
        }
    }
    #endregion

    #region PhotonNetwork
    //  为被使用PhotonView的Entity提供信息。
    [NonSerialized]
    public bool isHasPun;


    public virtual int SelfPing
    {
        get
        {
            // The base value is 0. Subclasses can override the property to report their own ping.
            return 0;
        }
    }

    #endregion

    #region 数据同步
    public EntityStatePun entity_state;
    protected double m_LastSerializeTime;
    private string initName;

    /// <summary>
    /// 在非VIP服务器下，因为消息池的固定大小(2kb)的限制，如果实体被协程持续给出新行为，数据实体池将达到上限2048个，
    /// 使Entities组件被同步到spareTrafficPool中，导致远端实体的缺少相应数据而报错。
    /// 
    /// Rpc函数名不能重构.
    /// </summary>
    /// <param name="attr_index"></param>
    /// <param name="value"></param>
    [PunRPC]
    protected void RpcSetEntityState(int attr_index, object value)
    {
        // Ignored while the component is disabled. The index is resolved by entity_state, so
        // sender and receiver must map the same index to the same attribute. Receivers write the
        // value straight into entity_state and do not go through the property setters, so nothing
        // is sent on again.
        if (!this.enabled) return;
        Debug.Log("RpcSetEntityState " + attr_index.ToString() + " " + value?.ToString());
        entity_state.SetAttributeByIndex(attr_index, value);
    }

    /// <summary>
    /// Without a PhotonView the entity counts as its own owner, so offline objects take every
    /// owner-only branch. With a view, it must be both active and mine.
    /// </summary>
    public bool IsOwner
    {
        get
        {
            if(photonView!=null)
                return photonView.isActived&&photonView.IsMine;
            else
                return true;
        }
    }
    public int Sync_Seed
    {
        get
        {
            return entity_state.sync_seed;
        }
        set
        {
            // The local value is always written first. The broadcast to other clients happens only
            // when this client owns a networked entity. Remote copies get the value through
            // RpcSetEntityState.
            entity_state.sync_seed = value;
            if (IsOwner && isHasPun)
            {
                photonView.RPC(nameof(RpcSetEntityState), RpcTarget.Others, entity_state.GetAttributeIndex("sync_seed"), value);
            }
        }
    }
    public int NetId
    {
        get
        {
            // Returns -1 and logs an error when the entity has no PhotonView, so callers must not
            // treat the result as a valid view ID without checking.
            if (photonView != null)
            {
                return photonView.ViewID;
            }
            Debug.LogError("Get NetId in empty photonview.");
            return -1;
        }
    }

    public int ExtraObj_Attack_id
    {
        get
        {
            return entity_state.extraObj_attack_id;
        }
        set
        {
            // Same write-locally-then-broadcast pattern as Sync_Seed. The attribute name string
            // passed to GetAttributeIndex must match the name entity_state uses.
            entity_state.extraObj_attack_id = value;
            if (IsOwner && isHasPun)
            {
                photonView.RPC(nameof(RpcSetEntityState), RpcTarget.Others, entity_state.GetAttributeIndex("extraObj_attack_id"), value);
            }
        }
    }
    public Vector3 ExtraObj_Attack_pos
    {
        get
        {
            return entity_state.extraObj_attack_pos;
        }
        set
        {
            // Vector3 value goes through the RPC as a boxed object and is stored by index on the
            // receiving side.
            entity_state.extraObj_attack_pos = value;
            if (IsOwner && isHasPun)
            {
                photonView.RPC(nameof(RpcSetEntityState), RpcTarget.Others, entity_state.GetAttributeIndex("extraObj_attack_pos"), value);
            }
        }
    }
    public bool ExtraObj_isFollow
    {
        get
        {
            return entity_state.extraObj_isFollow;
        }
        set
        {
            // Bool follow flag, mirrored to remote copies by the same RPC path as the other
            // ExtraObj values.
            entity_state.extraObj_isFollow = value;
            if (IsOwner && isHasPun)
            {
                photonView.RPC(nameof(RpcSetEntityState), RpcTarget.Others, entity_state.GetAttributeIndex("extraObj_isFollow"), value);
            }
        }
    }

    #region Sync Pos
    /// <summary>
    /// 设置Chapter相关的实体.
    /// 对任意实体来说，复数次设置为true，只有一个ResetSyncPosTimer将发生效果.
    /// 对Chapter的相关实体,可以认为不应直接以位置插值来确定,故IsSyncPos的相关设置受限.
    /// </summary>
    public bool IsChapterEntity
    {
        get
        {
            return isChapterEntity;
        }
        set
        {
            // IsSyncPos is assigned before isChapterEntity changes, so its guard still sees the
            // old flag. Going false to true sets isSyncPos false and then locks it. Going true to
            // false leaves isSyncPos unchanged, because the setter returns early while the flag is
            // still true. Going true to true also returns early.
            IsSyncPos = !value;
            isChapterEntity = value;
        }
    }
    private bool isChapterEntity;
    
    public bool IsSyncPos
    {
        get
        {
            return isSyncPos;
        }
        set
        {
            // While the entity is a chapter entity, direct changes to position sync are ignored.
            // Update's countdown can still set the backing field.
            if (isChapterEntity) return;

            isSyncPos = value;
        }
    }
    /// <summary>
    /// 此参数作为startup标识符，实体属性为ResetSyncPosTimer直接设置为true，本质应视为false.
    /// </summary>
    private bool isSyncPos = true;
    public bool IsSyncPosUsingLerp
    {
        get
        {
            return isSyncPosUsingLerp;
        }
        set
        {
            // Same chapter-entity lock as IsSyncPos, applied to the choice between lerping and
            // snapping.
            if (isChapterEntity) return;
            isSyncPosUsingLerp = value;
        }
    }
    private bool isSyncPosUsingLerp = false;
    private float resetSyncPosUsingLerpTimer = 0.2f;
    public float ResetSyncPosUsingLerpTimer
    {
        get
        {
            return resetSyncPosUsingLerpTimer;
        }
        set
        {
            // A positive value turns lerping off, and Update counts it down on remote copies,
            // turning lerp back on once it reaches zero or below. A value of zero or less turns
            // lerping on at once. Example: 0.2 snaps for about 0.2 s and then starts easing.
            if (isChapterEntity) return;
            if (value > 0)
            {
                isSyncPosUsingLerp = false;
            }
            else
            {
                isSyncPosUsingLerp = true;
            }
            resetSyncPosUsingLerpTimer = value;
        }
    }

    private float resetSyncPosTimer = 0f;
    public float ResetSyncPosTimer//停止同步时，使用ResetSyncPosTimer功能使其在规定时间恢复(当作黑盒，解决bolt瞬移游离地图，无syncPos_posForEstimate_foresight(游离状态中保持更新))
    {
        set
        {
            // Write-only lock: a positive value pauses SyncPos until Update's countdown ends on a
            // remote copy, and zero or less resumes it at once. Values between 0 and 1 are
            // lengthened by the owner's average network interval, capped at 0.3 s. For example,
            // 0.5 with an average of 0.12 becomes 0.62, and with an average of 0.5 becomes 0.8.
            // Values of 1 or more are used as given.
            if (isChapterEntity) return;
            if (value > 0)
            {
                isSyncPos = false;
            }
            else
            {
                isSyncPos = true;
            }
            if (value > 0 && value < 1 && DDSystem.Instance != null && photonView != null)
            {
                MyPhotonNetRecorder recorder = DDSystem.Instance.GetSpecificRecorder(photonView.OwnerActorNr);

                if (recorder != null)
                {
                    value = value + Mathf.Min(recorder.GetAverageNetInterval(), 0.3f);
                }
            }
            resetSyncPosTimer = value;
        }
    }
     
    /// <summary>
    /// this factor define how fast the noumenon lerp to target pos.
    /// </summary>
    protected float syncPosLerpFactor = 1;
    /// <summary>
    /// this factor define how fast the noumenon lerp to target pos.
    /// </summary>
    protected float syncNoumenonPosLerpFactor = 13;
    /// <summary>
    /// Phase 1 raises syncPosLerpFactor from 0 to this maximum of 2 along a quadratic curve. Phase
    /// 2 then eases it down with a cosine from 2 to 1, using the decreasing maximum below.
    /// </summary>
    protected const float syncPosLerpFacotr_max = 2;
    private float syncPosLerpFactor_increasing_timer = 0;
    private float syncPosLerpFactor_increasing_duration = 0.05f;
    protected const float syncPosLerpFacotr_decreasing_max = 1;
    private float syncPosLerpFactor_decreasing_timer = 0;
    private float syncPosLerpFactor_decreasing_duration = 0.02f;
    /// <summary>
    /// 增加2阶段动态插值系数 阶段1：提升阶段，插值系数线性增大, 交由递归分段实现。
    /// </summary>
    public float SyncNoumenonPosLerpFactor
    {
        get
        {
            return syncNoumenonPosLerpFactor;
        }
        set
        {
            syncNoumenonPosLerpFactor = value;
        }
    }
    public float SyncPosLerpFactor_Increasing_Duration
    {
        set
        {
            // Restarts phase 1 at factor 0. Setting the phase 2 duration to -1 keeps the condition
            // (timer < duration) false until phase 1 finishes and sets a real duration. The given
            // duration is clamped to 1..5, so 0.3 becomes 1 and 8 becomes 5.
            syncPosLerpFactor = 0;
            syncPosLerpFactor_increasing_timer = 0;
            syncPosLerpFactor_decreasing_duration = -1; //阶段2失活

            //保证1<syncPosLerpFactor_increasing_duration<5
            if (value < 1)
            {
                syncPosLerpFactor_increasing_duration = 1;
            }
            else if (value > 5)
            {
                syncPosLerpFactor_increasing_duration = 5;
            }
            else
            {
                syncPosLerpFactor_increasing_duration = value;
            }
        }
    }
    protected float SyncPosLerpFactor_Decreasing_Duration
    {
        set
        {
            // Restarts phase 2 from its beginning and clamps the duration to 1..5 seconds, using
            // the same bounds as the increasing phase.
            syncPosLerpFactor_decreasing_waitTimer = 1f;
            syncPosLerpFactor_decreasing_timer = 0f;
            if (value < 1)
            {
                syncPosLerpFactor_decreasing_duration = 1;
            }
            else if (value > 5)
            {
                syncPosLerpFactor_decreasing_duration = 5;
            }
            else
            {
                syncPosLerpFactor_decreasing_duration = value;
            }
        }
    }
    private float syncPosLerpFactor_decreasing_waitTimer = 0;
    #endregion

    #region Max estimate speed
    protected int isGetNewData;
    private float oldEstimateSpeed;
    /// <summary>
    /// bolt， creature 最大估算速度(m/s)
    /// </summary>
    protected float m_max_Estimatespeed = 7;
    protected float m_old_max_Estimatespeed = 7;
    /// <summary>
    /// The setter keeps only one previous value. After 7, set 10 (old 7), set 12 (old 10),
    /// ResetMaxEstimatespeed returns to 10, not 7.
    /// </summary>
    public float MaxEstimatespeed
    {
        get
        {
            return m_max_Estimatespeed;
        }
        set
        {
            m_old_max_Estimatespeed = m_max_Estimatespeed;
            m_max_Estimatespeed = value;
        }
    }
    /// <summary>
    /// Restores the value saved by the last set. If nothing was set since Start, Start already
    /// copied the current maximum, so this changes nothing.
    /// </summary>
    public void ResetMaxEstimatespeed()
    {
        m_max_Estimatespeed = m_old_max_Estimatespeed;
    }
    #endregion

    #region network position data storaged
    /// <summary>
    /// noumenon's transform position info which from server.
    /// </summary>
    protected class EstimateSpeedData
    {
        /// <summary>
        /// One network sample: the server time, the position, and, in the three-argument form, the
        /// speed. The two-argument constructor leaves speed at zero.
        /// </summary>
        public double time;
        public Vector3 position;
        public Vector2 speed;
        public EstimateSpeedData(Vector3 position, double time)
        {
            this.position = position;
            this.time = time;
        }
        public EstimateSpeedData(Vector3 position, double time, Vector2 speed)
        {
            this.position = position;
            this.time = time;
            this.speed = speed;
        }
    }
    /// <summary>
    /// m_OldNetworkPositions_size is saved and restored with the entity. SyncPos clears the queue
    /// whenever it teleports the entity, so speeds from before the jump are dropped.
    /// </summary>
    protected Queue<EstimateSpeedData> m_OldNetworkPositions = new Queue<EstimateSpeedData>();
    protected int m_OldNetworkPositions_size = 2;

    protected EstimateSpeedData GetOldestStoredNetworkPosition()
    {
        // When the queue is empty, a fresh sample is built from the current entity_state.
        // Otherwise the front entry is returned with Peek, so the queue is not shortened.
        EstimateSpeedData position = new EstimateSpeedData(entity_state.ent_pos, entity_state.time, entity_state.ent_speed);
        if (m_OldNetworkPositions.Count > 0)
        {
            position = m_OldNetworkPositions.Peek();
        }
        return position;
    }

    protected Vector2 GetAverageNetworkSpeed()
    {
        Vector2 speed = Vector2.zero;
        // Plain mean of the stored speeds. For example, (2,0) and (4,1) give (3,0.5).
        foreach (EstimateSpeedData p in m_OldNetworkPositions)
        {
            speed += p.speed;
        }
        speed /= m_OldNetworkPositions.Count;
        return speed;
    }

    #endregion

    #region temp extrapolate estimate
    private float m_extrapolatedPositionFactor = 1;
    private float m_extrapolatedPosition_MaxFactor = 1;
    private float m_extrapolatedPosition_timer = 0;
    private float m_extrapolatedPosition_duration = 0.1f;
    public float ExtrapolatedPosition_Duration
    {
        set
        {
            // Restarts the extrapolation ramp. Update then grows the factor as (timer/duration)²
            // up to 1, so with 0.1 s the factor is 0.25 after 0.05 s.
            m_extrapolatedPositionFactor = 0;
            m_extrapolatedPosition_timer = 0;
            m_extrapolatedPosition_duration = value;
        }
    }
    #endregion

    #region extra estimation
    private float m_extraEstimateFactor_basedOnPing = 1;
    /// <summary>
    /// Get entity's estimate pos as presence. ~cahce.
    /// </summary>
    /// <returns></returns>
    public Vector3 GetExtrapolatedPositionOffset()
    {
        Vector3 extrapolation = Vector3.zero;

        // Time since the last state on the shared Photon clock, raised to at least one
        // serialization interval. At a rate of 10, anything shorter than 0.1 s counts as 0.1 s.
        float extrapolationLength = (float)(PhotonNetwork.Time - entity_state.time);
        float extrapolationBounded = 1f / PhotonNetwork.SerializationRate;

        if (extrapolationLength < extrapolationBounded)
        {
            extrapolationLength = extrapolationBounded;
        }
        // Only creatures extrapolate; every other entity gets a zero offset. Example: speed (4,2)
        // over 0.1 s gives (0.4,0.2), y is scaled to 0.12, and factors of 1 and 0.8 leave
        // (0.32,0.096).
        if (this is Creature)
        {
            extrapolation = entity_state.ent_speed * extrapolationLength;
            extrapolation.y = extrapolation.y * 0.6f;
            UpdateExtraEstimateFactorBasedOnPing();
            extrapolation = extrapolation * m_extrapolatedPositionFactor * m_extraEstimateFactor_basedOnPing;// 插值并未完全占有offset作用
        }
        else
        {
            extrapolation = Vector3.zero;
        }

        // The length in seconds is compared with three times the sum of the serialization rate and
        // the ping, so a rate of 10 and a ping of 50 give a threshold of 180. Past it the offset
        // keeps only 80%.
        if (extrapolationLength > (PhotonNetwork.SerializationRate + PhotonNetwork.GetPing()) * 3)
        {
            extrapolation *= 0.8f;//估计过线上缩小20%
        }
        return extrapolation;
    }
    private void UpdateExtraEstimateFactorBasedOnPing()
    {
        // Piecewise linear falloff that is continuous at each boundary. Below 40 ms the factor is
        // 1. At 70 ms it is 0.6+0.4·30/60=0.8, at 150 ms 0.4+0.2·50/100=0.5, at 450 ms 0.15, and
        // from 500 ms on it stays at 0.1.
        int ping = PhotonNetwork.GetPing();
        if (ping < 40)
        {
            m_extraEstimateFactor_basedOnPing = 1;
        }
        else if (ping < 100)
        {
            m_extraEstimateFactor_basedOnPing = 0.6f + 0.4f * (100 - ping) / 60;
        }
        else if (ping < 200)
        {
            m_extraEstimateFactor_basedOnPing = 0.4f + 0.2f * (200 - ping) / 100;
        }
        else if (ping < 300)
        {
            m_extraEstimateFactor_basedOnPing = 0.3f + 0.1f * (300 - ping) / 100;
        }
        else if (ping < 400)
        {
            m_extraEstimateFactor_basedOnPing = 0.2f + 0.1f * (400 - ping) / 100;
        }
        else if (ping < 500)
        {
            m_extraEstimateFactor_basedOnPing = 0.1f + 0.1f * (500 - ping) / 100;
        }
        else
        {
            m_extraEstimateFactor_basedOnPing = 0.1f;
        }
    }
    #endregion

    #region Photon Serialize
    public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Runs on every Photon serialization tick, so the name lookup is repeated only while
        // ddSystem is still null.
        if (ddSystem == null)
        {
            GameObject system = GameObject.Find("system");
            if (system != null)
            {
                ddSystem = system.GetComponent<DDSystem>();
            }
        }
        if (entity_state != null)
        {
            if (stream.IsWriting)
            {
                // The writer sends rootDir and then position as a Vector2, and the reader receives
                // them in the same order and types. Any change must be made on both sides. The z
                // value is not sent, so received positions have z=0. The lerp path in SyncPos
                // keeps the local z.
                stream.SendNext(entity_state.rootDir);
                stream.SendNext((Vector2)(entity_state.ent_pos));
            }
            else
            {
                entity_state.rootDir = (int)stream.ReceiveNext();
                Vector3 pos = (Vector2)stream.ReceiveNext();
                entity_state.ent_pos = pos;
            }
        }

    }
    #endregion

    #region 移動
    /// <summary>
    /// Per-frame movement buffer. The offsets are the requested velocity, and the can* flags block
    /// single directions. UpdateMove consumes the offsets and calls reset every frame. Blocks
    /// persist until needResetDir is set and the next reset runs, or until resetBlock is called.
    /// </summary>
    public class MoveHandler : IStateSaveable
    {
        public bool canLeft = true;
        public bool canRight = true;
        public bool canUp = true;
        public bool canDown = true;

        public float offset_x = 0;
        public float offset_y = 0;
        public Vector3 lastFrame_pos;

        public bool needTurn = false;
        public bool needResetDir = false;

        /// <summary>
        /// Offsets and the turn request last one frame. Direction blocks are cleared here only when
        /// needResetDir was raised, and that flag is cleared along with them.
        /// </summary>
        public void reset(){
            offset_x = 0;
            offset_y = 0;
            needTurn = false;
            if (needResetDir)//定时恢复方向判定保护
            {
                canLeft = true;
                canRight = true;
                canUp = true;
                canDown = true;
                needResetDir = false;
            }
        }
        /// <summary>
        /// Clears all blocks at once, whatever the state of needResetDir.
        /// </summary>
        public void resetBlock()
        {
            canLeft = true;
            canRight = true;
            canUp = true;
            canDown = true;
            needResetDir = false;
        }
        /// <summary>
        /// True when at least one of the four directions is blocked.
        /// </summary>
        public bool isBlock()
        {
            return !canLeft || !canRight || !canUp || !canDown;
        }
        public void SetSaveState(TorritroStateObject saveDict)
        {
            saveDict.SetAttribute("moveHandler.canLeft", canLeft);
            saveDict.SetAttribute("moveHandler.canRight", canRight);
            saveDict.SetAttribute("moveHandler.canUp", canUp);
            saveDict.SetAttribute("moveHandler.canDown", canDown);

            saveDict.SetAttribute("moveHandler.offset_x", offset_x);
            saveDict.SetAttribute("moveHandler.offset_y", offset_y);
            saveDict.SetAttribute("moveHandler.lastFrame_pos", lastFrame_pos);

            saveDict.SetAttribute("moveHandler.needTurn", needTurn);
            saveDict.SetAttribute("moveHandler.needResetDir", needResetDir);
        }

        /// <summary>
        /// Nothing to prepare before restore. The values are read in RestoreState.
        /// </summary>
        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {
        }

        public void RestoreState(TorritroStateObjectRestore saveDict)
        {
            saveDict.TryGetAttribute("moveHandler.canLeft", out canLeft);
            saveDict.TryGetAttribute("moveHandler.canRight", out canRight);
            saveDict.TryGetAttribute("moveHandler.canUp", out canUp);
            saveDict.TryGetAttribute("moveHandler.canDown", out canDown);

            saveDict.TryGetAttribute("moveHandler.offset_x", out offset_x);
            saveDict.TryGetAttribute("moveHandler.offset_y", out offset_y);
            saveDict.TryGetAttribute("moveHandler.lastFrame_pos", ref lastFrame_pos);

            saveDict.TryGetAttribute("moveHandler.needTurn", out needTurn);
            saveDict.TryGetAttribute("moveHandler.needResetDir", out needResetDir);
        }

        /// <summary>
        /// Returns null. The handler's values reach a save only through the owning Entity's
        /// SetSaveState and RestoreState, under prefixed keys.
        /// </summary>
        public GameObject GetRootObject()
        {
            return null;
        }

        public string GetKey()
        {
            return null;
        }
    }
    public MoveHandler moveHandler;
    #endregion

    #region Monobehaviour 生命周期方法
    protected virtual void Awake()
    {
        // Removing "(Clone)" keeps the suffix out of the hierarchy paths that GetKey and
        // SetSaveState record. initName stores this cleaned name.
        transform.name = transform.name.Replace("(Clone)", "");
        initName = name;

        if (photonView != null)
        {
            isHasPun = true;
            // PUN's ObservedComponents is a List, so Remove(null) drops only the first empty slot
            // before this component is added. Without the registration, OnPhotonSerializeView
            // would not be called for this entity.
            if (!photonView.ObservedComponents.Contains(this))
            {
                photonView.ObservedComponents.Remove(null);
                photonView.ObservedComponents.Add(this);
            }
        }
        else
        {
            isHasPun = false;
        }

        // Created here, before any restore or Start, because RestoreState, PreRestoreState and the
        // sync properties dereference both objects without null checks.
        entity_state = new EntityStatePun();
        moveHandler = new MoveHandler();
        moveHandler.reset();

        ddSystem = DDSystem.Instance;
    }
    /// <summary>
    /// 保存/恢复状态时使用，需要初始化完成后方可被记录
    /// </summary>
    protected virtual void OnEnable()
    {
        // The null-conditional makes registration and deregistration no-ops when no manager
        // instance exists.
        LudeoManager.Instance?.RegisterStateSaveable(this);
    }
    protected virtual void OnDisable()
    {
        LudeoManager.Instance?.DeregisterStateSaveable(this);
    }

    // Use this for initialization
    protected virtual void Start()
    {
        // Without a separate sorting object the entity sorts by its own transform. IsInCamera
        // applies the same default.
        if (null == sortingObject)
        {
            sortingObject = this.gameObject;
        }

        // transform.Find looks only at the direct child named "noumenon". Body height is the top
        // of its collider minus the root's y, measured once here.
        m_NoumenonTransform = transform.Find("noumenon");
        if (null != m_NoumenonTransform)
        {
            m_noumenon_originLocalPos = m_NoumenonTransform.localPosition;
            m_bodyCollider = m_NoumenonTransform.GetComponent<BoxCollider2D>();
            if (null != m_bodyCollider)
            {
                m_bodySize.y = m_bodyCollider.bounds.max.y - this.transform.position.y;
            }
        }

        m_shadowTransform = transform.Find("shadow");

        if (null != m_shadowTransform)
        {
            m_shadowCollider = m_shadowTransform.GetComponent<BoxCollider2D>();
            if (null != m_shadowCollider)
            {
                m_bodySize.x = m_shadowCollider.bounds.size.x;
                m_bodySize.z = m_shadowCollider.bounds.size.y;
            }
        }

        // Only creatures with both colliders keep refreshing body size every frame. Every other
        // entity keeps the values measured above.
        if (this is Creature)
        {
            isNeedUpdateBodySize = true;
            if (m_bodyCollider == null || m_shadowCollider == null)
            {
                isNeedUpdateBodySize = false;
            }
        }
        else
        {
            isNeedUpdateBodySize = false;
        }

        // Objects with more than five children are flagged so that IsInCamera always reports them
        // visible.
        if (transform.childCount > 5)
        {
            isMustSorting = true;
        }

        if (isHasPun)
        {
            Vector3 s = transform.localScale;

            Quaternion rotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
            transform.localRotation = rotation;

            //left
            if (s.z < 0)
            {
                s.z = 1f;
                s.x = s.x * -1;
                transform.localScale = s;
            }
        }

        if (isHasPun)
        {
            //reset SyncSeed
            if (IsOwner)
            {
                // Random.Range with ints excludes the upper bound. Zero is replaced by -1 because
                // a seed of 0 means unset, and only an unset seed is replaced. Assigning through
                // the property also sends the seed to other clients.
                int preSync_seed = UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue-1);
                if (preSync_seed == 0) preSync_seed = -1;
                if (Sync_Seed == 0)
                {
                    Sync_Seed = preSync_seed;
                }
            }
            //reset entityState
            if (transform.localScale.x >= 0)
            {
                entity_state.rootDir = 1;//right
            }
            else
            {
                entity_state.rootDir = -1;//left
            }
            if (m_NoumenonTransform != null)
            {
                entity_state.noumenon_y = m_NoumenonTransform.localPosition.y;
            }
            else
            {
                Debug.LogWarning(" this bolt has no noumenon " + transform.name);
            }

            entity_state.ent_pos = transform.position;
        }

        // Makes ResetMaxEstimatespeed a no-op until the maximum is changed.
        m_old_max_Estimatespeed = m_max_Estimatespeed;//logCons

        //自动克入名称SotingObj组件.
        if (isNeedSorting)
        {
            // The SortingObj is added only once. Its complex flag and separate sorting object are
            // copied from this entity's settings.
            if (this.gameObject.GetComponent<SortingObj>() == null)
            {
                SortingObj sortObj = this.gameObject.AddComponent<SortingObj>();
                if (isSortingComplex)
                {
                    sortObj.isSortingComplex = true;
                }
                if (sortingObject != null && sortingObject != gameObject)
                {
                    sortObj.sortingObject = this.sortingObject;
                }
            }
        }
    }

    protected virtual void Update()
    {
        // Order per frame: body size, then network sync, then UpdateMove, so remote copies are
        // positioned before local movement offsets are applied.
        if (isNeedUpdateBodySize)
        {
            if (null != m_NoumenonTransform)
            {
                if (m_bodyCollider == null)
                {
                    m_bodyCollider = m_NoumenonTransform.GetComponent<BoxCollider2D>();
                }
                if (null != m_bodyCollider)
                {
                    m_bodySize.y = m_bodyCollider.bounds.max.y - this.transform.position.y;
                }
            }

            if (null != m_shadowTransform)
            {
                if (m_shadowCollider == null)
                {
                    m_shadowCollider = m_shadowTransform.GetComponent<BoxCollider2D>();
                }
                if (null != m_shadowCollider)
                {
                    m_bodySize.x = m_shadowCollider.bounds.size.x;
                    m_bodySize.z = m_shadowCollider.bounds.size.y;
                }
            }
        }

        if (isHasPun && photonView.isActived)
        {
            if (IsOwner)
            {
                // The owner mirrors its transform into entity_state every frame for serialization.
                // rootDir changes only when the scale sign disagrees with it, and a rootDir of 0
                // is filled from the scale, with an x scale of 0 giving -1.
                if (entity_state.ent_pos != transform.position)
                {
                    entity_state.ent_pos = transform.position;
                }

                if (transform.localScale.x > 0 && entity_state.rootDir < 0)
                {
                    entity_state.rootDir = 1;
                }
                else if (transform.localScale.x < 0 && entity_state.rootDir > 0)
                {
                    entity_state.rootDir = -1;
                }
                else if (entity_state.rootDir == 0)
                {
                    entity_state.rootDir = transform.localScale.x > 0 ? 1 : -1;
                }
            }
            else
            {
                //--- 如果同步锁定则重置
                //--> "ResetSyncPosUsingLerpTimer" for ops/opsGames if syncPos tells otherwise.
                //--> "ResetSyncPosTimer" for single factor like chest,mysterydoor.
                if (resetSyncPosUsingLerpTimer > 0)//--> sync lock first. 
                {
                    // Remote-only countdowns. When a timer crosses zero it turns its mode back on,
                    // lerping first and then position sync.
                    resetSyncPosUsingLerpTimer -= Time.deltaTime;
                    if (resetSyncPosUsingLerpTimer <= 0)
                    {
                        isSyncPosUsingLerp = true;
                    }
                }
                if (resetSyncPosTimer > 0)                        //--> syncpos lock second.
                {
                    resetSyncPosTimer -= Time.deltaTime;
                    if (resetSyncPosTimer <= 0)
                    {
                        isSyncPos = true;
                    }
                }


                if (isSyncPos)
                {
                    //分阶段控制lerpfactor(非插值) 阶段1 -> increasing
                    if (syncPosLerpFactor_increasing_timer < syncPosLerpFactor_increasing_duration)
                    {
                        // Example with a 1 s phase: after 0.5 s the factor is 2·0.25=0.5. Once the
                        // timer passes the duration it is clamped, and phase 2 starts with a 1 s
                        // duration.
                        syncPosLerpFactor_increasing_timer += Time.deltaTime;
                        if (syncPosLerpFactor_increasing_timer > syncPosLerpFactor_increasing_duration)
                        {
                            SyncPosLerpFactor_Decreasing_Duration = 1;
                            syncPosLerpFactor_increasing_timer = syncPosLerpFactor_increasing_duration;
                        }
                        syncPosLerpFactor = syncPosLerpFacotr_max * Mathf.Pow(syncPosLerpFactor_increasing_timer / syncPosLerpFactor_increasing_duration, 2);
                    }

                    //分阶段控制lerpfactor(非插值) 阶段2 -> decreasing 与extrapolatedPosition_deration concurrency
                    if (syncPosLerpFactor_decreasing_timer < syncPosLerpFactor_decreasing_duration)
                    {
                        // The factor is cos(t/d·π/2)+1: 2 at t=0, about 1.71 at t=d/2, and 1 at
                        // t=d. If both phases are active in the same frame, as with the default
                        // timers, this value is written last and wins.
                        syncPosLerpFactor_decreasing_timer += Time.deltaTime;
                        if (syncPosLerpFactor_decreasing_timer > syncPosLerpFactor_decreasing_duration)
                        {
                            syncPosLerpFactor_decreasing_timer = syncPosLerpFactor_decreasing_duration;
                        }
                        syncPosLerpFactor = syncPosLerpFacotr_decreasing_max * Mathf.Cos(syncPosLerpFactor_decreasing_timer / syncPosLerpFactor_decreasing_duration * Mathf.PI / 2) + 1;
                    }

                    if (m_extrapolatedPosition_timer < m_extrapolatedPosition_duration)
                    {
                        // Drives the quadratic ramp restarted by ExtrapolatedPosition_Duration, up
                        // to a factor of 1.
                        m_extrapolatedPosition_timer += Time.deltaTime;
                        if (m_extrapolatedPosition_timer > m_extrapolatedPosition_duration)
                        {
                            m_extrapolatedPosition_timer = m_extrapolatedPosition_duration;
                        }
                        m_extrapolatedPositionFactor = m_extrapolatedPosition_MaxFactor * Mathf.Pow(m_extrapolatedPosition_timer / m_extrapolatedPosition_duration, 2);
                    }

                    // SyncPos runs only while isSyncPos is true, so ResetSyncPosTimer freezes the
                    // remote copy wherever it currently stands.
                    SyncPos();
                }
            }
        }

        // Runs for owners, for remote copies and for entities without a PhotonView.
        UpdateMove();
    }

    protected virtual void UpdateMove()
    {
        //绑定最大移动方向与实体状态 并重置移动缓冲
        if (m_isCanMove)
        {
            //---MoveHandler---
            if (!moveHandler.canLeft && moveHandler.offset_x < 0f)
            {
                moveHandler.offset_x = 0;
            }
            else if (!moveHandler.canRight && moveHandler.offset_x > 0f)
            {
                moveHandler.offset_x = 0;
            }

            if (!moveHandler.canUp && moveHandler.offset_y > 0f)
            {
                moveHandler.offset_y = 0;
            }
            else if (!moveHandler.canDown && moveHandler.offset_y < 0f)
            {
                moveHandler.offset_y = 0;
            }

            //左右移动速度限制
            if (moveHandler.offset_x > 35f)
            {
                moveHandler.offset_x = 35f;
            }
            if (moveHandler.offset_x < -35f)
            {
                moveHandler.offset_x = -35f;
            }

            if (IsOwner)
            {
                // The published speed uses the same 0.6 vertical scale as the movement below, so
                // the speed remote copies extrapolate from matches the local motion.
                entity_state.ent_speed = new Vector2(moveHandler.offset_x, moveHandler.offset_y * 0.6f);
            }
            Vector3 m_Position = transform.localPosition;
            float deltaTime = Time.deltaTime;
            // A frame spike longer than three times the smoothed delta uses the smoothed value.
            // For example, a delta of 0.1 with a smoothed 0.016 moves by 0.016 worth of offset.
            if (Time.deltaTime > Time.smoothDeltaTime * 3.0f)
            {
                deltaTime = Time.smoothDeltaTime;
            }

            m_Position.x += moveHandler.offset_x * deltaTime;

            m_Position.y += moveHandler.offset_y * deltaTime * 0.6f;

            transform.localPosition = m_Position;

            // Only the owner applies a requested turn. changeDir then receives the new sign and
            // updates rootDir, which keeps remote copies in step.
            if (moveHandler.needTurn && IsOwner)
            {
                Vector3 s = transform.localScale;
                s.x = s.x * -1;
                transform.localScale = s;

                if (transform.localScale.x > 0)
                {
                    changeDir(1);
                }
                else
                {
                    changeDir(-1);
                }
            }
        }
        // Runs even when movement is disabled, so offsets requested while m_isCanMove is false are
        // discarded.
        moveHandler.reset();
    }
    #endregion

    #region SyncPos
    protected virtual void SyncPos()
    {
        if (isSyncPosUsingLerp)
        {
            Vector3 syncTargetPos = entity_state.ent_pos;
            // A gap of more than 10 units in the plane snaps to the target and drops the stored
            // samples. Otherwise Lerp, which clamps t to 1, moves part of the way: 13·2·0.016≈0.42
            // of the gap in one frame at peak factor.
            if (Vector2.Distance(transform.position, syncTargetPos) > 10)
            {
                Vector3 teleportPos = entity_state.ent_pos;
                teleportPos.z = transform.position.z;
                transform.position = teleportPos;
                m_OldNetworkPositions.Clear();
            }
            else
            {
                //lerp align
                Vector3 LerpPos = Vector2.Lerp(transform.position, syncTargetPos, syncNoumenonPosLerpFactor * syncPosLerpFactor * Time.deltaTime);
                LerpPos.z = transform.position.z;
                transform.position = LerpPos;
            }
        }
        else
        {
            // Without lerping, the position is set straight to the received state, z included.
            transform.position = entity_state.ent_pos;
        }
        SyncDir();
    }

    protected void SyncDir()
    {
        Vector3 s = transform.localScale;

        // The scale is flipped only when its sign disagrees with a nonzero rootDir. An x scale of
        // 0 gives a product of 0 and is left alone.
        if (s.x * entity_state.rootDir < 0 && entity_state.rootDir != 0)
        {
            //left right reverse
            s.x = s.x * -1;
            transform.localScale = s;

            Quaternion rotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
            transform.localRotation = rotation;
        }
    }
    #endregion

    #region UMA状态, 方向, 动画

    /// <summary>
    /// dir: 1=right, -1=left.
    /// </summary>
    /// <param name="dir"></param>
    public void changeDir(int dir)
    {
        // Any positive value means right, and zero or a negative value means left. rootDir is
        // changed only on an active, owned, networked entity. The scale is always rewritten with
        // the absolute x times dir and z=1.
        if (dir > 0)
        {
            dir = 1;
        }
        else
        {
            dir = -1;
        }
        if (isHasPun && photonView.isActived && IsOwner && dir != entity_state.rootDir)
        {
            entity_state.rootDir = dir; //local direction 
        }

        Vector3 s = transform.localScale;
        s.x = Mathf.Abs(s.x) * dir;
        s.z = 1;

        transform.localScale = s;
    }

    /// <summary>
    /// if isHasPun,return entity_state.rootDir,else by localScale.x; RightDir=1, LeftDir = -1.
    /// </summary>
    /// <returns></returns>
    public int getDir()
    {
        // On an active networked entity, the synced rootDir decides, which can be 0 before Start
        // sets it. Otherwise the sign of the x scale decides, with 0 counting as right.
        if (isHasPun && photonView.isActived)
        {
            return entity_state.rootDir;
        }
        else
        {
            if (transform.localScale.x >= 0)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }

    #endregion

    #region Destory Self
    /// <summary>
    /// Set once DestorySelf begins, so repeated calls return early.
    /// </summary>
    [NonSerialized]
    public bool isWatingDestroySelf;
    private bool isFadingOut;

    /// <summary>
    /// 将自身移出主场景并追踪销毁或直接销毁
    /// </summary>
    [DoNotRenameAttribute]
    public void DestorySelf()
    {
        // Position sync is stopped, the object is moved 1000 units right, and it is detached
        // before the delayed destroy. If the object is inactive, no coroutine starts and only
        // these changes happen.
        if (isWatingDestroySelf)
        {
            return;
        }

        isWatingDestroySelf = true;

        IsSyncPos = false;//保证destory前最终picUpdate #20220401#从SetSendPosition恢复沿用此方式(原站在方cp主从为例解决因快速更新导致静止方卡顿照成主动收到远端世界位置消失的现象，目前切换交由状态机控制恢复之后改回沿用#RmIfErr#)

        Vector3 pos = transform.position;
        pos.x += 1000;
        transform.position = pos;
        transform.parent = null;//因SetParentObj有时会使parent为空进而无法正常移动

        if(this.gameObject.activeInHierarchy)
            StartCoroutine(DestroyProcess());
    }

    /// <summary>
    /// Returns without effect on a destroyed component, since Unity's == treats it as null, when a
    /// fade is already running, or when frame is below 1.
    /// </summary>
    [DoNotRenameAttribute]
    public void FadeOut(int frame)
    {
        if (null == this || isFadingOut || frame < 1)
        {
            return;
        }
        if (this.gameObject.activeInHierarchy)
        {
            StartCoroutine(FadeOutProcess(frame));
        }
    }
    private IEnumerator FadeOutProcess(int frame)
    {
        isFadingOut = true;
        // The alpha is multiplied by a shrinking factor every frame, so the fade compounds. With
        // frame=4 the factors are .75, .5, .25 and 0, giving 1 → .75 → .375 → .094 → 0. Nothing
        // here clears isFadingOut.
        int remainFrame = 0;
        SpriteRenderer[] childrenSprites = transform.GetComponentsInChildren<SpriteRenderer>(true);

        while (remainFrame < frame)
        {
            yield return null;
            ++remainFrame;
            float factor = Mathf.Clamp01((frame - remainFrame) * 1f / frame);

            for (int i = 0; i < childrenSprites.Length; ++i)
            {
                SpriteRenderer sr = childrenSprites[i];
                if (null == sr) continue;

                Color color = sr.color;
                color.a = factor * color.a;
                sr.color = color;
            }
        }
    }

    private IEnumerator DestroyProcess()
    {
        // Networked entities wait one more second. If Photon still knows the view, only the owner
        // calls PhotonNetwork.Destroy and other clients wait for that network destroy. An unknown
        // or inactive view is destroyed locally. Entities without Photon vanish after a random 1
        // to 3 seconds.
        yield return new WaitForEndOfFrame();
        if (isHasPun)
        {
            yield return new WaitForSeconds(1);
            if (null != photonView && photonView.isActived)//检查未及初始化进行，在其他客户端销毁若未detect则导致悬空.
            {
                if (PhotonNetwork.GetPhotonView(NetId))
                {
                    if (IsOwner)
                    {
                        PhotonNetwork.Destroy(photonView);
                    }
                }
                else
                {
                    Destroy(gameObject);
                }
            }
            else
            {
                Destroy(gameObject);
            }
        }
        else
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
            Destroy(gameObject);
        }
    }
    #endregion Destory Self
    [DoNotRenameAttribute]
    protected virtual void needResetDir()
    {
        // Makes the next MoveHandler.reset clear every direction block.
        moveHandler.needResetDir = true;
    }

    public void DestroySelfDelay(float time = 2f)
    {
        // Defaults to a 2 second wait before DestorySelf.
        StartCoroutine(DestroySelfDelayProcess(time));
    }
    private IEnumerator DestroySelfDelayProcess(float time)
    {
        yield return new WaitForSeconds(time);
        DestorySelf();
    }

    #region isInCamera
    /// <summary>
    /// "scene" entity in the scene will judge "IsInCamera".
    /// </summary>
    /// <returns></returns>
    public bool IsInCamera()
    {
        // The visible box is 2.2 × orthographicSize wide on each side and orthographicSize+1 tall
        // on each side. A size of 5 with the camera at the origin accepts x in [-11,11] and y in
        // [-6,6].
        if (this.isMustSorting)
        {
            return true;
        }
        if (null == sortingObject)
        {
            sortingObject = this.gameObject;
        }
        Vector3 thisPos = sortingObject.transform.position;
        Vector3 camPos = DDSystem.MainCamera.transform.position;
        float damSize = DDSystem.MainCamera.orthographicSize;
        float cameraHalfWidth = damSize * 2.2f;
        float cameraHalfHeight = damSize + 1;
        if (thisPos.x < camPos.x - cameraHalfWidth || thisPos.x > camPos.x + cameraHalfWidth || thisPos.y < camPos.y - cameraHalfHeight || thisPos.y > camPos.y + cameraHalfHeight)
        {
            return false;
        }
        else
        {
            return true;
        }
    }
    #endregion

    #region Flashing
    /// <summary>
    /// Handles kept so StopFlashing can stop the running coroutines. Calling Flashing again
    /// replaces the first handle without stopping the earlier coroutine.
    /// </summary>
    protected IEnumerator flashingHandleIEnumerator = null;
    protected IEnumerator hideNoumenonIEnumerator = null;
    /// <summary>
    /// 闪烁动画
    /// </summary>
    public void Flashing()
    {
        flashingHandleIEnumerator = FlashingHandle();
        StartCoroutine(flashingHandleIEnumerator);
    }

    private IEnumerator FlashingHandle()
    {
        // The sequence runs through stages. Stage 1 hides the noumenon sprites for four frames,
        // four times, 0.25 s apart. Stage 2 repeats this with two frames, four times, 0.2 s apart.
        // Stage 3 stops the child particle systems once. Stage 4 lowers alpha from 255 at 566 per
        // second, about 0.45 s. The loop then ends.
        bool isChest = false;
        bool isStartHide = false;
        GameObject noumenonObj = NoumenonTransform.gameObject;
        GameObject capObj = null;
        GameObject shadowObj = null;

        if (this.GetComponent<Chest>())
        {
            isChest = true;
            Transform tempTransform = this.transform.Find("noumenon/cap");
            if (tempTransform != null)
            {
                capObj = tempTransform.gameObject;
            }
            shadowObj = ShadowTransform.gameObject;
        }

        int flashLevel = 1;
        int flashNum = 0;
        float flashFactor = 255;
        while (true)
        {
            if (flashLevel == 1)
            {
                flashNum++;
                if (flashNum >= 4)
                {
                    flashLevel++;
                    flashNum = 0;
                }

                yield return new WaitForSeconds(0.25f);
                SpriteRenderer[] spriteRenderers = noumenonObj.GetComponentsInChildren<SpriteRenderer>();
                foreach (SpriteRenderer tempSpriteRenderer in spriteRenderers)
                {
                    tempSpriteRenderer.enabled = false;
                }
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                spriteRenderers = noumenonObj.GetComponentsInChildren<SpriteRenderer>();
                foreach (SpriteRenderer tempSpriteRenderer in spriteRenderers)
                {
                    tempSpriteRenderer.enabled = true;
                }
            }
            else if (flashLevel == 2)
            {
                flashNum++;
                if (flashNum >= 4)
                {
                    flashLevel++;
                    flashNum = 0;
                }

                yield return new WaitForSeconds(0.2f);
                SpriteRenderer[] spriteRenderers = noumenonObj.GetComponentsInChildren<SpriteRenderer>();
                foreach (SpriteRenderer tempSpriteRenderer in spriteRenderers)
                {
                    tempSpriteRenderer.enabled = false;
                }
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                spriteRenderers = noumenonObj.GetComponentsInChildren<SpriteRenderer>();
                foreach (SpriteRenderer tempSpriteRenderer in spriteRenderers)
                {
                    tempSpriteRenderer.enabled = true;
                }
            }
            else if (flashLevel == 3)
            {
                yield return new WaitForSeconds(0.05f);
                ParticleSystem[] particleSystems = this.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem p in particleSystems)
                {
                    // Particles with a start lifetime above 1 are sped up to half their lifetime
                    // before stopping, so a lifetime of 4 plays at speed 2.
                    if (p.startLifetime > 1)
                    {
                        p.playbackSpeed = p.startLifetime * 0.5f;
                    }
                    p.Stop();
                }
                flashLevel++;
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
            }
            else if (flashLevel == 4)
            {
                if (!isChest)
                {
                    flashFactor = flashFactor - 566f * Time.deltaTime;
                    if (flashFactor <= 0)
                    {
                        flashFactor = 0;
                        flashLevel++;

                        // The entity destroys itself only when it is parented directly under the
                        // current stage's item or other layer.
                        if (transform.parent == ddSystem.stageCtrl.cur_stage.item_layer.transform || transform.parent == ddSystem.stageCtrl.cur_stage.other_layer.transform)
                        {
                            DestorySelf();
                        }
                    }
                    SpriteRenderer[] spriteRenderers = this.GetComponentsInChildren<SpriteRenderer>();
                    foreach (SpriteRenderer tempSpriteRenderer in spriteRenderers)
                    {
                        tempSpriteRenderer.color = new Color(1f, 1f, 1f, flashFactor / 255);
                    }
                }
                else//当Entity为chest时，其躯体list无法整体闪烁，执行该代码块
                {
                    flashFactor = flashFactor - 566f * Time.deltaTime;
                    if (flashFactor <= 0)
                    {
                        flashFactor = 0;
                        flashLevel++;
                    }

                    // Chests fade only the noumenon's own sprite here. Their cap and shadow fade
                    // in HideNoumenon, which is started once.
                    SpriteRenderer spriteRenderer = noumenonObj.GetComponent<SpriteRenderer>();
                    spriteRenderer.color = new Color(1f, 1f, 1f, flashFactor / 255);

                    //chest的cap和shadow具体消失代码在这里
                    if (!isStartHide)
                    {
                        isStartHide = true;
                        hideNoumenonIEnumerator = HideNoumenon(capObj, shadowObj);
                        StartCoroutine(hideNoumenonIEnumerator);
                    }
                }
                yield return new WaitForSeconds(Time.deltaTime);
            }
            else
            {
                break;
            }
        }
    }
    private IEnumerator HideNoumenon(GameObject capObj, GameObject shadowObj)
    {
        // Starts slightly later than the body fade and lowers the cap and shadow at the same 566
        // per second. The cap is optional, but the shadow must exist.
        yield return new WaitForSeconds(0.04f);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        float noumenonFactor = 255;
        while (true)
        {
            noumenonFactor = noumenonFactor - 566f * Time.deltaTime;
            if (noumenonFactor <= 0)
            {
                noumenonFactor = 0;
                break;
            }

            if (capObj != null)
            {
                SpriteRenderer spriteRenderer = capObj.GetComponent<SpriteRenderer>();
                spriteRenderer.color = new Color(1f, 1f, 1f, noumenonFactor / 255);
            }
            SpriteRenderer spriteRenderers = shadowObj.GetComponent<SpriteRenderer>();
            spriteRenderers.color = new Color(1f, 1f, 1f, noumenonFactor / 255);
            yield return new WaitForSeconds(Time.deltaTime);
        }

        if (transform.parent == ddSystem.stageCtrl.cur_stage.item_layer.transform || transform.parent == ddSystem.stageCtrl.cur_stage.other_layer.transform)
        {
            DestorySelf();
        }
    }

    /// <summary>
    /// 停止闪烁动画
    /// </summary>
    public void StopFlashing()
    {
        // Stops both coroutines if they were started and resets colors to white: all child sprites
        // for ordinary entities, and only the noumenon and shadow sprites for chests.
        if (flashingHandleIEnumerator != null)
        {
            StopCoroutine(flashingHandleIEnumerator);
        }
        if (hideNoumenonIEnumerator != null)
        {
            StopCoroutine(hideNoumenonIEnumerator);
        }

        if (!this.GetComponent<Chest>())
        {
            SpriteRenderer[] spriteRenderers = this.GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer tempSpriteRenderer in spriteRenderers)
            {
                tempSpriteRenderer.color = Color.white;
            }
        }
        else
        {
            NoumenonTransform.GetComponent<SpriteRenderer>().color = Color.white;
            ShadowTransform.GetComponent<SpriteRenderer>().color = Color.white;
        }
    }

    #endregion

    protected virtual void OnDestroy()
    {
        // After this flag is set, GetKey returns an empty string and a later save records the
        // entity as destroyed.
        _isDestroyed = true;
    }

    protected void unableMoveDir(DIR dir)
    {
        // A block set here lasts until needResetDir plus the next reset, or until resetBlock.
        switch (dir)
        {
            case DIR.LEFT:
                moveHandler.canLeft = false;
                break;
            case DIR.RIGHT:
                moveHandler.canRight = false;
                break;
            case DIR.UP:
                moveHandler.canUp = false;
                break;
            case DIR.DOWN:
                moveHandler.canDown = false;
                break;
        }
    }

    /// <summary>
    /// When false, UpdateMove applies no offsets and does not publish speed. The offsets are still
    /// cleared each frame.
    /// </summary>
    protected bool m_isCanMove = true;

    public void CanMove()
    {
        // CanMove and CanNotMove only toggle m_isCanMove, which UpdateMove checks every frame.
        m_isCanMove = true;
    }

    public void CanNotMove()
    {
        m_isCanMove = false;
    }
    #endregion
}
}
