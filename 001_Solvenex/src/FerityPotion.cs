/*
 * Turns the drinker into a werewolf or a dog. Only on the owning client, an unseeded roll picks
 * which one, a coroutine is started and drink tips are shown. Each coroutine waits 1.2 s,
 * transforms the owner, waits 1.2 s, has a living owner speak a line, waits 1 s and destroys the
 * potion.
 */
using System.Collections;
using UnityEngine;

namespace Solvenex
{
    public class FerityPotion : Potion
    {//催情药水

        /// <summary>
        /// A roll of 0 to 99 below this value gives a wolf; 85 means 85 of 100 values turn the
        /// drinker into a wolf, the rest into a dog.
        /// </summary>
        public int become_wolf_percent = 85;

        protected override void DrinkPotion(int seed)
        {
            ShowEffect();
            if (Owner.IsOwner)
            {
                // Unlike the seeded rolls elsewhere, this uses the shared Random state directly.
                if (Random.Range(0, 100) < become_wolf_percent)
                {
                    StartCoroutine(BecomeWolf());
                }
                else
                {
                    StartCoroutine(BecomeDog());
                }
                ShowDrinkTips();
            }
        }

        private IEnumerator BecomeWolf()
        {
            yield return new WaitForSeconds(1.2f);
            Owner.becomeWerewolf();
            if (IsOwner)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Full_Moon);
            }

            yield return new WaitForSeconds(1.2f);
            if (Owner.IsAlive)
            {
                // Takes the part of the use dialog before the first '/', then the text after the
                // first ')' in it, up to any second ')'.
                string text = GetUseDialog().Split('/')[0].Split(')')[1];
                Owner.Talking(text, true);
            }

            yield return new WaitForSeconds(1f);
            PotionDestorySelf();
        }

        private IEnumerator BecomeDog()
        {
            yield return new WaitForSeconds(1.2f);
            Owner.becomeAnimal(CharaAnimType.CharaDog);

            yield return new WaitForSeconds(1.2f);
            if (Owner.IsAlive)
            {
                // The dog line uses the part after the first '/' instead, cut the same way.
                string text = GetUseDialog().Split('/')[1].Split(')')[1];
                Owner.Talking(text, true);
            }

            yield return new WaitForSeconds(1f);
            PotionDestorySelf();
        }

    }
}
