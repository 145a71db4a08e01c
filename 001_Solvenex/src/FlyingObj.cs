/*
 * Moves a projectile in the 2D plane and keeps its state saveable. Start seeds Unity's random
 * generator, finds the system object, the child transforms and the Entity, and builds the starting
 * velocity from speed, facing and flyDir. Update does nothing here. NormalFlying moves straight
 * along flyDir, FollowingFlying steers speed_vec toward attack_target, and both are left for
 * derived classes to call. The Msg and Set methods set target, owner, team and direction;
 * SetFlyDir must be called before Start if facing is to flip flyDir. Registration with
 * LudeoManager while the object is enabled lets SetSaveState and RestoreState capture and rebuild
 * motion, animation and damage source.
 */
using System;
using UnityEngine;
using DrareRix;
using ND;
using Photon.Pun;

namespace Solvenex {
    public class FlyingObj : MonoBehaviour, IStateSaveable {
        /// <summary>
        /// Registers on every enable and deregisters on every disable, so the object is registered
        /// only while it is enabled; nothing happens when LudeoManager.Instance is null.
        /// </summary>
        private void OnEnable() {
            LudeoManager.Instance?.RegisterStateSaveable(this);
        }

        private void OnDisable() {
            LudeoManager.Instance?.DeregisterStateSaveable(this);
        }

        /// <summary>
        /// -1 means no seed, and Start reseeds UnityEngine.Random only for other values. It is
        /// NonSerialized, so code must set it before Start.
        /// </summary>
        [System.NonSerialized]
        public int seed = -1;
        // 同一方向的飞行距离
        public float fly_Dist = 5f;
        public float speed = 9f;
        public float y_a = 3f;
        public float follow_max_angle = 30f;
        public string cast_audio_name;
        protected float normaltransitfade = 0.1f;
        // 是否需要同步的物体
        [System.NonSerialized]
        public bool isServerObj;
        /// <summary>
        /// Name without the "(Clone)" suffix that Instantiate adds, so "Arrow(Clone)" becomes
        /// "Arrow"; it is written into the save state.
        /// </summary>
        private string initName;
        // 远程物体是否虽然Local Owner但是依然需要Follow
        protected bool isFollowing = false;
        /// <summary>
        /// Velocity used by FollowingFlying. While it is zero, Start builds it from speed, facing
        /// and flyDir.
        /// </summary>
        protected Vector3 speed_vec = Vector3.zero;
        /// <summary>
        /// Direction used by NormalFlying and collideWall; Start flips its x by facing.
        /// </summary>
        protected Vector3 flyDir = new Vector3(1, 0, 0);
        /// <summary>
        /// When nonzero, Start applies it to noumenon's local y; 0 keeps the prefab height.
        /// </summary>
        [System.NonSerialized]
        public float fly_height = 0;
        protected DDSystem ddSystem;
        protected Transform attack_target;
        protected Vector3 attack_pos;
        protected Transform noumenon;
        protected Transform shadow;
        protected Animator animator;
        protected Vector3 startPos;

        protected Entity m_ent;

        /// <summary>
        /// Set by collideWall and attackCollided; nothing in this class clears it.
        /// </summary>
        protected bool isHit = false;

        public DamageSourceInfo damageSourceInfo { get; set; }

        protected Creature.TeamType team_type;
        protected GameObject owner;
        void Awake()
        {
            initName = name.Replace("(Clone)", "");
        }
        // Use this for initialization
        protected virtual void Start()
        {
            // UnityEngine.Random is global, so reseeding here changes the sequence for every later
            // caller, not only for this object.
            if(-1 != seed)
            {
                UnityEngine.Random.InitState(seed);
            }
            // ddSystem stays null when no object named "system" exists; the cast sound below
            // checks for that.
            GameObject t_sys = GameObject.Find("system");
            if(t_sys != null)
            {
                ddSystem = t_sys.GetComponent<DDSystem>();
            }
            animator = GetComponent<Animator>();
            noumenon = transform.Find("noumenon");
            shadow = transform.Find("shadow");
            // m_ent is used without a null check here and in FollowingFlying, so this GameObject
            // must have an Entity component.
            m_ent = GetComponent<Entity>();
            // A velocity set through SetSpeedVec before Start is kept. Otherwise x is speed times
            // facing and y is speed times flyDir.y, computed before the next line flips flyDir.x.
            // With speed 9, getDir() -1 and flyDir (1, 0), speed_vec becomes (-9, 0) and flyDir
            // becomes (-1, 0).
            if (speed_vec == Vector3.zero)
            {
                speed_vec = new Vector2(speed * m_ent.getDir(), speed * flyDir.y);
            }
            flyDir.x *= m_ent.getDir();
            // startPos is the local position at Start; it is saved and restored with the state.
            startPos = transform.localPosition;
            if(fly_height != 0)
            {
                Vector3 t_height = noumenon.localPosition;
                t_height.y = fly_height;
                noumenon.localPosition = t_height;
            }
            if(cast_audio_name != "" && cast_audio_name != null && ddSystem != null)
            {
                ddSystem.audioMgr.playSoundEffect(cast_audio_name);
            }
            // GetComponentInChildren returns one Light, so only the first one found is switched
            // off.
            Light t_li = GetComponentInChildren<Light>();
            if(t_li != null)
            {
                t_li.enabled = false;
            }
        }
        // Update is called once per frame
        protected virtual void Update()
        {
        }

