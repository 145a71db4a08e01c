/*
 * Networked effect object that belongs to an owner. On Start it reads the seed, owner view id,
 * owner type and team from the Photon instantiation data, tags its damage collider by owner type,
 * and plays its cast sound. It then calls InitExtraObj, which resolves the owner's PhotonView. In
 * Update a destroy_timer counts down and ends the object through DestroyObj; isDestroyed makes
 * that teardown run once, even when OnDestroy comes first. For save and restore, PreRestoreState
 * re-links the owner and reruns InitExtraObj with isRestored set, and RestoreState then reloads
 * the timer, the flags and the seed.
 */
using DrareRix;
using ND;
using UnityEngine;
using Photon.Pun;

namespace Solvenex
{
    /// <summary>
    /// Four-slot Photon instantiation data; slot 2 holds the owner type and slot 3 the team. The
    /// default constructor puts 0 in slot 0, -1 in slot 1, Player as the owner type and Enemy as
    /// the team.
    /// </summary>
    public class ExtraObjInNetToken : EntityToken
    {
        public ExtraObjInNetToken()
        {
            data = new object[4];
            data[0] = 0;
            data[1] = -1;
            data[2] = Creature.CreatureType.Player;
            data[3] = Creature.TeamType.Enemy;
        }
        /// <summary>
        /// Wraps the given array as it is. Start passes photonView.InstantiationData, so that array
        /// needs at least four slots of these types.
        /// </summary>
        public ExtraObjInNetToken(object[] data) { this.data = data; }
        public Creature.CreatureType OwnerType { get => (Creature.CreatureType)data[2]; set { data[2] = value; } }
        public Creature.TeamType TeamType { get => (Creature.TeamType)data[3]; set { data[3] = value; } }
    }
    public class ExtraObjInNet : Entity
    {
        public DamageSourceInfo damageSourceInfo { get; set; }
        public string cast_audio_name;
        protected int ownerNetId;
        protected Creature.CreatureType ownerType;
        /// <summary>
        /// Reads owner_net, which only InitExtraObj or PreRestoreState set; it returns null when
        /// the owner has no Hero component.
        /// </summary>
        public Hero OwnerHero
        {
            get
            {
                if(owner_net.GetComponent<Hero>())
                {
                    return owner_net.GetComponent<Hero>();
                }
                return null;
            }
            
        }
        protected PhotonView owner_net;
        protected Creature.TeamType team_type;
        protected DamageInfo damageInfo;
        protected Animator animator;
        /// <summary>
        /// Countdown in seconds. A value of 0 or below, such as the default -1, leaves the timer
        /// off.
        /// </summary>
        protected float destroy_timer = -1;
        /// <summary>
        /// Guards DestroyObj so teardown runs only once, whether the timer or OnDestroy reaches it
        /// first.
        /// </summary>
        private bool isDestroyed = false;
        private bool isCanInit = false;
        private bool isInitOver = false;
        public bool IsInitOver { get { return isInitOver; } }
        // Set while a saved state is restored: InitExtraObj runs again then, and a one-time cast
        // that the saved object already made is not started again.
        protected bool isRestored;
        protected int m_seed;
        protected override void Start()
        {
            base.Start();
            animator = GetComponent<Animator>();
            transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            // On networked objects the token overwrites ownerNetId, ownerType and team_type.
            // Values set earlier through MsgSetupOwner, MsgSetupOwnerType or MsgSetupOwnerTeamType
            // are replaced.
            if(isHasPun)
            {
                ExtraObjInNetToken t = new ExtraObjInNetToken(photonView.InstantiationData);
                Sync_Seed = t.sync_seed;
                m_seed = t.sync_seed;
                ownerNetId = t.sync_view_id;
                ownerType = t.OwnerType;
                team_type = t.TeamType;
                Debug.LogWarning(team_type);
            }
            
            // The damage collider must sit at noumenon/damageObject; if that child is missing,
            // this line throws.
            damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

            // Only an untagged collider is set up. A Player owner gives it "mDamage_collider", an
            // Enemy owner gives it "eDamage_collider", and any other type leaves it untagged; the
            // team is copied only inside this branch. The tag follows ownerType as it stands
            // before InitExtraObj may replace it.
            if(damageInfo.gameObject.tag.Equals("Untagged"))
            {
                if(ownerType == Creature.CreatureType.Player)
                {
                    damageInfo.gameObject.tag = "mDamage_collider";
                }
                else if(ownerType == Creature.CreatureType.Enemy)
                {
                    damageInfo.gameObject.tag = "eDamage_collider";
                }
                damageInfo.attacker_team_type = this.team_type;
            }
            if(cast_audio_name != "")
            {
                ddSystem.audioMgr.playSoundEffect(cast_audio_name);
            }
            IsSyncPosUsingLerp = false;
            // Runs last, so overrides find animator, damageInfo and the owner fields already set.
            InitExtraObj();
        }
        /// <summary>
        /// Marks init as done, then looks up owner_net from ownerNetId; if the owner has a
        /// Creature, ownerType is replaced by that creature's type. An id of 0 or below skips the
        /// lookup and keeps owner_net as it was, for example one set by PreRestoreState.
        /// </summary>
        protected virtual void InitExtraObj()
        {
            isInitOver = true;
            if (ownerNetId > 0)
            {
                owner_net =  PhotonView.Find(ownerNetId);
                if (owner_net != null)
                {
                    Creature c = getOwner().GetComponent<Creature>();
                    if (c != null)
                    {
                        ownerType = c.MyCreateureType;
                    }
                }
            }
        }
        protected override void Update()
        {
            base.Update();
                // Example: destroy_timer 0.5 with 0.2 s frames goes to 0.3, then 0.1, then -0.1,
                // and DestroyObj runs on the third frame.
                if (destroy_timer > 0)
                {
                    destroy_timer -= Time.deltaTime;
                    if (destroy_timer <= 0 && ! isDestroyed)
                    {
                        DestroyObj();
                    }
                }
        }
        protected virtual void DestroyObj()
        {
            // The flag is set before DestorySelf so that a later OnDestroy does not call this
            // again.
            isDestroyed = true;
            DestorySelf();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Covers destruction that did not come through DestroyObj, so DestroyObj still runs
            // once.
            if(!isDestroyed)
            {
                DestroyObj();
            }
        }
        /// <summary>
        /// Only stores the id; InitExtraObj resolves it later.
        /// </summary>
        public void MsgSetupOwner(int netId)
        {
            ownerNetId = netId;
            
        }
        public void MsgSetupOwnerType(Creature.CreatureType type)
        {
            ownerType = type;
        }
        public void MsgSetupOwnerTeamType(Creature.TeamType type)
        {
            team_type = type;
        }
        /// <summary>
        /// Sets m_seed only, not Sync_Seed.
        /// </summary>
        public void setSeed(int seed)
        {
            m_seed = seed;
        }
    
