/*
 * A networked summon that, once set up, attaches copies of the _cirrus prefab to monsters in the
 * current stage's monster layer. Outside boss scenes, each eligible ordinary monster gets a fresh
 * vine child, and any vine already there is removed first. In boss scenes it picks a single boss:
 * by name on level6_boss, the only child when the layer has one, or one drawn from Sync_Seed among
 * the living bosses. SummonCirrus_Process then spawns six vines on that boss and deals a small
 * random hit with each. Buff variants and restored summons skip all of this.
 */
using UnityEngine;
using System.Collections;
using Photon.Pun;
using System.Collections.Generic;

namespace Solvenex
{
    public class WoodKnight_SummonCirrus : ExtraObjInNet
    {
        [SerializeField] GameObject _cirrus;
        /// <summary>
        /// Written into the DamageInfo of noumenon/damageObject at Start, and also used as the
        /// centre of each hit in SummonCirrus_Process.
        /// </summary>
        public int m_damage = 20;
        private float _imprison_timer = 0;
        [SerializeField] private bool _is_Buff;

        protected override void Start()
        {
            base.Start();
            transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = m_damage;
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            // Buff variants and restored summons, which have already cast, do nothing beyond the base setup.
            if (_is_Buff || isRestored) return;
            Transform monster_layer = ddSystem.stageCtrl.cur_stage.monster_layer;
            // Scene names containing "boss" take the boss branches. All other scenes only vine
            // ordinary monsters.
            if (SceneManagerHelper.ActiveSceneName.Contains("boss"))
            {
                // A layer with more than one child takes the multi-target path; otherwise its
                // first child is treated as the boss.
                if (monster_layer.childCount > 1)
                {
                    if (SceneManagerHelper.ActiveSceneName.Contains("level6_boss"))
                    {
                        // Only one of the two named bosses is targeted. DeathSpirit is chosen
                        // while both its x and y are under 500, and otherwise
                        // DeathSpiritFinal_Monster under the same test. The return after this
                        // block skips the generic boss and minion handling.
                        if (monster_layer.Find("DeathSpirit").position.x < 500 && monster_layer.Find("DeathSpirit").position.y < 500)
                        {
                            BossAI monster = monster_layer.Find("DeathSpirit").GetComponent<BossAI>();
                            if (monster != null && monster.gameObject.activeSelf && monster.transform.position.y < 100)
                            {
                                var monsterAnim = monster.GetComponent<MonsterAnim>();
                                if (monsterAnim != null && monsterAnim.isNotInState("born") && monsterAnim.isNotInState("unactivated") && monsterAnim.isNotInState("die"))
                                {
                                    StartCoroutine(SummonCirrus_Process(monster));
                                }
                            }
                        }
                        else if (monster_layer.Find("DeathSpiritFinal_Monster").position.x < 500 && monster_layer.Find("DeathSpiritFinal_Monster").position.y < 500)
                        {
                            BossAI monster = monster_layer.Find("DeathSpiritFinal_Monster").GetComponent<BossAI>();
                            if (monster != null && monster.gameObject.activeSelf && monster.transform.position.y < 100)
                            {

                                var monsterAnim = monster.GetComponent<MonsterAnim>();
                                if (monsterAnim != null && monsterAnim.isNotInState("born") && monsterAnim.isNotInState("unactivated") && monsterAnim.isNotInState("die"))
                                {
                                    StartCoroutine(SummonCirrus_Process(monster));
                                }
                            }
                        }
                        return;
                    }
                    List<Transform> monster_child = new List<Transform>();
                    List<Transform> boss_child = new List<Transform>();
                    // Only living Monster children below y 50 are sorted. Those with a BossAI go
                    // to boss_child, and the rest go to monster_child.
                    for (int idx = 0; idx < monster_layer.childCount; ++idx)
                    {
                        Transform monster_Transform = monster_layer.GetChild(idx);
                        Monster monster = monster_Transform.GetComponent<Monster>();
                        if (monster != null && monster.IsAlive && monster_Transform.position.y < 50)
                        {
                            if(monster_Transform.GetComponent<BossAI>())
                            {
                                boss_child.Add(monster_Transform);
                            }
                            else
                            {
                                monster_child.Add(monster_Transform);
                            }
                        }
                    }
                    foreach (Transform monster_Transform in monster_child)
                    {
                        MonsterAI monster = monster_Transform.GetComponent<MonsterAI>();
                        if (monster != null && monster.gameObject.activeSelf && monster.transform.position.y < 100)
                        {
                            var monsterAnim = monster.GetComponent<MonsterAnim>();
                            // A candidate must be active, below y 100, past born, not unactivated
                            // or dying, and not one of the five listed AI types.
                            if (monsterAnim != null && monsterAnim.isNotInState("born") && monsterAnim.isNotInState("unactivated") && monsterAnim.isNotInState("die")
                                && !(monster is AI_Worm) && !(monster is AI_MoleShark) && !(monster is AI_Spider_Egg) && !(monster is AI_Spider_Egg_InScene) && !(monster is AI_Bat))
                            {
                                // Finding an existing vine by the prefab name works because
                                // "(Clone)" is stripped from each new copy's name. An old vine has
                                // its coroutines stopped and is destroyed before the new one is
                                // made.
                                Transform alreadyExistCirrus = monster.transform.Find(_cirrus.name);
                                if (alreadyExistCirrus != null)
                                {
                                    WoodKnight_Cirrus_Player PreCirrus = alreadyExistCirrus.GetComponent<WoodKnight_Cirrus_Player>();
                                    if (PreCirrus != null)
                                    {
                                        Debug.LogWarning("Exit cirrus");
                                        PreCirrus.StopAllCoroutines();
                                        PreCirrus.DestorySelf();
                                    }
                                }
                                GameObject cirrus = Instantiate(_cirrus, monster.transform);
                                cirrus.transform.name = cirrus.transform.name.Replace("(Clone)", "");
                                // Lowered by 0.1 in world space. A clone carrying
                                // WoodKnight_Cirrus_Player later sets its own local position to
                                // (0, -0.1) in its Start.
                                cirrus.transform.position += new Vector3(0, -0.1f);
                            }
                        }
                    }
                    //按照随机数表选择怪物
                    var rngbackup = Random.state;
                    // Seeding from Sync_Seed and then restoring the saved state leaves the global
                    // random sequence as it was; the boss is picked from Sync_Seed before the owner
                    // rolls the next seed, so every client picks the same boss.
                    Random.InitState(Sync_Seed);
                    // With three bosses this gives an index from 0 to 2. The index is drawn before
                    // the empty check below, which returns before the index is used.
                    int rng = Random.Range(0, boss_child.Count);
                    if (IsOwner)
                    {
                        // Only the owner rolls the seed for the next pick.
                        Sync_Seed = Random.Range(-int.MaxValue, int.MaxValue - 1);
                    }
                    Random.state = rngbackup;
                    if (boss_child.Count == 0)
                    {
                        return;
                    }
                    BossAI boss = boss_child[rng].GetComponent<BossAI>();
                    if (boss != null && boss.gameObject.activeSelf && boss.transform.position.y < 50)
                    {
                        // A DemonLord boss is vined only while it is in its Walk state.
                        if (boss is AI_Boss_DemonLord && (boss as AI_Boss_DemonLord).State != AI_Boss_DemonLord.BossState.Walk)
                        {
                            return;
                        }
                        var monsterAnim = boss.GetComponent<MonsterAnim>();
                        if (monsterAnim != null && monsterAnim.isNotInState("born") && monsterAnim.isNotInState("unactivated") && monsterAnim.isNotInState("die"))
                        {
                            StartCoroutine(SummonCirrus_Process(boss));
                        }
                    }
                }
                else
                {
                    #region 猎魂召唤物
                    // With a single child, it is used as the boss if it has a BossAI, is active,
                    // is below y 50 and is not in born, unactivated or die.
                    BossAI boss = monster_layer.GetChild(0).GetComponent<BossAI>();
                    if (boss != null && boss.gameObject.activeSelf && boss.transform.position.y < 50)
                    {
                        var monsterAnim = boss.GetComponent<MonsterAnim>();
                        if (monsterAnim != null && monsterAnim.isNotInState("born") && monsterAnim.isNotInState("unactivated") && monsterAnim.isNotInState("die"))
                        {
                            StartCoroutine(SummonCirrus_Process(boss));
                        }
                    }
                    #endregion
                }
            }
            else
            {
                // Outside boss scenes, every child is checked with the same filters as the
                // ordinary monsters in the boss branch, with no boss handling.
                for (int idx = 0; idx < monster_layer.childCount; idx++)
                {
                    MonsterAI ai = monster_layer.GetChild(idx).GetComponent<MonsterAI>();
                    if (ai != null && ai.gameObject.activeSelf && ai.transform.position.y < 100)
                    {
                        var monsterAnim = ai.GetComponent<MonsterAnim>();
                        if (monsterAnim != null && monsterAnim.isNotInState("born") && monsterAnim.isNotInState("unactivated") && monsterAnim.isNotInState("die")
                            && !(ai is AI_Worm) && !(ai is AI_MoleShark) && !(ai is AI_Spider_Egg) && !(ai is AI_Spider_Egg_InScene) && !(ai is AI_Bat))
                        {
                            Transform alreadyExistCirrus = ai.transform.Find(_cirrus.name);
                            if (alreadyExistCirrus != null)
                            {
                                WoodKnight_Cirrus_Player PreCirrus = alreadyExistCirrus.GetComponent<WoodKnight_Cirrus_Player>();
                                if (PreCirrus != null)
                                {
                                    Debug.LogWarning("Exit cirrus");
                                    PreCirrus.StopAllCoroutines();
                                    PreCirrus.DestorySelf();
                                }
                            }
                            GameObject cirrus = Instantiate(_cirrus, ai.transform);
                            cirrus.transform.name = cirrus.transform.name.Replace("(Clone)", "");
                            cirrus.transform.position += new Vector3(0, -0.1f);
                        }
                    }
                }                 
            }          
        }