        /// <summary>
        /// Moves local x and y by speed × deltaTime along flyDir and leaves z alone. With speed 9,
        /// flyDir (1, 0) and deltaTime 0.02, x grows by 0.18.
        /// </summary>
        protected virtual void NormalFlying()
        {
            Vector3 t_delta_pos = speed * Time.deltaTime * flyDir;
            Vector3 t_tr = transform.localPosition;
            t_tr.x += t_delta_pos.x;
            t_tr.y += t_delta_pos.y;
            transform.localPosition = t_tr;
        }
        protected virtual void FollowingFlying()
        {
            // tempAngle is speed_vec's angle away from horizontal, in 0..90. For (-9, 3), atan2
            // gives 161.6°, which folds to 180 - 161.6 = 18.4°.
            float tempAngle = Mathf.Atan2(speed_vec.y, speed_vec.x) * Mathf.Rad2Deg;
            tempAngle =Mathf.Abs(tempAngle) ;
            if(tempAngle>90){
                tempAngle =180-tempAngle;
            }
                
                // Steering needs a target and a deviation below follow_max_angle. Once the heading
                // reaches that limit it is no longer turned, but the move at the end still runs on
                // every call.
                if (attack_target != null && tempAngle<follow_max_angle){
                    Vector3 t_dis = attack_target.position - transform.position;
                    // The target must lie ahead in the facing direction, and a target behind stops
                    // steering. Because of this, rightward flight takes the first branch below and
                    // leftward flight the second.
                    if(t_dis.x* m_ent.getDir() > 0)
                    {
                        float t_desired_angle = Mathf.Atan2(t_dis.y, t_dis.x)*Mathf.Rad2Deg;
                        float t_now_angle = Mathf.Atan2(speed_vec.y, speed_vec.x)*Mathf.Rad2Deg;
                        // A 5° dead zone stops turning once the heading is close to the target's
                        // direction.
                        if(Mathf.Abs(t_desired_angle-t_now_angle)>5)
                        {
                            if(t_desired_angle > -90 && t_desired_angle < 90)
                            {
                                if(t_desired_angle > t_now_angle)
                                {
                                    speed_vec.y += y_a * Time.deltaTime;
                                }
                                else
                                {
                                    speed_vec.y -= y_a * Time.deltaTime;
                                }
                                // Renormalizing keeps the magnitude at speed, so y_a per second
                                // only rotates the velocity.
                                speed_vec = speed_vec.normalized * speed;
                            }
                            else
                            {
                                // Both angles are moved into 0..360 so that headings near 180°
                                // compare without the jump at ±180. In leftward flight, raising y
                                // lowers the angle, so the test is reversed.
                                if(t_desired_angle < 0)
                                {
                                    t_desired_angle += 360;
                                }
                                if(t_now_angle < 0)
                                {
                                    t_now_angle += 360;
                                }
                                if(t_desired_angle < t_now_angle)
                                {
                                    speed_vec.y += y_a * Time.deltaTime;
                                }
                                else
                                {
                                    speed_vec.y -= y_a * Time.deltaTime;
                                }
                                speed_vec = speed_vec.normalized * speed;
                            }
                        }
                    }
                    
                }
                // Position advances by speed_vec even when there is no target and no steering.
                Vector3 t_tr = transform.localPosition;
                t_tr = t_tr + speed_vec * Time.deltaTime;
                transform.localPosition = t_tr;
            
            
        }

        /// <summary>
        /// Clamps angle to ±60°, sets flyDir to the normalized (1, tan angle) and multiplies speed
        /// by cos angle. For 30° with speed 9, flyDir is (0.866, 0.5) and speed becomes 7.79. The
        /// factor applies to the current speed, so two calls at 60° give 9 × 0.5 × 0.5 = 2.25.
        /// flyDir.x is always positive here; only Start flips it by facing.
        /// </summary>
        public virtual void SetFlyDir(float angle)
        {
           if(Mathf.Abs(angle) > 60)
           {
               if(angle > 0)
               {
                    angle = 60;
               }
               else
               {
                   angle = -60;
               }
           }
           Vector3 t_dir = new Vector3(1, Mathf.Tan(angle * Mathf.Deg2Rad),0);
           flyDir = t_dir.normalized;
           speed *= Mathf.Cos(angle * Mathf.Deg2Rad);//改变方向角度时，速度大小是会变化的
        }

