/*
 * Steers a shielded skull that turns into a Bronze warrior. On the master client, either death or
 * accumulated hit hardness reaching hardValue_forShield spawns a networked warrior from
 * BronzeWarrior_prefab. The warrior is placed on this object's parent and position, plays
 * "beAttackedA" and copies the facing, and then this object breaks. isCastWarrior limits this to
 * one spawn. Between spawns, it moves and attacks like the warrior.
 */
using UnityEngine;
using Photon.Pun;
using DrareRix;

namespace Solvenex
{
    public class AI_Skull_BronzeGuard : AI_Skull_Basic
    {
        public GameObject BronzeWarrior_prefab;
        bool isCastWarrior;
        /// <summary>
        /// Hardness threshold; raised by 1.5 with more than one hero and truncated to int, so 10
        /// becomes 15 and 11 becomes 16.
        /// </summary>
        public int hardValue_forShield;
        /// <summary>
        /// Running sum of hardness reported through CreatureBeAttackedHardValue; it is compared
        /// with the threshold in Update.
        /// </summary>
        int hardValue_total;
        
        protected override void Start()
        {
            base.Start();
            if (ddSystem.heros.Count > 1)
            {
                hardValue_forShield = (int)(hardValue_forShield * 1.5f);
            }
        }
        protected override void resetTarget()
        {
            base.resetTarget();
            if (null == attack_target)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 8);
            }
            else
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 18);
            }
        }
        protected override void Update()
        {
            // Death check runs before base.Update, and the hardness check after it. Only the
            // master client spawns, so the warrior exists once on the network.
            if (false == isCastWarrior && PhotonNetwork.IsMasterClient)
            {
                if (monster.IsAlive == false && monster.propertiesInspector.CurrentHp <= 0)
                {
                    isCastWarrior = true;

                    hardValue_total = 0;
                    // Created at (50,50,0) and then moved to this object's position once
                    // reparented.
                    GameObject bronzewarrior = PunGameLobbyCtrl.InstantiateMasterObject(BronzeWarrior_prefab.name,new Vector3( 50,50,0),Quaternion.identity,0,null);
                    bronzewarrior.transform.parent = transform.parent;
                    bronzewarrior.transform.position = transform.position;
                    bronzewarrior.GetComponent<Animator>().CrossFade("beAttackedA",0.1f);
                    bronzewarrior.GetComponent<Monster>().changeDir(monster.getDir());
                    GetComponent<BreakableEntity>().Break(monster.getDir(), 1);
                }
            }
            base.Update();
            if (false == isCastWarrior && PhotonNetwork.IsMasterClient)
            {
                if (hardValue_total >= hardValue_forShield)
                {
                    isCastWarrior = true;

                    hardValue_total = 0;
                    GameObject bronzewarrior = PunGameLobbyCtrl.InstantiateMasterObject(BronzeWarrior_prefab.name,new Vector3( 50,50,0),Quaternion.identity,0,null);
                    bronzewarrior.transform.parent = transform.parent;
                    bronzewarrior.transform.position = transform.position;
                    bronzewarrior.GetComponent<Animator>().CrossFade("beAttackedA",0.1f);
                    bronzewarrior.GetComponent<Monster>().changeDir(monster.getDir());
                    GetComponent<BreakableEntity>().Break(monster.getDir(), 1);
                }
            }
        }

        protected override void move()
        {
            base.move();
            if (m_moveType == MonsterMoveType.None)
            {
                // One roll picks the branch. rand 0 rests. When farther than 2, 1–5 approach along
                // y and 6–9 use the three-way move. Closer than 2, 1–3 back off, 4–7 circle and
                // 8–9 rest.
                int rand_num = Random.Range(0, 10);
                if (rand_num == 0)
                {
                    beginRest(Random.Range(0.5f, 1.5f));
                }
                else
                {
                    if (dist_2_target > 2)
                    {
                        if (rand_num < 6)
                        {
                            beginMoveToTargetYPrefered(4,5,1.2f);
                        }
                        else
                        {
                            beginMoveToTargetThreeWay(6,2.5f);
                        }
                    }
                    else
                    {
                        if (rand_num < 4)
                        {
                            beginMoveAwayForTarget(Random.Range(1f, 2f),4,0.2f);
                        }
                        else if (rand_num < 8)
                        {
                            beginMoveToAround(Random.Range(0.5f, 2f), 4, 3);
                        }
                        else
                        {
                            beginRest(Random.Range(0.5f, 1f));
                        }
                    }
                }
            }
            if (monster.moveHandler.isBlock())
            {
                beginBlockMove(2);
            }
        }

        protected override void attack()
        {
            base.attack();
            // After a random 50/50 attack it always rests 0.2–1 s.
            if (doAttack && dist_2_target < monster.AttackDis && diff_y_abs < 0.3f && monsterAnim.isCanAtk())
            {
                doAttack = false;
                turnToTarget();
                if (Random.Range(0, 10) < 5)
                {
                    monsterAnim.attack0();
                }
                else
                {
                    monsterAnim.attack1();
                }
                beginRest(Random.Range(0.2f, 1f));
            }
        }
        void CreatureBeAttackedHardValue(int hard_value)
        {
            // No clamp or reset here; the total is cleared only when the warrior is spawned.
            hardValue_total += hard_value;
        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("isCastWarrior", isCastWarrior);
            saveDict.SetAttribute("hardValue_total", hardValue_total);
        }
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("isCastWarrior", out isCastWarrior);
            saveDict.TryGetAttribute("hardValue_total", out hardValue_total);
        }
    }
}