        /// <summary>
        /// Acts only on a Monster flagged m_isBoss; otherwise it just waits for end of frame. The
        /// six rounds run 0.2 seconds apart. In each, a vine is spawned under the boss, then after
        /// 0.1 seconds moved to temp_objs under this object's parent so it no longer follows the
        /// boss, offset by up to 1 in x and 0.3 in y, and the boss takes a hit.
        /// </summary>
        IEnumerator SummonCirrus_Process(BossAI ai)
        {
            Monster _monster = ai.GetComponent<Monster>();
            if (_monster.m_isBoss)
            {
                for (int i = 0; i < 6; i++)
                {
                    GameObject cirrus = Instantiate(_cirrus, _monster.transform);
                    yield return new WaitForSeconds(0.1f);
                    cirrus.transform.SetParent(transform.parent.Find("temp_objs"));
                    Vector3 pos_ofset = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-0.3f, 0.3f), 0);
                    cirrus.transform.position += pos_ofset;
                    // The int overload excludes its maximum, so an m_damage of 20 gives 18 to 21.
                    int randomDamage = Random.Range(m_damage - 2, m_damage + 2);
                    _monster.DamageCalculateByDebuff(randomDamage, null);
                    // The damage number is shown negative, facing opposite the boss's direction.
                    _monster.DamageValueShow(-randomDamage, -_monster.getDir(), false, Vector3.zero, Debuff.DebuffType.None);
                    // The hardness reaction pushes along x opposite the boss's facing.
                    _monster.HardValueHandle(0, 0, new Vector3(-_monster.getDir(), 0, 0), 0.2f, 10, 0.8f);
                    yield return new WaitForSeconds(0.1f);
                }
            }
            yield return new WaitForEndOfFrame();
        }

    }
}
