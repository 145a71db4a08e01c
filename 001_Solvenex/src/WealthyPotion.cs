/*
 * Drinking the potion flags the owner, clears impoverishment potions and earlier wealthy potions
 * from the owner's bag, and spawns a companion object beside the owner. Each effect tick, unless
 * the owner is moving to the next stage or is dead, starts a coroutine. It seeds Unity's random
 * generator from Sync_Seed, plays a money effect, rolls one or two coins, and after a short wait
 * drops them at the companion's position. Only the owning instance stores the next seed. Stopping
 * clears the flag and makes the companion disappear.
 */
using OPS.Obfuscator.Attribute;
using System.Collections;
using UnityEngine;

namespace Solvenex
{
    public class WealthyPotion : Potion
    {
        public GameObject GodOfWealth_prefab;
        private GameObject godOfWeathObj;
        protected override void Start()
        {
            base.Start();
        }
        protected override void DrinkPotion(int seed)
        {
            Owner.isHadWeathltyPotion = true;

            // A 3-second interval between TakeEffect ticks, as set on the base class.
            takeEffect_interval = 3f;
            // isUsing is held false while the bag clears in-use potions of these types, including
            // other wealthy potions, and is restored to true afterward.
            isUsing = false;
            ddSystem.bagMgr.GetBagSystem(Owner.NetId).CleanUsingPotionByType(PotionType.Potion_of_Impoverishment);
            ddSystem.bagMgr.GetBagSystem(Owner.NetId).CleanUsingPotionByType(PotionType.Strong_Impoverishment_potion);
            ddSystem.bagMgr.GetBagSystem(Owner.NetId).CleanUsingPotionByType(PotionType.Weatlthy_Potion);
            isUsing = true;
            //召唤财神
            godOfWeathObj = GameObject.Instantiate<GameObject>(GodOfWealth_prefab);
            Vector3 pos = Owner.transform.position;
            // With getDir() returning 1, for example, the companion is placed 0.5 units toward
            // negative x of the owner.
            pos.x -= Owner.getDir() * 0.5f;
            godOfWeathObj.transform.position = pos;
            godOfWeathObj.GetComponent<GodOfWeathCtrl>().owner = Owner;
            base.DrinkPotion(seed);
        }

        [DoNotRename]
        protected override void TakeEffect()
        {
            if (Owner.Update_To_Next_Stage)
            {
                return;
            }
            if (!Owner.IsAlive)
            {
                return;
            }
            StartCoroutine(DropMoney());
        }

        IEnumerator DropMoney()
        {
            var old_state = UnityEngine.Random.state;
            UnityEngine.Random.InitState(Sync_Seed);

            // Called after InitState, so the effect's random offsets also come from the seeded
            // sequence and take the first draws.
            OnEventGetMoneyEffect();
            // Every seeded roll is drawn and the old state put back before the wait, so other code
            // drawing during the wait neither changes the coin count nor is rewound; the owner still
            // sends the next seed after the wait.
            int coinCount = UnityEngine.Random.Range(1, 3);
            int nextSeed = UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1);
            UnityEngine.Random.state = old_state;

            yield return new WaitForSeconds(0.2f);
            for (int i = 0; i < coinCount; ++i)
            {
                // If the companion is gone after the wait, no coins drop.
                if (godOfWeathObj != null)
                {
                    ddSystem.itemDropSys.coin_dropSys.GetCoin(godOfWeathObj.transform.localPosition);
                }
            }
            if ((Owner != null) && Owner.IsOwner)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Lucky_Angel);
            }
            if (IsOwner)
            {
                Sync_Seed = nextSeed;
            }
        }
        void OnEventGetMoneyEffect()
        {
            if (godOfWeathObj == null)
            {
                return;
            }
            var getMoneyEffect = ddSystem.effectsMgr.getEffectByName("getMoneyEffect");
            getMoneyEffect.transform.parent = godOfWeathObj.transform;
            Vector3 rd_pos = Vector3.zero;
            rd_pos.x = UnityEngine.Random.Range(-0.5f, 0.5f);
            rd_pos.z = UnityEngine.Random.Range(-0.5f, 0.5f);
            getMoneyEffect.transform.localPosition = rd_pos;
            ddSystem.audioMgr.playSoundEffect(AudioCategory.Potion_Powerful.ToString(), false, false, true);

        }
        protected override void StopEffect()
        {
            // Returns early when the potion is not in use, so a second call does not clear the
            // flag or dismiss the companion again.
            if (!IsUsing)
            {
                return;
            }
            base.StopEffect();
            Owner.isHadWeathltyPotion = false;
            if (null != godOfWeathObj)
            {
                godOfWeathObj.GetComponent<GodOfWeathCtrl>().Disappear();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Only a picked-up potion with a live owner stops its effect when it is destroyed.
            if (isPickup && Owner != null)
            {
                StopEffect();
            }
        }
    }
}
