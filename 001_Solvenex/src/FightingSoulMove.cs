/*
 * Moves a soul object toward a nearby hero and hands it over. Nothing runs while the soul has a
 * networked view that isn't active. On the first active frame it is reparented to the stage's item
 * layer, its glow is hidden, and movement starts 0.45 s later. After that it targets the nearest
 * living hero within 4 units and flies toward them, faster when farther away. It turns off
 * position sync once it controls movement, and on arrival follows the hero and plays "activate".
 */
using OPS.Obfuscator.Attribute;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solvenex
{
    public class FightingSoulMove : MonoBehaviour
    {

        private DDSystem ddSystem;

        private Soul soul;

        private Animator animator;

        private bool isInit;

        private bool isOver;

        //延迟显示
        private bool isStartMove;

        private Hero hero;


        void Start()
        {

            // Looks up the object named "system" once; Init and findHero depend on ddSystem being
            // set here.
            ddSystem = GameObject.Find("system").GetComponent<DDSystem>();
            soul = GetComponent<Soul>();
            animator = GetComponent<Animator>();
        }

        void Init()
        {
            transform.parent = ddSystem.stageCtrl.cur_stage.item_layer;

            //隐藏光效
            Transform effect = transform.Find("item_effect");
            if (effect != null)
            {
                effect.gameObject.SetActive(false);
            }
            StartCoroutine(StartMoveDelay());
        }

        private IEnumerator StartMoveDelay()
        {
            yield return new WaitForSeconds(0.45f);
            isStartMove = true;
        }



        // Update is called once per frame
        void Update()
        {
            if (soul.isHasPun && !soul.photonView.isActived)
            {
                return;
            }

            // Init runs on the first active frame only, and the return delays any movement to
            // later frames.
            if (!isInit)
            {
                isInit = true;
                Init();
                return;
            }

            if (!isStartMove) return;

            // Once arrived, the soul follows the hero each frame, 0.05 below their position.
            if (isOver)
            {
                if (null != hero)
                {
                    soul.IsSyncPos = false;
                    Vector3 pos = hero.transform.position;
                    pos.y -= 0.05f;
                    transform.position = pos;
                }
                return;
            }

            // When picked up with no target, it is placed at the fixed point (50, 100, 1) and
            // stops moving.
            if (soul.isPickup)
            {
                if (null == hero)
                {
                    soul.IsSyncPos = false;
                    Vector3 pos = new Vector3(50, 100, 1);
                    transform.position = pos;
                }
                return;
            }

            if (null == hero)
            {
                findHero();
                return;
            }

            // A dead target is dropped, and findHero searches again on the next frame.
            if (!hero.IsAlive)
            {
                hero = null;
                return;
            }

            MoveToHero();

        }


        private void findHero()
        {
            // If no hero is alive, minDis stays at float.MaxValue and no target is chosen.
            float minDis = float.MaxValue;
            Hero h = null;
            for (int i = 0; i < ddSystem.heros.Count; i++)
            {
                if (null != ddSystem.heros[i] && ddSystem.heros[i].IsAlive)
                {
                    float dis = MyMath.DistanceYHalf(ddSystem.heros[i].transform.position, transform.position);
                    if (dis < minDis)    //取最近
                    {
                        minDis = dis;
                        h = ddSystem.heros[i];
                    }
                }
            }
            // A nearest hero 5 units away is ignored, and the search repeats next frame.
            if (minDis < 4)     //在4m内，魂灵移动向某个角色
            {
                hero = h;
                soul.IsSyncPos = false;
            }
        }

        private void MoveToHero()
        {
            float dis = MyMath.DistanceYHalf(transform.position, hero.transform.position);

            // At 3 units the speed is 5 + 1 = 6 per second; at 0.3 it is 5.1.
            float speed = 5 + dis / 3;

            Vector3 dir = hero.transform.position - transform.position;
            dir.x = hero.transform.position.x - transform.position.x;
            // The vertical difference is weighted by 1.2 before normalising, which tilts the
            // direction toward vertical.
            dir.y = (hero.transform.position.y - transform.position.y) * 1.2f; //系数为1.recttransform大小比例
            dir.z = 0;
            dir = dir.normalized * speed;
            Vector3 pos = transform.position;
            pos.x += dir.x * Time.deltaTime;
            pos.y += dir.y * Time.deltaTime;
            transform.position = pos;

            //碰撞检测
            if (dis < 0.1f)
            {
                isOver = true;
                animator.CrossFade("activate", 0.1f);
            }
        }


        [DoNotRename]
        private void EvtHeroPick()
        {
            // Only the hero's owning client requests the pickup, passing the soul's view ID; hero
            // is expected to be set by now.
            if (!hero.IsOwner) return;
            hero.OwnerPickUp(soul.photonView.ViewID);
        }

    }
}
