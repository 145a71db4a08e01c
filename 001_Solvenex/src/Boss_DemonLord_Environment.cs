/*
 * Runs three fire hitboxes of a boss arena. Start gives each the same fire_damage, and Update
 * flips all three colliders together every 0.3 s after a first 2 s wait, until dontCastDamage
 * switches them off for good. While enabled it registers with LudeoManager, so its timer, flag and
 * collider states are saved and restored under a key built from its hierarchy path.
 */
using UnityEngine;
using DrareRix;
using ND;

namespace Solvenex
{
    public class Boss_DemonLord_Environment : MonoBehaviour, IStateSaveable
    {
        public int fire_damage;
        public BoxCollider2D fire_top_db;
        public BoxCollider2D fire_down_db;
        public BoxCollider2D fire_right_db;

        /// <summary>
        /// The first flip comes 2 s in; after that each period is 0.3 s.
        /// </summary>
        private float fire_db_timer = 2f;
        private bool dontDamage;
        void OnEnable()
        {
            LudeoManager.Instance?.RegisterStateSaveable(this);
        }
        void OnDisable()
        {
            LudeoManager.Instance?.DeregisterStateSaveable(this);
        }

        void Start()
        {
            fire_top_db.GetComponent<DamageInfo>().damage = fire_damage;
            fire_down_db.GetComponent<DamageInfo>().damage = fire_damage;
            fire_right_db.GetComponent<DamageInfo>().damage = fire_damage;

        }

        // Update is called once per frame
        void Update()
        {
            if (dontDamage)
            {
                return;
            }

            fire_db_timer -= Time.deltaTime;

            if (fire_db_timer < 0f)
            {
                fire_db_timer = 0.3f;

                // Each collider flips, so every hitbox spends 0.3 s on and 0.3 s off in turn.
                fire_top_db.enabled = !fire_top_db.enabled;
                fire_down_db.enabled = !fire_down_db.enabled;
                fire_right_db.enabled = !fire_right_db.enabled;
            }
        }

        /// <summary>
        /// 关闭伤害碰撞
        /// </summary>
        public void dontCastDamage()
        {
            dontDamage = true;

            fire_top_db.enabled = false;
            fire_down_db.enabled = false;
            fire_right_db.enabled = false;

            // Pushes the timer out of reach; with dontDamage set, Update returns before using it.
            fire_db_timer = int.MaxValue;
        }


        #region 存储和加载变量状态
        public void SetSaveState(TorritroStateObject saveDict)
        {
            saveDict.SetAttribute("fire_db_timer", fire_db_timer);
            saveDict.SetAttribute("dontDamage", dontDamage);
            // Collider states are written only when the reference is set, and RestoreState applies
            // the same checks, so the key sets match.
            if (fire_top_db)
            {
                saveDict.SetAttribute("fire_top_db.enabled", fire_top_db.enabled);
            }
            if (fire_down_db)
            {
                saveDict.SetAttribute("fire_down_db.enabled", fire_down_db.enabled);
            }
            if (fire_right_db)
            {
                saveDict.SetAttribute("fire_right_db.enabled", fire_right_db.enabled);
            }
            // path and key identify this object in saved state; GetKey calls the same path helper
            // with different flags.
            saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(GetRootObject(),true, false)));
            saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));

        }

        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {
        }

        public void RestoreState(TorritroStateObjectRestore saveDict)
        {
            // Restore sets only the timer, the flag and the collider states; the damage values
            // come from the live hitboxes.
            saveDict.TryGetAttribute("fire_db_timer", out fire_db_timer);
            saveDict.TryGetAttribute("dontDamage", out dontDamage);
            if (fire_top_db)
            {
                bool enabled;
                saveDict.TryGetAttribute("fire_top_db.enabled", out enabled);
                fire_top_db.enabled = enabled;
            }
            if (fire_down_db)
            {
                bool enabled;
                saveDict.TryGetAttribute("fire_down_db.enabled", out enabled);
                fire_down_db.enabled = enabled;
            }
            if (fire_right_db)
            {
                bool enabled;
                saveDict.TryGetAttribute("fire_right_db.enabled", out enabled);
                fire_right_db.enabled = enabled;
            }

        }

        public GameObject GetRootObject()
        {
            return gameObject;
        }

        public string GetKey()
        {
            return Utility.GetGameObjectPath(gameObject, true, true);
        }

        #endregion
    }
}
