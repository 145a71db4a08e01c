/*
 * Ranged cyclops that carries one of four throwable variants and uses the matching bullet prefab
 * as its extra damage object. 0.2 s after Start, the master client broadcasts a random seed. Every
 * client seeds Random with it, so all of them pick the same variant, show its model and assign its
 * prefab. Movement keeps a middle distance and attacks when level with the hero. Save state
 * records which model is visible and the prefab name, and restore maps that name back to one of
 * the four prefab fields.
 */
using UnityEngine;
using Photon.Pun;
using System.Collections;
using OPS.Obfuscator.Attribute;
using DrareRix;
using ND;

namespace Solvenex
{
    public class AI_Cyclops_Stone : AI_Cyclops_Basic
    {
        public Transform rock;
        public Transform crystal_purple;
        public Transform crystal_blue;
        public Transform christmasPresent;


        public GameObject bullet_rock_prefab;
        public GameObject bullet_crystalP_prefab;
        public GameObject bullet_crystalB_prefab;
        public GameObject bullet_christmasPresent_prefab;

        Extra_DamageObject m_extraObj;
        /// <summary>
        /// Values 0 to 2 are chosen by the seeded roll; ChristmasPresent is used only when
        /// IsChristmas returns true.
        /// </summary>
        enum Atk_Type
        {
            Crystal_Blue = 0,
            Crystal_Purple,
            Rock,
            ChristmasPresent,
        }

        protected override void Start()
        {
            base.Start();

            m_extraObj = GetComponent<Extra_DamageObject>();

            StartCoroutine(PickRandomAtkTypeDelay());

        }


        [PunRPC]
        protected void OnEventPickRandomAtkType(int seed)
        {
            if (IsChristmas() == false)
            {
                // All clients receive the same seed, so Random.Range returns the same value
                // everywhere and every copy shows the same variant. Range(0, 3) yields 0, 1 or 2.
                Random.InitState(seed);
                int t = Random.Range(0, 3);

                if (t == 0)
                {
                    RpcPickAtkType(Atk_Type.Crystal_Blue);
                }
                else if (t == 1)
                {
                    RpcPickAtkType(Atk_Type.Crystal_Purple);
                }
                else
                {
                    RpcPickAtkType(Atk_Type.Rock);
                }

            }
            else
            {
                RpcPickAtkType(Atk_Type.ChristmasPresent);
            }
        }
        /// <summary>
        /// Uses the local machine's clock. For a window that stays within one year, months outside
        /// start..end are rejected. For a window that wraps the year end, months strictly between
        /// end and start are rejected. Then days before the start day in the start month, or after
        /// the end day in the end month, are rejected.
        /// </summary>
        private bool IsChristmas()
        {
            bool isInDateRange = true;
            int dateStartMonth = 12;
            int dateStartDay = 22;
            int dateEndMonth = 12;
            int dateEndDay = 30;

            int curDay = System.DateTime.Now.Day;
            int curMonth = System.DateTime.Now.Month;

            if (dateStartMonth > dateEndMonth)
            {
                if (curMonth > dateEndMonth && curMonth < dateStartMonth)
                {
                    isInDateRange = false;
                }
            }
            else
            {
                if (curMonth < dateStartMonth || curMonth > dateEndMonth)
                {
                    isInDateRange = false;
                }
            }

            if (curMonth == dateStartMonth && curDay < dateStartDay)
            {
                isInDateRange = false;
            }

            if (curMonth == dateEndMonth && curDay > dateEndDay)
            {
                isInDateRange = false;
            }

            return isInDateRange;
        }



        IEnumerator PickRandomAtkTypeDelay()
        {
            // The pick is delayed 0.2 s after Start instead of running during it.
            yield return new WaitForSeconds(0.2f);
            EvtPickRandomAtkType();
        }

        protected override void resetTarget()
        {
            base.resetTarget();

            if (attack_target == null)
            {
                attack_target = MyAI.getNearestTransform(hero_layer.transform, transform, 9f);

            }
            else
            {
                // Once a target exists, it may switch to a random discovered hero within 5;
                // otherwise the current target stays.
                Transform discovered_target = MyAI.getRandomTransformDiscovered(hero_layer.transform, transform, 5f);
                if (discovered_target != null)
                {
                    attack_target = discovered_target;
                }
            }
        }

        protected override void discoverTarget()
        {
            base.discoverTarget();

            reset_target_time = 2;
        }