        public Vector3 getFlyDir()
        {
            return flyDir;
        }

        /// <summary>
        /// Marks a hit only when flyDir points into the reported side: DOWN needs y &lt; 0, UP
        /// needs y &gt; 0, LEFT needs x &gt; 0 and RIGHT needs x &lt; 0. Only flyDir is checked,
        /// not speed_vec. If Start found no ddSystem, it is looked up here, which requires an
        /// object named "system".
        /// </summary>
        protected virtual void collideWall(DIR collide_dir)
        {
            switch(collide_dir)
            {
                case DIR.DOWN:
                if(flyDir.y<0)
                    isHit=true;
                    break;
                case DIR.UP:
                if(flyDir.y>0)
                    isHit=true;
                    break;
                case DIR.LEFT:
                if(flyDir.x>0)
                    isHit=true;
                    break;
                case DIR.RIGHT:
                if(flyDir.x<0)
                    isHit=true;
                    break;
            }
            if(ddSystem == null)
            {
                ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            }
        }
        
        
        /// <summary>
        /// Only sets isHit; nothing else happens in this class.
        /// </summary>
        protected virtual void attackCollided()
        {
            isHit = true;
        }
        public void MsgSetupOwnerTeamType(Creature.TeamType type)
        {
            team_type = type;
        }
        
        /// <summary>
        /// An id with no PhotonView leaves the previous target in place.
        /// </summary>
        public virtual void MsgSetupAttackTarget(int netId)
        {
            PhotonView p_v = PhotonView.Find(netId);
            if(null != p_v)
            {
                attack_target = p_v.transform;
            }
        }
        public virtual void MsgSetupAttackPos(Vector3 pos)
        {
            attack_pos = pos;
        }
        /// <summary>
        /// Only stores the flag, which is then saved and restored with the state.
        /// </summary>
        public virtual void MsgIsFollowing(bool isFollowing)
        {
            this.isFollowing = isFollowing;
        }
        /// <summary>
        /// Empty in this class; the generator transform is not used here.
        /// </summary>
        public virtual void ExtraObjGenerator(Transform generator)
        {
        }
        /// <summary>
        /// Ids of 0 or below are ignored. A positive id must name an existing PhotonView, because
        /// its gameObject is read without a check.
        /// </summary>
        public void MsgSetupOwner(int owner_id)
        {
            if(owner_id>0)
            {
                owner = PhotonView.Find(owner_id).gameObject;
            }
        }
        public Transform GetOwner()
        {
            if (owner != null)
            {
                return owner.transform;
            }
            return null;
        }
        /// <summary>
        /// The Vector2 becomes a Vector3 with z 0. If this is called before Start, it replaces the
        /// default velocity that Start would build.
        /// </summary>
        public void SetSpeedVec(Vector2 spd_vec)
        {
            speed_vec = spd_vec;
        }

        /// <summary>
        /// Writes each value under a fixed key that RestoreState reads back. The animator is read
        /// without a check, so Start must already have found an Animator. The layer 0 state hash,
        /// normalized time and loop flag are what RestoreState needs to replay the animation.
        /// </summary>
        public virtual void SetSaveState(TorritroStateObject saveDict) {
            saveDict.SetAttribute("initName", Utility.ParseToLudeoNull(initName));
            saveDict.SetAttribute("siblingIndex", transform.GetSiblingIndex());
            if (transform.parent) {
                saveDict.SetAttribute("parent", transform.parent.name);
            }
            saveDict.SetAttribute("position", transform.position);
            saveDict.SetAttribute("startPos", startPos);
            saveDict.SetAttribute("speed_vec", speed_vec);
            saveDict.SetAttribute("fly_height", fly_height);
            saveDict.SetAttribute("attack_pos", attack_pos);
            if (attack_target) {
                saveDict.SetAttribute("attack_target", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(attack_target.gameObject)));
            }
            saveDict.SetAttribute("isHit", isHit);
            saveDict.SetAttribute("seed", seed);
            saveDict.SetAttribute("fly_Dist", fly_Dist);
            saveDict.SetAttribute("speed", speed);
            saveDict.SetAttribute("isFollowing", isFollowing);
            saveDict.SetAttribute("y_a", y_a);
            saveDict.SetAttribute("flyDir", flyDir);

