/*
 * Waits explodeTime seconds, then picks a target, jumps straight to it and plays its explode
 * animation once. The choice depends on isPlayer and on the owning creature: with isPlayer set, a
 * random monster in range is preferred, otherwise a random hero, and each falls back to the other
 * side. The owning creature is stored by scene path when saving and looked up again on restore.
 */
using UnityEngine;
using DrareRix;
using ND;

namespace Solvenex
{
    public class Anim_FireWolfMissile : FlyingObj
    {
        [System.NonSerialized]
        public Vector3 target_pos;
        /// <summary>
        /// Seconds from spawn until the jump and explosion; timer counts toward it and is saved, so
        /// the countdown carries across a restore.
        /// </summary>
        public float explodeTime = 1.0f;
        bool isBombed;
        public float discoverDis = 30;
        float timer;
        public bool isPlayer;
        public Creature creature;
        protected override void Start()
        {
            base.Start();
        }


        protected override void Update()
        {
            base.Update();



            if (!isBombed)
            {
                timer += Time.deltaTime;
                // The teleport and the explosion happen together in one frame, and isBombed keeps
                // them from repeating.
                if (timer > explodeTime)
                {
                    SetTargetPos();
                    transform.localPosition = target_pos;
                    animator.CrossFade("explode", normaltransitfade);
                    isBombed = true;
                }
            }

        }

        /// <summary>
        /// creature is read without a null check, so it must be assigned before the timer ends. Its
        /// own transform replaces the random pick on its side: a Player creature becomes the hero
        /// candidate and any other type the monster candidate, so that side is never empty.
        /// Example: isPlayer true, a Player creature and no monster in range make the creature
        /// itself the target.
        /// </summary>
        void SetTargetPos()
        {
            var hero = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.hero_layer, transform, discoverDis);
            var monster = MyAI.getRandomTransformDiscovered(ddSystem.stageCtrl.cur_stage.monster_layer, transform, discoverDis);
            if (creature.MyCreateureType == Creature.CreatureType.Player)
            {
                hero = creature.transform;
            }
            else
            {
                monster = creature.transform;
            }

            Transform target = null;
            if (isPlayer)
            {
                target = monster;
                if (monster == null)
                {
                    target = hero;
                }
            }
            else
            {
                target = hero;
                if (hero == null)
                {
                    target = monster;
                }
            }

            // With no candidate on either side, target_pos falls back to the missile's own current
            // position.
            if (target != null)
            {
                target_pos = target.position;
            }
            else
            {
                Debug.LogWarning("FireWolf Missile can't find target");
                target_pos = transform.position;
            }

        }

        public override void SetSaveState(TorritroStateObject saveDict)
        {
            base.SetSaveState(saveDict);
            saveDict.SetAttribute("start_height", target_pos);
            saveDict.SetAttribute("explodeTime", explodeTime);
            saveDict.SetAttribute("target_pos", target_pos);
            saveDict.SetAttribute("timer", timer);
            saveDict.SetAttribute("isPlayer", isPlayer);
            saveDict.SetAttribute("isBombed", isBombed);
            saveDict.SetAttribute("discoverDis", discoverDis);
            // The owner is stored as a scene path run through a conversion helper, and is written
            // only when creature is set.
            if (creature)
            {
                saveDict.SetAttribute("creature", creature.gameObject.GetGameObjectPath(true, false).ParseToLudeoNull());
            }
        }
        public override void RestoreState(TorritroStateObjectRestore saveDict)
        {
            base.RestoreState(saveDict);
            saveDict.TryGetAttribute("start_height", out target_pos);
            saveDict.TryGetAttribute("explodeTime", out explodeTime);
            saveDict.TryGetAttribute("target_pos", out target_pos);
            saveDict.TryGetAttribute("timer", out timer);
            saveDict.TryGetAttribute("isPlayer", out isPlayer);
            saveDict.TryGetAttribute("isBombed", out isBombed);
            saveDict.TryGetAttribute("discoverDis", out discoverDis);
            saveDict.TryGetAttribute("creature", out string creature_path);
            // The path is looked up with GameObject.Find; if no object matches, ?. leaves creature
            // null.
            creature = GameObject.Find(creature_path.ParseFromLudeoNull())?.GetComponent<Creature>();
        }




    }


}