        /// <summary>
        /// Sends the current ownerNetId and ownerType to all clients by RPC name. A [PunRPC] method
        /// named OnEventSetupOwnerAndType that takes those two values must exist on this view.
        /// </summary>
        public void SetupOwnerAndType()
        {
            photonView.RPC("OnEventSetupOwnerAndType",RpcTarget.All,new object[]{ownerNetId,ownerType});
        }
        public Transform getOwner()
        {
            if (owner_net != null)
            {
                return owner_net.transform;
            }
            
            return null;
        }

        /// <summary>
        /// The owner is stored both as a path and as a sibling index; PreRestoreState uses the
        /// index for owners that are not Player.
        /// </summary>
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("ownerType", (int)ownerType);
            saveDict.SetAttribute("destroy_timer", destroy_timer);
            if (owner_net)
            {
                saveDict.SetAttribute("owner_net", Utility.GetGameObjectPath(owner_net.gameObject));
                saveDict.SetAttribute("owner_net.siblingIndex", owner_net.transform.GetSiblingIndex());
            }
            saveDict.SetAttribute("isDestroyed", isDestroyed);
            saveDict.SetAttribute("isCanInit", isCanInit);
            saveDict.SetAttribute("isInitOver", isInitOver);
            saveDict.SetAttribute("m_seed", m_seed);
        }
        /// <summary>
        /// Runs before RestoreState. A Player owner becomes the first hero's view. Any other owner
        /// becomes the monster_layer child at the saved index, so the monster order must match the
        /// save, and an index out of range throws. Without a saved index, owner_net stays
        /// unchanged.
        /// </summary>
        public override void PreRestoreState(TorritroStateObjectRestore saveDict)
        {
            base.PreRestoreState(saveDict);
            int ownerType;
            saveDict.TryGetAttribute("ownerType", out ownerType);
            this.ownerType = (Creature.CreatureType)ownerType;
            if (this.ownerType == Creature.CreatureType.Player)
            {
                owner_net = ddSystem.heros[0].photonView;
            }
            else
            {
                int siblingIndex;
                if (saveDict.TryGetAttribute("owner_net.siblingIndex", out siblingIndex))
                {
                    owner_net = DDSystem.Instance.stageCtrl.cur_stage.monster_layer.GetChild(siblingIndex).GetComponent<PhotonView>();
                }
            }
            isRestored = true;
            InitExtraObj();
        }

        /// <summary>
        /// Runs after PreRestoreState, so the saved isInitOver replaces the true value that
        /// InitExtraObj just set.
        /// </summary>
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("destroy_timer", out destroy_timer);
            saveDict.TryGetAttribute("isDestroyed", out isDestroyed);
            saveDict.TryGetAttribute("isCanInit", out isCanInit);
            saveDict.TryGetAttribute("isInitOver", out isInitOver);
            saveDict.TryGetAttribute("isSortingComplex", out isSortingComplex);
            saveDict.TryGetAttribute("m_seed", out m_seed);
        }
    }
}