            saveDict.SetAttribute("animFullPathHash", animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
            saveDict.SetAttribute("normalizedTime", animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
            saveDict.SetAttribute("loop", animator.GetCurrentAnimatorStateInfo(0).loop);

            saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(gameObject)));
            saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));

            // The presence flag is written first. DamageSourceInfo then writes its own keys into
            // the same dictionary, so its key names must not be reused here.
            saveDict.SetAttribute("damageSourceInfo", damageSourceInfo != null);
            if (damageSourceInfo != null) {
                damageSourceInfo.SetSaveState(saveDict);
            }
            // World positions of the child transforms are stored, not local ones.
            if (noumenon) {
                saveDict.SetAttribute("noumenon.localEulerAngles", noumenon.localEulerAngles);
                saveDict.SetAttribute("noumenon.position", noumenon.position);
            }
            if (shadow) {
                saveDict.SetAttribute("shadow.localEulerAngles", shadow.localEulerAngles);
                saveDict.SetAttribute("shadow.position", shadow.position);
            }
        }
        /// <summary>
        /// Nothing in this class has to be prepared before RestoreState.
        /// </summary>
        public void PreRestoreState(TorritroStateObjectRestore saveDict) {
            
        }
        /// <summary>
        /// Reads back the keys written by SetSaveState. animator, noumenon and shadow are set in
        /// Start, so their parts are skipped if Start has not run yet.
        /// </summary>
        public virtual void RestoreState(TorritroStateObjectRestore saveDict) {
            saveDict.TryGetAttribute("seed", out seed);
            saveDict.TryGetAttribute("startPos", ref startPos);
            saveDict.TryGetAttribute("speed_vec", ref speed_vec);
            saveDict.TryGetAttribute("fly_height", out fly_height);
            saveDict.TryGetAttribute("fly_Dist", out fly_Dist);
            saveDict.TryGetAttribute("attack_pos", ref attack_pos);
            string attack_targetStr = "";
            saveDict.TryGetAttribute("attack_target", out attack_targetStr);
            // GameObject.Find sees only active objects. If the path no longer resolves,
            // attack_target becomes null and FollowingFlying stops steering.
            attack_target = GameObject.Find(Utility.ParseFromLudeoNull(attack_targetStr))?.transform;
            saveDict.TryGetAttribute("isHit", out isHit);
            saveDict.TryGetAttribute("speed", out speed);
            saveDict.TryGetAttribute("isFollowing", out isFollowing);
            saveDict.TryGetAttribute("y_a", out y_a);
            saveDict.TryGetAttribute("flyDir", ref flyDir);
            if (animator) {
                int animFullPathHash = 0;
                float normalizedTime = 0;
                bool loop = false;
                saveDict.TryGetAttribute("animFullPathHash", out animFullPathHash);
                saveDict.TryGetAttribute("normalizedTime", out normalizedTime);
                saveDict.TryGetAttribute("loop", out loop);
                // Any saved time past 1 plays from the end, looping or not; the loop modulo only
                // acts on values up to 1. So 2.3 plays at 1, 0.4 plays at 0.4, and exactly 1 on a
                // looping state plays at 0.
                if (normalizedTime > 1) {
                    animator.Play(animFullPathHash, 0, 1f);
                }
                else {
                    if (loop) {
                        normalizedTime %= 1;
                    }
                    animator.Play(animFullPathHash, 0, normalizedTime);
                }
            }
            bool damageSourceInfoExist;
            saveDict.TryGetAttribute("damageSourceInfo", out damageSourceInfoExist);
            // A new DamageSourceInfo is built only when one was saved; otherwise the current one
            // is kept.
            if (damageSourceInfoExist) {
                damageSourceInfo = new DamageSourceInfo();
                damageSourceInfo.RestoreState(saveDict);
            }
            if (noumenon) {
                Vector3 noumenonLEA = Vector3.zero;
                saveDict.TryGetAttribute("noumenon.localEulerAngles", ref noumenonLEA);
                noumenon.localEulerAngles = noumenonLEA;
                Vector3 noumenonPos = Vector3.zero;
                saveDict.TryGetAttribute("noumenon.position", ref noumenonPos);
                noumenon.position = noumenonPos;
            }
            if (shadow) {
                Vector3 shadowLEA = Vector3.zero;
                saveDict.TryGetAttribute("shadow.localEulerAngles", ref shadowLEA);
                shadow.localEulerAngles = shadowLEA;
                Vector3 shadowPos = Vector3.zero;
                saveDict.TryGetAttribute("shadow.position", ref shadowPos);
                shadow.position = shadowPos;
            }
        }

        /// <summary>
        /// The whole GameObject is the root, and its path is the key for this object.
        /// </summary>
        public GameObject GetRootObject() {
            return gameObject;
        }
        public string GetKey() {
            return Utility.GetGameObjectPath(gameObject, true, true);
        }
    }
}
