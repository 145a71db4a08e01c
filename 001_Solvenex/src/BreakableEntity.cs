/*
 * Gives a scene object hit points, answers each hit with a shake, a floating damage number, sound
 * and small fragments, and breaks it when the points run out. A break plays an effect and a sound,
 * spawns fragments over several frames, sends ItemDrop, and then destroys, hides or animates the
 * object. Start caches the "noumenon" and "shadow" children with their colliders and renderers,
 * which every later step uses. The shake coroutines store a target position that LateUpdate
 * applies. On a networked instance, Break and ResetStartHeight called on the master client are
 * sent by RPC to every client; in all other cases the handler runs only locally. While enabled,
 * the object is registered with LudeoManager, which can save its health, break progress and shake
 * timing and restore them, resuming a break that was cut short.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using OPS.Obfuscator.Attribute;
using UnityEngine;
using Photon;
using DrareRix;
using ND;
using Photon.Pun;

namespace Solvenex
{
    public class BreakableEntity : MonoBehaviourPun, IStateSaveable
    {
        #region inspectorMember
        /// <summary>
        /// Hit points, lowered by BeAttacked and BeAttackedByEntity; when a hit leaves them at zero
        /// or below, Break is called.
        /// </summary>
        public int m_blood = 50;
        public bool m_isCanBreaken = true;
        public bool m_isCanShake = true;
        /// <summary>
        /// Only written into the save state in this class.
        /// </summary>
        public bool _isInstantiatedInScene = false;
        public bool m_isCreature = false;
        public bool isNeedSorting = true;
        /// <summary>
        /// Seconds Update waits before it starts checking a creature's HP; counts down from 2 and
        /// is saved and restored.
        /// </summary>
        private float timer = 2.0f;
        public bool isDestroyWhenBreak = true;
        public bool isHideWhenBreak = true;
        /// <summary>
        /// Fixed damage used by BeAttackedByEntity, whatever the source of the hit.
        /// </summary>
        int AttackByWallDamage = 20;

        /// <summary>
        /// Chooses which coroutine ToShaking starts on a non-fatal hit.
        /// </summary>
        public enum ShakingType
        {
            Bounce,
            Waggle,
            Shake,
        }
        public ShakingType shakingType;

        /// <summary>
        /// Chooses the pair of hit sounds and the pair of break sounds.
        /// </summary>
        public enum BreakableMaterial
        {
            Woods,
            Bones,
        }
        public BreakableMaterial breakableMaterial;
        

        //晃动参数 
        private float rotationTime = 0.1f;//一帧时间
        /// <summary>
        /// Peak tilt in degrees that Waggle applies on each swing.
        /// </summary>
        private float rotationAngle = 4.0f;
        /// <summary>
        /// Peak rise of Bounce. Waggle uses a local of the same name set to y_randomOffset instead.
        /// </summary>
        public float jump_height = 0.12f;
        /// <summary>
        /// Duration of one Bounce arc. With the defaults, the body peaks 0.12 units up after 0.09
        /// s.
        /// </summary>
        private float jump_time = 0.18f;

        /// <summary>
        /// Length of each half swing in Shaking. With MaxShakingTime at 4, a shake lasts about 4 ×
        /// 0.04 = 0.16 s.
        /// </summary>
        private float shakingTime = 0.04f;
        /// <summary>
        /// Peak sideways offset of Shaking from the original local x.
        /// </summary>
        private float shakingOffsetX = 0.08f;


        /// <summary>
        /// Fragment prefabs spawned on a break. Only each name is used, as the key for
        /// fragmentMgr.GetFragment, and each one spawns with a 70% chance.
        /// </summary>
        public List<GameObject> m_breakFragmentList;
        /// <summary>
        /// Fragment prefabs spawned on a hit that does not break the object, each with a 70%
        /// chance, looked up by name like the break list.
        /// </summary>
        public List<GameObject> m_beAttackedFragmentList;

        /// <summary>
        /// Name of the effect fetched from effectsMgr on a break; an empty string skips it. Equals
        /// is called on it, so it must not be null.
        /// </summary>
        public string break_effect_name;


        //碎块参数
        const float random_pos = 0.3f;
        /// <summary>
        /// Lower bound of the random vertical start offset of break fragments, and the hop height
        /// in Waggle.
        /// </summary>
        const float y_randomOffset = 0.1f;
        const float col_speed = 2.0f;
        const float row_speed = 6.0f;
        /// <summary>
        /// Chance (0.9) that a break fragment flies in the break direction rather than the opposite
        /// one.
        /// </summary>
        const float sameDirRate = 0.9f;
        #endregion

        /// <summary>
        /// Copied to the SortingObj added in Start.
        /// </summary>
        public bool isSortingComplex = false;
        /// <summary>
        /// Passed to the SortingObj only when it names an object other than this one; Start sets it
        /// to this gameObject when it is left null.
        /// </summary>
        public GameObject sortingObject = null;

        /// <summary>
        /// Found in Start from the scene object named "system"; gives access to the damage-number,
        /// fragment, effect, audio and stage managers.
        /// </summary>
        protected DDSystem ddSystem;
        protected Transform m_NoumenonTransform;
        public Transform NoumenonTransform
        {
            get { return m_NoumenonTransform; }
        }

        protected BoxCollider2D m_bodyCollider;
        /// <summary>
        /// Set in Start when the object has more than five children.
        /// </summary>
        bool isMustSorting = false;

        protected Transform m_shadowTransform;
        public Transform ShadowTransform
        {
            get { return m_shadowTransform; }
        }

        protected BoxCollider2D m_shadowCollider;
        /// <summary>
        /// y is the height of the body collider's top above the root; x and z are the width and
        /// height of the shadow collider.
        /// </summary>
        protected Vector3 m_bodySize;
        public Vector3 BodySize
        {
            get { return m_bodySize; }
        }


        bool isNeedUpdateBodySize = false;


        /// <summary>
        /// Local position of the noumenon child captured in Start; Shaking swings around its x and
        /// returns to it.
        /// </summary>
        private Vector3 m_noumenon_originLocalPos;
        public Vector3 M_noumenon_originLocalPos
        {
            get { return m_noumenon_originLocalPos; }
        }

        /// <summary>
        /// Set in Awake from whether a PhotonView exists. It decides between the RPC path and the
        /// local path, and between network destroy and local destroy.
        /// </summary>
        [NonSerialized]
        public bool isHasPun = false;

        protected SpriteRenderer m_NoumenonTransformSpriteRenderer = null;
        protected SpriteRenderer m_shadowTransformSpriteRenderer = null;

        /// <summary>
        /// Object name after the clone suffix is removed, stored in the save state.
        /// </summary>
        string initName;
        void Awake()
        {
            // Unity appends "(Clone)" to instantiated copies. Removing it keeps the name and the
            // GetKey path free of it, so "crate(Clone)" becomes "crate".
            transform.name = transform.name.Replace("(Clone)", "");
            initName = name;
            if (photonView != null)
            {
                isHasPun = true;
            }
            else
            {
                isHasPun = false;
            }
        }

        private void OnEnable()
        {
            // The null-conditional call skips registration when no LudeoManager instance exists.
            // OnDisable undoes the registration.
            LudeoManager.Instance?.RegisterStateSaveable(this);
        }

        private void OnDisable()
        {
            LudeoManager.Instance?.DeregisterStateSaveable(this);
        }

        // Use this for initialization
        void Start()
        {

            GameObject system = GameObject.Find("system");
            if (system != null)
            {
                this.ddSystem = system.GetComponent<DDSystem>();
            }

            if (null == this.sortingObject)
            {
                this.sortingObject = gameObject;
            }

            // Later steps in Start, the hit handlers and the break code use this child without a
            // null check, so it is expected to exist.
            m_NoumenonTransform = transform.Find("noumenon");
            if (null != m_NoumenonTransform)
            {
                m_noumenon_originLocalPos = m_NoumenonTransform.localPosition;
                m_bodyCollider = m_NoumenonTransform.GetComponent<BoxCollider2D>();
                if (null != m_bodyCollider)
                {
                    // Measured from the root pivot: a collider top at y 3.5 with the root at 2.0
                    // gives 1.5.
                    m_bodySize.y = m_bodyCollider.bounds.max.y - transform.position.y;
                }

                m_NoumenonTransformSpriteRenderer = m_NoumenonTransform.GetComponent<SpriteRenderer>();
            }


            m_shadowTransform = transform.Find("shadow");
            if (null != m_shadowTransform)
            {
                m_shadowCollider = m_shadowTransform.GetComponent<BoxCollider2D>();
                if (null != m_shadowCollider)
                {
                    // The shadow collider's footprint gives the width (x) and depth (z) of the
                    // body.
                    m_bodySize.x = m_shadowCollider.bounds.size.x;
                    m_bodySize.z = m_shadowCollider.bounds.size.y;
                }

                m_shadowTransformSpriteRenderer = m_shadowTransform.GetComponent<SpriteRenderer>();
            }

            if (this.transform.childCount > 5)
            {
                isMustSorting = true;
            }
            // On networked copies the rotation is cleared and a negative z scale is turned into a
            // horizontal flip, so a scale of (1, 1, -1) becomes (-1, 1, 1).
            if (isHasPun)
            {
                Vector3 scale = transform.localScale;
                transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                if (scale.z < 0)
                {
                    scale.z = 1f;
                    scale.x *= -1;
                    transform.localScale = scale;
                }
            }

            // The check keeps a second SortingObj from being added when the object already has
            // one.
            if (isNeedSorting && gameObject.GetComponent<SortingObj>() == null)
            {
                SortingObj sortingObj = gameObject.AddComponent<SortingObj>();
                if (isSortingComplex)
                {
                    sortingObj.isSortingComplex = true;
                }
                if (sortingObject != null && sortingObject != gameObject)
                {
                    sortingObj.sortingObject = sortingObject;

                }
            }

            // Baseline height that Bounce and Waggle add their offset to; ResetStartHeight can
            // change it later.
            start_height = m_NoumenonTransform.localPosition.y;

            if (m_isCreature)
            {
                creature = GetComponent<Creature>();
            }
            // For a network instantiation whose first data item reads "IceElement", item 1 is the
            // damage and item 2 the auto-break flag. The object is moved under the stage's temp
            // layer, and its damageObject child's DamageInfo gets the damage and a new tag.
            if (photonView != null && photonView.InstantiationData != null && ((object[])photonView.InstantiationData)[0].ToString() == "IceElement")
            {
                transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                var collider = transform.Find("noumenon/damageObject").GetComponent<DamageInfo>();
                collider.damage = (int)((object[])photonView.InstantiationData)[1];
                collider.tag = "eDamage_collider";
                isAutoBreak = (bool)((object[])photonView.InstantiationData)[2];

            }
        }

        private Creature creature;
        bool m_isBreak = false;
        bool _isItemDropped = false;
        int _breakDir = 0;
        int _breakHardValue = 0;
        [NonSerialized]
        public bool isWatingDestroySelf = false;

        [NonSerialized]
        public bool isAutoBreak = false;

        /// <summary>
        /// Skips work while the network view is inactive. After the start delay, it breaks a
        /// creature whose HP has dropped to zero or below, using direction 1 and hardness 10, then
        /// calls die. IsBreak stops this from repeating on later frames.
        /// </summary>
        protected void Update()
        {
            if (isHasPun && !photonView.isActived)
            {
                return;
            }
            if (timer > 0)
            {
                timer -= Time.deltaTime;
                return;
            }
            if (m_isCreature && m_isCanBreaken && !IsBreak)
            {
                if (creature != null && creature.propertiesInspector.CurrentHp <= 0)
                {
                    Debug.LogWarning("Break " + transform.name + "  " + creature.IsAlive + " " + creature.propertiesInspector.CurrentHp);
                    Break(1, 10);
                    creature.die();
                }
            }
        }

        /// <summary>
        /// Handles a hit from a damage source. A breakable object takes the damage and shows a
        /// number, then either breaks (when the hit brings blood to zero or below) or shakes and
        /// sheds hit fragments, and plays a material sound. An unbreakable object only shakes and
        /// sheds fragments.
        /// </summary>
        public void BeAttacked(DamageInfo damageInfo, Transform other_entity, Vector3 damge_pos)
        {
            if (m_isCanBreaken)
            {
                var damageValueInfo = new DamageValue.DamageValueInfo();
                if (m_NoumenonTransform != null)
                {
                    damageValueInfo.offset = m_NoumenonTransform.GetComponent<BoxCollider2D>().bounds.center - transform.position;
                }
                else
                {
                    damageValueInfo.offset = damge_pos;
                }
                damageValueInfo.offset.x += (damageValueInfo.dir > 0) ? random_pos : -random_pos;
                // The direction points away from the attacker: an attacker to the right gives -1.
                if (other_entity.localPosition.x > transform.localPosition.x)
                {
                    damageValueInfo.dir = -1;
                }
                else
                {
                    damageValueInfo.dir = 1;
                }
                int damage = damageInfo.damage;
                // critical is a percent chance: the integer Range gives 0–99, so 25 hits 25% of
                // the time. The damage is scaled by 1.5 and truncated, so 15 becomes 22.
                if (UnityEngine.Random.Range(0, 100) < damageInfo.critical)
                {
                    damage = (int)(damage * 1.5f);
                    damageValueInfo.isCritial = true;
                }
                // The damage number is shown as a negative value.
                ddSystem.damageValueMgr.GetDamageValue().Init(-damage, transform, damageValueInfo, 0, -1);
                m_blood -= damage;
                // The IsBreak check makes a second fatal hit fall through to the shake path rather
                // than breaking again.
                if (m_blood <= 0 && !IsBreak)
                {
                    // Sent to the attacker's components only if one of them handles it.
                    other_entity.SendMessage("needResetDir", SendMessageOptions.DontRequireReceiver);
                    Break(damageValueInfo.dir, damageInfo.hard_value, damageInfo);
                }
                else
                {
                    EntityBeAttacked(other_entity, damageInfo.hard_value);
                }

                if (breakableMaterial == BreakableMaterial.Woods)
                {
                    // The integer Range(0, 2) returns 0 or 1, so each of the two sounds plays half
                    // the time.
                    var soundRoll = UnityEngine.Random.Range(0, 2);
                    if (soundRoll == 0)
                    {
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.hit_woods_1.ToString());
                    }
                    else if (soundRoll == 1)
                    {
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.hit_woods_2.ToString());
                    }
                }
                else if (breakableMaterial == BreakableMaterial.Bones)
                {
                    var soundRoll = UnityEngine.Random.Range(0, 2);
                    if (soundRoll == 0)
                    {
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.hit_bones_1.ToString());
                    }
                    else if (soundRoll == 1)
                    {
                        ddSystem.audioMgr.playSoundEffect(AudioCategory.hit_bones_2.ToString());
                    }

                }
            }
            else
            {
                EntityBeAttacked(other_entity, damageInfo.hard_value);
            }
        }

        /// <summary>
        /// Starts the shake, then launches hit fragments from the top edge of the body collider, on
        /// the side facing the attacker.
        /// </summary>
        private void EntityBeAttacked(Transform other_transform, int hardValue)
        {
            ToShaking();
            Vector2 colliderExtents = m_NoumenonTransform.GetComponent<BoxCollider2D>().bounds.extents;
            Vector3 playerPos = other_transform.position;

            Entity entity = other_transform.GetComponent<Entity>();
            int playerDir = 1;

            if (entity != null)
            {
                playerDir = entity.getDir();
            }

            Vector3 bodyPos = transform.position;
            Vector3 bornPos;

            // An attacker left of the collider uses the left top corner, and one right of it uses
            // the right top corner. An attacker overlapping it uses an offset in its facing
            // direction, capped at 0.5, so an extent of 0.8 gives 0.5 and an extent of 0.3 gives
            // 0.3.
            if (playerPos.x < bodyPos.x - colliderExtents.x)
            {
                bornPos = new Vector3(-colliderExtents.x, colliderExtents.y, 0);
            }
            else if (playerPos.x > bodyPos.x + colliderExtents.x)
            {
                bornPos = new Vector3(colliderExtents.x, colliderExtents.y, 0);
            }
            else
            {
                float offsetX = Mathf.Min(0.5f, colliderExtents.x);
                bornPos = new Vector3(offsetX * playerDir, colliderExtents.y, 0);
            }

            Vector3 entityPos = bodyPos + bornPos;

            foreach (GameObject fragment in m_beAttackedFragmentList)
            {

                // Each fragment prefab spawns with a 70% chance.
                if (UnityEngine.Random.Range(0, 100) < 70)
                {

                    float newRandomOffset = UnityEngine.Random.Range(-0.2f, 0.2f);

                    int colSpeedDir = 0;
                    // The integer Range gives 0–9: values 0–4 (50%) follow the attacker's facing,
                    // 9 (10%) goes the other way, and 5–8 (40%) give no sideways speed.
                    float xrandom = UnityEngine.Random.Range(0, 10);

                    if (xrandom < 5)
                    {
                        colSpeedDir = playerDir;
                    }
                    else if (xrandom > 8)
                    {
                        colSpeedDir = -playerDir;
                    }
                    else
                    {
                        colSpeedDir = 0;
                    }

                    float moveSpeedZ = UnityEngine.Random.Range(-5f, 2.5f); ;

                    // The integer Range gives a speed of 3, 4 or 5.
                    float moveSpeedX = (float)UnityEngine.Random.Range(3, 6) * colSpeedDir;

                    Vector3 speed = new Vector3(moveSpeedX, newRandomOffset, moveSpeedZ);

                    // Fragments come from fragmentMgr by prefab name and are parented to the
                    // stage's temp layer.
                    var pf = ddSystem.fragmentMgr.GetFragment(fragment.name);
                    pf.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                    pf.transform.localPosition = entityPos;
                    // The last argument is true when the random vertical offset is negative.
                    pf.Init(bornPos, speed, (newRandomOffset < 0));
                }

            }
        }

        /// <summary>
        /// Breaks the object with hardness 10 and kills the creature when it is dead and not yet
        /// broken, but only when it can break. Otherwise it sprays hit fragments from half the body
        /// height, with a continuous 3–6 sideways speed and a -5 to 5 depth speed.
        /// </summary>
        private void CreatureBeAttacked(int dir)
        {
            Creature cre = transform.GetComponent<Creature>();
            if (!m_isBreak && (cre.propertiesInspector.CurrentHp <= 0 || !cre.IsAlive))
            {
                if (m_isCanBreaken)
                {
                    Break(dir, 10);
                    cre.die();
                }
            }
            else
            {
                float bodyHeight = m_NoumenonTransform.GetComponent<BoxCollider2D>().bounds.size.y;
                Vector3 bornPos = new Vector3(0f, bodyHeight / 2f, 0f);

                Vector3 bodyPos = transform.localPosition;
                Vector3 entityPos = transform.localPosition + bornPos;

                foreach (GameObject fragment in m_beAttackedFragmentList)
                {

                    if (UnityEngine.Random.Range(0, 100) < 70)
                    {

                        float newRandomOffset = UnityEngine.Random.Range(-0.2f, 0.2f);

                        int colSpeedDir = 0;
                        float xrandom = UnityEngine.Random.Range(0, 10);

                        if (xrandom < 5)
                        {
                            colSpeedDir = dir;
                        }
                        else if (xrandom > 8)
                        {
                            colSpeedDir = -dir;
                        }
                        else
                        {
                            colSpeedDir = 0;
                        }

                        float moveSpeedZ = UnityEngine.Random.Range(-5f, 5f);

                        float moveSpeedX = UnityEngine.Random.Range(3f, 6f) * colSpeedDir;

                        Vector3 speed = new Vector3(moveSpeedX, newRandomOffset, moveSpeedZ);

                        var pf = ddSystem.fragmentMgr.GetFragment(fragment.name);
                        pf.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                        pf.transform.localPosition = bodyPos;
                        pf.Init(entityPos, speed, (newRandomOffset < 0));
                    }

                }
            }
        }

        /// <summary>
        /// Clears the break and drop flags, turns both sprites back on and returns the shadow to
        /// its local origin.
        /// </summary>
        public void ReShow()
        {
            m_isBreak = false;
            _isItemDropped = false;
            m_shadowTransform.GetComponent<SpriteRenderer>().enabled = true;
            m_NoumenonTransform.GetComponent<SpriteRenderer>().enabled = true;
            m_shadowTransform.transform.localPosition = Vector3.zero;
        }

        public bool IsBreak
        {
            get { return m_isBreak; }
        }

        public bool IsItemDropped
        {
            get { return _isItemDropped; }
        }

        public int BreakDir
        {
            get { return _breakDir; }
        }

        public int BreakHardValue
        {
            get { return _breakHardValue; }
        }

        public void Break(int dir, int hardValue)
        {
            Break(dir, hardValue, null);
        }

        /// <summary>
        /// The master of a networked object sends OnEventBreak to all clients. Every other caller
        /// runs it locally.
        /// </summary>
        public void Break(int dir, int hardValue, DamageInfo damageInfo)
        {
            if (isHasPun && PhotonNetwork.IsMasterClient)
            {
                photonView.RPC("OnEventBreak", RpcTarget.All, dir, hardValue);
            }
            else
            {
                OnEventBreak(dir, hardValue);
            }
        }

        [PunRPC]
        protected void OnEventBreak(int dir, int hardValue)
        {
            // A break happens only once, so a second call, whether local or by RPC, is ignored.
            if (m_isBreak)
            {
                return;
            }

            // The effect root sits 0.01 below the object's root, its children are placed at the
            // body's position, and it faces the break direction if it has an Entity.
            if (!break_effect_name.Equals(""))
            {
                GameObject eff = ddSystem.effectsMgr.getEffectByName(break_effect_name);
                if (eff != null)
                {
                    Vector3 cone_pos = transform.position;
                    cone_pos.y -= 0.01f;
                    eff.transform.position = cone_pos;
                    Vector3 body_pos;
                    body_pos = m_NoumenonTransform.position;
                    for (int i = 0; i < eff.transform.childCount; i++)
                    {
                        eff.transform.GetChild(i).position = body_pos;
                    }
                    if (eff.GetComponent<Entity>())
                    {
                        eff.GetComponent<Entity>().changeDir(dir);
                    }
                }
            }
            if (breakableMaterial == BreakableMaterial.Woods)
            {
                int soundEffect = UnityEngine.Random.Range(0, 2);
                if (soundEffect == 0)
                {
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.breaking_woods.ToString());
                }
                else
                {
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.breaking_woods_2.ToString());
                }
            }
            else if (breakableMaterial == BreakableMaterial.Bones)
            {
                int soundEffect = UnityEngine.Random.Range(0, 2);
                if (soundEffect == 0)
                {
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.breaking_bones.ToString());
                }
                else
                {
                    ddSystem.audioMgr.playSoundEffect(AudioCategory.breaking_bones_2.ToString());
                }
            }

            // The flag is set before the fragment coroutine starts. The stored direction and
            // hardness let RestoreState restart fragment spawning after a load.
            m_isBreak = true;

            _breakDir = dir;
            _breakHardValue = hardValue;

            StartCoroutine(DelayBornFragment(dir, hardValue));
        }

        /// <summary>
        /// Spawns each break fragment with a 70% chance, spreading the spawns over frames. It then
        /// sends ItemDrop, marks the drop as done and runs the destroy, hide or animate step.
        /// </summary>
        IEnumerator DelayBornFragment(int dir, int hardValue)
        {
            int count = 0;
            foreach (GameObject fragment in m_breakFragmentList)
            {
                if (UnityEngine.Random.Range(0, 100) >= 30)
                {
                    float colRnd = UnityEngine.Random.Range(-random_pos, random_pos);
                    // Vertical value: the height of the collider centre above the root, plus a
                    // random amount between 0.1 and min(0.1 × hardness, 0.3). At hardness 2 the
                    // extra is 0.1–0.2.
                    float rowRnd = m_bodyCollider.bounds.center.y - transform.position.y + UnityEngine.Random.Range(y_randomOffset, Mathf.Min(y_randomOffset * hardValue, random_pos));
                    float depthRnd = UnityEngine.Random.Range(-random_pos, random_pos);

                    Vector3 bornPos = transform.position + new Vector3(colRnd, depthRnd, 0);
                    Vector3 speed = new Vector3(0, rowRnd);

                    // Each fragment has a 90% chance to keep the break direction and a 10% chance
                    // to fly the other way.
                    int xDir = UnityEngine.Random.Range(0f, 1f) < sameDirRate ? dir : -dir;

                    float depthSpeed = UnityEngine.Random.Range(-2f, 2f);

                    float xSpeed = 0f;
                    // Direction 0, used by EvtAutoBreak, scatters fragments either way at up to 6.
                    if (dir == 0)
                    {
                        xSpeed = UnityEngine.Random.Range(-6f, 6f);
                    }
                    else
                    {
                        // Speed lies between min(1.5h, 3) and min(1.7(h − 1) + 2, 6). Hardness 1
                        // gives 1.5–2, and hardness 4 or 10 gives 3–6.
                        xSpeed = UnityEngine.Random.Range(Mathf.Min(hardValue * 1.5f, 3f), Mathf.Min((hardValue - 1) * 1.7f + 2f, 6f)) * xDir;
                    }
                    Vector3 fragmentVelocity = new Vector3(xSpeed, rowRnd, depthSpeed);

                    var pf = ddSystem.fragmentMgr.GetFragment(fragment.name);
                    if (pf != null)
                    {
                        pf.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                        pf.transform.position = bornPos;
                        pf.Init(speed, fragmentVelocity, rowRnd < 0);
                    }

                    // Yields after the 1st, 3rd, 5th… spawned fragment, so about two fragments
                    // appear per frame.
                    if (count++ % 2 == 0)
                    {
                        yield return null;
                    }
                }

            }
            // Any component on this object with an ItemDrop method handles the drop; none is
            // required.
            SendMessage("ItemDrop", SendMessageOptions.DontRequireReceiver);

            _isItemDropped = true;

            PostDropAction();
        }

        /// <summary>
        /// Destroying takes priority. Otherwise hiding turns off both sprites and the body collider
        /// and moves the shadow to (100, 100). A non-creature that is neither destroyed nor hidden
        /// plays "die" or "bomb" when its name contains "chestPlant" or "bombs".
        /// </summary>
        private void PostDropAction()
        {
            if (isDestroyWhenBreak)
            {
                StartCoroutine(DelayDestroy());
                return;
            }
            if (isHideWhenBreak)
            {
                m_shadowTransform.GetComponent<SpriteRenderer>().enabled = false;
                m_shadowTransform.transform.localPosition = new Vector3(100, 100, 0);
                m_NoumenonTransform.GetComponent<SpriteRenderer>().enabled = false;

                BoxCollider2D body_collider = m_NoumenonTransform.GetComponent<BoxCollider2D>();
                if (body_collider != null)
                {
                    body_collider.enabled = false;
                }
            }
            else if (!m_isCreature)
            {
                if (transform.name.Contains("chestPlant"))
                {
                    if (GetComponent<Animator>())
                    {
                        GetComponent<Animator>().Play("die");
                    }
                }
                else if (transform.name.Contains("bombs"))
                {
                    if (GetComponent<Animator>())
                    {
                        GetComponent<Animator>().Play("bomb");
                    }
                }
                else
                {
                    Debug.LogWarning("breakableEntity   break : " + transform.name);
                }
            }
        }
        /// <summary>
        /// Stops the animator, deactivates every child except "shadow", moves the shadow away with
        /// its sprite off, disables the body collider and detaches from the parent. After two
        /// seconds it calls DestorySelf.
        /// </summary>
        IEnumerator DelayDestroy()
        {
            Animator anim = this.GetComponent<Animator>();
            if (anim != null)
            {
                anim.enabled = false;
            }

            for (int i = 0; i < this.transform.childCount; i++)
            {
                Transform child = this.transform.GetChild(i);
                if (!child.name.Equals("shadow"))
                {
                    child.gameObject.SetActive(false);
                }
            }
            m_shadowTransform.transform.localPosition = new Vector3(100, 100, 0);
            m_shadowTransform.gameObject.SetActive(true);
            m_shadowTransform.GetComponent<SpriteRenderer>().enabled = false;
            NoumenonTransform.GetComponent<BoxCollider2D>().enabled = false;

            this.transform.parent = null;
            yield return new WaitForSeconds(2);
            DestorySelf();
        }

        [DoNotRenameAttribute]
        public void DestorySelf()
        {
            // The object is lifted 1200 units. The y < 1000 check makes repeat calls do nothing,
            // so y 3 becomes 1203 and a second call returns at once. An object already at y 1000
            // or above is only flagged.
            isWatingDestroySelf = true;
            if (this.transform.position.y < 1000f)
            {
                Vector3 pos = transform.position;
                pos.y += 1200;
                transform.position = pos;
                // StartCoroutine needs an active object, so an inactive one is only moved and
                // flagged.
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(DestroyProcess());
                }
            }
        }

        /// <summary>
        /// Waits for the end of the frame. A networked object is then removed with
        /// PhotonNetwork.Destroy after two seconds, but only by its owner and only while its view
        /// is active and still registered. A local object is destroyed after a random 1–3 seconds.
        /// </summary>
        private IEnumerator DestroyProcess()
        {
            yield return new WaitForEndOfFrame();
            if (isHasPun)
            {
                yield return new WaitForSeconds(2);
                if ((null != photonView))
                {
                    if (photonView.isActived && PhotonNetwork.GetPhotonView(photonView.ViewID) && photonView.IsMine)
                    {
                        PhotonNetwork.Destroy(photonView);
                    }
                }
                yield break;
            }
            yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
            Destroy(this.gameObject);
        }

        /// <summary>
        /// A hit from another entity, such as a thrown body, costs AttackByWallDamage and breaks
        /// the object with hardness 4 once blood reaches zero. The camera shakes even when the
        /// object cannot break.
        /// </summary>
        public void BeAttackedByEntity(int dir, Vector3 damage_pos)
        {
            if (m_isCanBreaken)
            {
                var damageValueInfo = new DamageValue.DamageValueInfo();
                damageValueInfo.offset = damage_pos;
                damageValueInfo.dir = dir;

                ddSystem.damageValueMgr.GetDamageValue().Init(-AttackByWallDamage, transform, damageValueInfo, 0, -1);
                m_blood -= AttackByWallDamage;
                if (m_blood <= 0)
                {
                    Break(dir, 4);
                }
            }
            DDSystem.Instance.camCtrl.Shake();
        }

        /// <summary>
        /// Breaks the object with direction 0 and hardness 0, but only when the auto-break flag
        /// from the "IceElement" instantiation data is set.
        /// </summary>
        public void EvtAutoBreak()
        {
            if (isAutoBreak)
            {
                Break(0, 0);
            }
        }

        #region Shaking
        /// <summary>
        /// Waggle ends after three direction flips and Shaking after four.
        /// </summary>
        const int MaxRotationTime = 3;
        private float start_height = 0;
        const int MaxShakingTime = 4;
        /// <summary>
        /// Each call starts a new coroutine, so hits close together run shakes at the same time.
        /// </summary>
        protected void ToShaking()
        {
            if (!m_isCanShake)
            {
                return;
            }

            switch (shakingType)
            {
                case ShakingType.Waggle:
                    StartCoroutine(Waggle());
                    break;
                case ShakingType.Bounce:
                    StartCoroutine(Bounce());
                    break;
                case ShakingType.Shake:
                    StartCoroutine(Shaking());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Rocks the body around z by up to rotationAngle, one sine half-wave per rotationTime. It
        /// also lifts the body by y_randomOffset: rising to the peak over half of rotationTime,
        /// holding there for twice rotationTime, then falling. With the defaults the lift peaks at
        /// 0.05 s and holds until about 0.25 s, and the loop ends after about 0.3 s with three
        /// flips.
        /// </summary>
        IEnumerator Waggle()
        {
            float rotationTimer = 0;
            int times = 0;
            int dir = 1;
            var jump_height = y_randomOffset;
            float jump_timer = 0f;
            var jump_time = rotationTime;

            float idle_time = 2 * jump_time;
            float idle_timer = 0f;
            bool isIdle = false;
            while (true)
            {
                rotationTimer += Time.deltaTime;
                if (isIdle == false)
                {
                    jump_timer += Time.deltaTime;
                    if (jump_timer >= jump_time)
                    {
                        jump_timer = jump_time;
                    }
                }
                else
                {
                    idle_timer += Time.deltaTime;
                    if (idle_timer >= idle_time)
                    {
                        isIdle = false;
                    }
                }


                if (rotationTimer >= rotationTime)
                {
                    rotationTimer = 0;
                    times++;
                    dir *= -1;
                }
                // Testing idle_timer == 0 lets the hold at the peak happen only once, since
                // idle_timer is never reset.
                if (jump_timer >= jump_time / 2f && isIdle == false && idle_timer == 0)
                {
                    isIdle = true;
                }
                float angle = dir * Mathf.Sin(rotationTimer / rotationTime * Mathf.PI) * rotationAngle;

                float height = Mathf.Sin(jump_timer / jump_time * Mathf.PI) * jump_height;
                Vector3 position = m_NoumenonTransform.localPosition;
                position.y = height + start_height;
                // The position is stored and applied in LateUpdate rather than set here.
                m_bodyPosition = position;
                isUpdateLatePosition = true;
                m_NoumenonTransform.eulerAngles = new Vector3(0, 0, angle);

                if (times >= MaxRotationTime)
                {
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
        }
        /// <summary>
        /// Takes the body's current local height as the new shake baseline. On a networked master
        /// the value is sent to all clients, so they share the master's height.
        /// </summary>
        [DoNotRenameAttribute]
        public void ResetStartHeight()
        {
            if (isHasPun && PhotonNetwork.IsMasterClient)
            {
                photonView.RPC("OnEventResetStartHeight", RpcTarget.All, m_NoumenonTransform.localPosition.y);
            }
            else
            {
                OnEventResetStartHeight(m_NoumenonTransform.localPosition.y);
            }
        }
        [PunRPC]
        protected void OnEventResetStartHeight(float startHeight)
        {
            start_height = startHeight;
        }
        /// <summary>
        /// Raises the body along one sine arc of jump_height over jump_time, then stops close to
        /// start_height.
        /// </summary>
        IEnumerator Bounce()
        {
            float jump_timer = 0f;

            while (true)
            {
                jump_timer += Time.deltaTime;
                float height = jump_height * Mathf.Sin(jump_timer / jump_time * Mathf.PI);
                Vector3 position = m_NoumenonTransform.localPosition;
                position.y = height + start_height;
                m_bodyPosition = position;
                isUpdateLatePosition = true;
                if (jump_timer >= jump_time)
                {
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Swings the body sideways around its original local x, flipping each shakingTime. It sets
        /// x back to the origin after four flips. At mid-swing (0.02 s) the offset is 0.08. The
        /// position is written directly, and z is set to 0.
        /// </summary>
        IEnumerator Shaking()
        {

            float shakingTimer = 0;
            int times = 0;
            int dir = 1;

            while (true)
            {
                shakingTimer += Time.deltaTime;
                if (shakingTimer >= shakingTime)
                {
                    shakingTimer = 0;
                    times++;
                    dir *= -1;
                }
                float offset_x = dir * Mathf.Sin(shakingTimer / shakingTime * Mathf.PI) * shakingOffsetX;
                offset_x += M_noumenon_originLocalPos.x;
                m_NoumenonTransform.localPosition = new Vector3(offset_x, m_NoumenonTransform.localPosition.y, 0f);

                if (times >= MaxShakingTime)
                {
                    Vector3 pos = m_NoumenonTransform.localPosition;
                    pos.x = M_noumenon_originLocalPos.x;
                    m_NoumenonTransform.localPosition = pos;
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
        }
        #endregion

        Vector3 m_bodyPosition;
        bool isUpdateLatePosition = false;
        /// <summary>
        /// Applies the pending position from Bounce or Waggle once and then clears the flag.
        /// </summary>
        private void LateUpdate()
        {
            if (isUpdateLatePosition)
            {
                isUpdateLatePosition = false;
                m_NoumenonTransform.localPosition = m_bodyPosition;
            }
        }

        #region save and restore
        /// <summary>
        /// Writes health, shake settings, break and drop progress and timers under keys named after
        /// the fields. Child renderer and transform state is written only when Start cached those
        /// parts.
        /// </summary>
        public virtual void SetSaveState(TorritroStateObject saveDict)
        {
            saveDict.SetAttribute("initName", initName.ParseToLudeoNull());

            saveDict.SetAttribute("_isInstantiatedInScene", _isInstantiatedInScene);

            saveDict.SetAttribute("path", gameObject.GetGameObjectPath().ParseToLudeoNull());
            saveDict.SetAttribute("key", GetKey());
            saveDict.SetAttribute("m_blood", m_blood);
            saveDict.SetAttribute("shakingType", (int)shakingType);

            saveDict.SetAttribute("isSortingComplex", isSortingComplex);

            if (m_NoumenonTransformSpriteRenderer)
            {
                saveDict.SetAttribute("m_NoumenonTransformSpriteRenderer.enabled", m_NoumenonTransformSpriteRenderer.enabled);
            }

            if (m_NoumenonTransform)
            {
                saveDict.SetAttribute("m_NoumenonTransform.localPosition", m_NoumenonTransform.localPosition);
            }

            if (m_shadowTransformSpriteRenderer)
            {
                saveDict.SetAttribute("m_shadowTransformSpriteRenderer.enabled", m_shadowTransformSpriteRenderer.enabled);

            }
            if (m_shadowTransform)
            {
                saveDict.SetAttribute("m_shadowTransform.localPosition", m_shadowTransform.localPosition);
                saveDict.SetAttribute("m_shadowTransform.setActive", m_shadowTransform.gameObject.activeSelf);
            }

            saveDict.SetAttribute("timer", timer);

            saveDict.SetAttribute("m_isBreak", m_isBreak);
            saveDict.SetAttribute("_isItemDropped", _isItemDropped);
            saveDict.SetAttribute("_breakDir", _breakDir);
            saveDict.SetAttribute("_breakHardValue", _breakHardValue);

            saveDict.SetAttribute("isWatingDestroySelf", isWatingDestroySelf);

            saveDict.SetAttribute("rotationTime", rotationTime);
            saveDict.SetAttribute("jump_time", jump_time);

            saveDict.SetAttribute("start_height", start_height);
            saveDict.SetAttribute("shakingTime", shakingTime);
            saveDict.SetAttribute("m_bodyPosition", m_bodyPosition);
            saveDict.SetAttribute("isUpdateLatePosition", isUpdateLatePosition);

        }

        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {
        }
        /// <summary>
        /// Reads the same keys back, again only for cached child parts. A broken object whose drop
        /// already ran is destroyed or hidden again right away. A broken object whose drop had not
        /// run restarts fragment spawning with the saved direction and hardness, which ends in
        /// ItemDrop.
        /// </summary>
        public void RestoreState(TorritroStateObjectRestore saveDict)
        {
            saveDict.TryGetAttribute("m_blood", out m_blood);
            saveDict.TryGetAttribute("shakingType", out int temp_shakingType);
            shakingType = (ShakingType)temp_shakingType;

            saveDict.TryGetAttribute("isSortingComplex", out isSortingComplex);

            if (m_NoumenonTransformSpriteRenderer)
            {
                saveDict.TryGetAttribute("m_NoumenonTransformSpriteRenderer.enabled", out bool noumenonTransformSpriteRendererEnabled);
                m_NoumenonTransformSpriteRenderer.enabled = noumenonTransformSpriteRendererEnabled;
            }

            if (m_NoumenonTransform)
            {
                Vector3 noumenonTransformLocalPosition = default;
                saveDict.TryGetAttribute("m_NoumenonTransform.localPosition", ref noumenonTransformLocalPosition);
                m_NoumenonTransform.localPosition = noumenonTransformLocalPosition;
            }

            if (m_shadowTransformSpriteRenderer)
            {
                saveDict.TryGetAttribute("m_shadowTransformSpriteRenderer.enabled", out bool shadowTransformSpriteRendererEnabled);
                m_shadowTransformSpriteRenderer.enabled = shadowTransformSpriteRendererEnabled;

            }
            if (m_shadowTransform)
            {
                Vector3 shadowTransformLocalPosition = default;
                saveDict.TryGetAttribute("m_shadowTransform.localPosition", ref shadowTransformLocalPosition);
                m_shadowTransform.localPosition = shadowTransformLocalPosition;
                saveDict.TryGetAttribute("m_shadowTransform.setActive", out bool shadowTransformSetActive);
                m_shadowTransform.gameObject.SetActive(shadowTransformSetActive);

            }
            saveDict.TryGetAttribute("timer", out timer);


            saveDict.TryGetAttribute("m_isBreak", out m_isBreak);
            saveDict.TryGetAttribute("_isItemDropped", out _isItemDropped);
            saveDict.TryGetAttribute("_breakDir", out _breakDir);
            saveDict.TryGetAttribute("_breakHardValue", out _breakHardValue);

            saveDict.TryGetAttribute("isWatingDestroySelf", out isWatingDestroySelf);

            saveDict.TryGetAttribute("rotationTime", out rotationTime);
            saveDict.TryGetAttribute("jump_time", out jump_time);

            saveDict.TryGetAttribute("start_height", out start_height);
            saveDict.TryGetAttribute("shakingTime", out shakingTime);
            saveDict.TryGetAttribute("m_bodyPosition", ref m_bodyPosition);
            saveDict.TryGetAttribute("isUpdateLatePosition", out isUpdateLatePosition);

            if (m_isBreak == true)
            {
                if (_isItemDropped == true)
                {
                    if (isDestroyWhenBreak)
                    {
                        // Goes straight to DestorySelf and skips the two-second staging of
                        // DelayDestroy.
                        DestorySelf();
                        return;
                    }
                    else
                    {
                        PostDropAction();
                        return;
                    }
                }
                else
                {
                    StartCoroutine(DelayBornFragment(_breakDir, _breakHardValue));
                }
            }
        }
        #endregion

        #region IStateSaveable Implementation

        public GameObject GetRootObject()
        {
            return gameObject;
        }

        /// <summary>
        /// The key is the hierarchy path, so objects with the same path produce the same key;
        /// Awake's name change affects this path.
        /// </summary>
        public string GetKey()
        {
            return gameObject.GetGameObjectPath();
        }

        #endregion
    }
}
