/*
 * Spawns a delayed copy of the item owner's hero when the item is picked up, and spawns it again
 * after each effective stage change, except in scenes whose name contains "chapter". Stage-change
 * notices come through two observer subjects that PickUp registers with and OnDestroy leaves.
 * Every spawn goes through the bornPhantom coroutine, and its serial counter lets only the latest
 * pending request create the copy. Before a stage change only the copy's recorded history is
 * emptied.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using OPS.Obfuscator.Attribute;
namespace Solvenex
{
     /// <summary>
    /// 暗影斗篷
    /// </summary>
    public class CloakOfShadows : PropTreasure,Observer
    {
        private bool isProducing = true;    //防止卡住的一个逻辑判断
        public GameObject hero_phantom_prefab;
        private GameObject hero_phantom;
        /// <summary>
        /// Counts spawn requests. After its delay, a waiting coroutine compares its own number with
        /// this value and gives up if a later request or StopProducePhantom has raised it.
        /// </summary>
        private int bornSerial = 0;
        protected override void Start()
        {
            base.Start();
        }
        protected override void PickUp()
        {
            base.PickUp();
            EffectiveStageChangeSub.GetInstance().addObserver(this);
            BeforeStageChangeSub.getInstance().addObserver(this);
            StartCoroutine(bornPhantom());
        }
        void OnDestroy()
        {
            ClearSelfFromSub();
        }
        public void onNotify(ObEvent obEvent)
        {
            if (!isProducing) return;

            switch (obEvent.type)
            {
                case ObEventType.EffectiveStageChange:
                    if (props.Owner == null) return;
                    if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Contains("chapter")) return;
                    StartCoroutine(bornPhantom());
                    break;
                case ObEventType.BeforeStageChange:
                    if (props.Owner == null) return;
                    // Drops only the copy's queued history so it does not replay positions from
                    // the stage being left; the copy itself stays.
                    ClearPhantom();
                    break;
            }
        }
        public void BornPhantom()
        {
            StartCoroutine(bornPhantom());
        }
        private void ClearPhantom()
        {
            if(hero_phantom != null)
                hero_phantom.GetComponent<Hero_Phatom>().ClearMemory();
        }

        private IEnumerator bornPhantom()
        {
            if (hero_phantom != null) hero_phantom.GetComponent<Entity>().DestorySelf();
            int serial = ++bornSerial;

            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Equals("LoadProfile"))
            {
                yield return new WaitForSeconds(3.5f);
            }
            else
            {
                yield return new WaitForSeconds(0.1f);
            }

            // Example: requests at 0.00 s and 0.05 s get serials 1 and 2. The first wakes at 0.10
            // s, sees 1 != 2 and exits, so only the second spawns, at 0.15 s.
            if (serial != bornSerial) yield break;
            hero_phantom = Instantiate(hero_phantom_prefab);
            hero_phantom.transform.position = props.Owner.transform.position;
            hero_phantom.transform.parent = ddSystem.stageCtrl.cur_stage.other_layer;
            // The copy replaces this transform on its first Update by looking the hero up again
            // through hero_net_id.
            hero_phantom.GetComponent<Hero_Phatom>().hero_transform = props.Owner.transform;
            hero_phantom.GetComponent<Hero_Phatom>().hero_net_id = props.Owner.NetId;
            hero_phantom.GetComponent<Entity>().changeDir(props.Owner.getDir());

            if (props.Owner.IsOwner)
            {
                ddSystem.achievementMgr.GainAchievement(AchievementType.Another_me_in_the_mirror);
            }
        }

        public void ClearSelfFromSub()
        {
            EffectiveStageChangeSub.GetInstance().removeObserver(this);
            BeforeStageChangeSub.getInstance().removeObserver(this);
        }
        public void StopProducePhantom()
        {
            if (null != hero_phantom)
            {
                hero_phantom.GetComponent<Entity>().DestorySelf();
            }
            // Raising the serial makes any coroutine still waiting abandon its spawn, and with
            // isProducing false onNotify ignores later stage changes.
            bornSerial++;
            isProducing = false;
        }
    }
}
