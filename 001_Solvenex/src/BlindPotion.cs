/*
 * Applies a harmful effect unless a seeded roll resists it. An unresisted drink adds an attack
 * bonus to the owner and, on the owning client only, spawns a BlindCoverCtrl that is told about up
 * to four heroes. Ending the effect fades the cover out and removes the same bonus. An achievement
 * check runs one second after drinking, whether or not the roll was resisted.
 */
using Newtonsoft.Json.Linq;
using OPS.Obfuscator.Attribute;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class BlindPotion : Potion
    {
        public GameObject blind_cover_prefab;
        public int attack_addition = 3;
        private BlindCoverCtrl blind_cover;

        protected override void DrinkPotion(int seed)
        {
            // Same seeded resist roll as the other harmful potions: Unity's global random state is
            // saved and restored, so only seed decides the 0..99 result.
            Random.State temp = Random.state;
            Random.InitState(seed);
            int random = Random.Range(0, 100);
            Random.state = temp;
            if (random < Owner.badPotionResistPercent)
            {
                ShowResistDrinkTips();
            }
            else
            {
                base.DrinkPotion(seed);

                if (Owner.IsOwner)
                {
                    GameObject go = Instantiate(blind_cover_prefab);
                    blind_cover = go.GetComponent<BlindCoverCtrl>();
                    blind_cover.owner = Owner.transform;
                    // Hero indices 0 to 3 fill the cover's four slots; any further heroes are
                    // ignored.
                    for (int i = 0; i < ddSystem.heros.Count; i++)
                    {
                        if (i == 0)
                        {
                            blind_cover.f_player = ddSystem.heros[i].transform;
                        }
                        else if (i == 1)
                        {
                            blind_cover.s_player = ddSystem.heros[i].transform;
                        }
                        else if (i == 2)
                        {
                            blind_cover._3_player = ddSystem.heros[i].transform;
                        }
                        else if (i == 3)
                        {
                            blind_cover._4_player = ddSystem.heros[i].transform;
                        }
                    }
                }

                // Applied on every client, not only the owner's, matching the removal in
                // StopEffect.
                Owner.propertiesInspector.attack += attack_addition;
                Owner.Attribute.Attack += attack_addition;
            }

            StartCoroutine(AchievementDelay());
        }

        IEnumerator AchievementDelay()
        {
            // The owner is checked again after the wait because it may have been destroyed during
            // that second.
            yield return new WaitForSeconds(1.0f);
            //暗夜使命
            if (Owner != null && Owner.IsOwner)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Pitch_Dark);
            }
        }

        protected override void StopEffect()
        {
            if (IsUsing == false)
            {
                return;
            }
            base.StopEffect();
            // The owner may already be gone, and the bonus and cover can only be handled while it
            // exists.
            if (Owner == null)
            {
                return;
            }

            // The cover exists only on the owning client, so other clients skip this step.
            if (Owner.IsOwner && blind_cover != null)
            {
                blind_cover.ToOver();
            }

            Owner.propertiesInspector.attack -= attack_addition;
            Owner.Attribute.Attack -= attack_addition;
        }
    }

}
