/*
 * Moves this bomber back and forth on the master client between the `bombs` transform and a point
 * level with the boss, and stops it once the boss's `Monster` is no longer alive. Each loop walks
 * to the bombs, plays "pick", waits one second in `beginToMoveToBoss`, then walks to `to_pos` and
 * starts over. `isToPickBomb`, `isToMoveBoss` and `isBossDied` hold the current phase. They are
 * registered with `LudeoManager` while the object is enabled, so they can be saved and restored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ND;
using Photon.Pun;
using DrareRix;

namespace Solvenex
{

	public class AI_Boss_GoblinFortress_Bomber : MonoBehaviour, IStateSaveable
	{

		#region public
		/// <summary>
		/// `Start` reads `boss` if it is assigned and otherwise `boss_newYear`, so at least one of
		/// the two must be set.
		/// </summary>
		public AI_Boss_GoblinFortress boss;
		public AI_Boss_GoblinFortress_NewYear boss_newYear;

        public Transform bombs;
		#endregion

		#region private
		/// <summary>
		/// Set once in `Start` and never updated, so later boss movement does not change where the
		/// bomber returns.
		/// </summary>
		private Vector2 to_pos;
        private bool isBossDied;
        private Monster boss_monster;
        private Entity m_ent;
        private Animator m_animator;
        private bool isToMoveBoss;
        /// <summary>
        /// Starts true, so the first phase is the walk to the bombs.
        /// </summary>
        private bool isToPickBomb = true;
        #endregion

        void OnEnable()
        {
            LudeoManager.Instance?.RegisterStateSaveable(this);
        }

        void OnDisable()
        {
            LudeoManager.Instance?.DeregisterStateSaveable(this);
        }

        private void Start()
        {
            if(boss != null)
            {
                boss_monster = boss.GetComponent<Monster>();
            }
            else
            {
                boss_monster = boss_newYear.GetComponent<Monster>();
            }
            m_animator = GetComponent<Animator>();
            m_ent = GetComponent<Entity>();

            if(boss != null)
            {
                to_pos = boss.transform.position;
            }
            else
            {
                to_pos = boss_newYear.transform.position;
            }
            // The boss's x is kept but the bomber's own starting y replaces the boss's y: a boss
            // at (10,3) and a bomber at (2,-1) give `to_pos` (10,-1).
            to_pos.y = transform.position.y;
            m_animator.CrossFade("move", 0.1f);
        }

        private void Update()
        {
            // Only the master client moves the bomber or reacts to the boss's death.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            if (!boss_monster.photonView.isActived)
            {
                return;
            }
            if (isBossDied)
            {
                return;
            }
            if (!boss_monster.IsAlive)
            {
                // The flag is set before the coroutine starts, so the knockdown sequence is
                // started once and all later `Update` calls return early.
                isBossDied = true;
                StartCoroutine(bossDieProcess());
                return;
            }
            if (isToPickBomb)
            {
                Vector2 dir = (Vector2)(bombs.position - transform.position);
                // Doubling y before normalizing tilts the heading toward vertical at a fixed total
                // speed of 1.5 units per second. An offset of (3,1) becomes (3,2), which is about
                // (1.25,0.83) units per second.
                dir.y *= 2;
                dir = dir.normalized * 1.5f * Time.deltaTime;
                Vector3 pos = transform.position;
                pos.x += dir.x;
                pos.y += dir.y;
                transform.position = pos;
                if (MyMath.DistanceYHalf(bombs.position, transform.position) < 1.0f)
                {
                    // Clearing this flag with `isToMoveBoss` still false leaves the bomber
                    // standing during the one-second pick wait.
                    isToPickBomb = false;
                    m_animator.CrossFade("pick", 0.1f);
                    StartCoroutine(beginToMoveToBoss());
                }
            }
            if (isToMoveBoss)
            {
                Vector2 dir = (Vector2)to_pos - (Vector2)transform.position;
                dir.y *= 2;
                dir = dir.normalized * 1.5f * Time.deltaTime;
                Vector3 pos = transform.position;
                pos.x += dir.x;
                pos.y += dir.y;
                transform.position = pos;
                // Arrival uses a tighter 0.2 threshold than the 1.0 used at the bombs. On arrival
                // the phase flips back to picking and the bomber faces direction 1.
                if (MyMath.DistanceYHalf(to_pos, transform.position) < 0.2f)
                {
                    isToMoveBoss = false;
                    isToPickBomb = true;
                    m_animator.CrossFade("move", 0.1f);
                    m_ent.changeDir(1);
                }
            }
        }

        private IEnumerator beginToMoveToBoss()
        {
            yield return new WaitForSeconds(1.0f);
            // This rechecks the boss state, because the boss may have died during the one-second
            // wait; without it the bomber would start walking after the death.
            if (!isBossDied)
            {
                isToMoveBoss = true;
                m_animator.CrossFade("move_sp", 0.1f);
                m_ent.changeDir(-1);
            }
        }

        private IEnumerator bossDieProcess()
        {
            yield return new WaitForSeconds(1.0f);
            m_animator.CrossFade("beKnockedDown", 0.1f);
            // `isDead` is set to 2 one second after death is detected, together with the knockdown
            // crossfade.
            m_animator.SetInteger("isDead", 2);
        }

        public void SetSaveState(TorritroStateObject saveDict)
        {
            saveDict.SetAttribute("isBossDied", isBossDied);
            saveDict.SetAttribute("isToPickBomb", isToPickBomb);
            saveDict.SetAttribute("isToMoveBoss", isToMoveBoss);

            // `path` and `key` both come from `GetGameObjectPath`, differing only in its third
            // argument.
            saveDict.SetAttribute("path", Utility.ParseToLudeoNull(Utility.GetGameObjectPath(GetRootObject(), true, false)));
            saveDict.SetAttribute("key", Utility.ParseToLudeoNull(GetKey()));
        }

        public void PreRestoreState(TorritroStateObjectRestore saveDict)
        {
        }

        public void RestoreState(TorritroStateObjectRestore saveDict)
        {
            saveDict.TryGetAttribute("isBossDied", out isBossDied);
            saveDict.TryGetAttribute("isToPickBomb", out isToPickBomb);
            saveDict.TryGetAttribute("isToMoveBoss", out isToMoveBoss);
            // Both phases false means the save was taken during the pick delay; resume it.
            if (!isBossDied && !isToPickBomb && !isToMoveBoss)
            {
                StartCoroutine(beginToMoveToBoss());
            }
        }

        public GameObject GetRootObject()
        {
            return this.gameObject;
        }

        public string GetKey()
        {
            return Utility.GetGameObjectPath(this.gameObject, true, true);
        }
    }
}
