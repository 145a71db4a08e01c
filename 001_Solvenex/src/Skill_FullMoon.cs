/*
 * On init, attaches a werewolf effect to the owner. On the owning client, and only for a skill
 * that was not restored, it then waits one second and rolls to turn the owner into a werewolf, or
 * into a dog on failure. Heroes and teammates use separate transformation calls, and any other
 * creature type is left unchanged. The effect object is handed to the base class's destroy_timer
 * after 3 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.ootii.Actors.AnimationControllers;
using DrareRix;
using Photon.Pun;

namespace Solvenex
{
    public class Skill_FullMoon : ExtraObjInNet
    {
        public int success_percent; // 变身成功率

        protected override void Start()
        {
            base.Start();
        }

        protected override void InitExtraObj()
        {
            base.InitExtraObj();
            GameObject temp_effect = ddSystem.effectsMgr.getEffectByName("skill_werewolfEffect");
            // Parented with zero local position, unit scale and identity rotation, so the effect
            // sits on the owner and follows it.
            temp_effect.transform.parent = owner_net.transform;
            temp_effect.transform.localPosition = Vector3.zero;
            temp_effect.transform.localScale = Vector3.one;
            temp_effect.transform.localRotation = Quaternion.identity;

            // Only the owning client rolls and applies the change, keeping one outcome per owner.
            // A restored skill has already transformed its owner.
            if(owner_net.IsMine && !isRestored)
            {
                StartCoroutine(BecomeWerewolfDelay());
            }

            destroy_timer = 3f;
        }

        IEnumerator BecomeWerewolfDelay()
        {
            yield return new WaitForSeconds(1f);
            success_percent = 100;
            // Random.Range(0, 100) yields 0 to 99, so the roll passes when it is below
            // success_percent; for example, 60 passes 60% of the time.
            int temp_random = Random.Range(0, 100);
            Creature owner_creature = owner_net.GetComponent<Creature>();
            // Hero is tested before Teammate.
            if (owner_creature is Hero)
            {
                Hero owner_hero = (Hero)owner_creature;
                if (temp_random < success_percent)
                {
                    owner_hero.becomeWerewolf();
                    // The achievement is granted only when owner_hero.IsOwner is true.
                    if (owner_hero.IsOwner)
                    {
                        ddSystem.achievementMgr.GainAchievement(AchievementType.Full_Moon);
                    }
                }
                else
                {
                    owner_hero.becomeAnimal(CharaAnimType.CharaDog);
                }
            }
            else if (owner_creature is Teammate)
            {
                // Without a TeammateAI component, a teammate owner is left unchanged.
                TeammateAI owner_Teammate = owner_net.GetComponent<TeammateAI>();
                if (owner_Teammate != null)
                {
                    if (temp_random < success_percent)
                    {
                        owner_Teammate.BecomeWolf();
                    }
                    else
                    {
                        owner_Teammate.becomeAnimals(TeammateAI.AnimalType.Dog);
                    }
                }
            }
        }


        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            // This is saved even though a restored skill never reruns the coroutine that reads it.
            saveDict.SetAttribute("success_percent", success_percent);
        }

        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("success_percent", out success_percent);
        }

    }
}
