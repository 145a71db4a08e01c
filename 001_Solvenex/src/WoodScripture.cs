/*
 * A passive treasure that, every 15 seconds while it has an owner, stops one nearby monster from
 * moving for 3 seconds. Update counts the cooldown down and calls OnTriggerEffect. That method
 * picks the target with getRandomMonster under Unity's random generator seeded from
 * props.Sync_Seed, so clients holding the same seed and the same monster list pick the same
 * monster; the owning client then draws the next seed. SummonCirrusBuff_Process attaches the
 * visuals, blocks movement and restores it after the wait. When no monster layer or eligible
 * monster exists, the cooldown is set to 5 seconds for a retry.
 */
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class WoodScripture : PropTreasure
    {
        private bool _isBuff = true;
        private float _buffCD = 15;
        public GameObject _cirrus;
        public GameObject _effect;

        private bool isTriggerEffect = false;

        private void Update()
        {
            if (isTriggerEffect == false)
            {
                // The countdown only advances while no trigger is marked. If it reaches zero while
                // the item has no owner, OnTriggerEffect returns early, and because _buffCD stays
                // at or below zero it is called again every frame.
                _buffCD -= Time.deltaTime;
                if (_buffCD <= 0)
                {
                    OnTriggerEffect(true);
                }
            }
            else
            {
                isTriggerEffect = false;
            }
        }

        protected override void PickUp()
        {
            base.PickUp();
            isTriggerEffect = false;
        }

        private void OnTriggerEffect(bool trigger)
        {
            if (null == props.Owner) return;

            if (_buffCD == 0 && isTriggerEffect)
            {
                return;
            }

            if (isTriggerEffect != trigger)
            {
                isTriggerEffect = trigger;
                if (ddSystem.stageCtrl.cur_stage.monster_layer == null)
                {
                    // With no monster layer, the retry comes in 5 seconds instead of the full 15.
                    _buffCD = 5;
                    isTriggerEffect = false;
                    return;
                }

                //保存当前随机状态
                var curState = Random.state;
                // Saving and restoring Random.state keeps this seeded draw from disturbing other
                // users of the global generator.
                Random.InitState(props.Sync_Seed);
                var tempMonster = getRandomMonster();

                #region 主机复制种子
                if (props.IsOwner)
                {
                    // Only the owner advances the seed, drawing it from the seeded sequence right
                    // after the pick.
                    props.Sync_Seed = Random.Range(int.MinValue + 1, int.MaxValue - 1);   //更新种子
                }
                #endregion

                Random.state = curState;
                if (tempMonster == null)
                {
                    _buffCD = 5;
                    isTriggerEffect = false;
                    return;
                }
                
                Monster monster = tempMonster.GetComponent<Monster>();
                StartCoroutine(SummonCirrusBuff_Process(monster));

                isTriggerEffect = false;
                _buffCD = 15;
            }
        }

        private Transform getRandomMonster()
        {
            Transform monster_layer = ddSystem.stageCtrl.cur_stage.monster_layer;
            if (monster_layer.childCount <= 0)
            {
                return null;
            }

            List<Transform> monsters = new List<Transform>();
            for (int i = 0; i < monster_layer.childCount; i++)
            {
                Transform temp = monster_layer.GetChild(i);
                MonsterAI aI = temp.GetComponent<MonsterAI>();
                if (aI != null && aI.gameObject.activeSelf)
                {
                    // A candidate must be active, below y 100 and under 9 units from the owner. It
                    // must also have a MonsterAnim that is not in the born, unactivated or die
                    // state, and not be one of the four excluded AI types.
                    if (aI.transform.position.y >= 100)
                    {
                        continue;
                    }
                    var diss = MyMath.Distance(props.Owner.transform.position, temp.position);
                    if (diss >= 9) continue;
                    MonsterAnim anim = aI.GetComponent<MonsterAnim>();
                    if (anim != null)
                    {
                        if (anim.isNotInState("born") && anim.isNotInState("unactivated") && anim.isNotInState("die") && !(aI is AI_Worm) && !(aI is AI_MoleShark) && !(aI is AI_Spider_Egg) && !(aI is AI_Spider_Egg_InScene))
                        {
                            monsters.Add(temp);
                        }
                    }
                }
            }

            if (monsters.Count <= 0)
            {
                return null;
            }
            // The int overload of Random.Range excludes the upper bound, giving an index from 0 to
            // Count-1.
            return monsters[Random.Range(0, monsters.Count)];
        }

        private IEnumerator SummonCirrusBuff_Process(Monster monster)
        {
            GameObject cirrus = Instantiate(_cirrus, monster.transform);
            var effect = Instantiate(_effect, props.Owner.transform);
            cirrus.transform.position += new Vector3(0, -0.1f, 0);
            monster.CanNotMove();
            yield return new WaitForSeconds(3);
            monster.CanMove();
        }

    }
}