        protected override void move()
        {
            base.move();

            // Idle choice: 10% rest; otherwise it approaches above 6, backs off below 3 and
            // circles between the two, keeping a middle distance.
            if (m_moveType == MonsterMoveType.None)
            {
                if (Random.Range(0, 10) == 0)
                {
                    beginRest(Random.Range(0.3f, 1.2f));
                }
                else if (dist_2_target > 6f)
                {
                    beginMoveToTargetYPrefered(2, 5, 4);
                }
                else if (dist_2_target < 3f)
                {
                    beginMoveAwayTargetXAwayYNear(Random.Range(1f, 2));
                }
                else
                {
                    beginMoveAroundForTargetOneSideAnotherWay(2, 5, 0.12f);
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

            if (doAttack
                && dist_2_target < monster.AttackDis
                && diff_y_abs < 0.2f
                && diff_x_abs > 1.5f
                && monsterAnim.isCanAtk())
            {
                doAttack = false;

                turnToTarget();

                monsterAnim.attack0();

                // 40% chance to rest after throwing.
                if (Random.Range(0, 10) < 4)
                {
                    beginRest(Random.Range(0.3f, 1));
                }
            }
        }

        [DoNotRename]
        private void EvtPickRandomAtkType()
        {
            if (PhotonNetwork.IsMasterClient == false)
            {
                return;
            }

            // Only the master draws the seed; the range keeps it away from the int extremes.
            photonView.RPC("OnEventPickRandomAtkType", RpcTarget.All, Random.Range(System.Int32.MinValue + 1, System.Int32.MaxValue - 1));
        }

        /// <summary>
        /// Each case activates exactly one of the four models and points the extra damage object at
        /// the bullet prefab that matches it.
        /// </summary>
        private void RpcPickAtkType(Atk_Type t)
        {
            switch (t)
            {
                case Atk_Type.Crystal_Blue:
                    {
                        crystal_blue.gameObject.SetActive(true);
                        crystal_purple.gameObject.SetActive(false);
                        rock.gameObject.SetActive(false);
                        christmasPresent.gameObject.SetActive(false);

                        m_extraObj.extra_damageObject = bullet_crystalB_prefab;
                    }
                    break;
                case Atk_Type.Crystal_Purple:
                    {
                        crystal_blue.gameObject.SetActive(false);
                        crystal_purple.gameObject.SetActive(true);
                        rock.gameObject.SetActive(false);
                        christmasPresent.gameObject.SetActive(false);

                        m_extraObj.extra_damageObject = bullet_crystalP_prefab;
                    }
                    break;
                case Atk_Type.Rock:
                    {
                        crystal_blue.gameObject.SetActive(false);
                        crystal_purple.gameObject.SetActive(false);
                        rock.gameObject.SetActive(true);
                        christmasPresent.gameObject.SetActive(false);

                        m_extraObj.extra_damageObject = bullet_rock_prefab;
                    } 
                    break;
                case Atk_Type.ChristmasPresent:
                    {
                        crystal_blue.gameObject.SetActive(false);
                        crystal_purple.gameObject.SetActive(false);
                        rock.gameObject.SetActive(false);
                        christmasPresent.gameObject.SetActive(true);

                        m_extraObj.extra_damageObject = bullet_christmasPresent_prefab;
                    }
                    break;
            }
        }


        //===============================================
        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("rock.activeSelf", rock.gameObject.activeSelf);
            saveDict.SetAttribute("crystal_purple.activeSelf", crystal_purple.gameObject.activeSelf);
            saveDict.SetAttribute("crystal_blue.activeSelf", crystal_blue.gameObject.activeSelf);
            saveDict.SetAttribute("christmasPresent.activeSelf", christmasPresent.gameObject.activeSelf);

            // Saves the prefab by name, converted with ParseToLudeoNull, because RestoreState
            // matches names rather than object references.
            saveDict.SetAttribute("m_extraObj.extra_damageObject.name", m_extraObj.extra_damageObject.name.ParseToLudeoNull());
                     
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
           

            bool b1; saveDict.TryGetAttribute("rock.activeSelf", out b1);
            rock.gameObject.SetActive(b1);

            bool b2; saveDict.TryGetAttribute("crystal_purple.activeSelf", out b2);
            crystal_purple.gameObject.SetActive(b2);

            bool b3; saveDict.TryGetAttribute("crystal_blue.activeSelf", out b3);
            crystal_blue.gameObject.SetActive(b3);

            bool b4; saveDict.TryGetAttribute("christmasPresent.activeSelf", out b4);
            christmasPresent.gameObject.SetActive(b4);

            string name;
            saveDict.TryGetAttribute("m_extraObj.extra_damageObject.name", out name);
            name = name.ParseFromLudeoNull();

            // Compared against each prefab field in turn; if no name matches, the currently
            // assigned prefab is left unchanged.
            if (name == bullet_crystalB_prefab.name)
            {
                m_extraObj.extra_damageObject = bullet_crystalB_prefab;
            }
            else if(name == bullet_crystalP_prefab.name)
            {
                m_extraObj.extra_damageObject = bullet_crystalP_prefab;
            }
            else if (name == bullet_rock_prefab.name)
            {
                m_extraObj.extra_damageObject = bullet_rock_prefab;
            }
            else if (name == bullet_christmasPresent_prefab.name)
            {
                m_extraObj.extra_damageObject = bullet_christmasPresent_prefab;
            }


        }


    }
}
