/*
 * Curses the drinker so that at each randomly spaced tick there is a chance to lose a tenth of
 * their money plus one, and spawns a companion figure behind them. Drinking first rolls a seeded
 * resistance check. It then clears other active potions of this type, its strong variant and
 * Weatlthy_Potion before applying the curse. Ticks use a shared seed, so every client rolls the
 * same interval and chance.
 */
using UnityEngine;

namespace Solvenex {
    public class ImpoverishmentPotion : Potion {
        public int money_drop_prob = 50;
        public int drop_money_prob = 10;
        public GameObject GodOfPoor_prefab;


        GameObject godOfPoorObj;
        protected override void Start() {
            base.Start();
        }

        protected override void DrinkPotion(int seed) {
            if (Owner == null) {
                return;
            }
            // 抵抗类物品
            Random.State state = Random.state;
            // Seeding with the passed seed gives every client the same roll, and restoring the
            // saved state leaves other users of UnityEngine.Random unaffected. The drink is
            // resisted when the roll (0..99) is below the owner's resist percent, so a percent of
            // 30 resists rolls 0 to 29.
            Random.InitState(seed);
            int prob = Random.Range(0, 100);
            Random.state = state;
            if (prob < Owner.badPotionResistPercent) {
                ShowResistDrinkTips();
                return;
            }
            // end 抵抗类物品

            isUsing = false;
            // 清除所有相关物品
            ddSystem.bagMgr.GetBagSystem(Owner.NetId).CleanUsingPotionByType(Potion.PotionType.Potion_of_Impoverishment);
            ddSystem.bagMgr.GetBagSystem(Owner.NetId).CleanUsingPotionByType(Potion.PotionType.Strong_Impoverishment_potion);
            ddSystem.bagMgr.GetBagSystem(Owner.NetId).CleanUsingPotionByType(Potion.PotionType.Weatlthy_Potion);

            // isUsing stays false during the three cleanups above, so if they reach this potion
            // its guarded StopEffect returns early. It is restored here before the curse begins.
            isUsing = true;
            if (Owner.IsAlive)
                Owner.Talking(GetUseDialog());
            godOfPoorObj = Instantiate(GodOfPoor_prefab);
            Vector3 pos = Owner.transform.position;
            // Places the figure half a unit opposite the owner's getDir direction.
            pos.x -= Owner.getDir()*0.5f;
            godOfPoorObj.transform.position = pos;
            godOfPoorObj.GetComponent<GodOfWeathCtrl>().owner = Owner;

            base.DrinkPotion(seed);
        }

        float takeEffectInterVal = 3;

        [OPS.Obfuscator.Attribute.DoNotRenameAttribute]
        protected override void TakeEffect() {
            if (Owner.Update_To_Next_Stage) {
                return;
            }// 判断是不是要进入下个关卡
            Random.State state = Random.state;

            Random.InitState(Sync_Seed);
            // The wait before the next tick is redrawn on each tick, between 1.8 and 3 seconds.
            takeEffect_interval = Random.Range(0.6f * takeEffectInterVal, takeEffectInterVal);

            float prob = Random.Range(0, 100);
            if (IsOwner) {
                // Only the owning client picks the next seed.
                Sync_Seed = Random.Range(-2147483647, 2147483646);
            }
            Random.state = state;
            BagSystem bagSystem = ddSystem.bagMgr.GetBagSystem(Owner.NetId);
            int money = bagSystem.GetMoney();
            // Money 45 gives 45 * 10 / 100 + 1 = 5 by integer division; with 0 money the cost is 1
            // and the check below fails, so nothing drops.
            int moneyForDrop = money*drop_money_prob/100 + 1;
            if (money >= moneyForDrop && prob < money_drop_prob) {
                bagSystem.AddMoneyOnServer(-moneyForDrop);
                OnEventDropMoney();
            }
            if (Owner != null && Owner.IsOwner) {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Give_Me_the_Money_Back);
            }

        }

        private void OnEventDropMoney() {
            ShowEffect();
        }

        protected override void StopEffect() {
            if (!IsUsing) {
                return;
            }
            base.StopEffect();
            if (godOfPoorObj != null) {
                godOfPoorObj.GetComponent<GodOfWeathCtrl>().Disappear();
            }
        }

        /// <summary>
        /// base.OnDestroy already calls StopEffect, and this second call does nothing once isUsing
        /// has been cleared.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            if (isPickup && Owner != null) {
                StopEffect();
            }
        }
    }
}
