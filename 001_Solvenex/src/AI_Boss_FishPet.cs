using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// The fish princess's pet. The princess decides when it attacks or swims back to her; the pet
    /// only answers whether it is free to do so and plays the move.
    /// </summary>
    public class AI_Boss_FishPet : BossAI
    {
        public float go_back_speed = 6f;

        [System.NonSerialized]
        public Creature creature;

        private MonsterAnim monsterAnim;
        private Transform princess;
        private bool isGoingBack;

        void Awake()
        {
            creature = GetComponent<Creature>();
            monsterAnim = GetComponent<MonsterAnim>();
        }

        protected override void Start()
        {
            base.Start();
            AI_Boss_FishPrincess fishPrincess = transform.parent != null ? transform.parent.GetComponentInChildren<AI_Boss_FishPrincess>() : null;
            princess = fishPrincess != null ? fishPrincess.transform : null;
        }

        bool IsFree()
        {
            return creature != null && creature.IsAlive && monsterAnim != null && monsterAnim.isCanAtk() && !isGoingBack;
        }

        public bool IsCanGoBack()
        {
            return IsFree() && princess != null;
        }

        public bool IsCanPetAttack()
        {
            return IsFree();
        }

        public void DoGoBack()
        {
            isGoingBack = true;
        }

        public void DoPetAttack()
        {
            monsterAnim.skill();
        }

        /// <summary>
        /// Swims toward the princess until it is within one unit of her.
        /// </summary>
        void Update()
        {
            if (!isGoingBack)
            {
                return;
            }
            if (princess == null || creature == null || !creature.IsAlive)
            {
                isGoingBack = false;
                return;
            }
            Vector3 diff = princess.position - transform.position;
            if (MyMath.Distance(princess.position, transform.position) < 1f)
            {
                isGoingBack = false;
                return;
            }
            Vector3 dir = diff.normalized * go_back_speed;
            creature.moveHandler.offset_x = dir.x;
            creature.moveHandler.offset_y = dir.y;
            if (dir.x * creature.getDir() < 0)
            {
                creature.moveHandler.needTurn = true;
            }
        }
    }
}
