/*
 * Spawns secondary damage objects such as projectiles and falling objects from a host entity, and
 * keeps one random seed per host in step across Photon clients so every copy of a spawned object
 * gets the same seed. One-shot settings are staged first through the public fly fields,
 * SetExtraDamageObjNum and SetFallDownObjAngle. A bornExtraDamageObj overload then builds a
 * DamageSourceInfo from the Hero, refreshes the seed and calls EachBornExtraDamangeObj. That
 * method clones the prefab once per object, copies the host's DamageInfo onto each clone, fans
 * them out by angle and clears the one-shot settings. The owner sends each new seed to all clients
 * by RPC, and each client applies it one second later in Update. Targeting state lives in
 * entity_state and is mirrored to other clients by the property setters, and the whole
 * configuration is written to and read from the state-save dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;
using Photon.Pun;
using CodeStage.AntiCheat.ObscuredTypes;
using ND;
using DrareRix;
using System.Globalization;
namespace Solvenex
{
    public class Extra_DamageObject : MonoBehaviourPun, IStateSaveable
    {
        /// <summary>
        /// Prefab cloned by the local spawn paths and by the special burst; when it is null those
        /// paths log an error and spawn nothing.
        /// </summary>
        public GameObject extra_damageObject;
        /// <summary>
        /// Prefab for bornExtraDamageObj_inNet; if it carries a PhotonView, only the master client
        /// instantiates it through PunGameLobbyCtrl, otherwise each caller clones it locally.
        /// </summary>
        private GameObject extra_damageObject_inNet;
        /// <summary>
        /// Found in Start on the object named "system"; the spawn loops use it to parent clones
        /// under the current stage's temporary layer, so Start must run before any spawn.
        /// </summary>
        private DDSystem ddSystem;

        /// <summary>
        /// One-shot direction override: a nonzero value sends every spawned object along this angle
        /// instead of the fan pattern, and it is reset to 0 after each EachBornExtraDamangeObj
        /// call.
        /// </summary>
        [NonSerialized]
        public float fly_angle;

        /// <summary>
        /// One-shot height, given only to the first object of a spawn batch and zeroed inside the
        /// loop right after.
        /// </summary>
        [NonSerialized]
        public float fly_height;

        /// <summary>
        /// Base flight distance; the fan pattern scales it by the cosine of each object's angle,
        /// and the special burst subtracts fixed amounts from it. It is never reset after a spawn.
        /// </summary>
        [NonSerialized]
        public float fly_Dist = 5f;

        /// <summary>
        /// When true, every spawn entry point forces the creature type to Enemy, so clones get
        /// enemy tagging whatever the caller passed.
        /// </summary>
        [NonSerialized]
        public bool isFallenHunter;

        /// <summary>
        /// Seed handed to spawned objects; it changes only when the pending seed is committed by
        /// Update or by a newer seed RPC, or directly when there is no PhotonView.
        /// </summary>
        private int m_random_seed;
        /// <summary>
        /// Pending seed from the latest OnEventChangeExtraSeed, waiting for reset_random_seed_timer
        /// to run out.
        /// </summary>
        private int m_random_seed_toSet;
        /// <summary>
        /// Seconds left before the pending seed becomes current; zero or less means nothing is
        /// pending.
        /// </summary>
        private float reset_random_seed_timer;

        /// <summary>
        /// Set in Start when a PhotonView is present; it gates seed RPCs, state mirroring and the
        /// owner messages sent to clones.
        /// </summary>
        private bool isHasPun;
        /// <summary>
        /// Shares the Entity component's state object when one exists, so the attack properties
        /// below read and write the same data the Entity sees; otherwise a private instance.
        /// </summary>
        public EntityStatePun entity_state;

        /// <summary>
        /// Number of objects per spawn, kept at 1 or more by SetExtraDamageObjNum and reset to 1
        /// after every spawn.
        /// </summary>
        [NonSerialized]
        public int born_extra_number = 1;

        /// <summary>
        /// Fall-down mode flag; only this flag is cleared after a spawn, while the angle and end
        /// height keep their last values.
        /// </summary>
        private bool isFallDownObj;
        private float fallDown_angle;
        private float fallDownEnd_height;

        /// <summary>
        /// Total fan spread in degrees for multi-object spawns, clamped to 0 or more and reset
        /// after each spawn.
        /// </summary>
        [NonSerialized]
        public float born_extra_angle;

        /// <summary>
        /// Speed override for spawned objects; 0 keeps the prefab's own speed.
        /// </summary>
        [NonSerialized]
        public float born_extra_speed;
        /// <summary>
        /// Number of objects in the staggered special burst.
        /// </summary>
        ObscuredInt flyingObj_count = 3;
        /// <summary>
        /// Spread of the special burst: the side objects fly at plus or minus half of it, e.g. 25
        /// gives 12.5 degrees each way.
        /// </summary>
        ObscuredFloat maxAngle = 25;
        public GameObject Extra_damageObject_inNet
        {
            get
            {
                return extra_damageObject_inNet;
            }

            set
            {
                extra_damageObject_inNet = value;
            }
        }

        /// <summary>
        /// Registers with the state-save manager only while enabled, so disabled hosts are neither
        /// saved nor restored.
        /// </summary>
        private void OnEnable()
        {
            LudeoManager.Instance?.RegisterStateSaveable(this);
        }

        private void OnDisable()
        {
            LudeoManager.Instance?.DeregisterStateSaveable(this);
        }
        // Use this for initialization
        void Start()
        {
            // Throws if no object named "system" exists or it lacks DDSystem.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();

            if (GetComponent<PhotonView>() != null)
            {
                isHasPun = true;
            }
            if (isHasPun)
            {
                // Only the owner picks a seed; the RPC also targets the sender, so the owner goes
                // through the same one-second delayed apply as everyone else.
                if (photonView.IsMine)
                {
                    photonView.RPC("OnEventChangeExtraSeed", RpcTarget.All, UnityEngine.Random.Range(-2147483647, 2147483646));
                }

                // With a PhotonView but no Entity, a fresh state object is used, and its values
                // are still mirrored by RPC.
                Entity e = GetComponent<Entity>();
                if (e != null)
                {
                    entity_state = e.entity_state;
                }
                else
                {
                    entity_state = new EntityStatePun();
                }
            }
            else
            {
                entity_state = new EntityStatePun();
            }
        }
        /// <summary>
        /// Commits the pending seed once the countdown passes zero, so every client that got the
        /// RPC switches seeds about one second after receiving it.
        /// </summary>
        void Update()
        {
            if (reset_random_seed_timer > 0f)
            {
                reset_random_seed_timer -= Time.deltaTime;
                if (reset_random_seed_timer <= 0)
                {
                    m_random_seed = m_random_seed_toSet;
                }
            }
        }

        /// <summary>
        /// Attack target as a view id; the setter writes local state and, on the owner only, sends
        /// the new value to other clients by attribute index. Values above 0 count as set, and -1
        /// marks cleared.
        /// </summary>
        public int ExtraObj_Attack_id
        {
            get
            {
                return entity_state.extraObj_attack_id;
            }
            set
            {
                entity_state.extraObj_attack_id = value;
                if (isHasPun && photonView.IsMine)
                {
                    photonView.RPC("RpcSetEntityState", RpcTarget.Others, entity_state.GetAttributeIndex("extraObj_attack_id"), value);
                }
            }
        }
        /// <summary>
        /// Attack position; Vector3.zero counts as "no position" when clones are configured.
        /// </summary>
        public Vector3 ExtraObj_Attack_pos
        {
            get
            {
                return entity_state.extraObj_attack_pos;
            }
            set
            {
                entity_state.extraObj_attack_pos = value;
                if (isHasPun && photonView.IsMine)
                {
                    photonView.RPC("RpcSetEntityState", RpcTarget.Others, entity_state.GetAttributeIndex("extraObj_attack_pos"), value);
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
                entity_state.extraObj_isFollow = value;
                if (isHasPun && photonView.IsMine)
                {
                    photonView.RPC("RpcSetEntityState", RpcTarget.Others, entity_state.GetAttributeIndex("extraObj_isFollow"), value);
                }
            }
        }

        /// <summary>
        /// If a seed is still pending when a new one arrives, the old one is committed at once so
        /// it is never skipped. The new seed then waits a fresh second. Example: seed A arrives,
        /// then seed B 0.3 s later; A becomes current at B's arrival and B becomes current 1 s
        /// after that.
        /// </summary>
        [PunRPC]
        protected void OnEventChangeExtraSeed(int seed)
        {
            if (reset_random_seed_timer > 0)
            {
                m_random_seed = m_random_seed_toSet;
            }
            m_random_seed_toSet = seed;
            reset_random_seed_timer = 1;
        }

        /// <summary>
        /// 设置为下落物
        /// </summary>
        /// <param name="angle_endHeight"></param>
        public void SetFallDownObjAngle(string angle_endHeight)
        {
            this.isFallDownObj = true;

            string[] config = angle_endHeight.Split('_');
            float angle = float.Parse(config[0], CultureInfo.InvariantCulture);
            float endHeight = float.Parse(config[1], CultureInfo.InvariantCulture);

            this.fallDown_angle = angle;
            this.fallDownEnd_height = endHeight;
        }

        private IEnumerator DelayDestroyOtherFlyObj(GameObject flyObj)
        {
            // Two end-of-frame waits let the clone finish its first frames before its other movers
            // are switched off.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            if (flyObj != null)
            {
                var mys = flyObj.GetComponents<FlyingObj>();
                foreach (var fo in mys)
                {
                    // Every mover except Anim_FallDownArrow is disabled, leaving the fall-down
                    // mover as the only active FlyingObj on the clone.
                    if (!(fo is Anim_FallDownArrow))
                        fo.enabled = false;
                }
            }
        }

        /// <summary>
        /// 网络产生
        /// </summary>
        /// <param name="creature_type"></param>
        public void bornExtraDamageObj_inNet(Creature.CreatureType creature_type)
        {
            // The damage source is built only for a Hero; other hosts pass null, and the later
            // steps then attach a null source.
            var hero = GetComponent<Hero>();
            DamageSourceInfo damageSourceInfo = null;
            if(hero!=null)
            {
                damageSourceInfo = new DamageSourceInfo()
                {
                    owner = this.transform,
                    source = DamageSourceType.Skill,
                };
                if (hero.Weapon != null)
                {
                    damageSourceInfo.weaponName = hero.Weapon.itemName;
                }
                if(hero.Skill!=null)
                {
                    // The skill name is always taken in English, whatever language is active.
                    damageSourceInfo.skillName = hero.Skill.skillName[GameLanguage.English];
                }
            }
            bornExtraDamageObj_inNet(creature_type, damageSourceInfo);
        }

        /// <summary>
        /// 本地产生
        /// </summary>
        /// <param name="creature_type"></param>
        public void bornExtraDamageObj(Creature.CreatureType creature_type)
        {
            // Same damage-source building as the network variant, then the local spawn path; the
            // spawned list is discarded.
            var hero = GetComponent<Hero>();
            DamageSourceInfo damageSourceInfo = null;
            if (hero != null)
            {
                damageSourceInfo = new DamageSourceInfo()
                {
                    owner = this.transform,
                    source = DamageSourceType.Skill,
                };
                if (hero.Weapon != null)
                {
                    damageSourceInfo.weaponName = hero.Weapon.itemName;
                }
                if (hero.Skill != null)
                {
                    damageSourceInfo.skillName = hero.Skill.skillName[GameLanguage.English];
                }
            }
            bornExtraDamageObj(creature_type, damageSourceInfo);
        }
        /// <summary>
        /// Same as bornExtraDamageObj but returns the clones, or null when extra_damageObject is
        /// missing.
        /// </summary>
        public List<GameObject> bornExtraDamageObj_returnObj(Creature.CreatureType creature_type)
        {
            var hero = GetComponent<Hero>();
            DamageSourceInfo damageSourceInfo = null;
            if (hero != null)
            {
                damageSourceInfo = new DamageSourceInfo()
                {
                    owner = this.transform,
                    source = DamageSourceType.Skill,
                };
                if (hero.Weapon != null)
                {
                    damageSourceInfo.weaponName = hero.Weapon.itemName;
                }
                if (hero.Skill != null)
                {
                    damageSourceInfo.skillName = hero.Skill.skillName[GameLanguage.English];
                }
            }
            return bornExtraDamageObj(creature_type, damageSourceInfo);            
        }
        public void bornExtraDamageObj_inNet(Creature.CreatureType creature_type, DamageSourceInfo damageSourceInfo)
        {
            // Forcing Enemy here also overrides the OwnerType put in the token below.
            if (this.isFallenHunter)
            {
                creature_type = Creature.CreatureType.Enemy;
            }
            if (extra_damageObject_inNet == null)
            {
                UnityEngine.Debug.LogError("extra damageObj :  is  null" + this.transform.name);
                return;
            }

            ExtraObjInNet eoin = null;
            if (extra_damageObject_inNet.GetComponent<PhotonView>() != null)
            {
                // On non-master clients a networked prefab is not created at all, so eoin stays
                // null and the damage source is dropped.
                if (PhotonNetwork.IsMasterClient)
                {
                    DamageInfo creature_damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

                    // The token carries the host view id, the current seed, the owner type and the
                    // team to every client that instantiates the master object.
                    ExtraObjInNetToken token = new ExtraObjInNetToken();
                    token.sync_view_id = this.photonView.ViewID;
                    token.sync_seed = this.m_random_seed;
                    token.OwnerType = creature_type;
                    token.TeamType = creature_damageInfo.attacker_team_type;
                    GameObject newObj = PunGameLobbyCtrl.InstantiateMasterObject(this.extra_damageObject_inNet.name, creature_damageInfo.transform.position, Quaternion.identity, 0, token.data);
                    // Strips the clone suffix so the name matches the prefab, e.g. "Arrow(Clone)"
                    // becomes "Arrow".
                    newObj.name = newObj.name.Replace("(Clone)", "");
                    eoin = newObj.GetComponent<ExtraObjInNet>();

                    newObj.transform.position = creature_damageInfo.transform.position;

                    // Requires an Entity on the host; without one this throws before the seed is
                    // refreshed.
                    int dir = GetComponent<Entity>().getDir();
                    changeDir(newObj.transform, dir);
                    // The seed in the token was read before this refresh, so the next spawn gets a
                    // new seed once the delay has passed.
                    if (isHasPun && photonView.IsMine)
                    {
                        int i = UnityEngine.Random.Range(0, 10);
                        photonView.RPC("OnEventChangeExtraSeed", RpcTarget.All, UnityEngine.Random.Range(-2147483647, 2147483646));
                    }
                    else if (!isHasPun)
                    {
                        m_random_seed = UnityEngine.Random.Range(-2147483647, 2147483646);
                    }
                    // Tells a HeroBase host, if any, that a skill spawn happened.
                    HeroBase hb = GetComponent<HeroBase>();
                    if (hb != null)
                    {
                        hb.CheckIsHadUseSkill();
                    }
                }
            }
            else
            {
                GameObject newObj = GameObject.Instantiate(extra_damageObject_inNet);
                newObj.name = newObj.name.Replace("(Clone)", "");

                DamageInfo damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                DamageInfo newDamageInfo = newObj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

                // Copies the host's damage values onto the clone before it is positioned and told
                // its owner.
                this.SetDamageInfo(damageInfo, newDamageInfo);
                newObj.transform.position = damageInfo.transform.position;


                int dir = GetComponent<Entity>().getDir();
                changeDir(newObj.transform, dir);
                // These broadcasts use the default option, so Unity logs an error if no component
                // on the clone handles them. photonView is read even when isHasPun is false.
                newObj.BroadcastMessage("MsgSetupOwner", this.photonView.ViewID);
                newObj.BroadcastMessage("MsgSetupOwnerType", creature_type);

                newObj.BroadcastMessage("MsgSetupOwnerTeamType", damageInfo.attacker_team_type);

                eoin = newObj.GetComponent<ExtraObjInNet>();
                // Passes the current seed, then the owner asks for a fresh one; without a
                // PhotonView the seed is left as is on this path.
                eoin.setSeed(m_random_seed);
                if (isHasPun && photonView.IsMine)
                {
                    int i = UnityEngine.Random.Range(0, 10);
                    photonView.RPC("OnEventChangeExtraSeed", RpcTarget.All, UnityEngine.Random.Range(-2147483647, 2147483646));
                }
            }
            // The damage source is attached only when an ExtraObjInNet was obtained, which
            // excludes non-master clients on the networked path.
            if (eoin != null)
            {
                eoin.damageSourceInfo = damageSourceInfo;
            }
        }

        void SetDamageInfo(DamageInfo creature_damageInfo, DamageInfo extra_damageInfo)
        {
            extra_damageInfo.setupExtraDamageObjectInfo(creature_damageInfo);
        }

        /// <summary>
        /// Spawns as usual, then shifts each clone by relativePosition with x mirrored by the
        /// facing that changeDir set. Example: (1, 0.5) with scale.x negative moves the clone by
        /// (-1, 0.5). The z offset is ignored.
        /// </summary>
        public void bornExtraDamageObj(Creature.CreatureType creature_type, Vector3 relativePosition)
        {
            var hero = GetComponent<Hero>();
            DamageSourceInfo damageSourceInfo = null;
            if (hero != null)
            {
                damageSourceInfo = new DamageSourceInfo()
                {
                    owner = this.transform,
                    source = DamageSourceType.Skill,
                };
                if (hero.Weapon != null)
                {
                    damageSourceInfo.weaponName = hero.Weapon.itemName;
                }
                if (hero.Skill != null)
                {
                    damageSourceInfo.skillName = hero.Skill.skillName[GameLanguage.English];
                }
            }
            var extraObjs = bornExtraDamageObj(creature_type, damageSourceInfo);
            if (extraObjs != null && extraObjs.Count > 0)
            {
                extraObjs.ForEach((extraObj) =>
                {
                    extraObj.transform.position += new Vector3(Mathf.Sign(extraObj.transform.localScale.x) * relativePosition.x, relativePosition.y, 0f);
                });
            }
        }
        /// <summary>
        /// 发射危险物
        /// </summary>
        public List<GameObject> bornExtraDamageObj(Creature.CreatureType creature_type, DamageSourceInfo damageSourceInfo)
        {
            // Main local spawn path. It refreshes the seed, spawns the batch with the staged
            // settings and attaches the damage source; callers must handle a null return when no
            // prefab is set.
            if (this.isFallenHunter)
            {
                creature_type = Creature.CreatureType.Enemy;
            }
            if (extra_damageObject == null)
            {
                UnityEngine.Debug.LogError(this.name + " extra damageObj :  is  null");
                return null;
            }
            if (isHasPun)
            {
                // The owner's RPC takes effect only after the delay, so this batch still uses the
                // current m_random_seed; without Photon the seed changes at once and this batch
                // uses the new one.
                if (photonView.IsMine)
                {
                    int i = UnityEngine.Random.Range(0, 10);
                    photonView.RPC("OnEventChangeExtraSeed", RpcTarget.All, UnityEngine.Random.Range(-2147483647, 2147483646));
                }
            }
            else
            {
                m_random_seed = UnityEngine.Random.Range(-2147483647, 2147483646);
            }
            var extraObjs = EachBornExtraDamangeObj(creature_type, m_random_seed, this.born_extra_number, this.born_extra_angle, this.born_extra_speed);
            HeroBase hb = GetComponent<HeroBase>();
            // The damage source is attached only when the host has a HeroBase. A FlyingObj takes
            // it directly; other clones get an added DamageSourceCom.
            if (extraObjs != null && hb != null)
            {
                foreach (var extraObj in extraObjs)
                {
                    FlyingObj flyingObj = extraObj.GetComponent<FlyingObj>();
                    if (flyingObj == null)
                    {
                        extraObj.AddComponent<DamageSourceCom>().damageSourceInfo = damageSourceInfo;
                    }
                    else
                    {
                        flyingObj.damageSourceInfo = damageSourceInfo;
                    }
                }
            }
            return extraObjs;
        }

        /// <summary>
        ///  设置多个攻击物的角度和生成数量，格式：数量_角度
        /// </summary>
        /// <param name="number_angle"></param>
        public void SetExtraDamageObjNum(string number_angle)
        {
            string[] configs = number_angle.Split('_');
            int number = int.Parse(configs[0], CultureInfo.InvariantCulture);
            float angle = float.Parse(configs[1], CultureInfo.InvariantCulture);

            this.born_extra_number = number;
            this.born_extra_angle = angle;

            if (born_extra_number < 1)
            {
                born_extra_number = 1;
            }
            if (born_extra_angle < 0)
            {
                born_extra_angle = 0;
            }

            if (configs.Length > 2)
            {
                float speed = float.Parse(configs[2], CultureInfo.InvariantCulture);
                this.born_extra_speed = speed;
            }
        }
        /// <summary>
        /// Clones the prefab param_Extra_num times. For each clone it copies position, facing,
        /// team, damage info and seed, then gives it a fan angle. All staged one-shot settings are
        /// cleared only after the whole batch. It returns an empty list, not null, when the prefab
        /// is missing.
        /// </summary>
        List<GameObject> EachBornExtraDamangeObj(Creature.CreatureType creature_type, int seed, int param_Extra_num, float param_Extra_angle, float param_Extra_speed)
        {
            List<GameObject> extraObjs = new List<GameObject>();
            if (extra_damageObject == null)
            {
                UnityEngine.Debug.LogError("extra damageObj :  is  null");
                return extraObjs;
            }

            for (int i = 0; i < param_Extra_num; i++)
            {
                GameObject newObj = GameObject.Instantiate(extra_damageObject);
                extraObjs.Add(newObj);
                newObj.name = newObj.name.Replace("(Clone)", "");

                // Both the host and the clone must have a "noumenon/damageObject" child with
                // DamageInfo, or this throws mid-batch and leaves earlier clones spawned and
                // settings uncleared.
                DamageInfo damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                DamageInfo newDamageInfo = newObj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

                newObj.transform.position = damageInfo.transform.position;
                // Every clone is parented under the current stage's temporary layer.
                newObj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;//产生的飞行物放入 临时层

                // Facing is copied only when the host has an Entity; otherwise the clone keeps the
                // prefab's scale.
                if ((bool)GetComponent<Entity>())
                {
                    int dir = GetComponent<Entity>().getDir();
                    changeDir(newObj.transform, dir);
                }

                newDamageInfo.atk_dir = damageInfo.atk_dir;
                newObj.BroadcastMessage("MsgSetupOwnerTeamType", damageInfo.attacker_team_type);
                newDamageInfo.setupExtraDamageObjectInfo(damageInfo);

                Creature c = GetComponent<Creature>();
                if (c != null)
                {
                    // The hard value is scaled and rounded half up. Example: 10 × 1.26 = 12.6,
                    // plus 0.5 is 13.1, floored to 13; 10 × 1.24 gives 12.9, floored to 12.
                    newDamageInfo.hard_value = Mathf.FloorToInt(newDamageInfo.hard_value * c.attack_hardValue_factor + 0.5f);
                }

                //产生攻击物
                FlyingObj flyingObject = newObj.GetComponent<FlyingObj>();
                // In fall-down mode the clone always ends up with a configured Anim_FallDownArrow,
                // which becomes the mover used below. Its other movers are disabled two frames
                // later.
                if (isFallDownObj)
                {
                    StartCoroutine(DelayDestroyOtherFlyObj(newObj));
                    var fallDownMover = newObj.GetComponent<Anim_FallDownArrow>();
                    if (fallDownMover == null)
                    {
                        fallDownMover = newObj.AddComponent<Anim_FallDownArrow>();
                    }
                    fallDownMover.fallDownAngle = this.fallDown_angle;
                    fallDownMover.fallDownEnd_height = this.fallDownEnd_height;
                    flyingObject = fallDownMover;
                }
                if (PhotonNetwork.IsMasterClient)
                {
                    flyingObject.isServerObj = true;
                }
                if (flyingObject != null)
                {
                    flyingObject.seed = seed;
                }
                // Because fly_height is zeroed here, only the first clone of the batch gets the
                // height.
                if (fly_height != 0)
                {
                    flyingObject.fly_height = fly_height;
                    fly_height = 0;
                }
                if (param_Extra_speed != 0)
                {
                    flyingObject.speed = param_Extra_speed;
                }
                // A single object, or an explicit fly_angle, sends every clone along fly_angle at
                // the full fly_Dist; one object with fly_angle 0 flies straight ahead. This branch
                // also keeps the odd case below from dividing by zero.
                if (fly_angle != 0 || 1 == param_Extra_num)
                {
                    flyingObject.SetFlyDir(fly_angle);
                    flyingObject.fly_Dist = fly_Dist;
                }
                else
                {
                    bool isOdd = false;//是否为奇数
                    if (1 == param_Extra_num % 2)//是否为奇数
                    {
                        isOdd = true;
                    }
                    if (isOdd)
                    {
                        // For an odd count the outer objects sit exactly at ±spread/2. Example: 3
                        // objects over 30 degrees gives a step of 15, and i = 0, 1, 2 minus 1
                        // gives -15, 0 and 15.
                        float angleStep = param_Extra_angle / (param_Extra_num - 1);
                        float newAngle = (i - (param_Extra_num / 2)) * angleStep;//向下取整
                        flyingObject.SetFlyDir(newAngle);
                        // The distance shrinks with the angle, e.g. fly_Dist 5 at 15 degrees gives
                        // 5 × 0.966 ≈ 4.83.
                        flyingObject.fly_Dist = fly_Dist * Mathf.Cos(Mathf.Abs(newAngle) * Mathf.Deg2Rad);
                    }
                    else
                    {
                        // For an even count the offsets are half-steps around the centre, so the
                        // outer objects span spread × (n−1)/n. Example: 4 objects over 40 degrees
                        // gives a step of 10 and angles -15, -5, 5 and 15.
                        float angleStep = param_Extra_angle / param_Extra_num;
                        float newAngle = (i - (param_Extra_num - 1) / 2.0f) * angleStep;
                        flyingObject.SetFlyDir(newAngle);
                        flyingObject.fly_Dist = fly_Dist * Mathf.Cos(Mathf.Abs(newAngle) * Mathf.Deg2Rad);
                    }
                }

                //投射到目标
                if (flyingObject is Anim_FallDownArrow)
                {
                    Anim_FallDownArrow fallDownArrow = flyingObject as Anim_FallDownArrow;
                    fallDownArrow.transform.position = new Vector3(damageInfo.transform.position.x, this.transform.position.y, 0);//下落物位置，同x轴同y轴
                    fallDownArrow.fly_height = damageInfo.transform.position.y;//下落物方向,从下击物方向
                }

                // Forwards the host's targeting state and owner id to any clone component that
                // handles them; DontRequireReceiver keeps clones without handlers silent.
                if (isHasPun)
                {
                    if (ExtraObj_Attack_id > 0)
                    {
                        newObj.BroadcastMessage("MsgSetupAttackTarget", ExtraObj_Attack_id, SendMessageOptions.DontRequireReceiver);
                    }
                    if (ExtraObj_Attack_pos != Vector3.zero)
                    {
                        newObj.BroadcastMessage("MsgSetupAttackPos", ExtraObj_Attack_pos, SendMessageOptions.DontRequireReceiver);
                    }
                    if (ExtraObj_isFollow)
                    {
                        newObj.BroadcastMessage("MsgIsFollowing", ExtraObj_isFollow, SendMessageOptions.DontRequireReceiver);
                    }
                    newObj.BroadcastMessage("MsgSetupOwner", this.photonView.ViewID, SendMessageOptions.DontRequireReceiver);
                }

                // Clones already tagged "damage_collider" keep that tag. Other clones get player
                // or enemy tagging, and any other creature type leaves the tag unchanged.
                if (!newDamageInfo.gameObject.tag.Equals("damage_collider"))
                {
                    if (creature_type == Creature.CreatureType.Player)
                    {
                        newDamageInfo.gameObject.tag = "mDamage_collider";
                    }
                    else if (creature_type == Creature.CreatureType.Enemy)
                    {
                        newDamageInfo.gameObject.tag = "eDamage_collider";
                    }
                }
                newObj.BroadcastMessage("ExtraObjGenerator", this.transform, SendMessageOptions.DontRequireReceiver);
            }
            // Clears the one-shot settings so the next spawn is a single straight object unless
            // the setters are called again; fly_Dist and the fall-down angle and height stay.
            fly_angle = 0;
            born_extra_number = 1;
            born_extra_angle = 0;
            born_extra_speed = 0;
            isFallDownObj = false;

            return extraObjs;
        }

        /// <summary>
        /// Refreshes the seed like the main path, then starts the staggered burst; nothing is
        /// returned because the clones appear over several frames.
        /// </summary>
        public void bornSpecialExtraDamageObj(Creature.CreatureType creature_type)
        {
            if (this.isFallenHunter)
            {
                creature_type = Creature.CreatureType.Enemy;
            }
            if (isHasPun)
            {
                if (photonView.IsMine)
                {
                    int i = UnityEngine.Random.Range(0, 10);
                    photonView.RPC("OnEventChangeExtraSeed", RpcTarget.All, UnityEngine.Random.Range(-2147483647, 2147483646));
                }
            }
            else
            {
                m_random_seed = UnityEngine.Random.Range(-2147483647, 2147483646);
            }

            EachBornSpecialExtraDamangeObj(creature_type, m_random_seed);
        }
        void EachBornSpecialExtraDamangeObj(Creature.CreatureType creature_type, int seed)
        {
            StartCoroutine(BornObj(creature_type, seed));
        }
        /// <summary>
        /// Spawns flyingObj_count clones 0.03 s apart in a coroutine on this component. Clone 0
        /// flies straight from the damage point, clone 1 at -dir × maxAngle/2, and later clones at
        /// +dir × maxAngle/2, each nudged forward and shortened. Example with dir 1, maxAngle 25
        /// and fly_Dist 5: angles 0, -12.5 and 12.5; x offsets 0, 0.2 and 0.4; distances 5, 4.6 and
        /// 4.1.
        /// </summary>
        IEnumerator BornObj(Creature.CreatureType creature_type, int seed)
        {
            GameObject extraDamageObj = extra_damageObject;
            for (int i = 0; i < flyingObj_count; i++)
            {
                // A missing prefab is logged and skipped on each pass without waiting, so the
                // burst ends at once.
                if (extraDamageObj == null)
                {
                    UnityEngine.Debug.LogError("extra damageObj :  is  null");
                    continue;
                }
                GameObject newObj = GameObject.Instantiate(extraDamageObj);
                // The clone suffix is replaced by the index, e.g. "Arrow(Clone)" becomes "Arrow1",
                // and the action name gets the same index.
                newObj.name = newObj.name.Replace("(Clone)", i.ToString());

                DamageInfo damageInfo = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                DamageInfo newDamageInfo = newObj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();

                newObj.BroadcastMessage("MsgSetupOwnerTeamType", damageInfo.attacker_team_type);

                Vector3 pos = damageInfo.transform.position;
                newObj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;//产生的飞行物放入 临时层
                // Unlike changeDir, the raw getDir value is used here to scale angles and offsets,
                // and an Entity on the host is required.
                int dir = GetComponent<Entity>().getDir();
                changeDir(newObj.transform, dir);

                newDamageInfo.setupExtraDamageObjectInfo(damageInfo);

                Creature c = GetComponent<Creature>();
                if (c != null)
                {
                    newDamageInfo.hard_value = Mathf.FloorToInt(newDamageInfo.hard_value * c.attack_hardValue_factor + 0.5f);
                }
                newDamageInfo.action_name += i.ToString();

                FlyingObj flyingObject = newObj.GetComponent<FlyingObj>();
                flyingObject.fly_Dist = this.fly_Dist;
                float startAngle = 0;
                if (i == 0)
                {
                    startAngle = 0;
                }
                else if (i == 1)
                {
                    startAngle = -1 * dir * (float)this.maxAngle / 2;
                    pos.x = pos.x + 0.2f * dir;
                    flyingObject.fly_Dist -= 0.4f;
                }
                else
                {
                    startAngle = 1 * dir * (float)this.maxAngle / 2;
                    pos.x = pos.x + 0.4f * dir;
                    flyingObject.fly_Dist -= 0.9f;
                }
                flyingObject.transform.position = pos;

                if (flyingObject != null)
                {
                    flyingObject.seed = seed;
                }
                flyingObject.SetFlyDir(startAngle);
                if (isHasPun)
                {
                    if (ExtraObj_Attack_id > 0)
                    {
                        newObj.BroadcastMessage("MsgSetupAttackTarget", ExtraObj_Attack_id);
                    }
                    if (ExtraObj_isFollow)
                    {
                        newObj.BroadcastMessage("MsgIsFollowing", ExtraObj_isFollow);
                    }
                    newObj.BroadcastMessage("MsgSetupOwner", this.photonView.ViewID);
                }
                // Only untagged clones are retagged here, while the main path also retags clones
                // that carry other tags.
                if (newDamageInfo.gameObject.tag.Equals("Untagged"))
                {
                    if (creature_type == Creature.CreatureType.Player)
                    {
                        newDamageInfo.gameObject.tag = "mDamage_collider";
                    }
                    else if (creature_type == Creature.CreatureType.Enemy)
                    {
                        newDamageInfo.gameObject.tag = "eDamage_collider";
                    }
                }
                newObj.BroadcastMessage("ExtraObjGenerator", this.transform, SendMessageOptions.DontRequireReceiver);
                // Disabling or destroying this object stops the burst before the remaining clones
                // are spawned.
                yield return new WaitForSeconds(0.03f);
            }
        }



        /// <summary>
        /// Acts only on the owner. It stores the target's view id when that view is active, and
        /// writes only on change because each write sends an RPC. A null target clears to -1 only
        /// if a target was set.
        /// </summary>
        public void MsgSetupAttackTarget(Transform attack_target)
        {
            if (photonView.IsMine)
            {
                if (attack_target != null)
                {
                    PhotonView pv = attack_target.GetComponent<PhotonView>();
                    if (pv != null && pv.isActived)
                    {
                        if (ExtraObj_Attack_id != pv.ViewID)
                        {
                            ExtraObj_Attack_id = pv.ViewID;
                        }
                    }
                }
                else
                {
                    if (ExtraObj_Attack_id > 0)
                    {
                        ExtraObj_Attack_id = -1;
                    }
                }
            }
        }
        /// <summary>
        /// Writes only on change, because each write on the owner sends an RPC.
        /// </summary>
        public void MsgSetupAttackPos(Vector3 attack_pos)
        {
            if (photonView.IsMine)
            {
                if (ExtraObj_Attack_pos != attack_pos)
                {
                    ExtraObj_Attack_pos = attack_pos;
                }
            }
        }
        /// <summary>
        /// Same compare-then-write as the other setup messages, so an unchanged value sends no RPC.
        /// </summary>
        public void MsgSetupIsFollowing(bool isFollowing)
        {
            if (photonView.IsMine)
            {
                if (ExtraObj_isFollow != isFollowing)
                {
                    ExtraObj_isFollow = isFollowing;
                }
            }
        }
        /// <summary>
        /// Zero or positive counts as facing right. The existing scale.x is multiplied by the sign,
        /// so a prefab that already has a negative x ends up positive when dir is negative.
        /// </summary>
        void changeDir(Transform e_obj, int dir)
        {
            if (dir >= 0)
            {
                dir = 1;
            }
            else
            {
                dir = -1;
            }


            Vector3 scale = e_obj.localScale;
            scale.x *= dir;
            e_obj.localScale = scale;
        }
        #region 存盘
        /// <summary>
        /// Stores identity data (path, key, sibling index and parent name) first, then the spawn
        /// settings, the seed state and entity_state. The prefab is kept by name only, and the
        /// networked prefab is not saved.
        /// </summary>
        public virtual void SetSaveState(TorritroStateObject saveDict)
        {
            saveDict.SetAttribute("path", Utility.GetGameObjectPath(gameObject, true, false));
            saveDict.SetAttribute("key", GetKey());
            saveDict.SetAttribute("siblingIndex", transform.GetSiblingIndex());
            if (transform.parent)
            {
                saveDict.SetAttribute("parent", transform.parent.name);
            }
            saveDict.SetAttribute("fly_Dist", fly_Dist);
            saveDict.SetAttribute("fly_angle", fly_angle);
            saveDict.SetAttribute("fly_height", fly_height);
            saveDict.SetAttribute("isFallenHunter", isFallenHunter);

            saveDict.SetAttribute("m_random_seed", m_random_seed);
            saveDict.SetAttribute("m_random_seed_toSet", m_random_seed_toSet);
            saveDict.SetAttribute("reset_random_seed_timer", reset_random_seed_timer);
            if(entity_state!=null)
            {
                entity_state.SetSaveState(saveDict);
            }

            saveDict.SetAttribute("isFallDownObj", isFallDownObj);
            saveDict.SetAttribute("fallDown_angle", fallDown_angle);
            saveDict.SetAttribute("fallDownEnd_height", fallDownEnd_height);
            saveDict.SetAttribute("born_extra_number", born_extra_number);
            saveDict.SetAttribute("born_extra_angle", born_extra_angle);
            saveDict.SetAttribute("born_extra_speed", born_extra_speed);
            saveDict.SetAttribute("flyingObj_count", (int)flyingObj_count);
            saveDict.SetAttribute("maxAngle", (float)maxAngle);
            saveDict.SetAttribute("hasExtra_damageObject", extra_damageObject != null);
            if(extra_damageObject)
            {
                saveDict.SetAttribute("extra_damageObject.name", extra_damageObject.name);
            }
        }
        /// <summary>
        /// Passes straight to entity_state, which exists only after Start has run.
        /// </summary>
        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {
            entity_state.PreRestoreState(saveDict);
        }
        /// <summary>
        /// Reads back the values written by SetSaveState. The obscured fields go through plain
        /// temporaries because an out argument must match the field's own type. The prefab is
        /// reloaded with Resources.Load by its saved name and becomes null if no asset under
        /// Resources has that name.
        /// </summary>
        public virtual void RestoreState(TorritroStateObjectRestore saveDict)
        {
            saveDict.TryGetAttribute("fly_Dist", out fly_Dist);
            saveDict.TryGetAttribute("fly_angle", out fly_angle);
            saveDict.TryGetAttribute("fly_height", out fly_height);
            saveDict.TryGetAttribute("isFallenHunter", out isFallenHunter);

            saveDict.TryGetAttribute("m_random_seed", out m_random_seed);
            saveDict.TryGetAttribute("m_random_seed_toSet", out m_random_seed_toSet);
            saveDict.TryGetAttribute("reset_random_seed_timer", out reset_random_seed_timer);

            saveDict.TryGetAttribute("fly_height", out fly_height);
            saveDict.TryGetAttribute("isFallDownObj", out isFallDownObj);
            saveDict.TryGetAttribute("fallDown_angle", out fallDown_angle);
            saveDict.TryGetAttribute("fallDownEnd_height", out fallDownEnd_height);
            saveDict.TryGetAttribute("born_extra_number", out born_extra_number);
            saveDict.TryGetAttribute("born_extra_angle", out born_extra_angle);
            saveDict.TryGetAttribute("born_extra_speed", out born_extra_speed);
            int tmp_flyingObj_count = 0;
            saveDict.TryGetAttribute("flyingObj_count", out tmp_flyingObj_count);
            flyingObj_count = tmp_flyingObj_count;

            float tmp_maxAngle = 0;
            saveDict.TryGetAttribute("maxAngle", out tmp_maxAngle);
            maxAngle = tmp_maxAngle;

            entity_state.RestoreState(saveDict);

            bool hasExtra_damageObject;
            saveDict.TryGetAttribute("hasExtra_damageObject", out hasExtra_damageObject);
            if(hasExtra_damageObject)
            {
                string extra_damageObject_name;
                saveDict.TryGetAttribute("extra_damageObject.name", out extra_damageObject_name);
                var loaderObj = Resources.Load<GameObject>(extra_damageObject_name);
                extra_damageObject = loaderObj;
            }
        }
        /// <summary>
        /// The root reported to the save system is this component's own GameObject.
        /// </summary>
        public GameObject GetRootObject()
        {
            return gameObject;
        }
        /// <summary>
        /// Uses a different flag combination from the "path" attribute saved above, so the key and
        /// the path may differ.
        /// </summary>
        public string GetKey()
        {
            return Utility.GetGameObjectPath(gameObject, true, true);
        }
        #endregion
    }
}
