/*
 * Turns a monster into a wandering animal that is driven by this object. Start reads a PhotonView
 * id from the instantiation data and finds that monster. It then switches off the monster's AI and
 * registers itself with the monster. While that link exists, the master client cycles through a
 * random idle pause and a random move leg, writing offsets into the monster's moveHandler.
 * AnimalOver gives control back to the AI and returns a living monster to idle. The idle timer,
 * move timer and direction are saved and restored, so the wander cycle resumes where it left off.
 */
using JoyBravers.Connect;
using DrareRix;
using Photon.Pun;
using UnityEngine;
namespace Solvenex
{
    public class MonsterAnimal : Entity
    {
        private Monster monster;

        private MonsterAI monster_ai;

        private Animator animator;

        private BecomeAnimalCtrl animCtrl;

        /// <summary>
        /// Seconds of idling left. UpdateMove counts this down to zero before it starts counting
        /// move_time.
        /// </summary>
        protected float idle_time;

        protected float move_time;

        /// <summary>
        /// Heading in radians. Start picks 0 to 3.13, and later cycles may negate it, giving -3.13
        /// to 3.13.
        /// </summary>
        protected float move_dir;

        protected override void Awake()
        {
            base.Awake();
            animCtrl = GetComponent<BecomeAnimalCtrl>();
            animator = GetComponent<Animator>();
        }

        protected override void Start()
        {
            base.Start();
            idle_time = UnityEngine.Random.Range(1f, 4f);
            move_time = UnityEngine.Random.Range(1f, 4f);
            // The integer Range excludes 314, so the heading is 0 to 3.13 rad. The first leg is
            // never negated, so its sine is never negative.
            move_dir = (float)UnityEngine.Random.Range(0, 314) / 100f;
            EntityToken entityToken = new EntityToken(base.photonView.InstantiationData);
            PhotonView photonView = PhotonView.Find(entityToken.sync_view_id);
            if (photonView != null)
            {
                monster = photonView.GetComponent<Monster>();
                monster_ai = monster.GetComponent<MonsterAI>();
                // With the AI disabled, the offsets written in UpdateMove are what move the
                // monster.
                monster_ai.enabled = false;
                monster.SetMonsterAnimal(this);
                GetComponent<BecomeAnimalCtrl>().setup(monster);
                // Spreads the duration by ±20%; for example, 5 becomes anything from 4 to 6.
                animCtrl.duration = UnityEngine.Random.Range(animCtrl.duration * 0.8f, animCtrl.duration * 1.2f);
                monster.GetComponent<Animator>().Play("idle", 0, 0f);
            }
            else
            {
                // monster stays null in this case, so Update never moves anything.
                UnityEngine.Debug.LogError("can't find owner for " + entityToken.sync_view_id);
            }
        }

        protected override void Update()
        {
            // Only the master client steers the monster. A missing owner leaves monster null and
            // skips the whole cycle.
            if (!(monster == null) && PhotonNetwork.IsMasterClient)
            {
                UpdateMove();
            }
        }

        protected override void UpdateMove()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
            if (idle_time > 0f)
            {
                idle_time -= Time.deltaTime;
                return;
            }

            if (move_time > 0f)
            {
                move_time -= Time.deltaTime;
                // The check reads this object's own Animator, not the monster's. Offsets are
                // written only in the base-layer idle or move state; any other state leaves them
                // as they were.
                if (currentAnimatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.idle") | (currentAnimatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.move")))
                {
                    // For example, speed 2 and heading 0 give offset (2, 0); heading 1.57 gives
                    // about (0, 2).
                    monster.moveHandler.offset_x = animCtrl.animal_move_speed * Mathf.Cos(move_dir);
                    monster.moveHandler.offset_y = animCtrl.animal_move_speed * Mathf.Sin(move_dir);
                    // A negative product means the x offset points against the monster's current
                    // facing, so a turn is requested.
                    if (monster.moveHandler.offset_x * (float)monster.getDir() < 0f)
                    {
                        monster.moveHandler.needTurn = true;
                    }
                }

                return;
            }

            // Both phases have run out, so a new idle/move cycle begins. The random sign flip lets
            // this leg head into the lower half of the circle.
            idle_time = UnityEngine.Random.Range(1f, 4f);
            move_time = UnityEngine.Random.Range(1f, 4f);
            move_dir = (float)UnityEngine.Random.Range(0, 314) / 100f;
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                move_dir *= -1f;
            }
        }

        private void AnimalOver()
        {
            // The AI is re-enabled only on the master client, the one client that steered the
            // monster.
            if (PhotonNetwork.IsMasterClient)
            {
                monster_ai.enabled = true;
            }

            monster.AnimalOver();
            // A monster that is no longer alive is not sent back to idle.
            if (monster.IsAlive)
            {
                monster.GetComponent<Animator>().Play("idle", 0, 0f);
            }
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // Saving all three values lets a restored copy continue the current phase instead of
            // restarting it.
            saveDict.SetAttribute("idle_time", idle_time);
            saveDict.SetAttribute("move_time", move_time);
            saveDict.SetAttribute("move_dir", move_dir);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("idle_time", out idle_time);
            saveDict.TryGetAttribute("move_time", out move_time);
            saveDict.TryGetAttribute("move_dir", out move_dir);
        }
    }
}
