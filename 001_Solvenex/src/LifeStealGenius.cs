/*
 * Gives the owning hero a chance to regain a share of max HP when a monster it killed dies or when
 * a boss is killed. TakeEffect stores the hero and subscribes to the boss-killed and enemy-killed
 * subjects. onNotify filters the events and calls MonsterDead, which rolls against recover_prob
 * for the current level, and only the owning client of a living hero heals. From game round 2
 * onward the level cap rises to 7, and Intro shows the next and current probabilities.
 */
using System;
using Photon.Pun;
using UnityEngine;
using System.Collections.Generic;

namespace Solvenex
{
    public class LifeStealGenius : Genius, Observer
    {
        /// <summary>
        /// Percent of max HP restored on each successful roll.
        /// </summary>
        public int recover_hp_percent = 1;
        /// <summary>
        /// Chance in percent per level, indexed by Level - 1.
        /// </summary>
        public List<int> recover_prob;

        private Hero owner;

        protected override void Start()
        {
            base.Start();
        }

        [OPS.Obfuscator.Attribute.DoNotRename]
        public override void TakeEffect(Hero h)
        {
            base.TakeEffect(h);
            owner = h;
            
            // Subscribes on every TakeEffect call; ClearSelfFromSub removes both subscriptions on
            // destroy.
            BossKilledSub.GetInstance().addObserver(this);
            EnemyKilledSub.getSingleton().addObserver(this);
        }


        public void onNotify(ObEvent obEvent)
        {
            MonsterValue deadMonsterVal = null;

            switch (obEvent.type)
            {
                case ObEventType.MonsterKilled:
                    {
                        if (obEvent.obj == null)
                            return;

                        deadMonsterVal = (MonsterValue)obEvent.obj;
                        if (owner == null)
                            return;

                        // Only kills credited to this hero's name count.
                        if (deadMonsterVal != null)
                        {
                            if (deadMonsterVal.attaker_name != owner.name)
                                return;

                        }

                        MonsterDead();
                    }
                    break;

                // Boss kills count no matter who dealt the final blow.
                case ObEventType.BossKilled:
                    {
                        if (owner == null)
                            return;
                        MonsterDead();
                    }
                    break;
            }
        }



        public override string Intro
        {
            get
            {
                int cur_prob = Level == 0 ? 0 : recover_prob[Level - 1];
                int max_prob = Level >= MaxLevel ? recover_prob[MaxLevel - 1] : recover_prob[Level];
                string full = string.Format(base.Intro, max_prob, cur_prob);
                if (Level >= MaxLevel)
                {
                    string[] strArrTmp = full.Split('\n');
                    full = "";
                    for (int i = 0; i < strArrTmp.Length; i++)
                    {
                        if (i == 1)
                            continue;
                        full += strArrTmp[i] + "\n";
                    }
                }

                return full;
            }
        }


        void MonsterDead()
        {
            if (owner == null)
                return;

            // Only the client that owns the hero applies the heal.
            if (!owner.IsOwner)
                return;

            if (!owner.IsAlive)
                return;


            // Random.Range(0, 100) yields 0 to 99, so a value of 25 succeeds 25 times in 100.
            if (UnityEngine.Random.Range(0, 100) < recover_prob[Level - 1])
            {
                // Truncated share of max HP; 1 percent of 250 is 2.5, which recovers 2.
                int recover_hp = (int)((owner.propertiesInspector.maxHp * recover_hp_percent / 100.0f));
                owner.RecoverHp(recover_hp);
            }
        }

        public override void GameRoundUp(int gameRound)
        {
            base.GameRoundUp(gameRound);

            // From round 2 the cap is raised to 7.
            if (gameRound >= 2)
            {
                MaxLevel = 7;
            }
        }

        void OnDestroy()
        {
            ClearSelfFromSub();
        }


        public void ClearSelfFromSub()
        {
            EnemyKilledSub.getSingleton().removeObserver(this);
            BossKilledSub.GetInstance().removeObserver(this);
        }

    }
}
