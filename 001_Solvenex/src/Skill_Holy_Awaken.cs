/*
 * Switches the owner hero into a holy dual-sword moveset for a time. After 0.3 s it waits up to 2
 * s for the hero to reach idle or move. It then attaches itself to the hero, swaps in a copy of
 * the "Dual_Sword_holyAwaken" override controller, and reloads AttackInfoList from that action
 * group. While the effect is active, Update zeroes the skill charge each frame. It ends when the
 * held weapon's instance ID changes, or when duration has passed and the hero is idle or moving.
 * StopHoly then puts back the original controller if the weapon is unchanged, stops the particles,
 * and reloads actions for the weapon's category.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.ootii.Actors.AnimationControllers;
using DrareRix;
using Photon.Pun;

namespace Solvenex
{
    public class Skill_Holy_Awaken : ExtraObjInNet
    {

        public float duration; // 持续时间

        float duration_timer;

        bool isOver;

        Animator hero_animator;

        HeroBase hero;

        /// <summary>
        /// Null until EnterHoly swaps controllers, and StopHoly restores it only when it is set. It
        /// is not saved.
        /// </summary>
        RuntimeAnimatorController origin_ovrd;

        /// <summary>
        /// Identifies the weapon object held at cast time. A different instance ends the effect.
        /// </summary>
        int hero_weapon_instance_id;

        protected override void InitExtraObj()
        {
            base.InitExtraObj();

            if (null != owner_net)
            {
                hero = owner_net.GetComponent<HeroBase>();

                hero_animator = owner_net.GetComponent<Animator>();

                // Started before the ID is read, but the coroutine's first step yields for 0.3 s,
                // so hero_weapon_instance_id is set before it is compared. hero.Weapon must be
                // non-null at this point.
                StartCoroutine(EnterHoly());
                hero_weapon_instance_id = hero.Weapon.GetInstanceID();
            }
        }
         
        protected override void Update()
        {
            base.Update();

            if (isOver)
            {
                return;
            }

            // There is no IsInitOver check. Before init, hero is still null, so Update returns
            // here.
            if (hero == null)
            {
                return;
            }

            if (hero.Weapon == null)
            {
                return;
            }

            if (hero_weapon_instance_id != hero.Weapon.GetInstanceID())
            {
                isOver = true;
                StopHoly ();

                return;
            }

            if (hero.Skill != null)
            {
                // Resets CurChargeValue every frame while the effect is active.
                hero.Skill.CurChargeValue = 0;
            }

            // The timer counts from init, so the 0.3 s delay and the wait for idle or move come
            // out of duration.
            duration_timer += Time.deltaTime;
            // After duration has passed, the end is held off until the hero is idle or moving, so
            // the moveset is not swapped mid-attack.
            if (duration_timer > duration)
            {
                int ani_hash = hero_animator.GetCurrentAnimatorStateInfo(0).fullPathHash;
                if (ani_hash == Animator.StringToHash("Base Layer.idle")
                    || ani_hash == Animator.StringToHash("Base Layer.move"))
                {
                    isOver = true;
                    StopHoly ();

                    return;
                }
            }
        }

        private void StopHoly ()
        {
            // If the weapon has changed, the holy controller is not replaced here.
            if (null != origin_ovrd && hero_weapon_instance_id == hero.Weapon.GetInstanceID())
            {
                hero_animator.runtimeAnimatorController = origin_ovrd;
            }

            foreach (ParticleSystem each_particle in transform.GetComponentsInChildren<ParticleSystem>())
            {
                each_particle.Stop();
            }

            destroy_timer = 2f;
            // Reached only after Update has seen a non-null Weapon, so hero.Weapon.category can be
            // read.
            GetActionInfoBack ();
        }

        IEnumerator EnterHoly()
        {
            yield return new WaitForSeconds(0.3f);
            // Counts frames spent waiting for idle or move. The loop gives up once this passes 2
            // s, and the check below the loop uses the same limit to tell success from timeout.
            float insurance_timer = 0f;  
            do
            {
                int ani_hash = hero_animator.GetCurrentAnimatorStateInfo(0).fullPathHash;
                if (ani_hash == Animator.StringToHash("Base Layer.idle")
                    || ani_hash == Animator.StringToHash("Base Layer.move"))
                {
                    break;
                }
                // Each pass waits one frame and adds that frame's deltaTime as an estimate of the
                // time elapsed.
                yield return new WaitForEndOfFrame();
                insurance_timer += Time.deltaTime;
            }
            while(insurance_timer <= 2f);


            // Proceeds only if the same weapon is still held and the wait did not time out.
            if (null != hero.Weapon && hero_weapon_instance_id == hero.Weapon.GetInstanceID() && insurance_timer < 2f )
            {
                transform.parent = hero.transform;
                Vector3 temp_pos = hero.transform.position;
                temp_pos.z -= 0.1f;
                transform.position = temp_pos;

                origin_ovrd = hero_animator.runtimeAnimatorController;
                // Instantiate makes a copy, so the shared ovrdCtrl asset is not assigned directly.
                // The cast requires ovrdCtrl to be an AnimatorOverrideController.
                AnimatorOverrideController ovrd_controller = (AnimatorOverrideController)Instantiate(ddSystem.actionMgr.transform.Find("Dual_Sword_holyAwaken").GetComponent<CategoryInfo>().ovrdCtrl);

                hero_animator.runtimeAnimatorController = ovrd_controller;

                GetActionInfoForHoly();
            }
            else
            {
                // On this path Update returns early from then on, so StopHoly is never called and
                // destroy_timer is not set. No controller or action list was changed.
                isOver = true;
                transform.parent = null;
                transform.position = new Vector3(20, 100, 0);
            }
        }

        private void GetActionInfoForHoly()
        {
            // Replaces every entry with one per child of the holy action group, keyed by child
            // name.
            hero.AttackInfoList.Clear();
            Transform temp_transform = ddSystem.actionMgr.transform.Find("Dual_Sword_holyAwaken");
            for (int i = 0; i < temp_transform.childCount; i++)
            {
                Transform each_action = temp_transform.GetChild(i);
                hero.AttackInfoList.Add(each_action.name, each_action.GetComponent<ActionInfo>());
            }
        }

        private void GetActionInfoBack()
        {
            hero.AttackInfoList.Clear();
            // The group is looked up by the weapon category's enum name, so a child of actionMgr
            // must carry exactly that name.
            Transform temp_transform = ddSystem.actionMgr.transform.Find(hero.Weapon.category.ToString());
            for (int i = 0; i < temp_transform.childCount; i++)
            {
                Transform each_action = temp_transform.GetChild(i);
                hero.AttackInfoList.Add(each_action.name, each_action.GetComponent<ActionInfo>());
            }
        }

        public override void SetSaveState (TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);

            saveDict.SetAttribute ("duration", duration);
            saveDict.SetAttribute ("duration_timer", duration_timer);
            saveDict.SetAttribute ("isOver", isOver);
            saveDict.SetAttribute ("hero_weapon_instance_id", hero_weapon_instance_id);
        }

        public override void RestoreState (TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("duration", out duration);
            saveDict.TryGetAttribute("duration_timer", out duration_timer);
            saveDict.TryGetAttribute("isOver", out isOver);
            saveDict.TryGetAttribute("hero_weapon_instance_id", out hero_weapon_instance_id);

        }

    }
}
