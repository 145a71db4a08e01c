/*
 * Gives its owner a recurring attack that fires when a cooldown runs out. Update counts the
 * cooldown down, then OnTriggerEffect draws a 0–99 roll from the seed shared through props. The
 * owning client sends that roll by RPC so every client runs CreateSomething with the same value.
 * CreateSomething starts one of three coroutines that spawn damage objects around the owner under
 * the stage's temporary-object layer, and it restarts the 20-second cooldown. isTriggerEffect and
 * _buffCD are the state these steps share, and PickUp clears the flag.
 */
using UnityEngine;
using System.Collections;
using Photon.Pun;
using Photon.Realtime;
using InControl;
using System.Collections.Generic;
using System;

namespace Solvenex
{
    public class RuinKingsPearls : PropTreasure
    {
        /// <summary>
        /// Base damage written into each spawned damage object, truncated to int. Swords use it as
        /// is, the anger object uses 1.5 times it and each beam 0.8 times it, so 50 gives 50, 75
        /// and 40.
        /// </summary>
        public int damage_origin = 50;
        public GameObject _beam;
        public GameObject _sword;
        public GameObject _anger;
        /// <summary>
        /// Set while a roll is in progress. Update clears it again on the following frame, and
        /// CreateSomething clears it when the roll's RPC arrives.
        /// </summary>
        bool isTriggerEffect = false;
        /// <summary>
        /// Seconds left before the next roll. It starts at 20, is set back to 20 after each effect,
        /// and is set to 5 when the stage has no monster layer.
        /// </summary>
        float _buffCD = 20f;
        int random_seed;

