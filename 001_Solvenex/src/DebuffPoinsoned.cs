/*
 * A poison debuff. On init it scales its configured damage_value by game round and difficulty.
 * Each takeEffect call deals 2% of the creature's max HP plus one, with a short knockback and a
 * poison tint. A hero is never killed by it: when a hit would reach the hero's current HP, the
 * debuff ends instead.
 */
using UnityEngine;

namespace Solvenex
{
    public class DebuffPoinsoned : Debuff {

        void Awake()
        {
            debuff_type = DebuffType.Poisoned;
        }

        // Use this for initialization
        protected override void Start () {
            base.Start();
        }

        // Update is called once per frame
        protected override void Update () {
            base.Update ();
        }

        public override void debuffOver()
        {
            base.debuffOver();
        }

        protected override bool init()
        {
            if (base.init() == false)
            {
                return false;
            }

            // Round 1 scales damage_value by 0.8. From round 5 on it scales by 1.2 on Nightmare or
            // 1.1 otherwise, rounding up. Rounds 2 to 4 leave it as is. Example: 10 becomes 8, 12
            // or 11.
            int t_round = ddSystem.gameDataMgr.GetGameRound();
            if (t_round == 1) {
                damage_value = Mathf.CeilToInt(damage_value * 0.8f);
            } else if (t_round >= 5) {
                if (GameDifficultyMode.getSingleton().Mode == GameDifficultyMode.DifficultyMode.Nightmare) {
                    damage_value = Mathf.CeilToInt(damage_value * 1.2f);
                } else {
                    damage_value = Mathf.CeilToInt(damage_value * 1.1f);
                }
            }

            if (creature != null)
            {
                // Only a locally owned hero adds one to the Poisonous achievement.
                if (creature.IsOwner)
                {
                    if (creature is Hero)
                    {
                        ddSystem.achievementMgr.SaveAchievementDataInPrefs(AchievementType.Poisonous, 1);
                    }
                }
            }
            
            return true;
        }

        public override void takeEffect()
        {
            base.takeEffect();

            if (creature != null && creature.IsAlive)
            {
                DebufferTrigger();

                // This hit does not use damage_value: maxHp 500 gives (int)(10 + 1) = 11.
                int t_damage_value = (int)(creature.propertiesInspector.maxHp * 0.02f + 1);
                //  不能致命
                if (creature is Hero)
                {
                    // Ends the poison instead of dealing a hit equal to or above the hero's
                    // remaining HP. Monsters have no such guard.
                    if (t_damage_value >= creature.propertiesInspector.CurrentHp)
                    {
                        debuffOver();
                        return;
                    }
                }

                creature.BeAttackedByDebuff(t_damage_value, debuff_type, attacker);
                if (creature != null)
                {
                    // Pushes the creature opposite to the direction it faces.
                    creature.HardValueHandle(0, 0f, new Vector3(-creature.getDir(), 0, 0), 0.2f, 10, 0.8f);
                }
                if (creature != null && creature.GetIsCanBeAttacked())
                {
                    ddSystem.beAttackedColorSys.ctrlBeAttackedColor(creature.transform, ddSystem.beAttackedColorSys.poinsonedColor, ddSystem.beAttackedColorSys.poinsonedColor_duration);
                }
            }
            else
            {
                debuffOver();
            }
        }
    }
}