        void Update()
        {
            if (!isTriggerEffect)
            {
                // The countdown keeps going below zero until an effect restarts it. While it stays
                // at or below zero, Update calls OnTriggerEffect again on every frame where the
                // flag is clear.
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
            // Nothing happens while there is no owner. The cooldown is not reset, so Update keeps
            // retrying until an owner is set.
            if (null == props.Owner)
            {
                return;
            }
            if (_buffCD == 0 && isTriggerEffect)
            {
                return;
            }
            // Acts only on a change of state. Update always passes true, so a call made while the
            // flag is already set does nothing.
            if (isTriggerEffect != trigger)
            {
                isTriggerEffect = trigger;
                // The current stage has no monster layer, so the roll is skipped and retried 5
                // seconds later.
                if (ddSystem.stageCtrl.cur_stage.monster_layer == null)
                {
                    _buffCD = 5;
                    isTriggerEffect = false;
                    return;
                }
                // Unity's global random state is saved and restored around this draw so that other
                // users of UnityEngine.Random are not shifted. Seeding with the shared Sync_Seed
                // gives every client the same roll.
                UnityEngine.Random.State save_state = UnityEngine.Random.state;
                UnityEngine.Random.InitState(props.Sync_Seed);
                int random = UnityEngine.Random.Range(0, 100);
                if (props.IsOwner)
                {
                    // Only the owner moves the seed on, choosing the seed for the following roll.
                    props.Sync_Seed = UnityEngine.Random.Range(int.MinValue + 1, int.MaxValue - 1);
                }
                UnityEngine.Random.state = save_state;
                DDSystem.FuncRpcInt funcRpc = CreateSomething;
                if (props.IsOwner)
                {
                    // Only the owner sends the RPC. It goes to all clients, including the sender,
                    // so each client runs CreateSomething once with the owner's roll.
                    DDSystem.Instance.CallRpcByViewID(RpcTarget.All, funcRpc, photonView.ViewID, new object[] { random });
                }

            }
        }

        /// <summary>
        /// Splits the roll into three bands. 0–30 (31 values) spawns swords, 31–60 (30 values) the
        /// anger object, and 61–99 (39 values) beams, so a roll of 45 gives the anger object. Every
        /// branch clears the flag and restarts the 20-second cooldown.
        /// </summary>
        private void CreateSomething(int random)
        {
            if (random >= 0 && random <= 30)
            {
                StartCoroutine(CreateSword_Process());
                isTriggerEffect = false;
                _buffCD = 20;
            }
            else if (random > 30 && random <= 60)
            {
                StartCoroutine(CreateAnger_Process());
                isTriggerEffect = false;
                _buffCD = 20;
            }
            else
            {
                StartCoroutine(CreateBeam_Process());
                isTriggerEffect = false;
                _buffCD = 20;
            }
        }

        /// <summary>
        /// Spawns four swords 0.15 s apart, at 0.75 units above, right of, below and left of the
        /// owner. Each position is read when that sword spawns. Each sword is tagged as a damage
        /// collider on its root and on its noumenon/damageObject child, and deals damage_origin.
        /// </summary>
        IEnumerator CreateSword_Process() // 剑刃
        {
            GameObject swordObj = Instantiate(_sword);
            swordObj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            swordObj.transform.position = props.Owner.transform.position + new Vector3(0, 0.75f, 0);
            swordObj.GetComponent<Animator>().Play("ImpactLight_takeEffect");
            swordObj.transform.tag = "mDamage_collider";
            swordObj.transform.Find("noumenon/damageObject").tag = "mDamage_collider";
            swordObj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = damage_origin;

            yield return new WaitForSeconds(0.15f);

            GameObject swordObj2 = Instantiate(_sword);
            swordObj2.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            swordObj2.transform.position = props.Owner.transform.position + new Vector3(0.75f, 0, 0);
            swordObj2.GetComponent<Animator>().Play("ImpactLight_takeEffect");
            swordObj2.transform.tag = "mDamage_collider";
            swordObj2.transform.Find("noumenon/damageObject").tag = "mDamage_collider";
            swordObj2.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = damage_origin;

            yield return new WaitForSeconds(0.15f);

            GameObject swordObj3 = Instantiate(_sword);
            swordObj3.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            swordObj3.transform.position = props.Owner.transform.position + new Vector3(0, -0.75f, 0);
            swordObj3.GetComponent<Animator>().Play("ImpactLight_takeEffect");
            swordObj3.transform.tag = "mDamage_collider";
            swordObj3.transform.Find("noumenon/damageObject").tag = "mDamage_collider";
            swordObj3.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = damage_origin;

            yield return new WaitForSeconds(0.15f);

            GameObject swordObj4 = Instantiate(_sword);
            swordObj4.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            swordObj4.transform.position = props.Owner.transform.position + new Vector3(-0.75f, 0, 0);
            swordObj4.GetComponent<Animator>().Play("ImpactLight_takeEffect");
            swordObj4.transform.tag = "mDamage_collider";
            swordObj4.transform.Find("noumenon/damageObject").tag = "mDamage_collider";
            swordObj4.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = damage_origin;
        }
        /// <summary>
        /// Spawns one anger object just below the owner and assigns the owner's NetId to it through
        /// ExtraObjInNet. Its damage is 1.5 times damage_origin.
        /// </summary>
        IEnumerator CreateAnger_Process() // 深渊怒气
        {
            GameObject swordObj = Instantiate(_anger);
            swordObj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
            swordObj.transform.position = props.Owner.transform.position + new Vector3(0, -0.02f, 0);
            swordObj.GetComponent<Animator>().Play("ruin_skill_net_madKingAnger_Buff_action");
            swordObj.GetComponent<ExtraObjInNet>().MsgSetupOwner(props.Owner.NetId);
            swordObj.transform.tag = "mDamage_collider";
            swordObj.transform.Find("noumenon/damageObject").tag = "mDamage_collider";
            swordObj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = (int)(damage_origin * 1.5f);
            yield return new WaitForEndOfFrame();
        }
        /// <summary>
        /// Spawns four beams 0.3 s apart, all facing the direction the owner had when the coroutine
        /// started. The x offset is -2.5 to -0.5 times the owner's current getDir() value, and the
        /// y offset is up to 0.5 either way. These offsets come from unseeded UnityEngine.Random,
        /// so each client draws its own.
        /// </summary>
        IEnumerator CreateBeam_Process()
        {
            int dir = props.Owner.getDir();
            for (int i = 0; i < 4; i++)
            {
                GameObject swordObj = Instantiate(_beam);
                swordObj.transform.parent = ddSystem.stageCtrl.cur_stage.temp_objs_layer;
                swordObj.GetComponent<Entity>().changeDir(dir);
                swordObj.transform.position = props.Owner.transform.position + new Vector3(UnityEngine.Random.Range(-2.5f, -.5f) * props.Owner.getDir(), UnityEngine.Random.Range(-.5f, .5f), 0);
                swordObj.GetComponent<Animator>().Play("ImpactLight_takeEffect");
                swordObj.transform.tag = "mDamage_collider";
                swordObj.transform.Find("noumenon/damageObject").tag = "mDamage_collider";
                swordObj.transform.Find("noumenon/damageObject").GetComponent<DamageInfo>().damage = (int)(damage_origin * 0.8f);
                yield return new WaitForSeconds(0.3f);
            }
            yield return new WaitForEndOfFrame();
        }
    }

}
